using UnityEngine;
using DG.Tweening;

/// <summary>
/// Demo sequence: move up while rotating, then squash, with a sideways move spanning the whole
/// sequence.
/// </summary>
public class Sequences:MonoBehaviour
{
    public Transform target;

    void Start ()
    {
        // We'll use a Sequence object to animate multiple properties one after the other (::Append adds the tween at the end of the Sequence)
        // and we'll also Join an animation to another (::Join adds the tween at the same time as the last appended one)
        Sequence sequence = DOTween.Sequence ();
        sequence.Append (target.DOMoveY (2, 1)); // <- this and the next ones will be tweened one after the other
        sequence.Join (target.DORotate (new Vector3 (0, 135, 0), 1)); // <- this and the previous one will be tweened together
        // Appended after the joined pair, so it starts at 1s and the sequence lasts 2s.
        sequence.Append (target.DOScaleY (0.2f, 1));
        // Now we use Insert instead of Append/Join to specify an exact time in which to include the following Tweener
        sequence.Insert (0, target.DOMoveX (4, sequence.Duration ()).SetRelative ());
        // Finally we set this sequence to yoyo 4 times (it contains all our tweens)
        sequence.SetLoops (4, LoopType.Yoyo);
    }
}

using UnityEngine;
using DG.Tweening;

/// <summary>
/// Demo component that loops two cubes back and forth relative to where they start.
/// </summary>
public class Basics:MonoBehaviour
{
    public Transform cubeA;
    public Transform cubeB;

    /// <summary>
    /// DOTween must be initialized before the first tween is created, so Init runs before either
    /// tween.
    /// </summary>
    void Start ()
    {
        // Init
        DOTween.Init (false, true, LogBehaviour.ErrorsOnly);

        // Tween the position of cube A to [-2,2,0] in 1 second
        cubeA.DOMove (new Vector3 (-2, 2, 0), 1f)
       .SetRelative () // <- sets the tween as relative to the object's current position
       .SetLoops (-1, LoopType.Yoyo); // <- sets the number of cycles to infinite;

        // We can also tween anything, not just transforms, by using DOTween.To.
        // To tween a Vector3 we can use:

        DOTween.To (() => cubeB.position, // <- getter
                    x => cubeB.position = x, // <- setter
                    new Vector3 (-2, 2, 0), // <- end value to tween to
                    1f // <- duration of the tween
        ).SetRelative () // <- tween this as a relative tween
         .SetLoops (-1, LoopType.Yoyo); // <- sets the number of cycles to infinite;
    }
}

/*
 * Drives a UI panel's open and close through an Animator whose layer 0 has Open and Close states.
 * OpenAnimation and CloseAnimation record the direction and schedule BeginUiAnimation on the wait
 * queue from CommonUIBase. Update advances that queue, then polls the Animator until the chosen
 * state reaches normalized time 1. At that point it runs the completion callback and then, one
 * wait later, the callback given to Open or Close. Opened and Closed skip straight to a state's
 * end, and the FromAnimationEvent methods let animation events drive child panels by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenmeTra.UI
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorUiBase : CommonUIBase
    {
        private enum AnimationTypes
        {
            Open,
            Close
        }

        [SerializeField] private AnimatorUiBase[] childUiForAnimationEvent;
        [SerializeField] private AnimatorUpdateMode uiAnimationUpdateMode = AnimatorUpdateMode.UnscaledTime;
        private AnimationTypes animationTypes;
        private Action completeAnimation;
        private Animator animator;
        private bool nowAnimating;
        /// <summary>
        /// Full path hashes, compared with layer 0's fullPathHash, so the states must sit in the
        /// layer named Base Layer.
        /// </summary>
        private readonly int StateHashNameOpen = Animator.StringToHash("Base Layer.Open");
        private readonly int StateHashNameClose = Animator.StringToHash("Base Layer.Close");
        private const string WaitIdForUiOpenAndCloseAnimation = "RenmeTra.UI.AnimatorUiBase.OpenAndClose";
        /// <summary>
        /// Set on disable so OnEnable knows to snap the panel to the end of its last direction.
        /// </summary>
        private bool changedFromDisable;
        private Action openCallback;
        private Action closeCallback;
        /// <summary>
        /// Lets the Animator getter look up the component only once, even when the lookup finds
        /// none.
        /// </summary>
        private bool triedGettingAnimator;

        public float AnimationSpeed => Animator != null ? Animator.speed : 1f;

        public Animator Animator
        {
            get
            {
                if (animator != null || triedGettingAnimator)
                    return animator;
                animator = GetComponent<Animator>();
                // The update mode is applied once, at first access; the default UnscaledTime lets
                // the panel animate while time scale is zero.
                animator.updateMode = uiAnimationUpdateMode;
                triedGettingAnimator = true;
                return animator;
            }
        }

        public virtual void AcceptAnimationSpeed(float speedRate)
        {
            if (Animator != null)
                Animator.speed = speedRate;
        }

        private void OnEnable()
        {
            if (!changedFromDisable)
                return;
            changedFromDisable = false;
            // After a disable, re-enabling jumps to the end of whichever direction was last
            // requested instead of replaying it.
            if (animationTypes == AnimationTypes.Open)
                Opened();
            else
                Closed();
        }

        private void OnDisable() => changedFromDisable = true;
        public override bool IsOpened
        {
            get
            {
                if (Animator != null)
                {
                    // True only once the Open state on layer 0 has played through at least once;
                    // during the animation or in any other state it is false.
                    if (Animator.GetCurrentAnimatorStateInfo(0).fullPathHash == StateHashNameOpen &&
                        Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                        return true;
                }

                return false;
            }
        }

        public override bool IsClosed
        {
            get
            {
                if (Animator != null)
                {
                    if (Animator.GetCurrentAnimatorStateInfo(0).fullPathHash == StateHashNameClose &&
                        Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                        return true;
                }

                return false;
            }
        }

        public override void Open(Action callback = null)
        {
            // Only the callback is stored here; it runs from CompleteOpenAnimation after the open
            // animation has finished.
            openCallback = callback;
            base.Open(null);
        }

        public override void Close(Action callback = null)
        {
            closeCallback = callback;
            base.Close(null);
        }

        public virtual void Opened()
        {
            if (Animator == null || !gameObject.activeInHierarchy || Animator.runtimeAnimatorController == null)
                return;
            animationTypes = AnimationTypes.Open;
            // Plays from normalized time 1, the final pose, without animating; nowAnimating stays
            // unset, so no completion callbacks fire.
            Animator.Play(StateHashNameOpen, 0, 1f);
        }

        public virtual void Closed()
        {
            if (Animator == null || !gameObject.activeInHierarchy || Animator.runtimeAnimatorController == null)
                return;
            animationTypes = AnimationTypes.Close;
            Animator.Play(StateHashNameClose, 0, 1f);
        }

        public override void OpenAnimation(Action callback = null)
        {
            completeAnimation = callback;
            animationTypes = AnimationTypes.Open;
            // A pending start is cancelled first, since Wait drops a second entry with the same
            // id; the zero-second wait makes BeginUiAnimation run on the next Update.
            CancelWait(WaitIdForUiOpenAndCloseAnimation);
            Wait(0.0f, BeginUiAnimation, WaitIdForUiOpenAndCloseAnimation);
        }

        public virtual void CompleteOpenAnimation() => Wait(0.0f, () =>
        {
            // Deferred by one wait and cleared after invoking, so the callback runs once per Open,
            // after completeAnimation.
            if (openCallback != null)
            {
                openCallback.Invoke();
                openCallback = null;
            }
        });

        public override void CloseAnimation(Action callback = null)
        {
            completeAnimation = callback;
            animationTypes = AnimationTypes.Close;
            CancelWait(WaitIdForUiOpenAndCloseAnimation);
            Wait(0.0f, BeginUiAnimation, WaitIdForUiOpenAndCloseAnimation);
        }

        public virtual void CompleteCloseAnimation() => Wait(0.0f, () =>
        {
            if (closeCallback != null)
            {
                closeCallback.Invoke();
                closeCallback = null;
            }
        });

        private void BeginUiAnimation()
        {
            var nameHash = animationTypes == AnimationTypes.Open
                ? StateHashNameOpen
                : StateHashNameClose;
            Animator.Play(nameHash);
            nowAnimating = true;
        }

        protected override void Update()
        {
            // Wait timers run in unscaled time multiplied by the Animator speed: at speed 2, a
            // 0.016 s frame advances them by 0.032 s.
            UpdateWaitSec(Time.unscaledDeltaTime * AnimationSpeed);
            if (!nowAnimating)
                return;
            if (animationTypes == AnimationTypes.Open)
            {
                if (Animator != null)
                {
                    if (Animator.GetCurrentAnimatorStateInfo(0).fullPathHash == StateHashNameOpen &&
                        Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                    {
                        // Completion fires once per run: the flag is cleared before
                        // completeAnimation, then CompleteOpenAnimation queues the Open callback.
                        nowAnimating = false;
                        if (completeAnimation != null)
                            completeAnimation();
                        CompleteOpenAnimation();
                    }
                }
            }
            else
            {
                if (Animator == null)
                    return;
                if (Animator.GetCurrentAnimatorStateInfo(0).fullPathHash == StateHashNameClose &&
                    Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                {
                    nowAnimating = false;
                    if (completeAnimation != null)
                        completeAnimation();
                    CompleteCloseAnimation();
                }
            }
        }

        protected override void OnDestroyUI()
        {
            childUiForAnimationEvent = null;
            openCallback = null;
            closeCallback = null;
            completeAnimation = null;
            animator = null;
            base.OnDestroyUI();
        }

        /// <summary>
        /// An index at or beyond the array length, or a missing array, yields null, so the event
        /// does nothing.
        /// </summary>
        private AnimatorUiBase GetChildUi(int uiIndex) => childUiForAnimationEvent != null &&
                                                          childUiForAnimationEvent.Count() > uiIndex
            ? childUiForAnimationEvent[uiIndex]
            : null;

        /// <summary>
        /// Called from animation events with an int parameter; Opened snaps the child to its open
        /// end, while OpenUiFromAnimationEvent starts the child's normal Open.
        /// </summary>
        public void OpenedUiFromAnimationEvent(int childUiIndex)
        {
            var childUi = GetChildUi(childUiIndex);
            if (childUi != null)
                childUi.Opened();
        }

        public void ClosedUiFromAnimationEvent(int childUiIndex)
        {
            var childUi = GetChildUi(childUiIndex);
            if (childUi != null)
                childUi.Closed();
        }

        public void OpenUiFromAnimationEvent(int childUiIndex)
        {
            var childUi = GetChildUi(childUiIndex);
            if (childUi != null)
                childUi.Open();
        }

        public void CloseUiFromAnimationEvent(int childUiIndex)
        {
            var childUi = GetChildUi(childUiIndex);
            if (childUi != null)
                childUi.Close();
        }
    }
}

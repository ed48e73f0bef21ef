/*
 * Base for effects driven by an Animator, with two states: Idle means stopped and Open means
 * playing. InitializeEffect caches the Animator and stops the effect; Play restarts Open from its
 * beginning and plays sound effect 0, while Stop returns to Idle and stops looping sound. Update
 * passes delta time, scaled by the speed rate, to OnUpdateEffect for subclasses to use. Dispose
 * does not destroy the object; it only reports itself through OnDisposeCallback.
 */
using Milarel.Components;
using UnityEngine;

namespace Run.Components.Run.Stage.Effect {
    [ RequireComponent( typeof( Animator ) ) ]
    public abstract class AnimationEffect : Effect {
        #region Inspector

        #endregion

        // Animator.
        protected readonly int StateHashNameIdle = Animator.StringToHash( "Base Layer.Idle" );
        /// <summary>
        /// Full-path hashes, so they match fullPathHash from the Animator's current state info.
        /// </summary>
        protected readonly int StateHashNameOpen = Animator.StringToHash( "Base Layer.Open" );

        protected bool isPlaying;
        private Animator attachedAnimator;
        protected Animator Animator { get { return attachedAnimator; } }

        private float currentAnimationSpeedRate = 1f;


        #region Unity Event

        private void OnEnable() {}

        #endregion

        #region Game Flow

        /// <summary>
        /// Stop runs only when an Animator was found, so without one the effect just stays not
        /// playing.
        /// </summary>
        public override void InitializeEffect() {
            isPlaying = false;

            if ( attachedAnimator == null ) {
                attachedAnimator = GetComponent<Animator>();
            }
            if ( attachedAnimator != null ) {
                Stop();
            }
        }


        protected virtual void Update() {
            // The time passed on is scaled by the same rate that AcceptAnimationSpeed sets on the
            // Animator, so subclass timers keep pace with the animation.
            OnUpdateEffect( Time.deltaTime * currentAnimationSpeedRate );
        }

        protected virtual void OnUpdateEffect( float deltaTime ) {}

        #endregion


        public override void Play() {
            isPlaying = true;
            if ( attachedAnimator != null ) {
                attachedAnimator.Play( StateHashNameOpen, 0, 0.0f );
            }
            PlaySe( 0 );
        }

        public override void Stop() {
            isPlaying = false;
            if ( attachedAnimator != null ) {
                attachedAnimator.Play( StateHashNameIdle, 0, 0.0f );
            }
            StopLoopPlayingSe();
        }

        /// <summary>
        /// Leaves destruction to whoever set OnDisposeCallback.
        /// </summary>
        public override void Dispose() {
            isPlaying = false;

            // リソース破棄.
            if ( OnDisposeCallback != null ) {
                OnDisposeCallback( this );
            }
        }


        public override bool IsPlaying() {
            return isPlaying;
        }


        /// <summary>
        /// Needs InitializeEffect to have cached the Animator first, because it is used without a
        /// null check here.
        /// </summary>
        public override void AcceptAnimationSpeed( float speedRate ) {
            currentAnimationSpeedRate = speedRate;
            attachedAnimator.speed    = currentAnimationSpeedRate;
        }


        // オブジェクトの消滅.
        protected override void OnDestroy() {
            OnDisposeCallback = null;
            base.OnDestroy();
        }
    }
}

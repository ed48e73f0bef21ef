/*
 * A one-shot Animator effect that ends either after a fixed number of seconds or once the Open
 * state has played through a single time. Each scaled frame adds to an elapsed-time counter;
 * either end condition calls Stop and then Dispose, which hands the effect to OnDisposeCallback.
 * The object-cache hooks are empty, and Initialize only records the prefab it came from.
 */
using RenmeTra.ObjectCache;
using UnityEngine;

namespace Run.Components.Run.Stage.Effect {
    /// <summary>
    /// 一度だけ表示して消えるアニメーションエフェクト.
    /// </summary>
    public class OneShotAnimationEffect : AnimationEffect, ICacheObject {
        #region Inspector

        /// <summary>
        /// A value of 0 or less disables the time limit, leaving the end of the animation as the
        /// only end condition.
        /// </summary>
        [ SerializeField ]
        private float secondsToForceDestroy = 0;

        #endregion

        // 経過時間のキャッシュ.
        private float currentDeltaTime;


        /// <summary>
        /// 再生中に毎フレーム呼び出される.
        /// </summary>
        /// <param name="deltaTime">Time.deltaTime.</param>
        protected override void OnUpdateEffect( float deltaTime ) {
            if ( isPlaying == false ) {
                return;
            }

            // 経過時間を保存.
            currentDeltaTime += deltaTime;

            if ( secondsToForceDestroy > 0 &&
                 currentDeltaTime      >= secondsToForceDestroy ) {
                // 自動で破棄.
                Stop();
                Dispose();
            }

            // After the timed end, Stop has cleared isPlaying, so this return keeps Dispose from
            // running a second time in the same frame.
            if ( IsPlaying() == false ) {
                return;
            }

            // 再生開始した時点で, 次のステートに変わるので, 一回以上ループしているか確認する.
            if ( Animator != null ) {
                // The Open state has finished one pass when its normalized time reaches 1; for
                // example, 1.0 ends the effect while 0.99 waits another frame.
                if ( Animator.GetCurrentAnimatorStateInfo( 0 ).fullPathHash == StateHashNameOpen ) {
                    // 停止状態.
                    if ( Animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1 ) {
                        Stop();
                        Dispose();
                    }
                }
            }
        }


        public override void InitializeEffect() {
            base.InitializeEffect();

            // Stops even when no Animator was found, which the base InitializeEffect skips.
            Stop();
        }


        public override void Play() {
            base.Play();

            currentDeltaTime = 0;
            isPlaying        = true;
        }


        public override void Stop() {
            base.Stop();

            isPlaying = false;
        }


        public MonoBehaviour Prefab { get; private set; }


        public virtual void Initialize( MonoBehaviour prefab ) {
            Prefab = prefab;
        }


        public override void Dispose() {
            base.Dispose();
        }


        /// <summary>
        /// The base clears OnDisposeCallback first, so this Dispose notifies no one during
        /// destruction.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();

            Dispose();
            Prefab = null;
        }

        public void OnInstantiate() {
        }

        public void OnLoadFromCache() {
        }

        public void OnStoreToCache() {
        }
    }
}

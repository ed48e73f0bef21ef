/*
 * A one-shot particle effect that ends when the root particle system has stopped and has no live
 * particles left, or earlier if a time limit is set. InitializeEffect turns off looping and
 * play-on-awake on the root system so that the effect can finish on its own. Each scaled frame
 * adds to an elapsed-time counter; an end calls Stop and then Dispose, which hands the effect to
 * OnDisposeCallback.
 */
using RenmeTra.ObjectCache;
using UnityEngine;

namespace Run.Components.Run.Stage.Effect {
    /// <summary>
    /// ワンショットのパーティクルエフェクト.
    /// </summary>
    public class OneShotParticleEffect : ParticleEffect, ICacheObject {
        #region Inspector

        /// <summary>
        /// A value of 0 or less disables the time limit.
        /// </summary>
        [ SerializeField ]
        private float secondsToForceDestroy = 0;

        #endregion

        // 再生中か.
        private bool isPlaying;

        // 経過時間のキャッシュ.
        private float currentDeltaTime;


        /// <summary>
        /// 再生中に毎フレーム呼び出される.
        /// </summary>
        /// <param name="deltaTime">Time.deltaTime.</param>
        protected override void OnUpdateEffect( float deltaTime ) {
            // Separate from the particle system's own playing state; it is only set by Play and
            // cleared by Stop.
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

            // 再生が終了したら停止する.
            if ( rootParticleSystemForEffect == null ||
                 rootParticleSystemForEffect.isPlaying ||
                 rootParticleSystemForEffect.IsAlive( true ) ) {
                return;
            }

            Stop();
            Dispose();
        }


        public override void InitializeEffect() {
            base.InitializeEffect();

            // 無限ループなどの設定はここで変更する.
            ParticleSystem.MainModule main = rootParticleSystemForEffect.main;
            main.loop        = false;
            main.playOnAwake = false;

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

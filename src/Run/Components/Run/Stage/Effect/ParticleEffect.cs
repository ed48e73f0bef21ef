/*
 * Base for particle effects that are controlled through one root ParticleSystem plus a list of all
 * systems. InitializeEffect fills in any missing references from the component itself and its
 * children. The sorting order is pushed to every renderer on enable and whenever OrderInLayer is
 * set. Play and Stop act on the root together with its children and start or stop the effect's
 * sound, and Update passes delta time scaled by the speed rate to OnUpdateEffect. Dispose only
 * reports the effect through OnDisposeCallback.
 */
using Milarel.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Run.Components.Run.Stage.Effect {
    /// <summary>
    /// パーティクルエフェクト.
    /// </summary>
    [ RequireComponent( typeof( ParticleSystem ) ) ]
    public abstract class ParticleEffect : Effect {
        // パーティクルのルート.
        [ SerializeField ]
        protected ParticleSystem rootParticleSystemForEffect;

        /// <summary>
        /// May also contain the root; both are updated for sorting order, while only this list
        /// receives the speed rate.
        /// </summary>
        [ SerializeField ]
        protected ParticleSystem[] allParticles;

        // レイヤー順.
        [ SerializeField ]
        protected int orderInLayer;

        // 再生速度レート.
        private float currentAnimationSpeedRate = 1f;


        #region Unity Event

        /// <summary>
        /// Applied on every enable, so a reused instance picks up the current order.
        /// </summary>
        private void OnEnable() {
            ChangeOderInLayer();
        }

        #endregion

        #region Property

        /// <summary>
        /// Setting the order takes effect immediately on all renderers, not only at the next
        /// enable.
        /// </summary>
        public int OrderInLayer {
            get { return orderInLayer; }
            set {
                orderInLayer = value;
                ChangeOderInLayer();
            }
        }

        #endregion

        /// <summary>
        /// レイヤー順変更.
        /// </summary>
        private void ChangeOderInLayer() {
            ChangeOderInLayer( rootParticleSystemForEffect, orderInLayer );
            if ( allParticles != null ) {
                foreach ( ParticleSystem particleSystem in allParticles ) {
                    ChangeOderInLayer( particleSystem, orderInLayer );
                }
            }
        }

        /// <summary>
        /// レイヤー順変更.
        /// </summary>
        /// <param name="particle">対象パーティクル.</param>
        /// <param name="orderInLayerNum">レイヤーの順番.</param>
        private void ChangeOderInLayer( ParticleSystem particle, int orderInLayerNum ) {
            // Missing systems or systems without a renderer are skipped silently.
            if ( particle == null ) {
                return;
            }
            Renderer renderer = particle.GetComponent<Renderer>();
            if ( renderer != null ) {
                renderer.sortingOrder = orderInLayerNum;
            }
        }

        public override void InitializeEffect() {
            if ( rootParticleSystemForEffect == null ) {
                rootParticleSystemForEffect = GetComponent<ParticleSystem>();
            }

            // GetComponentsInChildren also returns this object's own system, so the gathered list
            // includes the root.
            if ( allParticles == null || allParticles.Length <= 0 ) {
                allParticles = GetComponentsInChildren<ParticleSystem>();
            }
        }


        /// <summary>
        /// Effectの更新.
        /// </summary>
        protected virtual void Update() {
            // Scaled by the same rate that AcceptAnimationSpeed applies to the particle
            // simulation.
            OnUpdateEffect( Time.deltaTime * currentAnimationSpeedRate );
        }


        /// <summary>
        /// 再生中に毎フレーム呼び出される.
        /// </summary>
        /// <param name="deltaTime">Time.deltaTime.</param>
        protected virtual void OnUpdateEffect( float deltaTime ) {}


        public override void Play() {
            if ( rootParticleSystemForEffect != null ) {
                // Passing true also plays and stops child systems.
                rootParticleSystemForEffect.Play( true );
            }
            PlaySe( 0 );
        }


        public override void Stop() {
            if ( rootParticleSystemForEffect != null ) {
                rootParticleSystemForEffect.Stop( true );
            }
            StopLoopPlayingSe();
        }

        public override void Dispose() {
            // リソース破棄.
            if ( OnDisposeCallback != null ) {
                OnDisposeCallback( this );
            }
        }


        /// <summary>
        /// Reads the root system without a null check, so it needs InitializeEffect or a serialized
        /// root.
        /// </summary>
        public override bool IsPlaying() {
            return rootParticleSystemForEffect.isPlaying;
        }


        public override void AcceptAnimationSpeed( float speedRate ) {
            currentAnimationSpeedRate = speedRate;

            // Needs allParticles to be set, either serialized or filled by InitializeEffect.
            foreach ( ParticleSystem particle in allParticles ) {
                ParticleSystem.MainModule main = particle.main;
                main.simulationSpeed = currentAnimationSpeedRate;
            }
        }


        // オブジェクトの消滅.
        protected override void OnDestroy() {
            OnDisposeCallback = null;
            base.OnDestroy();
        }
    }
}

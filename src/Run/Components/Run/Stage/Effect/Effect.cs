using Milarel.Components;
using Milarel.Components.SoundEffectBehaviour;
using System;

namespace Run.Components.Run.Stage.Effect {
    /// <summary>
    /// エフェクト基底.
    /// </summary>
    public abstract class Effect : SoundEffectBehaviour, IEffect {
        /// <summary>
        /// 状態に変化が起きる際に呼び出すコールバック.
        /// </summary>
        public Action<IEffect> OnDisposeCallback { get; set; }

        /// <summary>
        /// 初期化.
        /// </summary>
        public abstract void InitializeEffect();

        /// <summary>
        /// 再生, ここからエフェクトが開始.
        /// </summary>
        public abstract void Play();

        /// <summary>
        /// 停止.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// 破棄.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// 再生速度の変更値.
        /// </summary>
        /// <param name="speedRate">変更値.</param>
        public abstract void AcceptAnimationSpeed( float speedRate );

        /// <summary>
        /// プレイ中かを判断する．
        /// </summary>
        /// <returns>プレイ中かどうか</returns>
        public abstract bool IsPlaying();
    }
}

using UnityEngine;

namespace Run.Components.Run.Stage.Effect
{
	/// <summary>
	/// 画面演出全般のインターフェイス
	/// </summary>
	public interface IEffect
	{
		/// <summary>
		/// 演出が終了した際に呼ぶコールバック
		/// </summary>
		System.Action<IEffect> OnDisposeCallback { get; set; }

		/// <summary>
		/// 演出を初期化します
		/// </summary>
		void InitializeEffect();

		/// <summary>
		/// 演出を再生します
		/// </summary>
		void Play();

		/// <summary>
		/// 演出を強制停止させ、破棄します
		/// </summary>
		void Stop();

		/// <summary>
		/// 再生中か
		/// </summary>
		bool IsPlaying();

		/// <summary>
		/// 演出終了を自身に通知して、再生を止めます
		/// </summary>
		void Dispose();

		/// <summary>
		/// アニメーション速度を適用
		/// </summary>
		/// <param name="speedRate">アニメーション速度</param>
		void AcceptAnimationSpeed(float speedRate);
    }
}

using UnityEngine;
using UnityEngine.UI;
using System;

namespace RenmeTra.UI.Fade
{
    /// <summary>
    /// フェード処理
    /// </summary>
    public interface IFadeModule
    {
        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="canvas">使用しているUICanvas</param>
        void InitializeModule(UICanvas canvas);

        /// <summary>
        /// フェードイン
        /// </summary>
        /// <param name="onCompleteFade">完了した場合に返すアクション</param>
        void FadeIn(Action onCompleteFade = null);

        /// <summary>
        /// フェードアウト
        /// </summary>
        /// <param name="onCompleteFade">完了した場合に返すアクション</param>
        void FadeOut(Action onCompleteFade = null);

        /// <summary> 即時フェードインを実行 </summary>
        void FadeInImmidiate();

        /// <summary> 即時フェードアウトを実行 </summary>
        void FadeOutImmidiate();
    }
}

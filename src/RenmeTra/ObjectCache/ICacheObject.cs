using UnityEngine;

namespace RenmeTra.ObjectCache
{
    /// <summary>
    /// キャッシュするオブジェクトのインターフェイス
    /// </summary>
    public interface ICacheObject
    {
        /// <summary>プレハブ</summary>
        MonoBehaviour Prefab { get; }

        /// <summary>
        /// キャッシュオブジェクト初期化
        /// </summary>
        /// <param name="prefab">プレハブ</param>
        void Initialize(MonoBehaviour prefab);

        /// <summary>Instantiate時に呼ばれる</summary>
        void OnInstantiate();

        /// <summary>キャッシュが生成された時に呼ばれる</summary>
        void OnStoreToCache();

        /// <summary>キャッシュから取り出した時に呼ばれる</summary>
        void OnLoadFromCache();
    }
}

using UnityEngine;

namespace RenmeTra.ResourceLoader.Resource
{
    /// <summary>
    /// リソースの読み込みインターフェイス
    /// </summary>
    public interface IResource
    {
        /// <summary>
        /// リソースの読み込み
        /// </summary>
        /// <typeparam name="T">読み込むリソースの型</typeparam>
        /// <param name="filePathOrName">拡張子付きパスまたは拡張子なしのファイル名</param>
        /// <returns></returns>
        T Load<T>(string filePathOrName) where T : Object;

        /// <summary>
        /// リソースの非同期読み込み
        /// </summary>
        /// <typeparam name="T">読み込むリソースの型</typeparam>
        /// <param name="filePathOrName">拡張子付きパスまたは拡張子なしのファイル名</param>
        /// <returns></returns>
        AsyncOperation LoadAsync<T>(string filePathOrName) where T : Object;
    }
}

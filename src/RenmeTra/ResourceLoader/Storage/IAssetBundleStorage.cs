using UnityEngine;
using System.IO;
using UnityEngine.Networking;

namespace RenmeTra.ResourceLoader.Storage
{
    /// <summary>
    /// アセットバンドルファイルのストレージ操作を行うインターフェイス
    /// </summary>
    public interface IAssetBundleStorage
    {
        /// <summary>
        /// アセットバンドルを保存しているディレクトリパス
        /// </summary>
        string StorageDirectory { get; }

        /// <summary>
        /// アセットバンドルファイルからAssetBundleオブジェクトを生成する
        /// </summary>
        /// <param name="assetbundleFileName">アセットバンドルファイル名</param>
        AssetBundle LoadFromStorage(string assetbundleFileName);

        /// <summary>
        /// ストレージからアセットバンドルを削除する
        /// </summary>
        /// <param name="assetbundleFileName">アセットバンドルファイル名</param>
        void DeleteFromStorage(string assetbundleFileName);

        /// <summary>
        /// ストレージからすべてのアセットバンドルを削除する
        /// </summary>
        void DeleteAllFromStorage();


		/// <summary>
		/// 指定したアセットファイルが存在するか調べる
		/// </summary>
		/// <returns>The exists.</returns>
		/// <param name="fileName">File name.</param>
		bool IsAssetBundleFileExists(string fileName);

        /// <summary>
        /// アセットバンドルファイルのパスを取得し返します
        /// </summary>
        /// <returns>パス</returns>
        /// <param name="fileName">ファイル名</param>
        string AssetbundleFilePath(string fileName);

        /// <summary>
        /// アセットバンドルファイルをストレージへ保存する
        /// </summary>
        /// <param name="assetbundleFileName">アセットバンドルファイル名</param>
        /// <param name="webRequest">対象のアセットファイルデータを含むリクエスト</param>
        void WriteToStorage(string assetbundleFileName, UnityWebRequest webRequest);

        /// <summary>
        /// ストリーム書き込みハンドラの生成
        /// </summary>
        /// <param name="assetbundleFileName">アセットバンドルファイル名</param>
        /// <param name="bufferLength">ストリームで受信するバイトデータのバッファサイズ</param>
        /// <returns>ストリーム書き込みハンドラ</returns>
        DownloadHandlerScript CreateStreamDownloadHundler(string assetbundleFileName, int bufferLength);
    }
}

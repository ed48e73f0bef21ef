/*
 * Static front for bundle storage: every call forwards to either the shared file storage or the
 * shared memory storage, chosen by StoreType at the moment of the call. CreateWebRequest builds a
 * download request that suits the current storage type.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace RenmeTra.ResourceLoader.Storage{

  public static class AssetBundleStorage{
    public enum StoreTypes {
      File,
      Memory
    }

    /// <summary>
    /// Read on each call, so changing it redirects later calls; bundles written under the other
    /// type are not visible through the new one.
    /// </summary>
    public static StoreTypes StoreType = StoreTypes.File;

    private static readonly AssetBundleMemoryStorage memoryStorage = new AssetBundleMemoryStorage();
    private static readonly AssetBundleFileStorage fileStorage = new AssetBundleFileStorage();

    public static IAssetBundleStorage GetAssetBundleStorage(){
      if (StoreType == StoreTypes.File){
        return fileStorage;
      }

      return memoryStorage;
    }

    public static AssetBundle LoadFromStorage(string assetbundleFileName) {
      return GetAssetBundleStorage().LoadFromStorage(assetbundleFileName);
    }

    public static void DeleteFromStorage(string assetbundleFileName){
      GetAssetBundleStorage().DeleteFromStorage(assetbundleFileName);
    }

    public static void DeleteAllFromStorage(){
      GetAssetBundleStorage().DeleteAllFromStorage();
    }

    public static bool IsAssetBundleFileExists(string fileName) {
      return GetAssetBundleStorage().IsAssetBundleFileExists(fileName);
    }

    public static string AssetbundleFilePath(string fileName) {
      return GetAssetBundleStorage().AssetbundleFilePath(fileName);
    }

    public static void WriteToStorage(string fileName, UnityWebRequest webRequest) {
      GetAssetBundleStorage().WriteToStorage(fileName, webRequest);
    }

    public static string StorageDirectory {
      get { return GetAssetBundleStorage().StorageDirectory; }
    }

    /// <summary>保存先ストレージのタイプに合わせて、Assetbundleダウンロード用のUnityWebRequestを作成する。</summary>
    public static UnityWebRequest CreateWebRequest(string assetbundleFileName, string downloadUrl, bool isStreamingDownload){
      UnityWebRequest request;
      if (StoreType == StoreTypes.File){
        request = UnityWebRequest.Get(downloadUrl);
      }
      else {
        request = UnityWebRequest.GetAssetBundle(downloadUrl);
      }

      // メモリ保存の場合はストリーミングは使えない(WebRequest.dataにデータを書き込めないため)
      if (isStreamingDownload && StoreType == StoreTypes.File){
        request.downloadHandler = CreateStreamDownloadHundler(assetbundleFileName, 1024 * 1024);
      }

      return request;
    }

    public static DownloadHandlerScript CreateStreamDownloadHundler(string assetbundleFileName, int bufferLength){
      return GetAssetBundleStorage().CreateStreamDownloadHundler(assetbundleFileName, bufferLength);
    }

  }
}

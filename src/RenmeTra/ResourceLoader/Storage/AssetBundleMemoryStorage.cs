using RenmeTra.ResourceLoader.Resource;
using UnityEngine;
using UnityEngine.Networking;
using RenmeTra.Security;

namespace RenmeTra.ResourceLoader.Storage{
  public class AssetBundleMemoryStorage : IAssetBundleStorage{
    private const string StorageFolderName = "Assetbundles";

    /// <summary>
    /// Tag under which this storage registers itself as a user of each stored bundle.
    /// </summary>
    private static string lockValueForUsing = "allAsset";

    public AssetBundleMemoryStorage() {}


    public string StorageDirectory {
      get {
        // メモリベースな為、StorageDirectoryを指定する必要性がないので
        // URLスキームっぽい値を拡張的に使用する。
        return "mem://" + StorageFolderName;
      }
    }

    public AssetBundle LoadFromStorage(string assetbundleFileName) {
      // Assumes a bundle is registered under this name.
      var result = AssetBundleResources.GetLoadedAssetBundleResource(assetbundleFileName);

      return result.AssetBundle;
    }

    public void DeleteFromStorage(string assetbundleFileName){
      if (!IsAssetBundleFileExists(assetbundleFileName)) {
        return;
      }

      var assetBundleRecource = AssetBundleResources.GetLoadedAssetBundleResource(assetbundleFileName);
      // Only this storage's own user entry is removed; users added by other code can keep the
      // bundle loaded after UnloadUnused.
      assetBundleRecource.RemoveUser(this,lockValueForUsing);

      AssetBundleResources.UnloadUnused(true);
    }

    public void DeleteAllFromStorage(){
      // Removes this storage as a user from every loaded resource, including bundles registered by
      // other code.
      AssetBundleResources.GetAllLoadedAssetBundleResource().ForEach(resource =>{
        resource.RemoveUser(this);
      });

      AssetBundleResources.UnloadUnused(true);
    }

    public bool IsAssetBundleFileExists(string fileName) {
      return AssetBundleResources.IsLoaded(fileName);
    }

    public string AssetbundleFilePath(string fileName) {
      // AB名＋ハッシュの為、メモリースに置いたAssetbundleもファイルパスっぽい名前にしないとAssetBundleResourcesに登録できない
      // 実際にはメモリースにあるのでファイルは無いのでそういう名前だけ使用している。
      return StorageDirectory + "/" + fileName;
    }

    public void WriteToStorage(string assetbundleFileName, UnityWebRequest webRequest){
      // 同様にストレージに保存しないの、既になにか値が書き込まれていたら何もしないように
      if (IsAssetBundleFileExists(assetbundleFileName)){
        return;
      }

      AssetBundle assetBundle = null;

      // DownloadHandlerAssetBundleを使用するとDownloadHandler.dataでデータを取り出せない。
      // ストレージにファイルを保存しない場合は、HeaderSize,HashだけのAssetbundleの場合に発生するキャッシュ問題を回避できないので、
      // 専用の処理でダウンロードして、その中身をメモリに保存する必要がある。
      if (webRequest.downloadHandler is DownloadHandlerAssetBundle){
        // A DownloadHandlerAssetBundle already holds a decoded bundle; any other handler's raw
        // bytes are decoded here with LoadFromMemory.
        assetBundle = ((DownloadHandlerAssetBundle)webRequest.downloadHandler).assetBundle;
      }
      else{
        assetBundle = AssetBundle.LoadFromMemory(webRequest.downloadHandler.data);
      }

      WriteAssetbundleToStorage(assetbundleFileName, assetBundle);
    }

    private void WriteAssetbundleToStorage(string assetbundleFileName, AssetBundle assetbundle) {
      var resource = AssetBundleResources.AddAssetBundleResource(assetbundleFileName, AssetbundleFilePath(assetbundleFileName), assetbundle);
      // Marked ready, with this storage added as a user, so the bundle counts as available and is
      // not released by UnloadUnused.
      resource.IsReady = true;

      resource.AddUser(this,lockValueForUsing);
    }

    public DownloadHandlerScript CreateStreamDownloadHundler(string assetbundleFileName, int bufferLength){
      // The handler collects the bytes and calls back once at completion, when the bundle is
      // decoded and registered.
      return new AssetbundleDownloadToMemoryHandler(assetbundleFileName, new byte[bufferLength], onCompleteDownload);
    }

    private void onCompleteDownload(string assetbundleFileName, byte[] dataBytes){
      WriteAssetbundleToStorage(assetbundleFileName, AssetBundle.LoadFromMemory(dataBytes));
    }
  }
}

/*
 * Stores asset bundles as plain files in an "Assetbundles" folder under
 * Application.persistentDataPath and loads them back with AssetBundle.LoadFromFile. Files are
 * either written whole from a finished web request or streamed straight to disk through the
 * download handler it creates.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace RenmeTra.ResourceLoader.Storage{
  public class AssetBundleFileStorage : IAssetBundleStorage {
    private const string StorageFolderName = "Assetbundles";

    public AssetBundleFileStorage() {}

    /// <summary>
    /// Returns null when the file is absent, instead of letting LoadFromFile fail.
    /// </summary>
    public AssetBundle LoadFromStorage(string assetbundleFileName) {
      if (!File.Exists(StorageDirectory + "/" + assetbundleFileName)) {
        return null;
      }

      return AssetBundle.LoadFromFile(StorageDirectory + "/" + assetbundleFileName);
    }

    /// <summary>
    /// Removes the whole folder recursively, including any file this class did not write.
    /// </summary>
    public void DeleteAllFromStorage(){
      if (Directory.Exists(StorageDirectory)){
        Directory.Delete(StorageDirectory, true);
      }
    }

    public void DeleteFromStorage(string assetbundleFileName){
      if (!IsAssetBundleFileExists(assetbundleFileName)) {
        return;
      }

      File.Delete(AssetbundleFilePath(assetbundleFileName));
    }

    public bool IsAssetBundleFileExists(string fileName) {
      return File.Exists(AssetbundleFilePath(fileName));
    }

    public string AssetbundleFilePath(string fileName) {
      return StorageDirectory + "/" + fileName;
    }

    /// <summary>ストレージにAssetbundleを書き込み</summary>
    public void WriteToStorage(string assetbundleFileName, UnityWebRequest webRequest) {
      // Takes the complete response body, which requires a download handler that buffers data. A
      // file with the same name is overwritten.
      var bytes = webRequest.downloadHandler.data;
      if (!Directory.Exists(StorageDirectory)) {
        Directory.CreateDirectory(StorageDirectory);
      }

      File.WriteAllBytes(AssetbundleFilePath(assetbundleFileName), bytes);
    }

    public string StorageDirectory {
      get {
        // For example, a persistent data path of "/data" gives "/data/Assetbundles".
        return string.Format("{0}/{1}", Application.persistentDataPath, StorageFolderName);
      }
    }

    public DownloadHandlerScript CreateStreamDownloadHundler(string assetbundleFileName, int bufferLength) {
      // The returned handler creates the folder and opens the target file as soon as it is
      // constructed.
      return new AssetbundleDownloadToFileHandler(StorageDirectory, assetbundleFileName, new byte[bufferLength]);
    }
  }
}

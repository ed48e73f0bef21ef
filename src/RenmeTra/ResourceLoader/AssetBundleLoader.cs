/*
 * Loads an asset bundle as a coroutine and registers each result in the shared
 * AssetBundleResources registry. When a manifest is given, it first loads every bundle the target
 * depends on. A public load call resets the visited-name list. The internal step then uses the
 * storage file path if the bundle is saved locally, or otherwise asks the URL provider for a URL,
 * and the worker loads dependencies depth-first before the bundle itself. Each dependency's
 * registry entry records the dependent's name in ChildAssetBundlePaths, which the registry's
 * Unload uses to cascade. The unload and query methods simply forward to the registry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using RenmeTra.ResourceLoader.Storage;
using RenmeTra.ResourceLoader.Resource;
using System.Linq;

namespace RenmeTra.ResourceLoader
{
  /// <summary>
  /// アセットバンドルのロードに関する実装を行います。
  /// </summary>
  public class AssetBundleLoader
  {
    /// <summary>
    /// Shared by every loader. When true, URL loads go through the Unity cache, using the version
    /// hash and CRC if versions are set. When false, a plain uncached WWW request is made.
    /// </summary>
    public static bool UseLoadFromCacheOrDownloadWhenNotSavedInStorage = true;

    /// <summary>
    /// Stall limit in real seconds, shared by every loader. The clock restarts whenever more bytes
    /// arrive, so a slow download that is still moving is not cut off.
    /// </summary>
    public static float TimeOutSeconds = 10;

    private AssetBundleManifest assetBundleManifest;
    private AssetBundleUrl acceptedAssetbundleUrl;
    /// <summary>
    /// Names already visited in the current top-level load. It is checked before recursing into a
    /// dependency, so a bundle reached twice, or through a dependency cycle, is not recursed into
    /// again during one call.
    /// </summary>
    private List<string> dependencyAssetbundleNames = new List<string>();

    /// <summary>
    /// アセットバンドルのダウンロード先を指定します。
    /// 指定したアセットバンドルマニフェストから依存情報が取得される。
    /// </summary>
    /// <param name="assetbundleUrl">アセットバンドルのダウンロード先URL取得のインターフェース実装</param>
    /// <param name="manifest">アセットバンドルマニフェスト</param>
    public AssetBundleLoader(AssetBundleUrl assetbundleUrl, AssetBundleManifest manifest = null)
    {
      AcceptAssetBundleManifest(manifest);
      AcceptAssetbundleUrl(assetbundleUrl);
    }

    /// <summary>
    /// ダウンロードしたアセットバンドルの保存方法を統一します。
    /// </summary>
    public static AssetBundleStorage.StoreTypes AssetBundleStorageType
    {
      get { return AssetBundleStorage.StoreType; }
      set { AssetBundleStorage.StoreType = value; }
    }

    /// <summary>
    /// アセットバンドルマニフェストを設定します。
    /// </summary>
    public void AcceptAssetBundleManifest(AssetBundleManifest manifest)
    {
      assetBundleManifest = manifest;
    }

    /// <summary>
    /// アセットバンドルのダウンロード先を指定します。
    /// </summary>
    /// <param name="assetbundleUrl">アセットバンドルのダウンロード先URL取得のインターフェース実装</param>
    public void AcceptAssetbundleUrl(AssetBundleUrl assetbundleUrl)
    {
      acceptedAssetbundleUrl = assetbundleUrl;
    }

    /// <summary>
    /// アセットバンドルのバージョン情報を指定します。
    /// </summary>
    /// <param name="versions">アセットバンドルのバージョン</param>
    public void AcceptAssetBundleVersions(AssetBundleVersions versions)
    {
      AssetBundleVersions = versions;
    }

    /// <summary>
    /// 指定されたアセットバンドルのバージョン情報
    /// </summary>
    public AssetBundleVersions AssetBundleVersions { get; private set; }

    /// <summary>
    /// アセットバンドル名からダウンロードに使用するURLを設定します。
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <returns>アセットバンドルのダウンロード先URL</returns>
    public string GetAssetBundleUrlByName(string assetBundleName)
    {
      // A CRC of 0 means either there is no version data or there is no entry for this name, and
      // it is passed on as -1. For example, a recorded CRC of 305419896 reaches the URL provider
      // as 305419896, while an unknown bundle gives -1.
      uint crcValue = AssetBundleVersions != null ? AssetBundleVersions.GetAssetbundleCrc(assetBundleName) : 0;
      return acceptedAssetbundleUrl.GetAssetBundleUrlByName(assetBundleName, crcValue > 0 ? (long)crcValue : -1);
    }

    /// <summary>
    /// ダウンロード先からアセットバンドルを読み込む。
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <returns>IEnumerator</returns>
    public IEnumerator LoadByAssetBundleName(string assetBundleName)
    {
      // Resetting here makes each top-level call start with an empty visited set; every recursive
      // step of this call then shares the same list.
      dependencyAssetbundleNames.Clear();
      yield return LoadByAssetBundleNameInternal(assetBundleName);
    }

    /// <summary>
    /// 依存するアセットバンドルを含めたロード処理
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <returns>IEnumerator</returns>
    private IEnumerator LoadByAssetBundleNameInternal(string assetBundleName)
    {
      // Marked as visited before loading, so a dependency that points back at this bundle is not
      // recursed into again.
      dependencyAssetbundleNames.Add(assetBundleName);
      // A bundle saved in local storage is loaded from its storage path, and a URL is built only
      // otherwise, so local copies take precedence over downloads.
      if (AssetBundleStorage.IsAssetBundleFileExists(assetBundleName)) { yield return LoadOrLoadFromCacheOrDownload(assetBundleName, AssetBundleStorage.AssetbundleFilePath(assetBundleName)); yield break; }
      yield return LoadOrLoadFromCacheOrDownload(assetBundleName, GetAssetBundleUrlByName(assetBundleName));
    }

    /// <summary>
    /// 指定したアセットバンドルの依存情報を取得する
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <returns>依存情報リスト</returns>
    public List<string> GetAllDependencies(string assetBundleName)
    {
      return assetBundleManifest != null ? assetBundleManifest.GetAllDependencies(assetBundleName).ToList() : new List<string>();
    }

    private IEnumerator LoadOrLoadFromCacheOrDownload(string assetBundleName, string path)
    {
      // A registered bundle is not loaded again. This lookup also drops an entry whose bundle has
      // become null, so that name is then reloaded.
      AssetBundleResource assetBundleResource = AssetBundleResources.GetLoadedAssetBundleResource(assetBundleName);
      if (assetBundleResource == null)
      {
        // 依存するアセットバンドルをロード
        if (assetBundleManifest != null)
        {
          // Dependencies are loaded first, one after another, so their bundles are in memory
          // before this bundle's own load starts.
          string[] dependencies = assetBundleManifest.GetAllDependencies(assetBundleName);
          foreach (string dependency in dependencies)
          {
            if (!dependencyAssetbundleNames.Contains(dependency))
            {
              // 依存先のアセットバンドルのロード処理
              yield return LoadByAssetBundleNameInternal(dependency);
            }

            // 依存元に依存しているアセットバンドルであることを記録する
            var parentAssetBundleResource = AssetBundleResources.GetLoadedAssetBundleResource(dependency);
            // This runs even when the dependency was already visited, so each dependent is
            // recorded once. The registry's Unload later removes these names and unloads the
            // dependency when none remain. A failed dependency load leaves no entry and so records
            // nothing.
            if (parentAssetBundleResource != null && !parentAssetBundleResource.ChildAssetBundlePaths.Contains(assetBundleName))
            {
              parentAssetBundleResource.ChildAssetBundlePaths.Add(assetBundleName);
            }
          }
        }

        // アセットバンドル本体のロード
        if (IsUrlOfUrlString(path))
        {
          // キャッシュの準備が完了するまで待つ
          while (!Caching.ready) { yield return null; }

          WWW www;
          if (!UseLoadFromCacheOrDownloadWhenNotSavedInStorage)
          {
            www = new WWW(path);
          }
          else
          {
            if (AssetBundleVersions != null)
            {
              // Versionファイル
              var crc = AssetBundleVersions.GetAssetbundleCrc(assetBundleName);
              var hashVersion = Hash128.Parse(AssetBundleVersions.GetAssetbundlehash(assetBundleName));
              // The cached copy is keyed by the recorded hash, and the CRC is passed so Unity can
              // check the downloaded data; a CRC of 0 skips that check.
              www = WWW.LoadFromCacheOrDownload(path, hashVersion, crc);
            }
            else
            {
              www = WWW.LoadFromCacheOrDownload(path, -1);
            }
          }

          {
            // downloadByteLength and beginTime track when progress was last seen, using real time
            // so that time scale has no effect. Example with TimeOutSeconds 10: new bytes arriving
            // at 3 s and at 8 s reset the clock each time, so the loop gives up only after no new
            // bytes arrive for more than 10 seconds, that is, past 18 s.
            int downloadByteLength = 0;
            float beginTime = Time.realtimeSinceStartup;
            bool timeOuted = false;
            while (!www.isDone)
            {
              if (www.bytesDownloaded > downloadByteLength)
              {
                downloadByteLength = www.bytesDownloaded;
                beginTime = Time.realtimeSinceStartup;
              }
              else if (Time.realtimeSinceStartup - beginTime > TimeOutSeconds)
              {
                timeOuted = true;
                break;
              }
              yield return null;
            }

            // Only a finished, error-free request is registered. A timeout or an error is logged
            // and leaves no entry, so a later lookup of this name returns null and the next load
            // call tries again.
            if (!timeOuted && string.IsNullOrEmpty(www.error))
            {
              AssetBundleResources.AddAssetBundleResource(assetBundleName, path, www.assetBundle);
            }
            else if (timeOuted)
            {
              Debug.LogError("WWW Timeout.");
            }
            else
            {
              Debug.LogError("WWW Error : " + www.error);
            }

            // isDoneがfalseのまま一定時間動かない場合は、wwwを破棄しないままnullを代入すると固まる。
            if (!timeOuted)
            {
              www.Dispose();
            }
          }
        }
        else if (AssetBundleStorage.StoreType == AssetBundleStorage.StoreTypes.File)
        {
          // File storage: the bundle is read asynchronously from the local path and registered
          // even if the result is null, in which case the next lookup removes the entry.
          AssetBundleCreateRequest req = AssetBundle.LoadFromFileAsync(path);
          while (!req.isDone) { yield return null; }
          AssetBundleResources.AddAssetBundleResource(assetBundleName, path, req.assetBundle);
        }
        else if (AssetBundleStorage.StoreType == AssetBundleStorage.StoreTypes.Memory)
        {
          // Memory storage: the bundle comes synchronously from the storage class, keyed by name
          // rather than by path; path is kept only as the entry's recorded location.
          var assetBundle = AssetBundleStorage.LoadFromStorage(assetBundleName);
          AssetBundleResources.AddAssetBundleResource(assetBundleName, path, assetBundle);
        }
      }
      yield return null;
    }

    private static bool IsUrlOfUrlString(string value)
    {
      return value.StartsWith("http://") || value.StartsWith("https://");
    }

    /// <summary>
    /// 指定したアセットバンドルのアンロード処理を行います。
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <param name="unloadAllLoadedObject">ロードした全てのアセットをアンロードするかどうか</param>
    public void UnloadByAssetBundleName(string assetBundleName, bool unloadAllLoadedObject = false)
    {
      Unload(assetBundleName, unloadAllLoadedObject);
    }
    /// <summary>
    /// 指定したアセットバンドルのアンロード処理を行います。
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <param name="unloadAllLoadedObject">ロードした全てのアセットをアンロードするかどうか</param>
    public void Unload(string assetBundleName, bool unloadAllLoadedObject = false)
    {
      AssetBundleResources.Unload(assetBundleName, unloadAllLoadedObject);
    }

    /// <summary>
    /// 使われていないアセットバンドルのアンロード処理を行います。
    /// </summary>
    /// <param name="unloadAllLoadedObject">ロードした全てのアセットをアンロードするかどうか</param>
    public void UnloadUnused(bool unloadAllLoadedObject = false)
    {
      AssetBundleResources.UnloadUnused(unloadAllLoadedObject);
    }

    /// <summary>
    /// 全てのアセットバンドルのアンロード処理を行います。
    /// </summary>
    /// <param name="unloadAllLoadedObject">ロードした全てのアセットをアンロードするかどうか</param>
    public void UnloadAll(bool unloadAllLoadedObject = false)
    {
      AssetBundleResources.UnloadAll(unloadAllLoadedObject);
    }

    /// <summary>
    /// 読み込まれている全てのアセットバンドルを取得します。
    /// </summary>
    /// <returns>読み込まれているアセットバンドルの一覧</returns>
    public List<AssetBundleResource> GetAllLoadedAssetBundleResource()
    {
      return AssetBundleResources.GetAllLoadedAssetBundleResource();
    }

    /// <summary>
    /// 読み込んだアセットバンドルを取得します。
    /// </summary>
    /// <param name="assetbundleName">アセットバンドル名</param>
    /// <returns>読み込んだアセットバンドル</returns>
    public AssetBundleResource GetLoadedAssetBundleResourceByName(string assetbundleName)
    {
      return AssetBundleResources.GetLoadedAssetBundleResource(assetbundleName);
    }
  }
}

/*
 * Keeps the static registry of loaded bundles that all loaders share. Entries are found by exact
 * name, and the first match wins. Lookups drop entries whose bundle has become null, which in
 * Unity also covers bundles that have already been unloaded. Unload removes one bundle and then
 * follows the dependency links recorded in ChildAssetBundlePaths, unloading any dependency left
 * with no dependents. UnloadUnused relies on each entry's user tracking, while UnloadAll and
 * Dispose empty the whole list.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenmeTra.ResourceLoader.Resource
{
  /// <summary>
  /// アセットバンドルの一覧
  /// </summary>
  public static class AssetBundleResources
  {
    private static readonly List<AssetBundleResource> assetBundleResources = new List<AssetBundleResource>();

    /// <summary>
    /// 指定したアセットバンドルがロード済みかどうかを返す。
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <returns>ロード済みならtrue,それ以外はfalse</returns>
    public static bool IsLoaded(string assetBundleName)
    {
      // Counts only entries whose bundle is still non-null, but unlike the lookup below it leaves
      // stale entries in place.
      var assetBundleResource = assetBundleResources.FirstOrDefault(inf => inf.AssetBundleName == assetBundleName);
      return assetBundleResource != null && assetBundleResource.AssetBundle != null;
    }

    /// <summary>
    /// 指定したアセットバンドルをロード済みリストから取得する。
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <returns>ロード済みリストにあればアセットバンドル</returns>
    public static AssetBundleResource GetLoadedAssetBundleResource(string assetBundleName)
    {
      var assetBundleResource = assetBundleResources.FirstOrDefault(inf => inf.AssetBundleName == assetBundleName);
      // Unity overloads == so that a destroyed bundle compares equal to null. Such an entry is
      // removed here, so this lookup can shrink the registry.
      if (assetBundleResource != null && assetBundleResource.AssetBundle == null)
      {
        assetBundleResources.Remove(assetBundleResource);
        assetBundleResource = null;
      }
      return assetBundleResource;
    }

    /// <summary>
    /// ロード済みリストにアセットバンドルを登録する。
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <param name="path">アセットバンドルパス</param>
    /// <param name="assetBundle">アセットバンドル</param>
    public static AssetBundleResource AddAssetBundleResource(string assetBundleName, string path, UnityEngine.AssetBundle assetBundle)
    {
      // No duplicate check is made here; the loader avoids duplicates by looking the name up
      // before loading.
      var assetBundleResourceInfo = new AssetBundleResource(assetBundleName, path, assetBundle);
      assetBundleResources.Add(assetBundleResourceInfo);
      return assetBundleResourceInfo;
    }

    /// <summary>
    /// 指定したアセットバンドルのアンロード処理
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    public static void Unload(string assetBundleName, bool unloadAllLoadedObject = false)
    {
      AssetBundleResource assetBundleResource = GetLoadedAssetBundleResource(assetBundleName);
      // Only a ready entry is removed and unloaded. An entry that is not ready stays registered,
      // although the dependency walk below still runs.
      if (assetBundleResource != null && assetBundleResource.IsReady)
      {
        assetBundleResources.Remove(assetBundleResource);
        assetBundleResource.AssetBundle.Unload(unloadAllLoadedObject);
      }

      // 他に依存されているアセットバンドルに、アンロードに指定されたアセットバンドル名を削除する。
      // A copy is walked, since the recursive Unload changes the list.
      assetBundleResources.ToList().ForEach(bundleResource =>
      {
        // Example: A depends on B, so B's list holds A. Unloading A removes A from B's list, and
        // if that leaves the list empty, B is unloaded in turn; the same step can cascade further
        // to B's own dependencies.
        if (bundleResource.ChildAssetBundlePaths.Contains(assetBundleName))
        {
          bundleResource.ChildAssetBundlePaths.Remove(assetBundleName);

          // ほかに依存してるAssetBundleがなくなった場合はアンロードする
          if (bundleResource.ChildAssetBundlePaths.Count <= 0)
          {
            Unload(bundleResource.AssetBundleName, unloadAllLoadedObject);
          }
        }
      });
      // Removes ready entries whose bundles have become null, including any that were unloaded by
      // other paths.
      CleanUpAssetBundleResources();
    }

    /// <summary>
    /// 使われていないアセットバンドルのアンロード処理を行います。
    /// </summary>
    /// <param name="unloadAllLoadedObject">ロードした全てのアセットをアンロードするかどうか</param>
    public static void UnloadUnused(bool unloadAllLoadedObject = false)
    {
      assetBundleResources.ForEach(bundleResource =>
      {
        // Ready bundles with no non-null users are unloaded. Their entries stay in the list until
        // the cleanup below finds their bundles null.
        if (bundleResource.IsReady && !bundleResource.NowUsing() && bundleResource.AssetBundle != null)
        {
          bundleResource.AssetBundle.Unload(unloadAllLoadedObject);
        }
      });
      CleanUpAssetBundleResources();
    }

    /// <summary>
    /// 全てのアセットバンドルのアンロード処理を行います。
    /// </summary>
    /// <param name="unloadAllLoadedObject">ロードした全てのアセットをアンロードするかどうか</param>
    public static void UnloadAll(bool unloadAllLoadedObject = false)
    {
      assetBundleResources.ForEach(bundleResource =>
      {
        if (bundleResource != null)
        {
          if (bundleResource.IsReady && bundleResource.AssetBundle != null)
          {
            bundleResource.AssetBundle.Unload(unloadAllLoadedObject);
          }
        }
      });

      // Every entry is dropped, even though only ready bundles were unloaded above.
      assetBundleResources.Clear();
    }

    private static void CleanUpAssetBundleResources()
    {
      // Walks backwards so that RemoveAt does not shift entries that have not yet been visited.
      for (int i = assetBundleResources.Count - 1; i >= 0; i--)
      {
        AssetBundleResource bundleResource = assetBundleResources[i];
        if (bundleResource.IsReady)
        {
          if (bundleResource.AssetBundle == null)
          {
            assetBundleResources.RemoveAt(i);
          }
        }
      }
    }

    public static void Dispose()
    {
      assetBundleResources.ForEach(bundleResource =>
      {
        if (bundleResource != null && bundleResource.AssetBundle != null)
        {
          // Unlike UnloadAll, this unloads every non-null bundle regardless of IsReady, and always
          // unloads the assets loaded from it as well.
          bundleResource.AssetBundle.Unload(true);
        }
      });

      assetBundleResources.Clear();
    }

    /// <summary>
    ///読み込まれている全てのアセットバンドルを取得します。
    /// </summary>
    /// <returns>読み込まれているアセットバンドルの一覧</returns>
    public static List<AssetBundleResource> GetAllLoadedAssetBundleResource()
    {
      // Returns the registry list itself, so the caller sees later changes, and any edits the
      // caller makes change the registry.
      return assetBundleResources;
    }
  }
}

/*
 * Wraps one loaded AssetBundle together with its name and source path, loads assets from it, and
 * tracks which objects use which of its assets. Users are kept per asset name, folded to
 * lowercase, so names that differ only in case share one list. NowUsing reports whether any
 * non-null user remains, which the registry's UnloadUnused checks. The loader fills
 * ChildAssetBundlePaths with the names of bundles that depend on this one.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RenmeTra.ResourceLoader.Resource
{
  /// <summary>
  /// ロードしたアセットバンドル情報
  /// </summary>
  public class AssetBundleResource : IResource
  {
    public readonly List<string> ChildAssetBundlePaths = new List<string>();

    private readonly Dictionary<string, List<object>> users = new Dictionary<string, List<object>>();

    public AssetBundleResource(string assetBundleName, string assetBundleFilePathOrUrl, AssetBundle assetBundle)
    {
      AssetBundleName = assetBundleName;
      AssetBundleFilePathOrUrl = assetBundleFilePathOrUrl;
      AssetBundle = assetBundle;
      // Entries start as not ready. The registry's Unload, UnloadUnused and cleanup act only on
      // entries whose IsReady has been set to true.
      IsReady = false;
    }

    /// <summary>
    /// 読み込みが完了しているかどうか
    /// </summary>
    public bool IsReady { get; set; }

    /// <summary>
    /// アセットバンドルの名前
    /// </summary>
    public string AssetBundleName { get; private set; }

    /// <summary>
    /// アセットバンドルの固有パス
    /// </summary>
    public string AssetBundleFilePathOrUrl { get; private set; }

    /// <summary>
    /// 実際にロードしたアセットバンドル
    /// </summary>
    public AssetBundle AssetBundle { get; private set; }

    /// <summary>
    /// 指定したアセットを同期でロードする。
    /// </summary>
    /// <typeparam name="T">アセットはUnityEngine.Objectを継承している必要がある</typeparam>
    /// <param name="assetName">アセット名</param>
    /// <returns>ロードされたアセットの実態(Assetbundleがロードされていない場合やアセットのロードに失敗した場合はnullを返す)</returns>
    public T Load<T>(string assetName) where T : UnityEngine.Object
    {
      // Both load paths return null when no bundle is held, instead of throwing.
      return AssetBundle != null ? AssetBundle.LoadAsset<T>(assetName) : null;
    }

    /// <summary>
    /// 指定したアセットを非同期でロードする。
    /// </summary>
    /// <typeparam name="T">アセットはUnityEngine.Objectを継承している必要がある</typeparam>
    /// <param name="assetName">アセット名</param>
    /// <returns>引数に指定したアセットが未ロードの場合はAssetBundleRequestを返す</returns>
    public AsyncOperation LoadAsync<T>(string assetName) where T : UnityEngine.Object
    {
      return LoadAsync(assetName, typeof(T));
    }

    /// <summary>
    /// 指定したアセットを非同期でロードする。
    /// </summary>
    /// <param name="assetName">アセット名</param>
    /// <param name="assetType">アセットtype</param>
    /// <returns>引数に指定したアセットが未ロードの場合はAssetBundleRequestを返す</returns>
    public AsyncOperation LoadAsync(string assetName, Type assetType)
    {
      if (AssetBundle == null)
      {
        return null;
      }
      // A request for Sprite[] loads the named asset together with its Sprite sub-assets; every
      // other type loads just the single asset.
      return assetType == typeof(Sprite[]) ? AssetBundle.LoadAssetWithSubAssetsAsync<Sprite>(assetName) : AssetBundle.LoadAssetAsync(assetName, assetType);
    }

    /// <summary>
    /// ロードしたアセットバンドルの使用者を指定する。
    /// </summary>
    /// <param name="user">使用者のインスタンス</param>
    public void AddUser(object user, string assetName)
    {
      // A user is added only once per asset name, so repeated calls with the same object change
      // nothing.
      if (!GetResourceUsers(assetName).Contains(user))
      {
        GetResourceUsers(assetName).Add(user);
      }
    }

    /// <summary>
    /// 使用者を削除する。
    /// </summary>
    /// <param name="user">使用者のインスタンス</param>
    public void RemoveUser(object user, string assetName)
    {
      if (GetResourceUsers(assetName).Contains(user))
      {
        GetResourceUsers(assetName).Remove(user);
      }
      // The key is dropped once its list is empty. Because GetResourceUsers creates a list for an
      // unseen name, removing a user from an unknown name also ends with no key left.
      if (GetResourceUsers(assetName).Count <= 0)
      {
        users.Remove(assetName.ToLower());
      }
    }

    public void RemoveUser(object user)
    {
      // Keys are copied first because each RemoveUser call may delete a key from the dictionary
      // being walked.
      List<string> assetNames = new List<string>(users.Select(kvs => kvs.Key).ToList());
      assetNames.ForEach(assetName => RemoveUser(user, assetName));
    }

    private List<object> GetResourceUsers(string assetName)
    {
      // Creates the list on first access, so callers always get a non-null list. Keys are
      // lowercase; for example, "Hero" and "HERO" both map to "hero".
      if (!users.ContainsKey(assetName.ToLower()))
      {
        users.Add(assetName.ToLower(), new List<object>());
      }
      return users[assetName.ToLower()];
    }

    /// <summary>
    /// 全ての使用者を削除する。
    /// </summary>
    public void RemoveAllUser()
    {
      users.Clear();
    }

    /// <summary>
    /// 指定したアセットバンドルが使用されているかどうかを取得する
    /// </summary>
    /// <returns>使用されていればtrue</returns>
    public bool NowUsing()
    {
      if (users.Count <= 0)
      {
        return false;
      }
      // Null entries in a list do not count as users.
      return users.SelectMany(keyValuePair => keyValuePair.Value).Any(user => user != null);
    }
  }
}

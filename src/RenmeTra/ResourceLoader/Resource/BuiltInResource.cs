using UnityEngine;
using System;


namespace RenmeTra.ResourceLoader.Resource
{
  /// <summary>
  /// ビルトインリソースのロードの実装を行います。
  /// </summary>
  public class BuiltInResource : IResource
  {
    /// <summary>
    /// No state; each call goes straight to Unity's Resources.
    /// </summary>
    public BuiltInResource()
    {
    }

    /// <summary>
    /// 指定したアセットを同期でロードする。
    /// </summary>
    /// <typeparam name="T">アセットはUnityEngine.Objectを継承している必要がある</typeparam>
    /// <param name="resourcePath">アセットのパス</param>
    /// <returns>ロードされたアセットの実態(ロードに失敗した場合はnullを返す)</returns>
    public T Load<T>(string resourcePath) where T : UnityEngine.Object
    {
      // Paths are relative to a Resources folder and have no file extension.
      return Resources.Load<T>(resourcePath);
    }

    /// <summary>
    /// 指定したアセットを同期でロードする。
    /// </summary>
    /// <param name="resourcePath">アセットのパス</param>
    /// <param name="resourceType">アセットのタイプ</param>
    /// <returns>ロードされたアセットの実態(ロードに失敗した場合はnullを返す)</returns>
    public UnityEngine.Object Load(string resourcePath, Type resourceType)
    {
      return Resources.Load(resourcePath, resourceType);
    }

    /// <summary>
    /// 指定したアセットを非同期でロードする。
    /// </summary>
    /// <typeparam name="T">アセットはUnityEngine.Objectを継承している必要がある</typeparam>
    /// <param name="resourcePath">アセットのパス</param>
    /// <returns>ResourceRequestを返す</returns>
    public AsyncOperation LoadAsync<T>(string resourcePath) where T : UnityEngine.Object
    {
      return LoadAsync(resourcePath, typeof(T));
    }

    /// <summary>
    /// 指定したアセットを非同期でロードする。
    /// </summary>
    /// <param name="assetName">アセット名</param>
    /// <param name="assetType">アセットtype</param>
    /// <returns>ResourceRequestを返す</returns>
    public AsyncOperation LoadAsync(string assetName, Type assetType)
    {
      // The returned request reports completion through isDone and the asset through its asset
      // property.
      return Resources.LoadAsync(assetName, assetType);
    }

    /// <summary>
    /// 指定したタイプで取得します。
    /// </summary>
    /// <param name="assetName">アセットのパス</param>
    /// <param name="assetType">アセットのタイプ</param>
    /// <returns>ロードされたアセットの一覧</returns>
    public UnityEngine.Object[] LoadAll(string assetName, Type assetType)
    {
      // Loads every object of the type under the path; an empty array if none.
      return Resources.LoadAll(assetName, assetType);
    }
  }
}

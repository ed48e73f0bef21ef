namespace RenmeTra.ResourceLoader
{
  /// <summary>
  /// アセットバンドルのダウンロード先URL取得の規約を規定するクラス
  /// </summary>
  public class AssetBundleUrl
  {
    /// <summary>
    ///  アセットバンドル名からurlを設定する。
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <param name="assetbundleVersion">アセットバンドルバージョン</param>
    /// <returns>アセットバンドルのダウンロード先URL</returns>
    public virtual string GetAssetBundleUrlByName(string assetBundleName, long assetbundleVersion)
    {
      // Default gives an empty URL; subclasses supply real addresses.
      return string.Empty;
    }
  }
}

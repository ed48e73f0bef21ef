/*
 * Holds per-bundle version records, serialized as a Unity asset, and answers lookups of version,
 * size, hash and CRC by exact bundle name. Each lookup takes the first record whose name matches
 * and falls back to a neutral value when none does. Import replaces all records with copies taken
 * from another instance.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RenmeTra.ResourceLoader
{
  /// <summary>
  /// アセットバンドルのバージョン情報
  /// </summary>
  public class AssetBundleVersions : ScriptableObject
  {
    public static string Name = "assetbundleversions";

    [SerializeField] private List<Version> versions = new List<Version>();

    /// <summary>
    /// アセットバンドル名から、アセットバンドルのバージョンを取得する
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <returns>アセットバンドルのバージョン</returns>
    public int GetAssetbundleVersion(string assetBundleName)
    {
      // Name matching is exact and case-sensitive, and when several records share a name the first
      // one wins. A missing name returns -1.
      var v = versions.FirstOrDefault(version => version.AssetbundleName == assetBundleName);
      return v != null ? v.AssetBundleVersion : -1;
    }

    /// <summary>
    /// アセットバンドル名からアセットバンドルのファイルサイズを取得する
    /// </summary>
    /// <param name="assetBundleName">アセットバンドル名</param>
    /// <returns>アセットバンドルのファイルサイズ</returns>
    public ulong GetAssetbundleFileSize(string assetBundleName)
    {
      var v = versions.FirstOrDefault(version => version.AssetbundleName == assetBundleName);
      if (v != null)
      {
        return v.Bytes;
      }
      // Returns 0 for an unknown name, so a caller cannot tell that case apart from a recorded
      // size of 0.
      return 0;
    }

    public string GetAssetbundlehash(string assetBundleName)
    {
      var v = versions.FirstOrDefault(version => version.AssetbundleName == assetBundleName);
      if (v != null)
      {
        return v.AssetBundleHash;
      }
      // An unknown name gives an empty string rather than null.
      return string.Empty;
    }

    public uint GetAssetbundleCrc(string assetBundleName)
    {
      var v = versions.FirstOrDefault(version => version.AssetbundleName == assetBundleName);
      if (v != null)
      {
        return v.AssetBundleCrc;
      }
      // An unknown name gives 0, which the loader reads as "no CRC" and turns into -1 for its URL
      // provider.
      return 0;
    }

    public void Import(AssetBundleVersions fromVersions)
    {
      // A fresh list is built and filled with clones, so the previous records are discarded and
      // later edits to the source records do not reach this instance.
      versions = new List<Version>();
      foreach (var version in fromVersions.versions)
      {
        versions.Add(version.Clone());
      }
    }

    public override string ToString()
    {
      var builder = new System.Text.StringBuilder();
      builder.Append("_/_/_/_/_/_/_/_/_/ Asset bundle Versions _/_/_/_/_/_/_/_/_/\n");
      // Writes one line per record: name, version, size in bytes, hash and CRC.
      versions.ForEach(version => builder.Append(string.Format("{0} Version [{1}] {2}Byte : [{3}] CRC:[{4}]\n", version.AssetbundleName, version.AssetBundleVersion, version.Bytes, version.AssetBundleHash, version.AssetBundleCrc)));
      return builder.ToString();
    }

    [Serializable]
    public class Version
    {
      [SerializeField] public string AssetbundleName;
      [SerializeField] public string AssetBundleHash;
      [SerializeField] public uint AssetBundleCrc;
      [SerializeField] public int AssetBundleVersion;
      [SerializeField] public ulong Bytes;

      public Version Clone()
      {
        return new Version
        {
          AssetbundleName = AssetbundleName,
          AssetBundleHash = AssetBundleHash,
          AssetBundleCrc = AssetBundleCrc,
          AssetBundleVersion = AssetBundleVersion,
          Bytes = Bytes
        };
      }
    }
  }
}

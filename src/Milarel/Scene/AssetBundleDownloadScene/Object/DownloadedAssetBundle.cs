/*
 * Keeps a list of per-asset-bundle download records and saves it as JSON under one fixed key
 * through LocalStorage. Callers load the whole list with LoadFromLocalStorage and change it with
 * AddOrUpdate and Remove. They must call WriteToLocalStorage for any change to be stored. Entries
 * are matched by exact file name, and each lookup returns only the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Milarel.Util;
using UnityEngine;
using UnityEngine.Networking;


namespace Milarel.Scene.AssetBundleDownloadScene.Object
{
    [Serializable]
    public class DownloadedAssetBundle
    {
        /// <summary>
        /// One prefs key holds the whole list, so each load reads the full JSON document and each
        /// write replaces it.
        /// </summary>
        private const string LocalStorageKey = "Milarel.Scene.AssetBundleDownloadScene.Object.DownloadedAssetBundle";

        /// <summary>
        /// JsonUtility writes the public fields, so the JSON keys are the field names abfn, u, h, v
        /// and b. The properties below only wrap those fields, so renaming a field changes the
        /// stored format.
        /// </summary>
        [Serializable]
        public class DownloadInfo
        {
            public string abfn;
            public string u;
            public string h;
            public int v;
            public ulong b;
            
            public string AssetBundleFileName
            {
                get { return this.abfn; }
                set { this.abfn = value; }
            }

            public string Url
            {
                get { return this.u; }
                set { this.u = value; }
            }

            public string Hash
            {
                get { return this.h; }
                set { this.h = value;}
            }

            public int Version
            {
                get { return this.v; }
                set { this.v = value; }
            }

            public ulong Bytes
            {
                get { return this.b; }
                set { this.b = value;}
            }

            /// <summary>
            /// JsonUtility does not serialize an auto-property, so this flag is not written and
            /// reads back false after loading.
            /// </summary>
            public bool ForcibilityDownload { get; set; } // パラメータから受け取った強制ダウンロードフラグが入る
        }

        public List<DownloadInfo> AssetbundleInfos = new List<DownloadInfo>();

        /// <summary>
        /// For an existing entry, a version of 0 or more replaces version, bytes and hash but keeps
        /// the stored URL, while a negative version changes nothing, bytes included. A missing
        /// entry is added, with a negative version stored as 0. Example: ("x", url, h, -1, 10) on
        /// an empty list adds x with Version 0 and Bytes 10, and repeating the call changes
        /// nothing.
        /// </summary>
        public void AddOrUpdate(string assetBundleName, string url, string hash, int version, ulong bytes)
        {
            var targetInfo = AssetbundleInfos.FirstOrDefault(info => info.AssetBundleFileName == assetBundleName);
            if (targetInfo != null)
            {
                if (version >= 0)
                {
                    targetInfo.Version = version;
                    targetInfo.Bytes = bytes;
                    targetInfo.Hash = hash;
                }
            }
            else
            {
                var newInfo = new DownloadInfo()
                {
                    AssetBundleFileName = assetBundleName,
                    Url = url,
                    Version = version >= 0 ? version : 0,
                    Hash = hash,
                    Bytes = bytes
                };
                
                AssetbundleInfos.Add(newInfo);
            }
        }

        /// <summary>
        /// Removes only the first entry with this name; a name that is not found is ignored.
        /// </summary>
        public void Remove(string assetBundleName)
        {
            var targetInfo = AssetbundleInfos.FirstOrDefault(info => info.AssetBundleFileName == assetBundleName);
            if (targetInfo != null)
            {
                AssetbundleInfos.Remove(targetInfo);
            }
        }

        public DownloadInfo FindDownloadInfo(string assetBundleFileName)
        {
            return AssetbundleInfos.FirstOrDefault(info => info.AssetBundleFileName == assetBundleFileName);
        }
        
        /// <summary>
        /// A null or empty stored string gives a new empty list instead of being parsed.
        /// </summary>
        public static DownloadedAssetBundle LoadFromLocalStorage()
        {
            var json = LocalStorage.ReadFromPrefs(LocalStorageKey);

            return string.IsNullOrEmpty(json) ? new DownloadedAssetBundle() : JsonUtility.FromJson<DownloadedAssetBundle>(json);
        }

        public void WriteToLocalStorage()
        {
            var json = JsonUtility.ToJson(this);

            LocalStorage.WriteToPrefs(LocalStorageKey, json);
        }
        
        public void Dispose()
        {
            AssetbundleInfos.Clear();
        }
    }
}

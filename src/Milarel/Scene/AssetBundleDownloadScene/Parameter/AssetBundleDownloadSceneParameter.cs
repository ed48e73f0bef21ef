/*
 * Collects the asset bundle names a download scene should fetch. Each name becomes a DownloadInfo
 * with no URL, version -1 and a forced download flag. Names can be added one at a time, skipping
 * any already present, or in bulk from another parameter.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Milarel.Scene.AssetBundleDownloadScene.Object;


namespace Milarel.Scene.AssetBundleDownloadScene.Parameter
{
    public class AssetBundleDownloadSceneParameter
    {
        private readonly List<DownloadedAssetBundle.DownloadInfo> downloadTargets = new List<DownloadedAssetBundle.DownloadInfo>(); 
        
        /// <summary>
        /// Each read wraps the live list again, so later additions show through it, and callers
        /// cannot add through the wrapper.
        /// </summary>
        public ReadOnlyCollection<DownloadedAssetBundle.DownloadInfo> DownloadTargets => new ReadOnlyCollection<DownloadedAssetBundle.DownloadInfo>(this.downloadTargets);
        
        public void AddAssetBundleName(string assetBundleName, bool forciblyDownload = false)
        {
            if (ContaintsByAssetbundleName(assetBundleName))
            {
                return;
            }

            var newInfo = new DownloadedAssetBundle.DownloadInfo()
            {
                AssetBundleFileName = assetBundleName,
                Url = null,
                Version = -1,
                ForcibilityDownload = forciblyDownload
            };
            
            this.downloadTargets.Add(newInfo);
        }

        public bool ContaintsByAssetbundleName(string assetbundleName)
        {
            return this.downloadTargets.Any(info => info.AssetBundleFileName == assetbundleName);
        }

        /// <summary>
        /// Appends the other parameter's own DownloadInfo objects in order, without the name check
        /// that AddAssetBundleName does, so a name found in both lists appears twice.
        /// </summary>
        public void Marge(AssetBundleDownloadSceneParameter sceneParameter)
        {
            foreach (var newInfo in sceneParameter.downloadTargets)
            {
                this.downloadTargets.Add(newInfo);
            }
        }
    }
}

/*
 * Lazily creates one shared loader that opens the localization asset bundle once, then looks up
 * the text data for each language first in that bundle and then under Resources. Dispose only
 * drops the shared instance, so the next GetInstance builds a new loader and opens the bundle
 * again.
 */
using RenmeTra.ResourceLoader.Storage;
using UnityEngine;

namespace RenmeTra.Data.Localize
{
    /// <summary>
    /// ローカライズファイルのロードを行います
    /// </summary>
    public class LocalizeFileLoader
    {
        private static LocalizeFileLoader instance = null;

        /// <summary>
        /// ローカライズファイルの名前
        /// </summary>
        public static string LocalizeDataAssetbundleFileName = "localize";

        // AssetBundle
        private readonly AssetBundle masterDataAssetBundle;

        private LocalizeFileLoader(string assetBundleFileName)
        {
            this.masterDataAssetBundle = AssetBundleStorage.LoadFromStorage(assetBundleFileName);
        }

        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        /// <returns></returns>
        public static LocalizeFileLoader GetInstance()
        {
            return instance ?? (instance = new LocalizeFileLoader(LocalizeDataAssetbundleFileName));
        }

        /// <summary>
        /// ローカライズデータを取得する
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public LocalizeTextData GetLocalizeData(SystemLanguage language)
        {
            LocalizeTextData localizeData = null;
            if (this.masterDataAssetBundle != null)
            {
                // The asset name is the enum name, e.g. SystemLanguage.English looks for an asset
                // named English.
                localizeData = this.masterDataAssetBundle.LoadAsset<LocalizeTextData>(language.ToString());
            }

            if (localizeData == null)
            {
                // Fallback when the bundle is absent or lacks the asset: Resources path Localize/
                // plus the language name; the result is null if that is missing too.
                localizeData = Resources.Load<LocalizeTextData>("Localize/" + language);
            }

            return localizeData;
        }

        /// <summary>
        /// 解放して、次回以降インスタンスを生成する
        /// </summary>
        public static void Dispose() {
            instance = null;
        }
    }
}

/*
 * Lazily created singleton that opens the master data asset bundle from storage once and then
 * loads table assets by their class name. GetMasterData looks in the bundle first and falls back
 * to Resources under LocalMasterData/. Dispose clears the singleton, so the next GetInstance
 * builds a new loader and opens the bundle again.
 */
using RenmeTra.ResourceLoader.Storage;
using UnityEngine;

namespace Milarel.LocalMasterData
{
    /// <summary>
    /// マスターデータをロードするクラス
    /// </summary>
    public class MasterDataLoader
    {
        private static MasterDataLoader instance;

        /// <summary>
        /// Public and writable; a new value only takes effect when GetInstance next creates a
        /// loader, i.e. after Dispose or before first use.
        /// </summary>
        public static string MasterDataAssetbundleFileName = "localmasterdata";

        private readonly AssetBundle masterDataAssetBundle;

        private MasterDataLoader(string assetBundleFileName)
        {
            masterDataAssetBundle = AssetBundleStorage.LoadFromStorage(assetBundleFileName);
        }

        public static MasterDataLoader GetInstance()
        {
            return instance ?? (instance = new MasterDataLoader(MasterDataAssetbundleFileName));
        }

        /// <summary>
        /// 対象のテーブル(MasterData)を取得する
        /// </summary>
        /// <returns></returns>
        public T GetMasterData<T>() where T : MasterDataTable
        {
            T table = null;
            if (masterDataAssetBundle != null)
            {
                // The asset name equals the class name; e.g. HelpTable loads the asset named
                // HelpTable.
                table = masterDataAssetBundle.LoadAsset<T>(typeof(T).Name);
            }

            if (table == null)
            {
                // Reached when no bundle was opened or the bundle lacks the asset; the result may
                // still be null if Resources has none.
                table = Resources.Load<T>("LocalMasterData/" + typeof(T).Name);
            }

            return table;
        }

        public static void Dispose()
        {
            instance = null;
        }
    }
}

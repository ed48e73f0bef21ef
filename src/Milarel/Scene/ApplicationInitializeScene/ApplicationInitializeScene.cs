/*
 * Runs the startup chain of states. The session and account states raise Next at once.
 * DownloadInitialResourceState shows the loading UI and starts the asset bundle download child
 * scene for three bundles: the manifest bundle, the versions bundle and the master data bundle.
 * When the child scene reports back, it reads the manifest and the versions from storage and
 * registers both with the asset bundle file loader. NextSceneState then starts the title scene.
 */
using RenmeTra.ResourceLoader;
using RenmeTra.ResourceLoader.Storage;
using RenmeTra.SceneFsm;
using Milarel.Exceptions;
using Milarel.LocalMasterData;
using Milarel.Network;
using Milarel.Scene.AssetBundleDownloadScene.Parameter;
using Milarel.Scene.Common.State;
using Milarel.UI.Common.Dialog;
using UnityEngine;
using Milarel.Common;
namespace Milarel.Scene.ApplicationInitializeScene
{
    public class ApplicationInitializeScene : MilarelSceneBase
    {
		// Assetbundle名固定
	    private const string AssetbundleManifestName = "WebGL";

        /// <summary>
        /// Does no work of its own: it raises Next with no parameter as soon as it is entered.
        /// </summary>
        public class AcceptSessionIdState : MilarelSceneStateBase
        {
            private ApplicationInitializeScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<ApplicationInitializeScene>();

				// 実装しない.

				this.scene.SendEvent("Next", null);
            }

            public override void OnExitState()
            {

            }
        }

        /// <summary>
        /// Like AcceptSessionIdState, it raises Next on entry without making any request.
        /// </summary>
        public class GetAccountApiState : HandleErrorOnApiRequestStateBase
        {
            private ApplicationInitializeScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<ApplicationInitializeScene>();

				// 実装しない.

				this.scene.SendEvent("Next", null);
            }

            public override void OnExitState()
            {

            }

		}

        public class DownloadInitialResourceState : MilarelSceneStateBase
        {
            private ApplicationInitializeScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<ApplicationInitializeScene>();

                // ダウンロード時はローディングUIを表示する
                scene.ShowLoadingUI();

                // 指定したダウンロードしてください.
                var param = new AssetBundleDownloadSceneParameter();

                // 初期化に必要なAssetBundle.
                param.AddAssetBundleName(ApplicationInitializeScene.AssetbundleManifestName, true);

                // The download scene reads version, size and hash from the loader's
                // AssetBundleVersions, and skips that lookup while it is null. So bundles fetched
                // here are compared using the data they already hold, because the versions are
                // only registered after this download finishes.
                param.AddAssetBundleName(AssetBundleVersions.Name, true);

                // マスターデータベース(必要に応じて)
                param.AddAssetBundleName(MasterDataLoader.MasterDataAssetbundleFileName, true);
                // OnCompleteDownload is passed as the completion callback, so the bundles are read
                // from storage only after the child scene has finished writing them.
                scene.StartChildScene(AssetBundleDownloadScene.AssetBundleDownloadScene.ScenePrefabPath, param, this.OnCompleteDownload);
            }

            /// <summary>
            /// Loads the manifest and versions bundles from storage, hands their first asset to the
            /// loader, and unloads each bundle before raising Next.
            /// </summary>
            private void OnCompleteDownload(object returnFromIndependentScene)
            {
			    // ダウンロードしたアセットバンドルをセットアップする

                #region Assetbundle初期化

                // この実装では常に最新のAssetBundleをダウンロードするため、初期化時にダウンロードしたAssetBundleVersionsのデータをロードして、
                // 各AssetBundleのアセットと依存関係を解決するベースの情報を構築しています.

                // AssetbundleManifestをストレージから読む
                var mainfestAssetbundle = AssetBundleStorage.LoadFromStorage(AssetbundleManifestName);

                // ロードする
                var mainfest = mainfestAssetbundle.LoadAllAssets<AssetBundleManifest>();

                // アセットバンドル管理者にAssetBundlemMnifestを登録する.
                if (mainfest.Length > 0)
                {
                    // Only the first manifest in the bundle is used. An empty array or a null
                    // entry leaves the loader without a manifest, and no error is raised.
                    var m = mainfest[0];
                    if (m != null)
                    {
                        ((MilarelGameFacilitator)scene.Facilitator).GetAssetBundleFileLoader().AcceptAssetBundleManifest(m);
                    }
                }
                // Unload(false) frees the bundle itself but keeps the assets already loaded from
                // it, so the manifest handed to the loader stays usable.
                mainfestAssetbundle.Unload(false);

                // AssetbundleVersionをストレージから読む.
                var version = AssetBundleStorage.LoadFromStorage(AssetBundleVersions.Name);
                var assetBundleVersion = version.LoadAllAssets<AssetBundleVersions>();
                if (assetBundleVersion.Length > 0)
                {
                    // As with the manifest, only the first versions asset is registered, and a
                    // missing one is passed over silently.
                    var v = assetBundleVersion[0];
                    if (v != null)
                    {
                        ((MilarelGameFacilitator)scene.Facilitator).GetAssetBundleFileLoader().AcceptAssetBundleVersions(v);
                    }
                }
                // Released with false for the same reason as the manifest bundle: the registered
                // versions object must survive the unload.
                version.Unload(false);

                #endregion Assetbundle初期化

                // 次へ
                this.scene.SendEvent("Next", null);
            }

            public override void OnExitState()
            {

            }
		}

        public class NextSceneState : MilarelSceneStateBase
        {
            private ApplicationInitializeScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<ApplicationInitializeScene>();
                // Hands control to the title scene through the facilitator, passing no parameter.
                scene.Facilitator.StartScene( TitleScene.TitleScene.ScenePrefabPath, null, true );
            }

            public override void OnExitState()
            {

            }
        }
	}
}

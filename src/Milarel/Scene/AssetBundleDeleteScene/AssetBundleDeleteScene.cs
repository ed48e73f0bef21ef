/*
 * Removes every downloaded asset bundle and then reboots. InitializeState loads the record of
 * downloaded bundles into the scene's downloaded field. ConfirmState raises Ok at once, without
 * showing a dialog. DeleteState clears storage and Unity's cache, empties the record and writes it
 * back. CompleteDeleteState passes Reboot on to FinishState, which fades out and reboots.
 * DeleteState uses the record loaded by InitializeState, so it relies on that state having run
 * first.
 */
using RenmeTra.ResourceLoader.Storage;
using RenmeTra.SceneFsm;
using Milarel.Common;
using Milarel.Exceptions;
using Milarel.Scene.AssetBundleDownloadScene.Object;
using Milarel.UI.Common.Dialog;
using UnityEngine;
namespace Milarel.Scene.AssetBundleDeleteScene
{
    public class AssetBundleDeleteScene : MilarelSceneBase
    {
		// 読み込むプレハブのパス.
		public static string ScenePrefabPath = "Scene/AssetBundleDeleteScene";

		// ダウンロードしたアセットバンドルを記録しているファイル.
	    private DownloadedAssetBundle downloaded;

        /// <summary>
        /// Loads the record only; nothing is deleted here.
        /// </summary>
        public class InitializeState : MilarelSceneStateBase
        {
            private AssetBundleDeleteScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<AssetBundleDeleteScene>();

				// 記録ファイルを読み込む.
				scene.downloaded = DownloadedAssetBundle.LoadFromLocalStorage();

                // Leaves at once with no parameter, once the record is held on the scene.
                scene.SendEvent("Next", null);
            }

            public override void OnUpdateFrame()
            {
            }

            public override void OnExitState()
            {

            }
        }

        public class ConfirmState : MilarelSceneStateBase
        {
            private AssetBundleDeleteScene scene;

			// 確認表示に使用する.
	        private CancelableMessageDialogUI confirmDialog;

            /// <summary>
            /// Raises Ok rather than Next, skipping any user confirmation.
            /// </summary>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<AssetBundleDeleteScene>();

				// サンプルシーンでは削除の確認などはないので次の処理へスキップ してください.

				scene.SendEvent("Ok", null);
			}

            public override void OnUpdateFrame()
            {
            }

            public override void OnExitState()
            {

            }
        }

        public class DeleteState : MilarelSceneStateBase
        {
            private AssetBundleDeleteScene scene;

            public override void OnEnterState(object parameter)
            {
                // Files are removed before the record is emptied. If the process stops between the
                // two, the record still lists bundles whose files are gone. The download scene
                // checks IsAssetBundleFileExists and downloads such bundles again.
                this.scene = this.GetScene<AssetBundleDeleteScene>();
				// ストレージ上で管理している全てのアセットバンドルを削除.
				AssetBundleStorage.DeleteAllFromStorage();

				// UnityEngineが持っているキャッシュは、AssetBundle.LoadFromFile時は消えないため.
				// キャッシュを消去している.
				// 消えないとAssetBundleが壊れていた場合、ダウンロードがうまくいかないことがある.
				Caching.ClearCache();

				// ダウンロード済アセットバンドルの記録を全て削除する.
				scene.downloaded.AssetbundleInfos.Clear();

				// 記録を出力する.
				scene.downloaded.WriteToLocalStorage();

				// By this point the emptied record has been written, so a later download scene
				// finds no bundles recorded.
				scene.SendEvent("Next", null);
            }

            public override void OnUpdateFrame()
            {
            }

            public override void OnExitState()
            {

            }
        }

		public class CompleteDeleteState : MilarelSceneStateBase
		{
			private AssetBundleDeleteScene scene;

			/// <summary>
			/// 完了を通知するダイアログ.
			/// </summary>
			private MessageDialogUI messageDialogUi;

			/// <summary>
			/// The Reboot value travels as the event parameter that FinishState casts to
			/// FinishType.
			/// </summary>
			public override void OnEnterState(object parameter)
			{
				this.scene = this.GetScene<AssetBundleDeleteScene>();

				// サンプルでは再起動
				scene.SendEvent("Next", FinishState.FinishType.Reboot);
			}

			public override void OnUpdateFrame()
			{
			}

			public override void OnExitState()
			{

			}
		}

        public class FinishState : MilarelSceneStateBase
        {
            public enum FinishType
            {
                Reboot, // Facilitator.ReBoot()
                FinishScene // シーンを終了する
            }

            private AssetBundleDeleteScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<AssetBundleDeleteScene>();

                // The parameter must be a boxed FinishType. Unboxing a null or a value of another
                // type throws here.
                var type = (FinishType)parameter;

                if( type == FinishType.Reboot ) {
                    // The reboot waits until the fade-out callback runs, so the screen is dark
                    // before the facilitator restarts.
                    this.scene.Facilitator.FadeModule.FadeOut(() =>  {
                        scene.Facilitator.ReBoot();
                    } );
                } else {
                    // Any value other than Reboot ends the scene with a null result.
                    this.scene.FinishScene( null );
                }
            }

            public override void OnUpdateFrame()
            {
            }

            public override void OnExitState()
            {

            }
        }
    }
}

/*
 * Downloads a list of asset bundles one at a time and shows progress while it runs.
 * InitializeState adds dependencies to the requested names, keeps only the bundles that need
 * fetching, and sums their bytes. ChoiceTargetState sends the entry at CurrentDownloadTargetIndex
 * with Next, or sends Finish once the list is exhausted. DownloadState fetches one bundle, writes
 * it to storage, records it and advances the index. DownloadErrorState sends Retry with the failed
 * target after a timeout and throws on any other failure. All states share the scene's target
 * list, index, byte counters, download record and progress UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenmeTra.Network;
using RenmeTra.ResourceLoader.Storage;
using RenmeTra.SceneFsm;
using Milarel.Common;
using Milarel.Exceptions;
using Milarel.Scene.AssetBundleDownloadScene.Object;
using Milarel.Scene.AssetBundleDownloadScene.Parameter;
using Milarel.UI.Common.Dialog;
using UnityEngine;
using UnityEngine.Networking;

namespace Milarel.Scene.AssetBundleDownloadScene
{
    public class AssetBundleDownloadScene : MilarelSceneBase
    {
        // アセットバンドルをダウンロードする画面
        public static string ScenePrefabPath = "Scene/AssetBundleDownloadScene";

        [SerializeField]
        private AssetBundleDownloadProgressUI downloadProgressUI;

        /// <summary>
        /// Record of downloaded bundles. It is loaded in InitializeState, updated and written after
        /// each successful download, and disposed in OnFinishScene.
        /// </summary>
        private DownloadedAssetBundle downloaded;

        /// <summary>
        /// Filled once by InitializeState and read by position through CurrentDownloadTargetIndex.
        /// </summary>
        private List<DownloadedAssetBundle.DownloadInfo> downloadTargets = new List<DownloadedAssetBundle.DownloadInfo>();

        /// <summary>
        /// 今からダウンロードするものを指すカウンター.
        /// </summary>
		private int CurrentDownloadTargetIndex = 0;

		/// <summary>
		/// ダウンロードするファイルの全体のバイト.
		/// </summary>
		private ulong downloadTargetsAllBytes = 0;

		/// <summary>
		/// ダウンロード完了したファイルのバイト数.
		/// </summary>
		private ulong downloadedBytes = 0;

		/// <summary>
		/// Holds the instantiated copy. The serialized downloadProgressUI field, whose name differs
		/// only in case, is the source it is cloned from.
		/// </summary>
		private AssetBundleDownloadProgressUI DownloadProgressUI{ get; set; }

		/// <summary>
		/// このメソッドは、シーンが完全に消滅する直前の一つ前に呼ばれます.
		/// </summary>
		public override void OnFinishScene()
		{
			DownloadProgressUI = null;
			// Relies on InitializeState having set downloaded before the scene finishes.
			downloaded.Dispose();
			downloadTargets.Clear();
			base.OnFinishScene();

			// サンプルではここでやっているが、サンプルでなければ、
			// できるだけ早い段階で実施しておくのが望ましいかも知れません.
			GC.Collect();

		}

        /// <summary>
        /// IsSystemError is true for timeouts and network errors and false for a bad HTTP status.
        /// FailedDownloadTarget is what a retry sends back to download.
        /// </summary>
        private class DownloadError
        {
            public bool IsSystemError;
            public bool IsTimeOut;
            public string SystemErrorMessage;
            public long ResponseCode;
            public DownloadedAssetBundle.DownloadInfo FailedDownloadTarget;
        }

        public class InitializeState : MilarelSceneStateBase
        {
            /// <summary>
            /// Names already visited while dependencies are being added. It is cleared on entry and
            /// on exit, so each run starts empty.
            /// </summary>
            private readonly List<string> scheduledDownload = new List<string>();

            private AssetBundleDownloadScene scene;

            /// <summary>
            /// The parameter must be an AssetBundleDownloadSceneParameter. AddDependsOnAssetbundle
            /// merges dependencies into that same object, so the caller's parameter gains those
            /// entries too.
            /// </summary>
            public override void OnEnterState(object parameter)
            {
                // パラメータを受けとる.
                var acceptedDownloadTargets = (AssetBundleDownloadSceneParameter)parameter;

                this.scene = this.GetScene<AssetBundleDownloadScene>();

                // ダウンロード予定のアセットバンドルをクリア
                this.scheduledDownload.Clear();

                // ローカルストレージからダウンロード済アセットバンドルの情報を取得.
                this.scene.downloaded = DownloadedAssetBundle.LoadFromLocalStorage();

                // 依存するアセットバンドルがあったら、ダウンロード対象に追加する.
                this.AddDependsOnAssetbundle( acceptedDownloadTargets );

                // ダウンロード対象を選別.
                scene.downloadTargets = this.SelectDownloadTargets( acceptedDownloadTargets.DownloadTargets, this.scene.downloaded ).ToList();
                // downloadedBytes is reset, and each selected target's Bytes is then added onto
                // downloadTargetsAllBytes; for example, targets of 300 and 700 bytes add 1000.
                // Non-forced targets carry the sizes set by ApplyLatestAssetbundleInfo, while
                // forced ones keep the size they arrived with.
                scene.downloadedBytes = 0;
                scene.downloadTargets.ForEach( ( d ) =>
                    scene.downloadTargetsAllBytes += d.Bytes
                );

                this.scene.SendEvent("Next", null);
            }

            // アセットバンドルの依存関係を解決して、
            // ダウンロードすべきアセットバンドルを配列に追加する。
            private void AddDependsOnAssetbundle(AssetBundleDownloadSceneParameter targets)
            {
                var facilitator = (MilarelGameFacilitator)scene.Facilitator;
                var param = new AssetBundleDownloadSceneParameter();
                // Walks depth first. Each name is marked as scheduled before its dependencies are
                // asked for, so a repeated name or a dependency loop is skipped. Trace: A needs B
                // and B needs C. A is marked and B goes into param. The recursion marks B and puts
                // C into a nested param, then marks C. The nested param is merged into param, and
                // param is merged into targets. Dependencies are added with false, while the
                // caller's own entries keep their flag.
                foreach (var info in targets.DownloadTargets) {
                    if (this.scheduledDownload.Contains(info.AssetBundleFileName)) {
                        continue;
                    }
                    this.scheduledDownload.Add(info.AssetBundleFileName);
                    var deps = facilitator.GetAssetBundleFileLoader().GetAllDependencies(info.AssetBundleFileName);
                    foreach (var dep in deps) {
                        if (!scheduledDownload.Contains(dep)) {
                            param.AddAssetBundleName(dep, false);
                        }
                    }

                    if (param.DownloadTargets.Count > 0) {
                        this.AddDependsOnAssetbundle(param);
                    }
                }
                targets.Marge(param);
            }

            /// <summary>
            /// ダウンロード済のアセットと、DL指定されたアセットをつき合わせて
            /// ダウンロードされていないものを抽出する.
            /// </summary>
            /// <returns>ダウンロードするアセットの一覧.</returns>
            /// <param name="targets">DL指定されているアセット.</param>
            /// <param name="downloaded">DLされているアセット.</param>
            private IEnumerable<DownloadedAssetBundle.DownloadInfo> SelectDownloadTargets(IEnumerable<DownloadedAssetBundle.DownloadInfo> targets, DownloadedAssetBundle downloaded)
            {
                var result = new List<DownloadedAssetBundle.DownloadInfo>();
                var facilitator = (MilarelGameFacilitator)scene.Facilitator;

                foreach (var downloadTarget in targets) {
                    // A repeated name is dropped, so the first entry with that name wins.
                    if (result.Any(dInfo => dInfo.AssetBundleFileName == downloadTarget.AssetBundleFileName)) {
                        continue;
                    }
                    // Every kept target gets its URL from the loader, forced ones included.
                    downloadTarget.Url = scene.MilarelGameFacilitator.GetAssetBundleFileLoader().GetAssetBundleUrlByName(downloadTarget.AssetBundleFileName);
                    // Forced targets skip the version lookup and the record check entirely.
                    if (downloadTarget.ForcibilityDownload) {
                        result.Add(downloadTarget);
                    } else {
                        var info = downloadTarget;
                        ApplyLatestAssetbundleInfo(ref info);
                        var downloadedInfo = downloaded.FindDownloadInfo(info.AssetBundleFileName);
                        // Downloads when there is no record, when the hash differs, or when the
                        // file is missing from storage. For example, a matching hash whose file
                        // was deleted is still fetched again.
                        if (downloadedInfo == null
                            || downloadedInfo.Hash != info.Hash
                            || !AssetBundleStorage.IsAssetBundleFileExists(downloadedInfo.AssetBundleFileName)) {
                            result.Add(info);
                        }
                    }
                }
                
                return result;
            }

            private void ApplyLatestAssetbundleInfo(ref DownloadedAssetBundle.DownloadInfo downloadInfo)
            {
                var facilitator = (MilarelGameFacilitator)scene.Facilitator;
                // With no versions loaded, version, size and hash stay as given, so the hash
                // comparison uses whatever hash the target already carried.
                if (facilitator.GetAssetBundleFileLoader().AssetBundleVersions == null) {
                    return;
                }
                downloadInfo.Version = facilitator.GetAssetBundleFileLoader().AssetBundleVersions.GetAssetbundleVersion(downloadInfo.AssetBundleFileName);
                downloadInfo.Bytes = facilitator.GetAssetBundleFileLoader().AssetBundleVersions.GetAssetbundleFileSize(downloadInfo.AssetBundleFileName);
                downloadInfo.Hash = facilitator.GetAssetBundleFileLoader().AssetBundleVersions.GetAssetbundlehash(downloadInfo.AssetBundleFileName);
            }

            public override void OnUpdateFrame()
            {
            }

            public override void OnExitState()
            {
                this.scheduledDownload.Clear();
            }
        }

        public class DownloadState : MilarelSceneStateBase
        {
            /// <summary>
            /// Threshold of 1,048,576 bytes. The GC count is compared against downloadedBytes
            /// divided by this.
            /// </summary>
            private const ulong executeGcIntervalAtDownloadBytes = 1024 * 1024; // 1M

            /// <summary>
            /// Allowed seconds without new bytes arriving, not the total time for the download.
            /// </summary>
            private const float timeOutSeconds = 10.0f;

            private AssetBundleDownloadScene scene;

            public override void OnEnterState(object parameter)
            {
                var acceptedDownloadTarget = (DownloadedAssetBundle.DownloadInfo)parameter;

                this.scene = this.GetScene<AssetBundleDownloadScene>();

                // The progress UI is built once per scene, at the first download, and reused
                // afterwards. It starts closed so the first Open shows it before downloading
                // begins. For later targets it is already open, so the download starts at once.
                if (scene.DownloadProgressUI == null) {
                    scene.DownloadProgressUI = MonoBehaviour.Instantiate(scene.downloadProgressUI);
                    this.scene.AddUI(scene.DownloadProgressUI, RenmeTra.UI.UICanvas.Layers.ForegroundLayer, true);
                    scene.DownloadProgressUI.AcceptDownloadProgress(0f, scene.CurrentDownloadTargetIndex + 1, scene.downloadTargets.Count, scene.downloadedBytes, scene.downloadTargetsAllBytes);
                    scene.DownloadProgressUI.Closed();
                }
                if (!scene.DownloadProgressUI.IsOpened) {
                    scene.DownloadProgressUI.Open(() => {
                        this.BeginDownload(acceptedDownloadTarget);
                    });
				}
				else
                {
					this.BeginDownload(acceptedDownloadTarget);
				}


            }

            private void BeginDownload(DownloadedAssetBundle.DownloadInfo downloadTarget)
            {
                GC.Collect();
                this.scene.StartCoroutine(this.DownloadAndWriteAssetBundle(downloadTarget ));
            }

            private static string CreateDownloadUrl(DownloadedAssetBundle.DownloadInfo target)
            {
                return target.Url;
            }

            /// <summary>
            /// When isStreamDownload is true the response is not written to storage. Calls in this
            /// class use the default of false.
            /// </summary>
            private IEnumerator DownloadAndWriteAssetBundle(DownloadedAssetBundle.DownloadInfo target, bool isStreamDownload = false)
            {
                var downloadUrl = CreateDownloadUrl(target);

                var waitForFrame = new WaitForEndOfFrame();
                ulong executeGcCount = 0;

                DownloadError error = null;

                // The using block disposes the request once the loop and the result handling are
                // done, including after a timeout break.
                using (var webRequest = AssetBundleStorage.CreateWebRequest(target.AssetBundleFileName, downloadUrl, isStreamDownload)) {
                    webRequest.SendWebRequest();

                    ulong downloaded = 0;
                    ulong beforeDownloaded = 0;

                    float beginTime = Time.realtimeSinceStartup;

                    bool timeOuted = false;

                    while (!webRequest.isDone) {

                        // ダウンロードしたサイズは 10 B 程度になる場合と、
                        // 想定した数値になる場合があります.
                        if (target.Bytes > 0) {
                            // While Bytes is 0 this stays 0, so the bytes shown do not grow for
                            // bundles of unknown size.
                            downloaded = webRequest.downloadedBytes;
                        }
                        // Shows the position as index + 1 of the target count, and the bytes as
                        // completed bytes plus this download's progress.
                        scene.DownloadProgressUI.AcceptDownloadProgress(webRequest.downloadProgress, scene.CurrentDownloadTargetIndex + 1, scene.downloadTargets.Count, scene.downloadedBytes + downloaded, scene.downloadTargetsAllBytes);

                        // The timeout measures stall time, not total time: the 10-second clock
                        // resets whenever more bytes arrive, whether or not Bytes is known.
                        if( webRequest.downloadedBytes > beforeDownloaded ) {
                            beforeDownloaded = webRequest.downloadedBytes;
                            beginTime = Time.realtimeSinceStartup;
                        } else if( ( Time.realtimeSinceStartup - beginTime ) > timeOutSeconds ) {
                            timeOuted = true;
                            break;
                        }
                        yield return waitForFrame;

                        // Collects at most once per frame. If downloadedBytes reaches 3,200,000
                        // while the count is 0, the division gives 3, so one collection runs and
                        // the count becomes 1. Following frames collect again until the count
                        // catches up to 3.
                        if (webRequest.downloadedBytes / executeGcIntervalAtDownloadBytes > executeGcCount) {
                            GC.Collect();

                            executeGcCount++;
                        }
                    }

                    // A timeout is checked first because the loop was left early. Any other
                    // failure copies the network flag, error text and response code.
                    if( webRequest.isNetworkError || webRequest.responseCode != 200 || timeOuted ) {
                        if( timeOuted ) {
                            error = new DownloadError(){ IsSystemError = true, IsTimeOut= true, SystemErrorMessage = "タイムアウトが発生しました", ResponseCode = webRequest.responseCode, FailedDownloadTarget = target };
                        } else {
                            error = new DownloadError(){ IsSystemError = webRequest.isNetworkError, IsTimeOut = false, SystemErrorMessage = webRequest.error, ResponseCode = webRequest.responseCode, FailedDownloadTarget = target };
                        }
                    } else {
                        // Only known sizes count toward the completed bytes. The progress is then
                        // set to 1 for this bundle.
                        if (target.Bytes > 0) {
                            scene.downloadedBytes += target.Bytes;
                        }

                        if (!isStreamDownload) {
                            AssetBundleStorage.WriteToStorage(target.AssetBundleFileName, webRequest);
                        }
                        scene.DownloadProgressUI.AcceptDownloadProgress(1f, scene.CurrentDownloadTargetIndex + 1, scene.downloadTargets.Count, scene.downloadedBytes, scene.downloadTargetsAllBytes);

                        // 記録する
                        scene.downloaded.AddOrUpdate(target.AssetBundleFileName, target.Url, target.Hash, target.Version, target.Bytes);

                        // 記録が完了したらファイルを書き出す.
                        // ファイルの書き出しは失敗する可能性があるので、ダウンロードとは切り分けています.
                        scene.downloaded.WriteToLocalStorage();

                        // 次へ
                        scene.CurrentDownloadTargetIndex++;
                    }
                }

                // Sent after the request is disposed. On failure the index is unchanged, so a
                // retry or the next choice points at the same entry.
                if( error == null ) {
                    this.scene.SendEvent("Next", null);
                } else {
                    this.scene.SendEvent("Error", error);
                }

            }



            public override void OnUpdateFrame()
            {

            }

            public override void OnExitState()
            {

            }
		}

		public class DownloadErrorState : MilarelSceneStateBase
		{
			/// <summary>
			/// タイムアウトを通知するダイアログ.
			/// </summary>
			private MessageDialogUI messageDialogUi;

			private AssetBundleDownloadScene scene;

			private DownloadError acceptedError;

			public override void OnEnterState(object parameter)
			{
				this.scene = this.GetScene<AssetBundleDownloadScene>();

                this.acceptedError = (DownloadError)parameter;

                // The message is used only by the exception; a timeout shows the dialog instead.
                string message = string.Format("ダウンロードエラー Code:{0}\n", this.acceptedError.ResponseCode);
				if(acceptedError.IsTimeOut){
					ShowTimeOutDialog();
				}else{
					// Any failure that is not a timeout, whether a network error or an HTTP status
					// other than 200, ends here with no retry.
					throw new AssetbundleDownloadException(message);
				}
			}

            /// <summary>
            /// The dialog is built once and reused. The click handler is added on each show and
            /// removed on click, so only one subscription is active at a time.
            /// </summary>
            private void ShowTimeOutDialog()
            {
                if (messageDialogUi == null) {
                    messageDialogUi = scene.MilarelGameFacilitator.CreateMessageDialogUI("Error", "タイムアウトしました", true);
                    messageDialogUi.Closed();
                    this.scene.AddUI(messageDialogUi, RenmeTra.UI.UICanvas.Layers.ForegroundLayer, true);
                }
                messageDialogUi.OnClickButtonEvent += this.OnClickDialogButton;
                messageDialogUi.Open(null);
            }

            private void OnClickDialogButton(DialogUi.ButtonTypes buttonType)
            {
                messageDialogUi.OnClickButtonEvent -= this.OnClickDialogButton;
                messageDialogUi.Close(null);
                // Sends the failed target back unchanged, and its index has not advanced.
                scene.SendEvent("Retry", this.acceptedError.FailedDownloadTarget);
            }


            public override void OnUpdateFrame()
            {

            }

            public override void OnExitState()
            {

            }
        }

        public class ChoiceTargetState : MilarelSceneStateBase
        {
            public override void OnEnterState(object parameter)
            {
                var scene = this.GetScene<AssetBundleDownloadScene>();

                DownloadedAssetBundle.DownloadInfo downloadTarget = null;
                // The bounds check ends the list; for example, with 3 targets, index 3 sends
                // Finish. An empty list finishes at once.
                if (scene.downloadTargets.Count > scene.CurrentDownloadTargetIndex) {
                    downloadTarget = scene.downloadTargets[scene.CurrentDownloadTargetIndex];
                }
                if (downloadTarget == null) {
                    // 全てダウンロード済ならばfinish状態へ移行
                    scene.SendEvent("Finish", null);
                } else {
                    scene.SendEvent("Next", downloadTarget);
                }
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
            private AssetBundleDownloadScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<AssetBundleDownloadScene>();

                // Closes the progress UI first and finishes in its callback. If the UI was never
                // created or is not open, the scene finishes directly.
                if (scene.DownloadProgressUI != null && scene.DownloadProgressUI.IsOpened) {
                    this.scene.DownloadProgressUI.Close(this.FinishScene);
                } else {
                    this.FinishScene();
                }
            }

            private void FinishScene()
            {

               
                GC.Collect();
                // Ends the download scene with a null result.
                this.scene.FinishScene(null);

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

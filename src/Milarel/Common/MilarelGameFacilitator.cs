/*
 * Adds game services on top of the base facilitator: an asset bundle loader and an audio manager
 * created on first use, a loading overlay, message dialogs, user data and resident sounds, and
 * routing for API calls. Scenes register as requesters. Each registration gets an
 * ApiRequesterInfo, which sends calls through MilarelApiManager and holds each call's callback
 * until its response arrives. Every response then goes through OnCompleteRequest, which throws on
 * malformed or negative-code errors, records the server time, and hands the result to either the
 * active state action's error handler or the caller. ReBoot tears these services down in a fixed
 * order before the base reboot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Milarel.Exceptions;
using Milarel.Common.Network;
using Milarel.Common.Network.Api;
using Milarel.Common.Resource;
using Milarel.Scene.Common.State;
using Milarel.Audio;
using Milarel.LocalMasterData;
using Milarel.UI.Common;
using RenmeTra;
using RenmeTra.Network.Api;
using RenmeTra.ResourceLoader;
using RenmeTra.ResourceLoader.Resource;
using RenmeTra.SceneFsm;
using Milarel.UI.Common.Dialog;
using Milarel.Network;
using Milarel.LocalSaveData.Data;
using DG.Tweening;

namespace Milarel.Common {
	/// <summary>
	/// ゲーム固有の機能を提供するゲームファシリテーター. Milarel フレームワークを使用
	/// </summary>
	public class MilarelGameFacilitator : GameFacilitator {

		[SerializeField]
		private LoadingUI loadingUIPrefab;
		/// <summary>
		/// Created on the first ShowLoading or HideLoading and reused by later calls.
		/// </summary>
		private LoadingUI loadingUI;
		private AssetBundleLoader assetbundleLoader;
		private MilarelAudioManager audioManager;

		public PlayModeSettings playModeSettings;

		public UserScore userScoreData;
		public UserConfig userConfigData;

		public RunningSounds sounds;

		/// <summary>
		/// Holds one entry per requester object, matched by reference; entries leave through
		/// UnRegistRequester or, all at once, through UnRegistAllRequester.
		/// </summary>
		private readonly List<ApiRequesterInfo> ApiRequesters = new List<ApiRequesterInfo>();

		// 共通メッセージ
		[SerializeField] private MessageDialogUI MessageDialogUiPrefab;
		[SerializeField] private CancelableMessageDialogUI CancelableMessageDialogUIPrefab;

		public MilarelUICanvas MilarelUICanvas {
			get {
				return (MilarelUICanvas)UICanvas;
			}
		}

		public AssetBundleLoader GetAssetBundleFileLoader() {
			// A new URL is built on every call. An existing loader is given the URL instead of
			// being recreated, so it keeps its identity for every holder.
			MilarelAssetBundleUrl url = new MilarelAssetBundleUrl(NetworkConstants.AssetBundleHost, MilarelAssetBundleUrl.IfNotfoundVersionNumberTypes.Fixed);
			url.AcceptFixedVersionNumber(1);
			if (assetbundleLoader == null) {
				assetbundleLoader = new AssetBundleLoader(url);
			} else {
				assetbundleLoader.AcceptAssetbundleUrl(url);
			}
			return assetbundleLoader;
		}

		public MilarelAudioManager GetAudioManager() {
			if (audioManager == null) {
				audioManager = MilarelAudioManager.GetInstance();
			}
			// The loader is handed over on every call, not only the first, so the audio manager
			// and the scenes share one loader instance.
			audioManager.AcceptAssetBundleLoader(GetAssetBundleFileLoader());

			return audioManager;
		}

		public void ShowLoading() {
			CreateLoadingUI();
			loadingUI.Open();
		}

		public void HideLoading() {
			CreateLoadingUI();
			loadingUI.Close();
		}

		private void CreateLoadingUI() {
			if (loadingUI != null) {
				return;
			}

			// Closed() puts the new instance in its closed state before it is parented. Only
			// ShowLoading makes it visible; a HideLoading that comes first just creates it closed.
			loadingUI = Instantiate(loadingUIPrefab);
			loadingUI.Closed();
			MilarelUICanvas.AddUI(loadingUI.gameObject,MilarelUICanvas.Layers.ForegroundLayer);
		}

		protected override void Boot() {
			base.Boot();

			// ReBoot repeats this step after base.ReBoot.
			GetAudioManager().AcceptCamera(UICanvas.UICamera);
		}

		public override void ReBoot() {
			GetAudioManager().StopBgm(0.5f);
			GetAudioManager().Dispose();

			// Runs before the API manager is cancelled and disposed, because each requester
			// cancels its calls through that manager. Disposing a requester also clears its
			// forwarding callback, so late responses are dropped.
			UnRegistAllRequester();

			MilarelApiManager.GetInstance().CancelAllRequest();
			MilarelApiManager.GetInstance().Dispose();

			AssetBundleResources.Dispose();
			MasterDataLoader.Dispose();

			// Nulls the user data and unloads the resident clips before the base reboot runs.
			ClearByApplicationReboot();

			base.ReBoot();

			// Gives the audio manager the canvas camera as it stands after the reboot.
			GetAudioManager().AcceptCamera(UICanvas.UICamera);
		}

		protected override void OnCompleteLoadMainScene() {
			base.OnCompleteLoadMainScene();
		}

		protected override void OnCatchUnhandledException(Exception unhandledException) {
			// The exception becomes the parameter of an independent error dialog scene instead of
			// being rethrown.
			StartIndependentScene(Scene.UnhandledErrorDialogScene.UnhandledErrorDialogScene.ScenePrefabPath, unhandledException);
		}

		#region API Request

		/// <summary>
		/// APIリクエスト結果を処理します. jsonrpc の 2.0 値が不正なら例外が投げられます. エラーハンドリングするリクエストに対してはエラーハンドリングする処理が返ります
		/// </summary>
		private void OnCompleteRequest(ApiRequesterInfo requesterInfo, IApi api, Action<IApi> callbackToRequester) {
			// The api must implement IJsonRpc2 and its response must be a MilarelApiResponse, or
			// these casts throw.
			IJsonRpc2 acceptJsonRpc = (IJsonRpc2)api;
			MilarelApiResponse.Error error = ((MilarelApiResponse)api.GetResponse()).error;

			// error が含まれていない場合は不正な jsonRpc2 としてエラーとして扱う
			if (error == null) {
				// A response with no error object counts as malformed, so a success must carry
				// error.code 0. The requester's other pending calls are cancelled before the
				// throw.
				requesterInfo.CancelAllApiRequest();
				throw new ApiRequestException("Invalid json rpc 2.0 string from server");
			}

			// サーバー側のユーザー向け以外のエラーならエラーとして扱う
			if (error.code < 0) {
				// A negative code is a server-side error not meant for the user. For code -5 the
				// message reads "-5", the method name, a newline, then the server message.
				requesterInfo.CancelAllApiRequest();
				throw new ApiRequestException(string.Format("{0} {1} \n {2}", error.code, acceptJsonRpc.Method, error.message));
			}

			// タイムスタンプを設定
			MilarelServerDateTime.AcceptServerTime(((MilarelApiResponse)api.GetResponse()).timestamp);

			// サーバー側のユーザー向けエラーならエラーハンドラーに処理を移す
			if (error.code > 0 && RequesterIsErrorHandler(requesterInfo.requester)) {
				// Positive codes reach OnApiError only when the requester is a scene whose active
				// state's active action implements IHandleErrorOnApiRequest; the caller's callback
				// is then skipped. The server time was recorded before this branch for every
				// response that passed the checks above.
				IHandleErrorOnApiRequest requester = (IHandleErrorOnApiRequest)((MilarelSceneBase)requesterInfo.requester).Fsm.ActiveState.ActiveAction;
				requester.OnApiError(api);
			} 
			// ターゲット（エラーハンドリングしない）に処理を移す
			else if (callbackToRequester != null) {
				// Reached for code 0, and also for a positive code when no handler is active, so
				// callbacks need to check IsApiError. A null callback, for example after a cancel,
				// means nothing is called.
				callbackToRequester(api);
			}
		}

		private static bool RequesterIsErrorHandler(object requester) {
			// Checks both conditions the casts in OnCompleteRequest depend on.
			return requester is MilarelSceneBase && ((MilarelSceneBase)requester).Fsm.ActiveState.ActiveAction is IHandleErrorOnApiRequest;
		}

		public void RegistApiRequester(object requester) {
			// Registering the same object again is a no-op.
			if (ApiRequesters.Any(info => info.requester == requester)) {
				return;
			}
			ApiRequesters.Add(new ApiRequesterInfo(requester, OnCompleteRequest));
		}

		public void UnRegistRequester(object requester) {
			ApiRequesterInfo info = ApiRequesters.FirstOrDefault(requesterInfo => requesterInfo.requester == requester);
			if (info != null) {
				// Cancels first, then disposes, so no completion for this requester is forwarded
				// afterwards; an unknown requester is ignored.
				info.CancelAllApiRequest();
				info.Dispose();
				ApiRequesters.Remove(info);
			}
		}

		public void UnRegistAllRequester() {
			// Null entries are skipped, and the list is cleared once every entry is cancelled and
			// disposed.
			ApiRequesters.ForEach( requesterInfo => {
				if (requesterInfo != null) {
					requesterInfo.CancelAllApiRequest();
					requesterInfo.Dispose();
				}
			});
			ApiRequesters.Clear();
		}

		public void ApiRequest(object requester, IApi api, Action<IApi> onCompleteRequest) {
			ApiRequesterInfo info = ApiRequesters.FirstOrDefault(requesterInfo => requesterInfo.requester == requester);
			if (info != null) {
				info.ApiRequest(api, onCompleteRequest);
			} else {
				// An unregistered requester gets only a log line; the request is not sent and its
				// callback never runs.
				Debug.LogError(requester + " is not registed api requester.");
			}
		}

		public void CancelAllApiRequest(object requester) {
			ApiRequesterInfo info = ApiRequesters.FirstOrDefault(requesterInfo => requesterInfo.requester == requester);
			if (info != null) {
				info.CancelAllApiRequest();
			}
		}

		#endregion

		/// <summary>
		/// Tracks one requester's pending calls and forwards each completion, with that call's
		/// callback, to the facilitator's handler.
		/// </summary>
		private class ApiRequesterInfo {
			public object requester;

			/// <summary>
			/// Keyed by the IApi instance itself, so each pending call object appears at most once.
			/// </summary>
			private readonly Dictionary<IApi, Action<IApi>> apiCallbacks = new Dictionary<IApi, Action<IApi>>();
			private Action<ApiRequesterInfo, IApi, Action<IApi>> onCompleteRequestCallback;

			public ApiRequesterInfo(object requesterObject, Action<ApiRequesterInfo, IApi, Action<IApi>> callback) {
				requester = requesterObject;
				onCompleteRequestCallback = callback;
			}

			public void ApiRequest(IApi api, Action<IApi> onCompleteRequest) {
				// A second request with an instance already pending is ignored, and its callback
				// is lost.
				if (apiCallbacks.ContainsKey(api)) {
					return;
				}

				apiCallbacks.Add(api, onCompleteRequest);
				MilarelApiManager.GetInstance().Request(api, OnCompleteApiRequest);
			}

			public void CancelAllApiRequest() {
				foreach (KeyValuePair<IApi, Action<IApi>> pair in apiCallbacks) {
					MilarelApiManager.GetInstance().CancelRequest(pair.Key);
				}
				// Once cleared, any completion that still arrives finds no entry and forwards a
				// null callback.
				apiCallbacks.Clear();
			}


			private void OnCompleteApiRequest(IApi api) {
				if (onCompleteRequestCallback != null) {
					// The entry is removed before forwarding. A missing entry forwards null, so
					// the response is still validated but no caller callback runs.
					Action<IApi> action = apiCallbacks.ContainsKey(api) ? apiCallbacks[api] : null;
					if (apiCallbacks.ContainsKey(api)) {
						apiCallbacks.Remove(api);
					}
					onCompleteRequestCallback(this, api, action);
				}
			}

			public void Dispose() {
				// With the callback nulled, OnCompleteApiRequest drops every later completion.
				onCompleteRequestCallback = null;
				requester = null;
				apiCallbacks.Clear();
			}
		}

		/// <summary>
		/// ゲームファシリテーター上で常駐させる各種音声ファイルを保持するインスタンス
		/// </summary>
		public class RunningSounds {
			public AudioClip TitleBgm;
			public AudioClip StageSelectBgm;
			public AudioClip TenSecondsBgm;
			public AudioClip TrainingBgm;
			public AudioClip ClearBgm;
			public AudioClip GameOverBgm;
			public AudioClip NewRecordJingle;

			public AudioClip Fire;
			public AudioClip Miss;
			public AudioClip Jump;

			public AudioClip Watch;
			public AudioClip Cancel;
			public AudioClip Ok;

			/// <summary>
			/// 常駐する効果音, BGMをメモリから解放します
			/// </summary>
			public void Dispose() {
				// Each clip is unloaded through Resources.UnloadAsset and then nulled, so a second
				// Dispose does nothing.
				if(TitleBgm != null) {
					Resources.UnloadAsset(TitleBgm);
					TitleBgm = null;
				}
				if (StageSelectBgm != null) {
					Resources.UnloadAsset(StageSelectBgm);
					StageSelectBgm = null;
				}
				if (TenSecondsBgm != null) {
					Resources.UnloadAsset(TenSecondsBgm);
					TenSecondsBgm = null;
				}
				if (ClearBgm != null) {
					Resources.UnloadAsset(ClearBgm);
					ClearBgm = null;
				}
				if (GameOverBgm != null) {
					Resources.UnloadAsset(GameOverBgm);
					GameOverBgm = null;
				}
				if (NewRecordJingle != null) {
					Resources.UnloadAsset(NewRecordJingle);
					NewRecordJingle = null;
				}
				if(Cancel != null) {
					Resources.UnloadAsset(Cancel);
					Cancel = null;
				}
				if (Ok != null) {
					Resources.UnloadAsset(Ok);
					Ok = null;
				}
				if(Fire != null) {
					Resources.UnloadAsset(Fire);
					Fire = null;
				}
				if (Miss != null) {
					Resources.UnloadAsset(Miss);
					Miss = null;
				}
				if (Jump != null) {
					Resources.UnloadAsset(Jump);
					Jump = null;
				}
				if(TrainingBgm != null) {
					Resources.UnloadAsset(TrainingBgm);
					TrainingBgm = null;
				}
				if (Watch != null) {
					Resources.UnloadAsset(Watch);
					Watch = null;
				}
			}
		}

		public class PlayModeSettings {

			public CourseGroups CourseGroup;
			public enum CourseGroups {
				/// <summary>
				/// OneSeconds starts at 1, so TenSeconds is 2, and the zero default of a new
				/// instance names neither member.
				/// </summary>
				OneSeconds = 1,
				TenSeconds,
			}
			public PlayModes PlayMode;
			public enum PlayModes {
				Trial, Training, Marathon
			}
			public ControllTypes ControllType;
			public enum ControllTypes {
				Gyro, JoyPad, JoyPad2,
			}
		}

		/// <summary>
		/// The sounds object itself is kept, with every clip released.
		/// </summary>
		public void ClearByApplicationReboot() {
			userScoreData = null;
			userConfigData = null;
			if (sounds != null) {
				sounds.Dispose();
			}
		}

		public MessageDialogUI CreateMessageDialogUI(string title, string message, bool richText = true) {
			// Returns null when no prefab is assigned, so callers must check the result.
			if (MessageDialogUiPrefab == null) {
				return null;
			}

			MessageDialogUI createdUI = Instantiate(MessageDialogUiPrefab);
			// The dialog starts closed and is not placed on any canvas here; the caller adds it.
			createdUI.Closed();
			createdUI.Setup(title, message, richText);

			return createdUI;
		}

		public CancelableMessageDialogUI CreateCancelableMessageDialogUI(string title, string message) {
			if(CancelableMessageDialogUIPrefab == null) {
				return null;
			}
			CancelableMessageDialogUI createdUI = Instantiate(CancelableMessageDialogUIPrefab);
			createdUI.Closed();
			createdUI.Setup(title, message);

			return createdUI;
		}
	}
}

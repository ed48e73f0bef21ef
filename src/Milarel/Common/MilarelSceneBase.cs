/*
 * Content scene base that reaches the game facilitator for its resource loader, UI layers, loading
 * overlay and API calls. The resource loader is added on first request and disposed when the scene
 * finishes. API calls register the scene as a requester on first use, and finishing the scene
 * unregisters it, which cancels its pending calls.
 */
using System;
using Milarel.Network;
using RenmeTra.Network.Api;
using RenmeTra.ResourceLoader;
using RenmeTra.SceneFsm;
using RenmeTra.UI;
using UnityEngine;

namespace Milarel.Common {

	/// <summary>
	/// 中央のコンテンツシーンのベースクラス. Milarel フレームワーク専用
	/// </summary>
	public class MilarelSceneBase : SceneBase {
		private ResourceLoader resourceLoader;

		public MilarelGameFacilitator MilarelGameFacilitator {
			get {
				return (MilarelGameFacilitator)Facilitator;
			}
		}

		/// <summary>
		/// アセットバンドル対応のリソースローダを提供します. シーンが終了すると、破棄されます
		/// </summary>
		/// <returns>リソースローダー</returns>
		protected ResourceLoader GetResourceLoader() {
			// Added as a component on the scene's own object on first use and wired to the
			// facilitator's shared asset bundle loader.
			if (resourceLoader == null) {
				resourceLoader = gameObject.AddComponent<ResourceLoader>();
				resourceLoader.AcceptAssetBundleLoader(((MilarelGameFacilitator)Facilitator).GetAssetBundleFileLoader());
			}
			return resourceLoader;
		}

		/// <summary>
		/// UIをメイン画面に配置します
		/// </summary>
		/// <param name="ui">配置するUI</param>
		public override void AddUI(UIBase ui, RenmeTra.UI.UICanvas.Layers targetLayer = RenmeTra.UI.UICanvas.Layers.MainLayer, bool destroyWithScene = true) {
			// MainLayer requests go to the content layer inside MainLayer; other layers go
			// straight to the canvas.
			if (targetLayer == RenmeTra.UI.UICanvas.Layers.MainLayer) {
				AddUI(ui, MilarelUICanvas.InContentLayers.ContentLayer, destroyWithScene);
			} else {
				MilarelGameFacilitator.MilarelUICanvas.AddUI(ui.gameObject, targetLayer);
			}
			if (destroyWithScene) {
				PutManageUIForDestroyWithScene(ui);
			}
		}
		public void AddUI(UIBase ui, MilarelUICanvas.InContentLayers targetLayer = MilarelUICanvas.InContentLayers.ContentLayer, bool destroyWithScene = true) {
			MilarelGameFacilitator.MilarelUICanvas.AddUI(ui.gameObject, targetLayer);
			if (destroyWithScene) {
				PutManageUIForDestroyWithScene(ui);
			}
		}

		public void ShowLoadingUI() {
			((MilarelGameFacilitator)Facilitator).ShowLoading();
		}

		public void HideLoadingUI() {
			((MilarelGameFacilitator)Facilitator).HideLoading();
		}

		public void AcceptNetworkSessionId(string sessionId) {
			MilarelApiManager.GetInstance().AcceptSessionId(sessionId);
		}

		public void ApiRequest(IApi api, Action<IApi> onCompleteRequest) {
			// Registration is idempotent, so every call may register again safely before
			// requesting.
			MilarelGameFacilitator.RegistApiRequester(this);
			MilarelGameFacilitator.ApiRequest(this, api, onCompleteRequest);
		}

		public void CancelAllApiRequest() {
			MilarelGameFacilitator.CancelAllApiRequest(this);
		}

		public override void OnFinishScene() {
			base.OnFinishScene();
			if (resourceLoader != null) {
				resourceLoader.Dispose();
			}

			// Unregistering cancels this scene's calls and clears their forwarding, so no callback
			// reaches a finished scene.
			MilarelGameFacilitator.UnRegistRequester(this);
		}
	}
}

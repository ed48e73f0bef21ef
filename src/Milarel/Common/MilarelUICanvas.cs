using System;
using RenmeTra.UI;
using UnityEngine;
using Milarel.Components.Common;

namespace Milarel.Common {
	/// <summary>
	/// <para>Milarel が提供する GUI Canvas.</para>
	/// <para>UI に追加する際は、下記のレイヤーに追加してください</para>
	/// <para>           <see cref="UICanvas">RenmeTra.UI.UICanvas:</see>                  </para>
	/// <para>           ＋----------------------------------------+</para>
	/// <para>           ｜  <see cref="UICanvas.Layers.MainLayer"/>    ｜</para>
	/// <para>           ｜    <see cref="InContentLayers.ContentLayer"/>      ｜</para>
	/// <para>           ｜  <see cref="UICanvas.Layers.ForegroundLayer"/>    ｜</para>
	/// <para>           +----------------------------------------+</para>
	/// </summary>
	public class MilarelUICanvas : UICanvas {
		[Serializable]
		public class LayerInfo {
			[SerializeField]
			public InContentLayers Layer;
			[SerializeField]
			public RectTransform rectTransform;
		}

		/// <summary>
		/// コンテンツレイヤー. Inspector で紐づけます
		/// </summary>
		[SerializeField]
		private LayerInfo[] contentLayers;

		/// <summary>
		/// MilarelUICanvas の初期化が済んでいるかどうか
		/// </summary>
		private bool milarelUiCanvasIsInitialized;


		/// <summary>
		/// コンテンツレイヤーを MainLayer の中に配置し、セーフエリアを設定します
		/// </summary>
		public override void Initialize() {
			base.Initialize();

			// 2 回目は処理しない
			if (milarelUiCanvasIsInitialized) {
				return;
			}
			milarelUiCanvasIsInitialized = true;

			// MainLayer の中にレイヤーを追加していく
			RectTransform mainLayerRectTransform = GetUILayerRectTransform(Layers.MainLayer);
			// Layers are attached in array order, so later entries are drawn above earlier ones in
			// MainLayer.
			for (int index = 0; index < contentLayers.Length; index++) {
				if (contentLayers[index].rectTransform != null) {
					contentLayers[index].rectTransform.SetParent(mainLayerRectTransform, false);
				}
			}

			GetUILayerRectTransform(Layers.MainLayer).gameObject.AddComponent<SafeAreaBounds>();
		}


		/// <summary>
		/// UI を追加します. コンテンツレイヤーはレイヤー単位で追加できるようにします
		/// </summary>
		/// <param name="uiGameObject">Add する UIGameObject</param>
		/// <param name="targetLayer">追加先のコンテンツレイヤー</param>
		public void AddUI(GameObject uiGameObject, InContentLayers targetLayer) {


			RectTransform targetLayerRectTransform = GetUILayerRectTransform(targetLayer);
			if (targetLayerRectTransform != null ) {
				uiGameObject.GetComponent<RectTransform>().SetParent(targetLayerRectTransform, false);
			}
		}
		/// <summary>
		/// Returns the first entry with a matching layer, or null when there is none.
		/// </summary>
		public RectTransform GetUILayerRectTransform(InContentLayers targetLayer) {
			for (int index = 0; index < contentLayers.Length; index++) {
				if(contentLayers[index].Layer == targetLayer) {
					return contentLayers[index].rectTransform;
				}
			}
			return null;
		}

		/// <summary>
		/// UI Milarel が Content 層に用意したレイヤー
		/// </summary>
		public enum InContentLayers {
			ContentLayer
		}
	}
}

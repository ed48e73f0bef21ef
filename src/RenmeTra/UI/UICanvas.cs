/*
 * Builds a screen-space UI setup in code. Create makes a GameObject with a camera that renders
 * only one layer and a canvas scaled from a reference resolution. Initialize then adds four
 * full-size child layers ordered back to front. Callers must call Initialize before AddUI or
 * GetUILayerRectTransform, because the layer dictionary stays null until then. UI objects are
 * placed by reparenting their RectTransform under a layer, so sibling order among the layers
 * decides what draws on top.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace RenmeTra.UI
{
    /// <summary>
    /// 2D用のUI目的Canvas
    /// Camera、Canvasのセットアップ、描画用Layerの作成までを目的とする
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(CanvasScaler))]
    [RequireComponent(typeof(GraphicRaycaster))]
    public class UICanvas : MonoBehaviour
    {
        /// <summary> 管理目的Layer </summary>
        public enum Layers
        {
            /// <summary> 背景用Layer </summary>
            BackgroundLayer = 0,
            /// <summary> メインとなる描画用Layer </summary>
            MainLayer,
            /// <summary> フェード用Layer </summary>
            FadingLayer,
            /// <summary> 最前面のLayer </summary>
            ForegroundLayer,
        }

        /// <summary> Unityのcanvas </summary>
        protected Canvas canvas;
        /// <summary> Unityのcanvas Scaler </summary>
        protected CanvasScaler canvasScaler;
        /// <summary> Unityのcanvas Graphic Raycaster </summary>
        protected GraphicRaycaster graphicRaycaster;
        /// <summary> 管理するLayer一覧 </summary>
        protected Dictionary<int, RectTransform> layers;

        /// <summary> Camera </summary>
        [SerializeField]
        private Camera uiCamera;
        /// <summary> 初期化済みかフラグ </summary>
        private bool isInitialized;

        /// <summary>
        /// UI用のCamera
        /// </summary>
        public Camera UICamera { get { return uiCamera; } }
        /// <summary>
        /// LayerId
        /// </summary>
        public int LayerId { get { return gameObject.layer; } }
        /// <summary>
        /// CanvasScaler
        /// </summary>
        public CanvasScaler CanvasScaler { get { return canvasScaler ?? (canvasScaler = GetComponent<CanvasScaler>()); } }
        /// <summary>
        /// 基準とする解像度
        /// </summary>
        public Vector2 ScreenReferenceResolution { get { return CanvasScaler.referenceResolution; } }

        /// <summary>
        /// 対象のLayerMaskを指定してUICanvasを生成する
        /// 生成後、このクラスをGameObjectアタッチし、Initializeを呼ぶこと
        /// 呼ばなかった場合、Initialize()も呼ばれない
        /// </summary>
        /// <param name="width">基準とする横幅</param>
        /// <param name="height">基準とする高さ</param>
        /// <param name="layerMaskName">対応するLayerMaskの名前</param>
        public static UICanvas Create(float width, float height, string layerMaskName)
        {
            // The name must be a layer defined in the project; NameToLayer gives -1 for an unknown
            // name.
            int layerId = LayerMask.NameToLayer(layerMaskName);

            GameObject obj = new GameObject("UICanvas");
            // Adding UICanvas also adds Canvas, CanvasScaler and GraphicRaycaster through its
            // RequireComponent attributes, which is why CreateCanvas fetches them rather than
            // always adding them.
            var canvas = obj.AddComponent<UICanvas>();

            canvas.CreateDefault(width, height, layerId);

            return canvas;
        }

        /// <summary>
        /// デフォルト条件で生成する
        /// Canvas、UI用Cameraの生成、Layerの生成を含む
        /// </summary>
        /// <param name="width">基準とする横幅</param>
        /// <param name="height">基準とする高さ</param>
        /// <param name="layerId">Layerの番号</param>
        private void CreateDefault(float width, float height, int layerId)
        {
            // The camera must exist first because CreateCanvas assigns it as the canvas
            // worldCamera. CreateCanvas must run before the resolution is set because it fills
            // canvasScaler.
            CreateUICamera(layerId);
            CreateCanvas();

            // canvas scaler
            canvasScaler.referenceResolution = new Vector2(width, height);

            // Layerを設定
            gameObject.layer = layerId;
        }

        /// <summary>
        /// GameObjectのActive後に呼ばれる
        /// 初期化を行いたい場合は、オーバーライドして使用する
        /// </summary>
        public virtual void Initialize()
        {
            // Repeat calls return here, so the layer dictionary is built once and existing layer
            // objects are kept.
            if (isInitialized) return;

            // Layers are created and parented in enum order, and each SetParent adds the last
            // sibling, so BackgroundLayer draws first and ForegroundLayer draws over all others;
            // dictionary keys are the enum values 0 to 3.
            isInitialized = true;

            // レイヤー作成
            layers = new Dictionary<int, RectTransform>()
            {
                { (int)Layers.BackgroundLayer,
                    CreateLayer(UICanvas.Layers.BackgroundLayer, this.gameObject.layer) },

                { (int)Layers.MainLayer,
                    CreateLayer(UICanvas.Layers.MainLayer, this.gameObject.layer) },

                { (int)Layers.FadingLayer,
                    CreateLayer(UICanvas.Layers.FadingLayer, this.gameObject.layer) },

                { (int)Layers.ForegroundLayer,
                    CreateLayer(UICanvas.Layers.ForegroundLayer, this.gameObject.layer) },
            };
        }

        /// <summary>
        /// Layerの生成
        /// </summary>
        /// <param name="layer">Layer名</param>
        private RectTransform CreateLayer(UICanvas.Layers layer, int layerId)
        {
            string name = layer.ToString();
            return CreateLayer(name, layerId);
        }

        /// <summary>
        /// Layerの生成
        /// </summary>
        /// <param name="layerName">Layer名</param>
        protected RectTransform CreateLayer(string layerName, int layerId)
        {
            // The new object takes the canvas layer id so the UI camera's culling mask still
            // includes it.
            GameObject obj = new GameObject(layerName) { layer = layerId };
            RectTransform rect = obj.AddComponent<RectTransform>();

            // Anchors spanning 0 to 1 with zero sizeDelta and anchoredPosition stretch the layer
            // to exactly fill the canvas at any resolution.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = Vector2.zero;
            rect.SetParent(transform, false);

            return rect;
        }

        /// <summary>
        /// UIレイヤの各カメラの生成
        /// </summary>
        /// <param name="layerId"></param>
        private void CreateUICamera(int layerId)
        {
            GameObject obj = new GameObject("UICamera");
            uiCamera = obj.AddComponent<Camera>();
            uiCamera.clearFlags = CameraClearFlags.SolidColor;
            // This camera renders only the UI layer; for example, layer id 5 gives mask 1 << 5 =
            // 32.
            uiCamera.cullingMask = 1 << layerId;
            uiCamera.orthographic = true;
            uiCamera.orthographicSize = 1.0f;
            uiCamera.useOcclusionCulling = true;

            // The z offset is set before parenting, and SetParent with false keeps it as the local
            // position, so the camera sits 1000 units behind the canvas object.
            Vector3 pos = uiCamera.gameObject.transform.localPosition;
            pos.z = -1000.0f;
            uiCamera.gameObject.transform.localPosition = pos;
            uiCamera.gameObject.transform.SetParent(transform, false);
        }

        /// <summary>
        /// Canvas、CanvasScalerの生成
        /// </summary>
        private void CreateCanvas()
        {
            // canvas
            canvas = GetOrAddComponent<Canvas>();
            // In ScreenSpaceCamera mode, UICamera draws the canvas on a plane 100 units in front
            // of it.
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.pixelPerfect = false;
            canvas.worldCamera = UICamera;
            canvas.planeDistance = 100.0f;

            // canvas scaler 解像度に合わせて拡縮
            canvasScaler = GetOrAddComponent<CanvasScaler>();
            // The canvas scales with screen size. In Shrink mode the scale is the larger of the
            // width and height ratios, so matchWidthOrHeight is not used. With a reference of
            // 1136x640 on a 2272x1080 screen, the ratios are 2.0 and 1.6875, the scale is 2.0 and
            // the canvas becomes 1136x540, never larger than the reference.
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.matchWidthOrHeight = 0.0f;
            canvasScaler.referencePixelsPerUnit = 100.0f;
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;

            // graphic raycaster
            graphicRaycaster = GetOrAddComponent<GraphicRaycaster>();
            // Back-facing graphics still receive raycasts, and no 2D or 3D physics objects block
            // UI hits.
            graphicRaycaster.ignoreReversedGraphics = false;
            graphicRaycaster.blockingObjects = GraphicRaycaster.BlockingObjects.None;
        }

        /// <summary>
        /// コンポーネントを取得し、なければ追加
        /// </summary>
        private T GetOrAddComponent<T>() where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component == null)
                component = gameObject.AddComponent<T>();

            return component;
        }

        /// <summary>
        /// UIGameObjectを登録する
        /// </summary>
        /// <param name="uiGameObject">対象GameObject</param>
        /// <param name="targetLayer">対象のLayer</param>
        public virtual void AddUI(GameObject uiGameObject, UICanvas.Layers targetLayer)
        {
            AddUI(uiGameObject, (int)targetLayer);
        }

        /// <summary>
        /// 対象のレイヤーのRectTransformを取得する
        /// </summary>
        /// <param name="targetLayer">対象のレイヤー</param>
        /// <returns>指定したレイヤーのRectTransform、存在しない場合はnull</returns>
        public RectTransform GetUILayerRectTransform(UICanvas.Layers targetLayer)
        {
            return GetUILayerRectTransform((int)targetLayer);
        }

        /// <summary>
        /// UIGameObjectを登録する
        /// </summary>
        /// <param name="uiGameObject">対象GameObject</param>
        /// <param name="targetLayerId">対象のLayerId</param>
        public virtual void AddUI(GameObject uiGameObject, int targetLayerId)
        {
            // Unknown layer ids are ignored silently. The object must have a RectTransform, and
            // Initialize must already have built the layers.
            if (layers.ContainsKey(targetLayerId))
            {
                uiGameObject.GetComponent<RectTransform>().SetParent(layers[targetLayerId], false);
            }
        }

        /// <summary>
        /// 対象のレイヤーのRectTransformを取得する
        /// </summary>
        /// <param name="targetLayerId">対象のレイヤーID</param>
        /// <returns>指定したレイヤーのRectTransform、存在しない場合はnull</returns>
        public virtual RectTransform GetUILayerRectTransform(int targetLayerId)
        {
            // Returns null for ids outside the four built layers, such as an int that matches no
            // Layers value.
            if (layers.ContainsKey(targetLayerId))
            {
                return layers[targetLayerId];
            }

            return null;
        }
    }
}

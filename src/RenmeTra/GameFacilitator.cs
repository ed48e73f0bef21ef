/*
 * Boots and runs the game's root object. On Awake it builds the UI canvas, the event system and
 * the fade module under itself, and starts recording exceptions that are logged from any thread.
 * After a short delay it loads the initial main scene from Resources. Only one main scene is held
 * in CurrentMainScene at a time: starting another finishes the current one, may push it onto a
 * bounded history for StartPreviousScene, and then loads the new prefab asynchronously.
 * Independent scenes run alongside it and are tracked so ReBoot can finish them, and recorded
 * exceptions reach OnCatchUnhandledException on the next Update.
 */
using RenmeTra.Exceptions;
using RenmeTra.ObjectCache;
using RenmeTra.SceneFsm;
using RenmeTra.UI;
using RenmeTra.UI.Fade;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RenmeTra
{
	public class GameFacilitator : MonoBehaviour
	{
		[SerializeField]
		private string initialScenePrefabName;
		[SerializeField]
		private UICanvas canvasPrefab;
		[SerializeField]
		private FadeModule defaultFadeModulePrefab;
		[SerializeField]
		private bool measureStatePerformance = false;
		/// <summary>
		/// Read only in Boot when the History is built, so changing it after Awake has no effect.
		/// </summary>
		[SerializeField]
		private int sceneHistoryCapacity = 30;

		/// <summary>
		/// Written by the logging callback and consumed in Update; only the latest one is kept, so
		/// if two exceptions arrive before the next frame only the second reaches
		/// OnCatchUnhandledException.
		/// </summary>
		private Exception acceptedException = null;
		private bool isMonitoringLogMessage = false;
		private History sceneHistory;

		/// <summary>
		/// StartIndependentScene adds to this list and only ReBoot clears it, so a scene destroyed
		/// in between stays listed and compares equal to null, which ReBoot skips.
		/// </summary>
		private readonly List<SceneBase> managedIndependenceScenes = new List<SceneBase>();

		/// <summary>
		/// Null from the moment StartScene finishes the old scene until the async load completes,
		/// and stays null if the prefab is not found.
		/// </summary>
		public SceneBase CurrentMainScene
		{
			get;
			private set;
		}

		public bool MeasureStatePerformance
		{
			get
			{
				return measureStatePerformance;
			}
		}

		public UIEvenetSystem UIEvenetSystem
		{
			get;
			private set;
		}

		public UICanvas UICanvas
		{
			get;
			private set;
		}

		public FadeModule FadeModule
		{
			get;
			private set;
		}

		private void Awake()
		{
			Boot();
		}

		protected virtual void Boot()
		{
			// Subscribes first so that exceptions logged during the rest of booting are also
			// recorded.
			StartMonitoringLogMessage();


			//UIのCanvasを作成する
			UICanvas = canvasPrefab == null ? CreateUICanvas(960, 740, "UI", transform) : CreateUICanvasFromPrefab(canvasPrefab, transform);
			UICanvas.Initialize();
			UICanvas.transform.SetParent(transform, false);

			// UIのイベントシステムを作成する
			UIEvenetSystem = UIEvenetSystem.Create();
			UIEvenetSystem.transform.SetParent(transform, false);

			// Must come after the canvas exists, because ChangeFadeModule passes UICanvas to
			// InitializeModule.
			CreateDefaultFadeModule();
			FadeModule.FadeOutImmidiate();


			// On the first boot sceneHistory is still null, so this does nothing.
			ClearSceneHistory();
			sceneHistory = new History(sceneHistoryCapacity);

			// WaitForSeconds uses scaled time, so with Time.timeScale at 0 the initial scene never
			// starts.
			Wait(0.1f, () =>
			{
				// Start Initial Main Scene.
				StartScene(initialScenePrefabName);
			});
		}

		/// <summary>
		/// CanvasのScaleModeをScaleWithScreenSizeで作成する。解像度ははcanvasWidthとcanvasHeightで渡した値になる
		/// </summary>
		/// <param name="canvasWidth"></param>
		/// <param name="canvasHeight"></param>
		/// <param name="canvasName"></param>
		/// <param name="canvasParentTransform"></param>
		public static UICanvas CreateUICanvas(float canvasWidth, float canvasHeight, string canvasName, Transform canvasParentTransform)
		{
			UICanvas canvas = UICanvas.Create(canvasWidth, canvasHeight, canvasName);
			canvas.Initialize();
			canvas.transform.SetParent(canvasParentTransform, false);

			return canvas;
		}

		/// <summary>
		/// CanvasPrefabからCanvasを作成する
		/// </summary>
		/// <param name="uiCanvasPrefab"></param>
		/// <param name="canvasParentTransform"></param>
		public static UICanvas CreateUICanvasFromPrefab(UICanvas uiCanvasPrefab, Transform canvasParentTransform)
		{
			UICanvas canvas = Instantiate(uiCanvasPrefab);
			canvas.Initialize();
			canvas.transform.SetParent(canvasParentTransform, false);

			return canvas;
		}

		public virtual void ReBoot()
		{
			StartMonitoringLogMessage();

			// Checking InUse avoids creating the cache manager only to reset it.
			if (ObjectCacheManager.InUse)
			{
				ObjectCacheManager.Instance.Initialize();
			}


			// Independent scenes are finished before the main scene, and the list is emptied so
			// they are not finished again on a later reboot.
			managedIndependenceScenes.ForEach(scene =>
			{
				if (scene != null)
				{
					scene.FinishScene(null, false);
				}
			});

			managedIndependenceScenes.Clear();


			if (CurrentMainScene != null)
			{
				CurrentMainScene.FinishScene(null, false);
			}

            ClearSceneHistory();


			// Runs after the scenes are finished so that their assets are no longer referenced and
			// can be unloaded.
			Resources.UnloadUnusedAssets();
			GC.Collect();

			Wait(0.1f, () =>
			{
				// Start Initial Main Scene.
				StartScene(initialScenePrefabName);
			});
		}

		public void ClearSceneHistory()
		{
			if (sceneHistory != null)
            {
				sceneHistory.Clear();
			}
		}

		protected void StartMonitoringLogMessage()
		{
			// Subscribing twice would run the handler twice for each message.
			if (isMonitoringLogMessage) return;

			// The threaded event fires on whichever thread logged, so the handler only stores the
			// exception and leaves handling to Update on the main thread.
			Application.logMessageReceivedThreaded += LogMessageReceived;
			isMonitoringLogMessage = true;
		}

		protected void StopMonitoringLogMessage()
		{
			if (!isMonitoringLogMessage) return;

			Application.logMessageReceivedThreaded -= LogMessageReceived;
			isMonitoringLogMessage = false;
		}

		private void OnDestroy()
		{
			StopMonitoringLogMessage();
		}

		private void LogMessageReceived(string logString, string stackTrace, LogType logType)
		{
			// Only LogType.Exception is recorded; Debug.LogError messages are ignored, and only
			// the message text is kept, not the stack trace.
			if (logType == LogType.Exception)
			{
				AcceptException(new UnhandledException(logString));
			}
		}

		public void AcceptException(Exception exception)
		{
			acceptedException = exception;
		}

		private void Wait(float sec, Action callback)
		{
			StartCoroutine(WaitCoroutine(sec, callback));
		}

		private static IEnumerator WaitCoroutine(float sec, Action callback)
		{
			yield return new WaitForSeconds(sec);
			callback();
		}

		public void CreateDefaultFadeModule()
		{
			if (defaultFadeModulePrefab == null)
			{
				ChangeFadeModule(Resources.Load<FadeModule>("DefaultFadeModule"));
			}
			else
			{
				ChangeFadeModule(defaultFadeModulePrefab);
			}
		}

		public void ChangeFadeModule(FadeModule fadeModulePrefab)
		{
			if (FadeModule != null)
			{
				Destroy(FadeModule.gameObject);
				FadeModule = null;
			}

			FadeModule = Instantiate(fadeModulePrefab);
			FadeModule.InitializeModule(UICanvas);
		}

		private void Update()
		{
			if (acceptedException != null)
			{
				OnCatchUnhandledException(acceptedException);

				acceptedException = null;
			}

			// Back key event Handling.
			if (CurrentMainScene != null)
			{
				// Unity maps the Android back button to KeyCode.Escape, so this covers both;
				// nothing happens while no main scene is loaded.
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					CurrentMainScene.AcceptPressedBackKey();
				}
			}
		}

		public virtual void StartScene(string scenePrefabName, object sceneParameter = null, bool addToHistory = true)
		{
			if(CurrentMainScene != null)
			{
				// The push depends on the outgoing scene's HistoryAdditionTarget, which was set
				// from addToHistory when that scene started. For example, after StartScene("B", p,
				// false) and then StartScene("C"), B is not recorded.
				if(sceneHistory != null && CurrentMainScene.HistoryAdditionTarget)
				{
					sceneHistory.Push(CurrentMainScene.GetType(), CurrentMainScene.ScenePrefabName, CurrentMainScene.SceneInitialParameter);
				}
				CurrentMainScene.FinishScene(null);
				CurrentMainScene = null;
			}

			Resources.UnloadUnusedAssets();

			// The prefab loads asynchronously; until the callback runs, CurrentMainScene is null,
			// so the back key and StartPreviousScene do nothing.
			StartCoroutine(LoadScenePrefab(scenePrefabName, (scenePrefab) =>
			{
				if (scenePrefab == null)
				{
					Debug.LogError(string.Format("Not found scene({0}).", scenePrefabName));
					return;
				}

				CurrentMainScene = Instantiate(scenePrefab);
				CurrentMainScene.HistoryAdditionTarget = addToHistory;
				if(addToHistory)
                {
					// ScenePrefabName is set only for scenes that will be pushed, which are the
					// only ones whose name the history needs.
					CurrentMainScene.ScenePrefabName = scenePrefabName;
					CurrentMainScene.name = scenePrefab.name;
				}
				// Initializes before starting the state machine, both with the same parameter;
				// main scenes get no finish callback.
				CurrentMainScene.InitializeScene(this, sceneParameter, SceneBase.SceneTypes.Main, null);
				CurrentMainScene.BeginFsm(sceneParameter);

				// Subclass hook; it is not reached when the prefab is missing.
				OnCompleteLoadMainScene();
			}));
		}

		private IEnumerator LoadScenePrefab(string scenePrefabName, Action<SceneBase> onCompleteLoad)
		{
			ResourceRequest loadOperation = Resources.LoadAsync<SceneBase>(scenePrefabName);

			yield return loadOperation;

			if(onCompleteLoad != null)
            {
				onCompleteLoad((SceneBase)loadOperation.asset);
            }
		}

		public virtual SceneBase StartIndependentScene(string scenePrefabName, object sceneParameter = null, Action<object> onFinished = null)
		{
			// Loads synchronously, unlike main scenes, so the scene is running when this returns;
			// returns null if the prefab is missing.
			SceneBase scenePrefab = Resources.Load<SceneBase>(scenePrefabName);
			if (scenePrefab == null)
			{
				Debug.LogError(string.Format("Not found scene({0}).", scenePrefabName));
				return null;
			}

			var scene = Instantiate(scenePrefab);
			scene.name = scenePrefab.name;
			managedIndependenceScenes.Add(scene);

			scene.InitializeScene(this, sceneParameter, SceneBase.SceneTypes.Independence, onFinished);
			scene.BeginFsm(sceneParameter);

			return scene;
		}

		public bool CanStartPreviousScene()
        {
			if (sceneHistory == null)
				return false;
			if (sceneHistory.HistoryCount() < 1)
				return false;

			return true;
		}

		public virtual void StartPreviousScene()
        {
			// While the next main scene is still loading there is no scene to leave, and going back
			// does nothing.
			if(CanStartPreviousScene() && CurrentMainScene != null)
            {
				var prevSceneHistory = sceneHistory.Pop();
				// Stops StartScene from pushing the scene being left. For example, with history
				// [A] and B current, Pop yields A, B is not recorded, and the history ends up
				// empty.
				CurrentMainScene.HistoryAdditionTarget = false;
				// addToHistory keeps its default of true, so the restored scene is recorded again
				// when it is left.
				StartScene(prevSceneHistory.ScenePrefabPath, prevSceneHistory.SceneParameter);
			}
        }

		/// <summary>
		/// Empty hook; subclasses receive here, on the main thread, the exceptions recorded by
		/// AcceptException.
		/// </summary>
		protected virtual void OnCatchUnhandledException(Exception unhandledException)
		{
		}

		protected virtual void OnCompleteLoadMainScene()
		{
		}
	}
}

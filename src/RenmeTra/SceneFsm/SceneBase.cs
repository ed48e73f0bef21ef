/*
 * Base component for a scene run as a finite state machine. InitializeScene must run first,
 * because adding UI and starting child scenes go through the Facilitator it stores. The scene
 * tracks the UIs and child scenes it owns; FinishScene runs the OnFinishScene hook, notifies the
 * finish callback once, destroys the owned UIs, finishes child scenes recursively, clears its
 * parameters and destroys its GameObject. Back-key presses are forwarded to the active state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenmeTra.UI;
using Caltavik.SimpleFsm;

namespace RenmeTra.SceneFsm{

  public abstract class SceneBase : SimpleFsmBehaviour{
    /// <summary>シーンのタイプ</summary>
    public enum SceneTypes{
      Main,
      Independence,
    }

    /// <summary>シーン毎に表示されるUI一覧</summary>
    private readonly List<UIBase> uiList = new List<UIBase>();

    /// <summary>管理されている子シーン</summary>
    private readonly List<SceneBase> managedChildScenes = new List<SceneBase>();

    /// <summary>シーンの初期化完了判定</summary>
    public bool SceneIsInitialized { get; private set; }

    /// <summary>シーンファサード</summary>
    public GameFacilitator Facilitator { get; private set; }

    /// <summary>シーンのタイプ</summary>
    public SceneTypes SceneType { get; private set; }

    /// <summary>次の状態に遷移する時に初期化に使用するパラメータ</summary>
    public object ParameterToNextState { get; private set; }

    /// <summary>シーン起動時に指定された初期化データ</summary>
    public object SceneInitialParameter { get; private set; }

    /// <summary>シーン終了時に呼ばれるコールバック</summary>
    private Action<object> onFinalizeSceneCallback;

    /// <summary>親シーン</summary>
    protected SceneBase ParentScene;

    /// <summary>シーン起動時に指定するPrefab名</summary>
    [NonSerialized]
    public string ScenePrefabName;

    /// <summary>ヒストリーへの追加対象か</summary>
    [NonSerialized]
    public bool HistoryAdditionTarget;

    /// <summary>
    /// Only the next-state parameter is cleared; SceneInitialParameter keeps the original value
    /// until the scene finishes.
    /// </summary>
    public void ClearParameterToNextState(){
      ParameterToNextState = null;
    }

    /// <summary>初期化処理</summary>
    public void InitializeScene(GameFacilitator facilitator, object parameterForInitialState, SceneTypes sceneType, Action<object> onFinalize = null) {
      Facilitator = facilitator;
      ParameterToNextState = parameterForInitialState;
      SceneInitialParameter = parameterForInitialState;
      SceneType = sceneType;
      onFinalizeSceneCallback = onFinalize;

      SceneIsInitialized = true;
    }


    /// <summary>シーン上にUIを表示する</summary>
    /// <param name="ui">UIオブジェクト</param>
    /// <param name="targetLayer">表示するレイヤー</param>
    /// <param name="destroyWithScene">UIと同期して死ぬか</param>
    public virtual void AddUI(UIBase ui, UICanvas.Layers targetLayer = UICanvas.Layers.MainLayer, bool destroyWithScene = true){
      Facilitator.UICanvas.AddUI(ui.gameObject, targetLayer);

      // UIs kept with false are not destroyed by FinishScene or closed by CloseAllManagedUI.
      if (destroyWithScene) {
        PutManageUIForDestroyWithScene(ui);
      }
    }


    protected void PutManageUIForDestroyWithScene(UIBase ui){
      uiList.Add(ui);
    }

    /// <summary>管理しているUI全てを閉じる</summary>
    /// <remarks>
    /// シーン終了時などで、UIのアウトロ演出を終わらせてから次の処理をおこないたい場合に使用
    /// onCompleteCloseにUIを閉じ終わってから呼ばれる処理を登録して使用する。
    /// </remarks>
    /// <param name="onCompleteClose">全てのUIを閉じ終わった時に呼ばれるコールバック</param>
    protected void CloseAllManagedUI(Action onCompleteClose){
      // With no managed UI, the callback runs at once and synchronously.
      if (uiList == null || uiList.Count <= 0){
        onCompleteClose();
        return;
      }

      // Started before the Close calls. The coroutine runs up to its first yield immediately, so
      // if every UI is already closed the callback fires here, synchronously.
      StartCoroutine(CheckAllCloseUiCoroutine(onCompleteClose));

      // アニメーションが完了してから閉じてもらうおう
      uiList.ForEach(ui => {
        if (!ui.IsClosed){
          ui.Close();
        }
      });
    }

    private IEnumerator CheckAllCloseUiCoroutine(Action onCompleteClose) {
      // Polls once per frame until every managed UI reports IsClosed.
      while (uiList != null && uiList.Count > 0 && uiList.Any(ui => !ui.IsClosed)) {
        yield return null;
      }

      onCompleteClose();
    }

    /// <summary>シーンを終了する</summary>
    public void FinishScene(object returnParameter=null){
      FinishScene(returnParameter, true);
    }

    /// <summary>シーンを終了する</summary>
    public void FinishScene(object returnParameter, bool callFinishSceneCallback){
      // The hook runs before the callback and before any UI or child scene is destroyed.
      OnFinishScene();

      // シーン起動時に指定されたコールバックに通知
      if (callFinishSceneCallback && onFinalizeSceneCallback != null){
        // Cleared before the call, so a FinishScene re-entered from the callback cannot notify
        // twice.
        var callback = onFinalizeSceneCallback;
        onFinalizeSceneCallback = null;
        callback(returnParameter);
      }

      DestroyUiWithScene();
      // Children are finished with the same flag, so their own finish callbacks run only when this
      // one's does.
      FinishChildScenes(callFinishSceneCallback);

      ClearParameterToNextState();
      SceneInitialParameter = null;
      ParentScene = null;

      // Unity destroys the object at the end of the frame, so code after FinishScene still runs
      // this frame.
      Destroy(gameObject);
    }

    private void DestroyUiWithScene(){
      uiList.ForEach(ui =>{
        if (ui != null){
          Destroy(ui.gameObject);
        }
      });
      uiList.Clear();
    }

    private void FinishChildScenes(bool callFinishSceneCallback){
      managedChildScenes.ForEach(childScene =>{        
        if (childScene != null){
          childScene.FinishScene(null, callFinishSceneCallback);
        }
      });
    }

    /// <summary>シーンを終了する</summary>
    /// <remarks>シーン同士の連結用に空のメソッドを定義しておく</remarks>
    public virtual void OnFinishScene(){
    }

    /// <summary>Backキーが押されたことを受け取る。</summary>
    public void AcceptPressedBackKey(){
      // The cast throws if the active action is not a SceneStateBase.
      var activeState = (SceneStateBase)Fsm.ActiveState.ActiveAction;
      if (activeState != null){
        activeState.AcceptPressedBackKey();
      }
    }


    /// <summary>子シーンを開始する</summary>
    /// <remarks>便利メソッド</remarks>
    public SceneBase StartChildScene(string scenePrefabName, object sceneParameter = null, Action<object> onFinished = null) {
      // The child is registered so this scene's FinishScene also finishes it.
      var scene = Facilitator.StartIndependentScene(scenePrefabName, sceneParameter, onFinished);
      scene.ParentScene = this;
      managedChildScenes.Add(scene);

      return scene;
    }

  }
}

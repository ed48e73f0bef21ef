/*
 * Runs the stage-select screen as a state machine of nested states that share the scene's UI
 * instances and player. InitializeState builds the select and detail UIs once, fills the select
 * list with the stages of the current course group, loads the select BGM if it is missing, and
 * then sends Next. IdleState listens to the list cells and the back button; choosing a stage sends
 * Next with that stage's data. StageDetailState needs that data as its parameter and shows the
 * stage with the player in the detail UI. From there it either sends Back or fades out and starts
 * the run scene with the stage.
 */
using System;
using System.Linq;
using DG.Tweening;
using Milarel.Common;
using Milarel.LocalMasterData;
using Milarel.UI.StageSelectScene;
using RenmeTra.ResourceLoader;
using RenmeTra.UI.Components.ScrollListView;
using Run.Components.Run.Stage;
using Run.Components.Run.Player;
using UnityEngine;
using Object = UnityEngine.Object;

// ReSharper disable InconsistentNaming

namespace Milarel.Scene.StageSelectScene
{
    /// <summary>
    /// Holds the inspector prefabs and the instances built from them. The instances outlive state
    /// changes, so each state creates one only while its field is still null.
    /// </summary>
    public class StageSelectScene : MilarelSceneBase
    {
        [SerializeField]
        private RunPlayer runPlayerPrefab;

        [SerializeField]
        private StageSelectUi stageSelectUiPrefab;

        [SerializeField]
        private StageDetailUi stageDetailUiPrefab;

        private StageSelectUi stageSelectUi;

        private StageDetailUi stageDetailUi;

        /// <summary>
        /// Created on the first entry to StageDetailState and reused for every later stage preview.
        /// </summary>
        private RunPlayer runPlayer;

        /// <summary>
        /// Scene path in the form StartScene takes, as used here for the title and run scenes.
        /// </summary>
        public static string ScenePrefabPath = "Scene/StageSelectScene";

        /// <summary>
        /// 待機状態のステートクラスです。
        /// </summary>
        public class IdleState : MilarelSceneStateBase
        {
            private StageSelectScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<StageSelectScene>();
                // Handlers go only onto cells already in CachedCells when the state is entered.
                // Each cell is cast to StageSelectCell, so a cell of any other type throws
                // InvalidCastException.
                this.scene.stageSelectUi.ScrollListView.CachedCells.ForEach(cell =>
                {
                    ((StageSelectCell) cell).OnSelectStageEvent += this.OnSelectStage;
                });
                this.scene.stageSelectUi.OnClickBackEvent += this.OnClickBack;

                // The clip comes from the shared sounds object, which InitializeState fills before
                // it sends Next.
                this.scene.MilarelGameFacilitator.GetAudioManager()
                    .PlayBgm(this.scene.MilarelGameFacilitator.sounds.StageSelectBgm, 0.1f, 0.1f);

                // The list is opened first and the screen fade-in starts after it.
                this.scene.stageSelectUi.Open(null);
                this.scene.MilarelGameFacilitator.FadeModule.FadeIn(null);
            }

            private void OnClickBack()
            {
                this.scene.MilarelGameFacilitator.GetAudioManager()
                    .PlaySe(this.scene.MilarelGameFacilitator.sounds.Cancel);
                this.BackToTitle();
            }

            /// <inherit_doc/>
            public override void OnPressBackKey()
            {
                this.BackToTitle();
            }

            /// <summary>
            /// Handlers come off before the fade, so a tap during the fade-out can't reach
            /// OnSelectStage or OnClickBack again.
            /// </summary>
            private void BackToTitle()
            {
                this.ClearEvents();
                this.scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
                {
                    this.scene.MilarelGameFacilitator.StartScene(TitleScene.TitleScene.ScenePrefabPath, null);
                });
            }

            /// <summary>
            /// Removing a delegate that isn't subscribed does nothing, so OnExitState can run this
            /// again after BackToTitle or OnSelectStage already has.
            /// </summary>
            private void ClearEvents()
            {
                this.scene.stageSelectUi.OnClickBackEvent -= this.OnClickBack;
                this.scene.stageSelectUi.ScrollListView.CachedCells.ForEach(cell =>
                {
                    ((StageSelectCell) cell).OnSelectStageEvent -= this.OnSelectStage;
                });
            }

            /// <summary>
            /// Handlers come off first, then the list closes, then Next carries selectedStage.
            /// StageDetailState requires that value as its parameter.
            /// </summary>
            private void OnSelectStage(RunStageTable.Data selectedStage)
            {
                this.scene.MilarelGameFacilitator.GetAudioManager()
                    .PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);

                this.ClearEvents();

                this.scene.stageSelectUi.Close(null);
                this.scene.SendEvent("Next", selectedStage);
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
                this.ClearEvents();
            }
        }

        /// <summary>
        /// 初期化状態のステートクラスです。
        /// </summary>
        public class InitializeState : MilarelSceneStateBase
        {
            private StageSelectScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<StageSelectScene>();

                // Each UI is built once per scene instance. On re-entry the existing UI is reused,
                // and only its data is refreshed below.
                if (this.scene.stageSelectUi == null)
                {
                    this.scene.stageSelectUi = Object.Instantiate(this.scene.stageSelectUiPrefab);
                    this.scene.AddUI(this.scene.stageSelectUi, MilarelUICanvas.InContentLayers.ContentLayer);
                    this.scene.stageSelectUi.Closed();
                }

                if (this.scene.stageDetailUi == null)
                {
                    this.scene.stageDetailUi = Object.Instantiate(this.scene.stageDetailUiPrefab);
                    this.scene.AddUI(this.scene.stageDetailUi, MilarelUICanvas.InContentLayers.ContentLayer);
                    this.scene.stageDetailUi.Closed();
                }

                // The stage list comes from the course group in the current play mode settings.
                // The select UI also receives the user's scores and those settings.
                var stageDatas =
                    RunStageTable.FindCourseList(this.scene.MilarelGameFacilitator.playModeSettings.CourseGroup);
                this.scene.stageSelectUi.AcceptStageData(stageDatas,
                    this.scene.MilarelGameFacilitator.userScoreData,
                    this.scene.MilarelGameFacilitator.playModeSettings);

                // Next is sent only after the sound loads finish, so IdleState finds the BGM
                // already set.
                this.LoadSounds(() =>
                {
                    this.scene.SendEvent("Next", null);
                });
            }

            /// <summary>
            /// Queues only the clips still missing from the shared sounds object. With everything
            /// already cached, the list is empty and the callback runs at once.
            /// </summary>
            private void LoadSounds(Action onCompleteLoadCallback)
            {
                // サウンド情報はゲームでずっと使うのでインスタンスがない時はMareGameFacilitatorで生成しておく
                if (this.scene.MilarelGameFacilitator.sounds == null)
                {
                    this.scene.MilarelGameFacilitator.sounds =
                        new MilarelGameFacilitator.RunningSounds();
                }

                var loadList =
                    new System.Collections.Generic.List<ResourceLoader.LoadingInfo>();

                // ステージセレクトBgm
                if (this.scene.MilarelGameFacilitator.sounds.StageSelectBgm == null)
                {
                    loadList.Add(
                        this.scene.GetResourceLoader().Load<AudioClip>("Resources://sounds/BGM01",
                            (objects, unused) =>
                            {
                                // A null or empty result leaves StageSelectBgm unset. The load
                                // still counts toward the wait below through its LoadingInfo.
                                if (objects != null && objects.Length > 0)
                                {
                                    this.scene.MilarelGameFacilitator.sounds.StageSelectBgm =
                                        (AudioClip) objects[0];
                                }
                            }));
                }

                this.scene.StartCoroutine(this.WaitLoadResources(loadList, onCompleteLoadCallback));
            }

            /// <summary>
            /// Checks every LoadingInfo once per frame and calls back only when all report Done.
            /// With an empty list it calls back inside the StartCoroutine call, without waiting a
            /// frame.
            /// </summary>
            private System.Collections.IEnumerator WaitLoadResources(
                System.Collections.Generic.List<ResourceLoader.LoadingInfo> loadingList,
                Action onCompleteCallback)
            {
                if (loadingList.Count <= 0)
                {
                    onCompleteCallback?.Invoke();
                    yield break;
                }

                while (loadingList.Any(info =>
                    info.Status != ResourceLoader.LoadingInfo.LoadingStatus.Done))
                {
                    yield return null;
                }

                onCompleteCallback?.Invoke();
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
            }
        }

        /// <summary>
        /// 詳細状態のステートクラスです。
        /// </summary>
        public class StageDetailState : MilarelSceneStateBase
        {
            private StageSelectScene scene;
            private RunStageTable.Data selectedStageData;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<StageSelectScene>();

                // The parameter must be a RunStageTable.Data, like the one IdleState sends with
                // Next. Anything else, including null, becomes null through "as" and throws.
                this.selectedStageData = parameter as RunStageTable.Data;
                if (this.selectedStageData == null)
                {
                    throw new ArgumentException("Not found stage data.");
                }

                this.scene.stageDetailUi.OnClickButtonEvent += this.OnClickButton;
                // The detail UI receives the stage, the user's score looked up by its RunStageId,
                // and the current play mode.
                this.scene.stageDetailUi.AcceptDatas(this.selectedStageData,
                    this.scene.MilarelGameFacilitator.userScoreData.FindScore(this.selectedStageData.RunStageId),
                    this.scene.MilarelGameFacilitator.playModeSettings.PlayMode);

                if (this.scene.runPlayer == null)
                {
                    this.scene.runPlayer = Object.Instantiate(this.scene.runPlayerPrefab);
                }

                // The prefab is loaded synchronously from Resources by the stage's ResourceName,
                // and a missing prefab throws.
                var stagePrefab =
                    Resources.Load<RunStage>(this.selectedStageData.ResourceName);
                if (stagePrefab == null)
                {
                    throw new ArgumentException("Not found stage. " +
                                                this.selectedStageData.ResourceName);
                }

                // A new stage instance is made on every entry. ClearEvents hands it back through
                // DisposeStage when the state is left.
                var stage = Object.Instantiate(stagePrefab);
                this.scene.stageDetailUi.AcceptStageObject(stage, this.scene.runPlayer);

                this.scene.stageDetailUi.Open(null);
                this.scene.MilarelGameFacilitator.FadeModule.FadeIn(null);
            }

            /// <summary>
            /// ClearEvents runs first for both buttons, so a second tap can't start another
            /// transition. A button type other than Back or Play only unsubscribes.
            /// </summary>
            private void OnClickButton(StageDetailUi.ButtonTypes buttonType)
            {
                this.ClearEvents();

                switch (buttonType)
                {
                    case StageDetailUi.ButtonTypes.Back:
                        this.scene.MilarelGameFacilitator.GetAudioManager()
                            .PlaySe(this.scene.MilarelGameFacilitator.sounds.Cancel);
                        this.BackToSelect();
                        break;
                    case StageDetailUi.ButtonTypes.Play:
                        this.scene.MilarelGameFacilitator.GetAudioManager()
                            .PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        this.PlayStage();
                        break;
                }
            }

            /// <inherit_doc/>
            public override void OnPressBackKey()
            {
                this.ClearEvents();
                this.BackToSelect();
            }

            private void BackToSelect()
            {
                this.scene.stageDetailUi.Close(null);
                this.scene.SendEvent("Back", null);
            }

            /// <summary>
            /// The selected stage goes to the run scene as its parameter. The BGM stops over 0.5
            /// seconds while the screen fades, and the run scene starts in the fade-out callback.
            /// </summary>
            private void PlayStage()
            {
                RunScene.RunScene.SceneParameter param =
                    new RunScene.RunScene.SceneParameter()
                    {
                        StageData = this.selectedStageData
                    };

                this.scene.stageDetailUi.Close(null);
                this.scene.MilarelGameFacilitator.GetAudioManager().StopBgm(0.5f);
                this.scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
                {
                    this.scene.MilarelGameFacilitator.StartScene(RunScene.RunScene.ScenePrefabPath, param);
                });
            }

            private void ClearEvents()
            {
                this.scene.stageDetailUi.DisposeStage();
                this.scene.stageDetailUi.OnClickButtonEvent -= this.OnClickButton;
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
                this.ClearEvents();
            }
        }
    }
}

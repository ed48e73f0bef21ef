/*
 * Debug screen that edits the saved user scores. Its buttons mark each trial course of the
 * OneSeconds group cleared, mark the marathon cleared, or delete the save and start a fresh one,
 * and each change is saved at once. InitializeState builds the debug UI once and hands off to
 * IdleState. IdleState listens for clicks until Back or the back key fades out to the title scene.
 */
using Milarel.Common;
using Milarel.LocalMasterData;
using Milarel.LocalSaveData;
using Milarel.LocalSaveData.Data;
using Milarel.UI.DebugScene;
using UnityEngine;

namespace Milarel.Scene.DebugScene
{
    public class DebugScene : Milarel.Common.MilarelSceneBase
    {
        public static string ScenePrefabPath = "Scene/DebugScene";

        [SerializeField] private Milarel.UI.DebugScene.DebugUi debugUiPrefab;

        private Milarel.UI.DebugScene.DebugUi debugUi;

        
#region State
        /// <summary>
        /// Each debug button changes the scores that the title's locks read; Back returns to the title.
        /// </summary>
        public class IdleState : Milarel.Common.MilarelSceneStateBase
        {
            private DebugScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = GetScene<DebugScene>();

                this.scene.debugUi.OnClickButtonEvent += OnClickButton;

                this.scene.debugUi.Open();
                this.scene.MilarelGameFacilitator.FadeModule.FadeIn();
            }

            /// <summary>
            /// The handler stays attached after a click, so the buttons can be pressed again; only
            /// leaving removes it.
            /// </summary>
            void OnClickButton(DebugUi.ButtonTypes buttonType)
            {
                // Read on every click, so after DeleteSave the next click works on the fresh
                // instance.
                var userScore = this.scene.MilarelGameFacilitator.userScoreData;
                switch (buttonType)
                {
                    case DebugUi.ButtonTypes.Back:
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Cancel);
                        BackToTitle();
                        break;
                    case DebugUi.ButtonTypes.ClearTrial:
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        // Every course of the OneSeconds group cleared in trial opens the one seconds run.
                        foreach (var stage in RunStageTable.FindCourseList(MilarelGameFacilitator.PlayModeSettings.CourseGroups.OneSeconds))
                        {
                            // Each score is fetched, flagged and written back with UpdateScore,
                            // and the save happens once, after the loop.
                            var score = userScore.FindScore(stage.RunStageId);
                            score.ClearedInTrial = true;
                            userScore.UpdateScore(score);
                        }
                        userScore.Save();
                        break;
                    case DebugUi.ButtonTypes.ClearMarathon:
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        // A missing marathon record is created, and OnLoaded is called on it
                        // before Cleared is set.
                        if (userScore.MarathonScore == null)
                        {
                            userScore.MarathonScore = new UserScore.MarathonScoreData();
                            userScore.MarathonScore.OnLoaded();
                        }
                        userScore.MarathonScore.Cleared = true;
                        userScore.Save();
                        break;
                    case DebugUi.ButtonTypes.DeleteSave:
                        this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        SaveData.Delete<UserScore>();
                        // Replaces the deleted data with a new instance instead of null, so the
                        // other buttons can keep using userScoreData.
                        this.scene.MilarelGameFacilitator.userScoreData = SaveData.CreateInstance<UserScore>();
                        break;
                }
            }

            void ClearEvents()
            {
                this.scene.debugUi.OnClickButtonEvent -= OnClickButton;
            }

            public override void OnPressBackKey()
            {
                BackToTitle();
            }

            private void BackToTitle()
            {
                // Removes the click handler before the fade so that no button acts during it.
                // OnExitState removes it again, which does nothing if it is already gone.
                ClearEvents();
                this.scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
                {
                    this.scene.MilarelGameFacilitator.StartScene(TitleScene.TitleScene.ScenePrefabPath);
                });
            }

            public override void OnExitState()
            {
                ClearEvents();
            }
        }

        public class InitializeState : Milarel.Common.MilarelSceneStateBase
        {
            private DebugScene scene;

            public override void OnEnterState(object parameter)
            {
                this.scene = GetScene<DebugScene>();

                // The UI is created on the first entry only, and Closed is called on it before
                // IdleState opens it.
                if (this.scene.debugUi == null)
                {
                    this.scene.debugUi = UnityEngine.Object.Instantiate(this.scene.debugUiPrefab);
                    this.scene.AddUI(this.scene.debugUi, Milarel.Common.MilarelUICanvas.InContentLayers.ContentLayer);

                    this.scene.debugUi.Closed();
                }

                this.scene.SendEvent("Next");
            }

            public override void OnExitState()
            {

            }
        }
#endregion
    }
}

/*
 * Runs the title screen as two states that share one scene object. InitializeState makes sure the
 * score data, config, play-mode settings and title UI exist on the shared facilitator, applies the
 * saved volumes and refreshes the lock flags. It then loads any missing title sounds and sends
 * "Next" once they are done. IdleState subscribes to the UI's button event, plays the title music,
 * opens the UI and fades in. Each button either stores a control type, or writes the course group
 * and play mode into the shared settings and fades out to another scene; help opens as a child
 * scene, and the back key quits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Milarel.Common;
using Milarel.LocalMasterData;
using Milarel.LocalSaveData;
using Milarel.LocalSaveData.Data;
using Milarel.UI.RunScene.Controller;
using RenmeTra.ResourceLoader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Milarel.Scene.TitleScene
{
    /// <summary>
    /// Title scene: InitializeState loads the save data and sounds and builds the UI once,
    /// IdleState opens it and leads each title button to its mode.
    /// </summary>
    public class TitleScene : MilarelSceneBase
    {
        public static string ScenePrefabPath = "Scene/TitleScene";

        /// <summary>
        /// Set in the Inspector; InitializeState copies it once into titleUi.
        /// </summary>
        [SerializeField]
        private TitleUi titleUiPrefab;

        /// <summary>
        /// Null until InitializeState first runs; after that the same instance is reused whenever
        /// the scene enters its states again.
        /// </summary>
        private TitleUi titleUi;

        /// <summary>
        /// The one seconds run opens once every course of the OneSeconds group is cleared in trial.
        /// </summary>
        private bool OneSecondsRunUnlocked
        {
            get
            {
                // All gives true for an empty list, so a group with no courses counts as unlocked.
                // Each course's score is looked up by its RunStageId and must have ClearedInTrial
                // set.
                return RunStageTable.FindCourseList(MilarelGameFacilitator.PlayModeSettings.CourseGroups.OneSeconds)
                    .All(stage => MilarelGameFacilitator.userScoreData.FindScore(stage.RunStageId).ClearedInTrial);
            }
        }

        /// <summary>
        /// The ten seconds clock opens once the marathon is cleared.
        /// </summary>
        private bool StopwatchUnlocked
        {
            get
            {
                var marathonScore = MilarelGameFacilitator.userScoreData.MarathonScore;
                // A player with no marathon score yet gets null here, which counts as locked
                // rather than failing.
                return marathonScore != null && marathonScore.Cleared;
            }
        }

        /// <summary>
        /// 初期化状態のステートクラスです。
        /// </summary>
        public class InitializeState : MilarelSceneStateBase
        {
            private TitleScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                // The scene is kept in a field so that LoadSounds and the load callbacks can reach
                // it after this method returns.
                this.scene = this.GetScene<TitleScene>();

                // Score and config are dropped on every reboot, so they are loaded again here.
                if (this.scene.MilarelGameFacilitator.userScoreData == null)
                {
                    // When Load gives null, a fresh instance is created, so the unlock checks
                    // below have score data to read.
                    this.scene.MilarelGameFacilitator.userScoreData =
                        SaveData.Load<UserScore>() ?? SaveData.CreateInstance<UserScore>();
                }

                if (this.scene.MilarelGameFacilitator.userConfigData == null)
                {
                    this.scene.MilarelGameFacilitator.userConfigData =
                        SaveData.Load<UserConfig>() ?? SaveData.CreateInstance<UserConfig>();
                }

                // Volumes are applied on every entry, after the config is ensured above; on a cold
                // start, calling these before that step would read a null config.
                this.scene.MilarelGameFacilitator.GetAudioManager()
                    .SetBaseBgmVolume(this.scene.MilarelGameFacilitator.userConfigData.BgmVolume);
                this.scene.MilarelGameFacilitator.GetAudioManager()
                    .SetBaseSeVolume(this.scene.MilarelGameFacilitator.userConfigData.SeVolume);

                if (this.scene.MilarelGameFacilitator.playModeSettings == null)
                {
                    // Made only when missing, so a control type chosen on an earlier visit to the
                    // title stays in place.
                    this.scene.MilarelGameFacilitator.playModeSettings = new MilarelGameFacilitator.PlayModeSettings();
                }

                if (this.scene.titleUi == null)
                {
                    // The UI is instantiated and added to the content layer only once, then left
                    // closed until IdleState opens it.
                    this.scene.titleUi = Object.Instantiate(this.scene.titleUiPrefab);
                    this.scene.AddUI(this.scene.titleUi, MilarelUICanvas.InContentLayers.ContentLayer);
                    this.scene.titleUi.Closed();
                }

                // These three calls run on every entry, not only when the UI is built, so a mode
                // cleared since the last visit shows as unlocked on return.
                this.scene.titleUi.DebugButtonEnabled(Debug.isDebugBuild);
                this.scene.titleUi.AcceptOneSecondRunUnlocked(this.scene.OneSecondsRunUnlocked);
                this.scene.titleUi.AcceptStopwatchRunUnlocked(this.scene.StopwatchUnlocked);

                // The loading UI shown while the first resources were downloaded ends here.
                this.scene.HideLoadingUI();

                // Next is sent only after every queued sound has finished loading, so the clips
                // exist before the following state plays them.
                this.LoadSounds(() =>
                {
                    this.scene.SendEvent("Next", null);
                });
            }

            /// <summary>
            /// Only clips that are still null are queued. On a return visit with all three loaded,
            /// the list is empty and WaitLoadResources skips its loop. The callback then runs as
            /// soon as StartCoroutine starts the coroutine, without waiting a frame.
            /// </summary>
            private void LoadSounds(Action onCompleteLoadCallback)
            {
                // The holder is created only once; the clips below are stored on it, not on this
                // state.
                if (this.scene.MilarelGameFacilitator.sounds == null)
                {
                    this.scene.MilarelGameFacilitator.sounds =
                        new MilarelGameFacilitator.RunningSounds();
                }

                var sounds = this.scene.MilarelGameFacilitator.sounds;
                var loadList = new List<ResourceLoader.LoadingInfo>();

                if (sounds.TitleBgm == null)
                {
                    // The callback writes the clip into the shared holder; the returned
                    // LoadingInfo is what WaitLoadResources polls.
                    loadList.Add(this.Load("Resources://sounds/BGM00", clip => sounds.TitleBgm = clip));
                }

                if (sounds.Ok == null)
                {
                    loadList.Add(this.Load("Resources://sounds/Se/ok", clip => sounds.Ok = clip));
                }

                if (sounds.Cancel == null)
                {
                    loadList.Add(this.Load("Resources://sounds/Se/cancel", clip => sounds.Cancel = clip));
                }

                this.scene.StartCoroutine(this.WaitLoadResources(loadList, onCompleteLoadCallback));
            }

            private ResourceLoader.LoadingInfo Load(string uri, Action<AudioClip> onLoaded)
            {
                // Only the first loaded object is used, cast to AudioClip; the callback's second
                // argument is ignored.
                return this.scene.GetResourceLoader().Load<AudioClip>(uri, (objects, unused) =>
                {
                    // If the loader returns nothing, the sound stays null.
                    if (objects != null && objects.Length > 0)
                    {
                        onLoaded((AudioClip) objects[0]);
                    }
                });
            }

            private System.Collections.IEnumerator WaitLoadResources(List<ResourceLoader.LoadingInfo> loadingList,
                Action onCompleteCallback)
            {
                // Every load is checked once per frame. If any load never reaches Done, the
                // callback never runs and the scene stays in this state.
                while (loadingList.Any(info => info.Status != ResourceLoader.LoadingInfo.LoadingStatus.Done))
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
        /// 待機状態のステートクラスです。
        /// </summary>
        public class IdleState : MilarelSceneStateBase
        {
            private TitleScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<TitleScene>();
                // Subscribed on each entry. ClearEvents removes it when a scene change starts and
                // again on exit, so the handler is never attached twice.
                this.scene.titleUi.OnClickStartEvent += this.OnClickButton;

                this.scene.MilarelGameFacilitator.GetAudioManager()
                    .PlayBgm(this.scene.MilarelGameFacilitator.sounds.TitleBgm, 0.1f, 0.1f);

                // The UI opens and the screen fades in together; FadeIn is given no completion
                // callback.
                this.scene.titleUi.Open(null);
                this.scene.MilarelGameFacilitator.FadeModule.FadeIn(null);
            }

            private void OnClickButton(TitleUi.ButtonTypes buttonType)
            {
                // Read once. InitializeState created it, so it is not null here, and the cases
                // below write into it before the fade starts.
                var settings = this.scene.MilarelGameFacilitator.playModeSettings;
                switch (buttonType)
                {
                    // The three title patterns choose how the player is controlled.
                    case TitleUi.ButtonTypes.Pt1:
                        // A control type button only stores the choice and plays a sound; the
                        // title stays open and keeps its click handler.
                        this.AcceptControllType(MilarelGameFacilitator.PlayModeSettings.ControllTypes.Gyro);
                        break;
                    case TitleUi.ButtonTypes.Pt2:
                        this.AcceptControllType(MilarelGameFacilitator.PlayModeSettings.ControllTypes.JoyPad);
                        break;
                    case TitleUi.ButtonTypes.Pt3:
                        this.AcceptControllType(MilarelGameFacilitator.PlayModeSettings.ControllTypes.JoyPad2);
                        break;
                    case TitleUi.ButtonTypes.TrialButton:
                        // Trial and Training both use the OneSeconds courses and differ only in
                        // play mode.
                        settings.CourseGroup = MilarelGameFacilitator.PlayModeSettings.CourseGroups.OneSeconds;
                        settings.PlayMode = MilarelGameFacilitator.PlayModeSettings.PlayModes.Trial;
                        this.StartScene(StageSelectScene.StageSelectScene.ScenePrefabPath);
                        break;
                    case TitleUi.ButtonTypes.TrainingButton:
                        settings.CourseGroup = MilarelGameFacilitator.PlayModeSettings.CourseGroups.OneSeconds;
                        settings.PlayMode = MilarelGameFacilitator.PlayModeSettings.PlayModes.Training;
                        this.StartScene(StageSelectScene.StageSelectScene.ScenePrefabPath);
                        break;
                    case TitleUi.ButtonTypes.MarathonButton:
                        // Marathon uses the TenSeconds group and goes to the marathon detail scene
                        // instead of stage select.
                        settings.CourseGroup = MilarelGameFacilitator.PlayModeSettings.CourseGroups.TenSeconds;
                        settings.PlayMode = MilarelGameFacilitator.PlayModeSettings.PlayModes.Marathon;
                        this.StartScene(MarathonDetailScene.MarathonDetailScene.ScenePrefabPath);
                        break;
                    // A locked mode ignores the click; the lock image does not block the button.
                    case TitleUi.ButtonTypes.OneSecondsRunButton:
                        // The lock is checked again at click time from the current score data, not
                        // from the flag sent to the UI; a click on a locked mode plays no sound.
                        if (this.scene.OneSecondsRunUnlocked)
                        {
                            settings.CourseGroup = MilarelGameFacilitator.PlayModeSettings.CourseGroups.TenSeconds;
                            settings.PlayMode = MilarelGameFacilitator.PlayModeSettings.PlayModes.Trial;
                            this.StartScene(StageSelectScene.StageSelectScene.ScenePrefabPath);
                        }
                        break;
                    case TitleUi.ButtonTypes.TenSecondsClockButton:
                        if (this.scene.StopwatchUnlocked)
                        {
                            // The stopwatch scene gets no course group or play mode; the settings
                            // keep whatever an earlier button set.
                            this.StartScene(StopwatchScene.StopwatchScene.ScenePrefabPath);
                        }
                        break;
                    case TitleUi.ButtonTypes.ConfigButton:
                        // Config and Debug leave the play-mode settings unchanged.
                        this.StartScene(ConfigScene.ConfigScene.ScenePrefabPath);
                        break;
                    case TitleUi.ButtonTypes.HelpButton:
                        this.PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        // Help is a child scene, with no fade and no ClearEvents. It therefore
                        // plays the Ok sound itself, and the title keeps its click handler while
                        // help is shown.
                        this.scene.StartChildScene(HelpScene.HelpScene.ScenePrefabPath);
                        break;
                    case TitleUi.ButtonTypes.Debug:
                        this.StartScene(DebugScene.DebugScene.ScenePrefabPath);
                        break;
                }
            }

            private void AcceptControllType(MilarelGameFacilitator.PlayModeSettings.ControllTypes controllType)
            {
                // Only ControllType changes; the course group and play mode stay as they were.
                this.PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                this.scene.MilarelGameFacilitator.playModeSettings.ControllType = controllType;
            }

            private void PlaySe(AudioClip clip)
            {
                this.scene.MilarelGameFacilitator.GetAudioManager().PlaySe(clip);
            }

            private void StartScene(string scenePrefabPath)
            {
                this.PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                // Handlers are removed before the fade, so a second click cannot start another
                // scene change.
                this.ClearEvents();
                // The facilitator switches scenes only when the fade-out completes, so the title
                // stays visible until then.
                this.scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
                {
                    this.scene.MilarelGameFacilitator.StartScene(scenePrefabPath, null);
                });
            }

            /// <summary>
            /// The back key on the title leaves the application.
            /// </summary>
            public override void OnPressBackKey()
            {
                this.PlaySe(this.scene.MilarelGameFacilitator.sounds.Cancel);
                // Application.Quit is ignored in the Unity Editor, so there only the cancel sound
                // plays.
                Application.Quit();
            }

            private void ClearEvents()
            {
                // Removing a handler that is not subscribed does nothing, so this can run from
                // StartScene and then again from OnExitState.
                this.scene.titleUi.OnClickStartEvent -= this.OnClickButton;
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
                this.ClearEvents();
            }
        }
    }
}

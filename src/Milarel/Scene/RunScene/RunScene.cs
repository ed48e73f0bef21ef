/*
 * Plays the run game as a set of nested states that share one scene object: each reaches it
 * through GetScene and hands control on by sending an event with an optional parameter. The scene
 * holds the shared data: views made once, the one controller picked by the play settings, the
 * current stage's data, the clock of the current attempt and the marathon totals. Controller
 * events become jumps, and a moving direction is read every frame, while the run handler's fall
 * and trap events end an attempt as a clear or a failure. Scores go to the facilitator's user
 * score data, saved on each trial or training result and only at the end of a marathon. The scene
 * leaves through a fade back to the previous scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Milarel.Common;
using Milarel.LocalMasterData;
using Milarel.LocalSaveData.Data;
using Milarel.UI.RunScene.Controller;
using RenmeTra.ResourceLoader;
using Run.Components.Run;
using Run.Components.Run.Player;
using Run.Components.Run.Stage;
using Run.Components.Run.Stage.Trap;
using UnityEngine;
using Object = UnityEngine.Object;
using PlayModes = Milarel.Common.MilarelGameFacilitator.PlayModeSettings.PlayModes;

namespace Milarel.Scene.RunScene
{
    /// <summary>
    /// Plays stages of the run game. InitializeState builds the views and the controller and loads
    /// the sounds, ReadyState puts the player at the start of a stage, RunningState plays it until
    /// the goal, an enemy, a fall or the time limit, and ClearState moves on to the next stage.
    /// </summary>
    public class RunScene : MilarelSceneBase
    {
        public static string ScenePrefabPath = "Scene/RunScene";

        /// <summary>
        /// The stage to play first.
        /// </summary>
        public class SceneParameter
        {
            /// <summary>
            /// InitializeState forwards this with its first Next event, and ReadyState builds that
            /// stage from it. The scene must be entered with a SceneParameter: the cast in
            /// InitializeState throws on any other type, and a null one throws when the load
            /// callback reads StageData.
            /// </summary>
            public RunStageTable.Data StageData;
        }

        /// <summary>
        /// The one run handler for the whole scene: ReadyState initializes it again for each new
        /// stage and only calls Ready on it for a retry.
        /// </summary>
        [SerializeField]
        private RunHandler runHandler;

        /// <summary>
        /// InitializeState instantiates each view prefab once; of the gyro and pad prefabs it
        /// instantiates only the one that matches the control type.
        /// </summary>
        [SerializeField]
        private RunPlayer runPlayerPrefab;

        [SerializeField]
        private RunUi runUiPrefab;

        [SerializeField]
        private ReadyUi readyUiPrefab;

        [SerializeField]
        private PauseDialogUi pauseDialogUiPrefab;

        [SerializeField]
        private ClearUi clearUiPrefab;

        [SerializeField]
        private FailureUi failureUiPrefab;

        [SerializeField]
        private NewRecordUi newRecordUiPrefab;

        [SerializeField]
        private GyroController gyroControllerPrefab;

        [SerializeField]
        private PadController padControllerPrefab;

        /// <summary>
        /// Each view is made once and reused for every stage and attempt; the states open and close
        /// them as the run moves on.
        /// </summary>
        private RunUi runUi;
        private ReadyUi readyUi;
        private PauseDialogUi pauseDialogUi;
        private ClearUi clearUi;
        private FailureUi failureUi;
        private NewRecordUi newRecordUi;
        /// <summary>
        /// Exactly one of gyroController and padController is set and the other stays null, and the
        /// states choose between them by testing gyroController for null.
        /// </summary>
        private GyroController gyroController;
        private PadController padController;

        /// <summary>
        /// Set only when ReadyState receives a new stage, so a retry keeps the same data; its
        /// TimeLimit bounds the clock and its RunStageId keys the saved scores and the next-stage
        /// lookups.
        /// </summary>
        private RunStageTable.Data stageData;

        /// <summary>
        /// Seconds played on the current stage since the ready view closed.
        /// </summary>
        private float runningSeconds;

        /// <summary>
        /// Marathon totals over every attempt since this scene object was made: a failure adds to
        /// both, while a retry from the pause dialog and each clear add time only. Nothing here
        /// resets them.
        /// </summary>
        private float marathonSeconds;
        private int marathonDeadCount;

        private PlayModes PlayMode => MilarelGameFacilitator.playModeSettings.PlayMode;

        private MilarelGameFacilitator.RunningSounds Sounds => MilarelGameFacilitator.sounds;

        /// <summary>
        /// Trial and marathon stages count down from their time limit; training counts up.
        /// </summary>
        private bool HasTimeLimit => PlayMode != PlayModes.Training;

        private void PlaySe(AudioClip clip)
        {
            MilarelGameFacilitator.GetAudioManager().PlaySe(clip);
        }

        private void ShowTime()
        {
            // With a limit the remaining time is shown, clamped at zero: a 30-second limit after
            // 12.5 seconds shows 17.5, and after 31 seconds shows 0 rather than -1. In training
            // the elapsed 12.5 is shown as it is.
            runUi.AcceptTimeLimit(HasTimeLimit ? Mathf.Max(stageData.TimeLimit - runningSeconds, 0f) : runningSeconds);
        }

        /// <summary>
        /// The control type picked on the title drives the player: gyro tilt or the pad's stick.
        /// </summary>
        private float MovingDirectionX
        {
            get
            {
                if (gyroController != null)
                {
                    var tilt = gyroController.DeviceTiltForMove;
                    // Gyro tilt becomes -1, 0 or 1: with a BeginMoveAngle of 10, a tilt of 7 gives
                    // 0 and a tilt of -15 gives -1.
                    return Mathf.Abs(tilt) < gyroController.BeginMoveAngle ? 0f : Math.Sign(tilt);
                }

                // The pad's value goes through unchanged; a null gyro controller means
                // InitializeState made the pad one.
                return padController.PointerTiltForMove;
            }
        }

        private void AcceptControllEvent(bool beginUp)
        {
            // Callers pass true only for BeginUp, so every other control event, apart from the
            // gyro reset handled before, ends the jump.
            if (beginUp)
            {
                runHandler.Player.Jump();
            }
            else
            {
                runHandler.Player.StopJump();
            }
        }

        /// <summary>
        /// Leaves the run for the scene it was started from, the stage select or the marathon.
        /// </summary>
        private void BackToPreviousScene()
        {
            // The music fades over 0.5, and the previous scene starts only in the fade-out
            // callback, once the screen is covered.
            MilarelGameFacilitator.GetAudioManager().StopBgm(0.5f);
            MilarelGameFacilitator.FadeModule.FadeOut(() =>
            {
                MilarelGameFacilitator.StartPreviousScene();
            });
        }

        /// <summary>
        /// 初期化状態のステートクラスです。
        /// </summary>
        public class InitializeState : MilarelSceneStateBase
        {
            private RunScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<RunScene>();
                var sceneParameter = (SceneParameter) parameter;

                this.scene.runUi = this.Create(this.scene.runUiPrefab);
                this.scene.readyUi = this.Create(this.scene.readyUiPrefab);
                this.scene.clearUi = this.Create(this.scene.clearUiPrefab);
                this.scene.failureUi = this.Create(this.scene.failureUiPrefab);
                this.scene.newRecordUi = this.Create(this.scene.newRecordUiPrefab);
                this.scene.pauseDialogUi = this.Create(this.scene.pauseDialogUiPrefab);

                // The control type in the play settings decides which controller exists for the
                // scene's whole life.
                if (this.scene.MilarelGameFacilitator.playModeSettings.ControllType ==
                    MilarelGameFacilitator.PlayModeSettings.ControllTypes.Gyro)
                {
                    this.scene.gyroController = Object.Instantiate(this.scene.gyroControllerPrefab);
                    this.scene.AddUI(this.scene.gyroController, MilarelUICanvas.InContentLayers.ContentLayer);
                    this.scene.gyroController.Initialize(null);
                }
                else
                {
                    this.scene.padController = Object.Instantiate(this.scene.padControllerPrefab);
                    this.scene.AddUI(this.scene.padController, MilarelUICanvas.InContentLayers.ContentLayer);
                    this.scene.padController.Initialize(this.scene.MilarelGameFacilitator.UICanvas.ScreenReferenceResolution);
                }

                // The stage data travels as the event's parameter, which ReadyState reads as the
                // stage to build; the callback runs only after WaitLoadResources sees every queued
                // load Done.
                this.LoadSounds(() =>
                {
                    this.scene.SendEvent("Next", sceneParameter.StageData);
                });
            }

            private T Create<T>(T prefab) where T : RenmeTra.UI.AnimatorUiBase
            {
                var ui = Object.Instantiate(prefab);
                this.scene.AddUI(ui, MilarelUICanvas.InContentLayers.ContentLayer);
                ui.Closed();
                return ui;
            }

            private void LoadSounds(Action onCompleteLoadCallback)
            {
                // The sounds object lives on the facilitator, so it is made once and its clips
                // stay loaded for later entries to this scene.
                if (this.scene.MilarelGameFacilitator.sounds == null)
                {
                    this.scene.MilarelGameFacilitator.sounds = new MilarelGameFacilitator.RunningSounds();
                }

                // The lambdas write into this same object held by the facilitator, so each clip
                // lands there as soon as its load reports.
                var sounds = this.scene.Sounds;
                var loadList = new List<ResourceLoader.LoadingInfo>();
                // Each call queues a load only for a clip that is still null; on a later entry
                // with all eight clips loaded the list stays empty.
                this.Load(loadList, sounds.Fire, "Resources://sounds/Se/fire", clip => sounds.Fire = clip);
                this.Load(loadList, sounds.Miss, "Resources://sounds/Se/miss", clip => sounds.Miss = clip);
                this.Load(loadList, sounds.Jump, "Resources://sounds/Se/jump", clip => sounds.Jump = clip);
                this.Load(loadList, sounds.ClearBgm, "Resources://sounds/Clear", clip => sounds.ClearBgm = clip);
                this.Load(loadList, sounds.GameOverBgm, "Resources://sounds/GameOver", clip => sounds.GameOverBgm = clip);
                this.Load(loadList, sounds.NewRecordJingle, "Resources://sounds/NewRecord", clip => sounds.NewRecordJingle = clip);
                this.Load(loadList, sounds.TrainingBgm, "Resources://sounds/BGM03", clip => sounds.TrainingBgm = clip);
                this.Load(loadList, sounds.TenSecondsBgm, "Resources://sounds/BGM02", clip => sounds.TenSecondsBgm = clip);

                // With an empty list the wait loop ends at once and the stage event is sent
                // without waiting a frame.
                this.scene.StartCoroutine(this.WaitLoadResources(loadList, onCompleteLoadCallback));
            }

            /// <summary>
            /// A sound already kept on the facilitator is not loaded again.
            /// </summary>
            private void Load(List<ResourceLoader.LoadingInfo> loadList, AudioClip loaded, string uri, Action<AudioClip> onLoaded)
            {
                if (loaded != null)
                {
                    return;
                }

                loadList.Add(this.scene.GetResourceLoader().Load<AudioClip>(uri, (objects, unused) =>
                {
                    // A load that returns no objects leaves the clip null, so the next entry to
                    // this scene queues it again.
                    if (objects != null && objects.Length > 0)
                    {
                        onLoaded((AudioClip) objects[0]);
                    }
                }));
            }

            private System.Collections.IEnumerator WaitLoadResources(List<ResourceLoader.LoadingInfo> loadingList,
                Action onCompleteCallback)
            {
                // Polled once a frame, so a load that never reaches Done holds the scene in this
                // state.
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
        /// 準備状態のステートクラスです。Given a stage, it makes that stage; without one it retries
        /// the current stage.
        /// </summary>
        public class ReadyState : MilarelSceneStateBase
        {
            private RunScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<RunScene>();

                // Any parameter that is not stage data, null included, takes the retry branch.
                var nextStage = parameter as RunStageTable.Data;
                if (nextStage != null)
                {
                    // A missing stage resource throws before stageData or the handler change, so
                    // the previous stage's data stays in place.
                    var stagePrefab = Resources.Load<RunStage>(nextStage.ResourceName);
                    if (stagePrefab == null)
                    {
                        throw new ArgumentException("Not found stage. " + nextStage.ResourceName);
                    }

                    this.scene.stageData = nextStage;
                    this.scene.runHandler.Initialize(stagePrefab, this.scene.runPlayerPrefab);
                    // Set after each Initialize for a new stage; a retry keeps the clip already
                    // set.
                    this.scene.runHandler.Player.JumpAudioClip = this.scene.Sounds.Jump;
                }
                else
                {
                    this.scene.runHandler.Ready();
                }

                // Idle brings back the collider and stops the player after a failure.
                this.scene.runHandler.Player.Idle();
                // The player stays disabled through the countdown and the pad's stick starts from
                // rest; RunningState enables the player.
                this.scene.runHandler.Player.Enabled = false;
                this.scene.padController?.Reset();

                // Resetting the clock makes ShowTime show the full limit, or zero in training.
                this.scene.runningSeconds = 0f;
                this.scene.ShowTime();
                // The pause button stays disabled through the countdown until RunningState enables
                // it.
                this.scene.runUi.AcceptPauseButtonEnabled(false);
                this.scene.runUi.Open(null);

                // Training plays its own music, while trial and marathon share TenSecondsBgm.
                this.scene.MilarelGameFacilitator.GetAudioManager().PlayBgm(
                    this.scene.PlayMode == PlayModes.Training ? this.scene.Sounds.TrainingBgm : this.scene.Sounds.TenSecondsBgm,
                    0.1f, 0.1f);
                this.scene.MilarelGameFacilitator.FadeModule.FadeIn(null);

                // Once the ready view has finished opening it stays for Wait(1f), then closes as
                // the scene sends Next with no parameter.
                this.scene.readyUi.Open(() =>
                {
                    this.Wait(1f, () =>
                    {
                        this.scene.readyUi.Close(null);
                        this.scene.SendEvent("Next", null);
                    });
                });
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
            }
        }

        /// <summary>
        /// プレイ中状態のステートクラスです。
        /// </summary>
        public class RunningState : MilarelSceneStateBase
        {
            private RunScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<RunScene>();

                // Every handler added here is removed in OnExitState; without that, entering again
                // after a retry or a resumed pause would add a second subscription and each event
                // would be handled twice.
                this.scene.runHandler.OnEvent += this.OnRunEvent;
                this.scene.runHandler.OnTrapEvent += this.OnTrapEvent;
                this.scene.runUi.OnClickButtonEvent += this.OnClickRunUi;
                if (this.scene.gyroController != null)
                {
                    this.scene.gyroController.OnControllEvent += this.OnGyroControllEvent;
                }
                else
                {
                    this.scene.padController.OnControllEvent += this.OnPadControllEvent;
                }

                // Input and the pause button go live only now, after the ready countdown.
                this.scene.runUi.AcceptPauseButtonEnabled(true);
                this.scene.runHandler.Player.Enabled = true;
            }

            /// <inherit_doc/>
            public override void OnUpdateFrame()
            {
                base.OnUpdateFrame();

                // The direction is fed on every frame, since tilt or stick can change without any
                // event.
                this.scene.runHandler.Player.AcceptMovingDirectionX(this.scene.MovingDirectionX);
                // Time.deltaTime is scaled, and this state gets no updates while the pause state
                // is active, so paused time never counts toward the clock.
                this.scene.runningSeconds += Time.deltaTime;
                this.scene.ShowTime();

                // The attempt fails on the first frame where the sum reaches the limit; running
                // out of time plays Miss but, unlike an enemy hit, does not call Dead on the
                // player.
                if (this.scene.HasTimeLimit && this.scene.runningSeconds >= this.scene.stageData.TimeLimit)
                {
                    this.scene.PlaySe(this.scene.Sounds.Miss);
                    this.scene.SendEvent("Failure", null);
                }
            }

            private void OnGyroControllEvent(GyroController.ControllEventTypes eventType)
            {
                // The reset only recenters the gyro and never reaches the jump logic.
                if (eventType == GyroController.ControllEventTypes.ResetGyro)
                {
                    this.scene.gyroController.ResetGyroRotation();
                    return;
                }

                this.scene.AcceptControllEvent(eventType == GyroController.ControllEventTypes.BeginUp);
            }

            private void OnPadControllEvent(PadController.ControllEventTypes eventType)
            {
                this.scene.AcceptControllEvent(eventType == PadController.ControllEventTypes.BeginUp);
            }

            private void OnRunEvent(RunHandler.EventTypes eventType)
            {
                // Only a fall is handled; any other run handler event is ignored in this state.
                if (eventType == RunHandler.EventTypes.Falled)
                {
                    this.scene.PlaySe(this.scene.Sounds.Miss);
                    this.scene.SendEvent("Failure", null);
                }
            }

            private void OnTrapEvent(TrapBase trap)
            {
                // The goal sends Clear with no sound of its own, as ClearState starts the clear
                // music itself.
                if (trap is GoalTrap)
                {
                    this.scene.SendEvent("Clear", null);
                }
                else if (trap is EnemyTrap enemy)
                {
                    // A fire enemy plays the fire sound and every other enemy the miss sound; any
                    // other trap type does nothing.
                    this.scene.PlaySe(enemy.EnemyType == EnemyTrap.EnemyTypes.Fire ? this.scene.Sounds.Fire : this.scene.Sounds.Miss);
                    this.scene.runHandler.Player.Dead();
                    this.scene.SendEvent("Failure", null);
                }
            }

            private void OnClickRunUi(RunUi.ButtonTypes buttonType)
            {
                // Only the pause button is acted on; other button types are ignored.
                if (buttonType == RunUi.ButtonTypes.Pasue)
                {
                    this.scene.PlaySe(this.scene.Sounds.Ok);
                    this.scene.SendEvent("Pause", null);
                }
            }

            /// <inherit_doc/>
            public override void OnPressBackKey()
            {
                // The back key pauses as the button does but plays no sound.
                this.scene.SendEvent("Pause", null);
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
                this.scene.runHandler.OnEvent -= this.OnRunEvent;
                this.scene.runHandler.OnTrapEvent -= this.OnTrapEvent;
                this.scene.runUi.OnClickButtonEvent -= this.OnClickRunUi;
                if (this.scene.gyroController != null)
                {
                    this.scene.gyroController.OnControllEvent -= this.OnGyroControllEvent;
                }
                else
                {
                    this.scene.padController.OnControllEvent -= this.OnPadControllEvent;
                }

                this.scene.runUi.AcceptPauseButtonEnabled(false);
                // Leaving the state stops movement and any jump and disables the player, so it
                // stays still through the pause, clear and failure views.
                this.scene.runHandler.Player.StopMove();
                this.scene.runHandler.Player.StopJump();
                this.scene.runHandler.Player.Enabled = false;
            }
        }

        /// <summary>
        /// 一時停止状態のステートクラスです。Time stands still while the dialog is open.
        /// </summary>
        public class PauseState : MilarelSceneStateBase
        {
            private RunScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<RunScene>();
                // A zero time scale stops scaled time and physics until OnExitState or the Finish
                // button sets it back to 1.
                Time.timeScale = 0f;
                this.scene.MilarelGameFacilitator.GetAudioManager().PauseCurrentBgm();
                this.scene.pauseDialogUi.OnClickButtonEvent += this.OnClickButton;
                this.scene.pauseDialogUi.Open(null);
            }

            private void OnClickButton(PauseDialogUi.ButtonTypes buttonType)
            {
                // The handler removes itself first so a second click cannot act again; OnExitState
                // removes it too, which has no effect once it is gone, as removing an absent
                // delegate from an event does nothing.
                this.scene.pauseDialogUi.OnClickButtonEvent -= this.OnClickButton;
                this.scene.pauseDialogUi.Close(null);
                switch (buttonType)
                {
                    // Cancel and Retry leave the time scale to OnExitState, which restores it once
                    // their event moves the scene out of this state.
                    case PauseDialogUi.ButtonTypes.Cancel:
                        this.scene.PlaySe(this.scene.Sounds.Cancel);
                        // The paused music resumes only on Cancel; after Retry the ready state
                        // starts its own music, and Finish stops it.
                        this.scene.MilarelGameFacilitator.GetAudioManager().UnPauseCurrentBgm();
                        this.scene.SendEvent("Cancel", null);
                        break;
                    case PauseDialogUi.ButtonTypes.Retry:
                        this.scene.PlaySe(this.scene.Sounds.Ok);
                        // An abandoned marathon attempt counts toward its time as a failed one does.
                        if (this.scene.PlayMode == PlayModes.Marathon)
                        {
                            this.scene.marathonSeconds += this.scene.runningSeconds;
                        }
                        this.scene.SendEvent("Retry", null);
                        break;
                    case PauseDialogUi.ButtonTypes.Finish:
                        this.scene.PlaySe(this.scene.Sounds.Ok);
                        // Finish leaves through a fade rather than an event out of this state, so
                        // the scale is restored here for the fade and the next scene not to begin
                        // under the zero scale set on entry.
                        Time.timeScale = 1f;
                        this.scene.BackToPreviousScene();
                        break;
                }
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
                this.scene.pauseDialogUi.OnClickButtonEvent -= this.OnClickButton;
                Time.timeScale = 1f;
            }
        }

        /// <summary>
        /// クリア状態のステートクラスです。The time and the cleared flag are saved for the play mode,
        /// then the next stage begins; the marathon ends after its last stage.
        /// </summary>
        public class ClearState : MilarelSceneStateBase
        {
            private RunScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<RunScene>();
                this.scene.MilarelGameFacilitator.GetAudioManager().PlayBgm(this.scene.Sounds.ClearBgm);

                RunStageTable.Data nextStage;
                bool newRecord;
                if (this.scene.PlayMode == PlayModes.Marathon)
                {
                    // The time of the cleared attempt joins the marathon total before anything is
                    // saved, so the last stage's time is in what SaveMarathonScore stores.
                    this.scene.marathonSeconds += this.scene.runningSeconds;
                    nextStage = RunStageTable.FindNextMarathonStage(this.scene.stageData.RunStageId);
                    // The marathon saves only when no next stage exists: the && skips
                    // SaveMarathonScore on every earlier stage, leaving newRecord false there.
                    newRecord = nextStage == null && this.SaveMarathonScore();
                }
                else
                {
                    // Trial and training save after every clear, record or not, and then look up
                    // the next course.
                    newRecord = this.SaveCourseScore();
                    nextStage = RunStageTable.FindNextCourse(this.scene.stageData.RunStageId);
                }

                this.scene.clearUi.Open(() =>
                {
                    // The new record view and its jingle come only after the clear view has
                    // finished opening.
                    if (newRecord)
                    {
                        this.scene.PlaySe(this.scene.Sounds.NewRecordJingle);
                        this.scene.newRecordUi.Open(null);
                    }

                    this.Wait(1.5f, () =>
                    {
                        this.scene.clearUi.Close(null);
                        if (newRecord)
                        {
                            this.scene.newRecordUi.Close(null);
                        }

                        // With no next stage the run ends and goes back; otherwise the stage data
                        // goes out with Next for ReadyState to build.
                        if (nextStage == null)
                        {
                            this.scene.BackToPreviousScene();
                        }
                        else
                        {
                            this.scene.SendEvent("Next", nextStage);
                        }
                    });
                });
            }

            /// <summary>
            /// A zero best time means none is recorded yet, so only a time that beats a recorded
            /// best counts as a new record.
            /// </summary>
            private bool SaveCourseScore()
            {
                var userScore = this.scene.MilarelGameFacilitator.userScoreData;
                var score = userScore.FindScore(this.scene.stageData.RunStageId);
                var time = this.scene.runningSeconds;
                bool newRecord;
                if (this.scene.PlayMode == PlayModes.Trial)
                {
                    // A zero best means no record: a first clear in 20 seconds stores 20 and
                    // returns false; with 20 stored, 18 returns true and stores 18, while 22 or a
                    // tie at 20 returns false and keeps 20.
                    newRecord = score.BestTimeInTrial > 0f && time < score.BestTimeInTrial;
                    if (score.BestTimeInTrial <= 0f || newRecord)
                    {
                        score.BestTimeInTrial = time;
                    }
                    score.ClearedInTrial = true;
                }
                else
                {
                    // Any mode other than Trial is saved as training; the marathon never calls
                    // this method.
                    newRecord = score.BestTimeInTraining > 0f && time < score.BestTimeInTraining;
                    if (score.BestTimeInTraining <= 0f || newRecord)
                    {
                        score.BestTimeInTraining = time;
                    }
                    score.ClearedInTraining = true;
                }

                userScore.UpdateScore(score);
                userScore.Save();
                return newRecord;
            }

            /// <summary>
            /// The marathon record keeps the best total time with its dead count.
            /// </summary>
            private bool SaveMarathonScore()
            {
                var userScore = this.scene.MilarelGameFacilitator.userScoreData;
                if (userScore.MarathonScore == null)
                {
                    userScore.MarathonScore = new UserScore.MarathonScoreData();
                    userScore.MarathonScore.OnLoaded();
                }

                var record = userScore.MarathonScore;
                // Same rule on the total time: a first marathon of 300 seconds stores 300 with its
                // dead count and returns false; a later 280 returns true and stores 280 with that
                // run's dead count, and 310 keeps the old pair.
                var newRecord = record.BestTime > 0f && this.scene.marathonSeconds < record.BestTime;
                if (record.BestTime <= 0f || newRecord)
                {
                    record.BestTime = this.scene.marathonSeconds;
                    record.DeadCount = this.scene.marathonDeadCount;
                }
                // Cleared is set and the data saved even when the time does not improve.
                record.Cleared = true;
                userScore.Save();
                return newRecord;
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
            }
        }

        /// <summary>
        /// 失敗状態のステートクラスです。The dead count is saved, then the pause dialog offers a
        /// retry from the start or the way back.
        /// </summary>
        public class FailureState : MilarelSceneStateBase
        {
            private RunScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<RunScene>();
                this.scene.MilarelGameFacilitator.GetAudioManager().PlayBgm(this.scene.Sounds.GameOverBgm);
                // The failure is counted and saved as soon as it happens, before the player picks
                // retry or finish.
                this.SaveDeadCount();

                this.scene.failureUi.Open(() =>
                {
                    this.Wait(1f, () =>
                    {
                        this.scene.failureUi.Close(null);
                        // After Wait(1f) the failure view gives way to the pause dialog, reused
                        // here with this state's own handler.
                        this.scene.pauseDialogUi.OnClickButtonEvent += this.OnClickButton;
                        this.scene.pauseDialogUi.Open(null);
                    });
                });
            }

            private void SaveDeadCount()
            {
                // A marathon keeps its dead count and time in the scene until its last stage.
                if (this.scene.PlayMode == PlayModes.Marathon)
                {
                    // Nothing is saved here; ClearState writes the marathon totals only after its
                    // last stage.
                    this.scene.marathonDeadCount++;
                    this.scene.marathonSeconds += this.scene.runningSeconds;
                    return;
                }

                var userScore = this.scene.MilarelGameFacilitator.userScoreData;
                var score = userScore.FindScore(this.scene.stageData.RunStageId);
                // Any mode other than Trial counts as training here.
                if (this.scene.PlayMode == PlayModes.Trial)
                {
                    score.DeadCountInTrial++;
                }
                else
                {
                    score.DeadCountInTraining++;
                }

                userScore.UpdateScore(score);
                userScore.Save();
            }

            /// <summary>
            /// A failed run cannot go on, so Cancel retries as Retry does.
            /// </summary>
            private void OnClickButton(PauseDialogUi.ButtonTypes buttonType)
            {
                // As in PauseState, the handler removes itself before acting, so one choice acts
                // only once.
                this.scene.pauseDialogUi.OnClickButtonEvent -= this.OnClickButton;
                this.scene.pauseDialogUi.Close(null);
                this.scene.PlaySe(this.scene.Sounds.Ok);
                if (buttonType == PauseDialogUi.ButtonTypes.Finish)
                {
                    this.scene.BackToPreviousScene();
                }
                else
                {
                    this.scene.SendEvent("Retry", null);
                }
            }

            /// <inherit_doc/>
            public override void OnPressBackKey()
            {
                // The back key goes straight back to the previous scene; removing the handler
                // first keeps a later dialog button from acting.
                this.scene.pauseDialogUi.OnClickButtonEvent -= this.OnClickButton;
                this.scene.BackToPreviousScene();
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
                // Removing the handler again has no effect when it was already removed or never
                // added, as when the scene leaves before the dialog opens.
                this.scene.pauseDialogUi.OnClickButtonEvent -= this.OnClickButton;
            }
        }
    }
}

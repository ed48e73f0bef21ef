/*
 * Runs a stopwatch mini-game in which the player tries to stop a running timer at ten seconds. The
 * nested states share the scene's UI instances and currentTimeSeconds. InitializeState builds the
 * UI, makes sure a stopwatch score record exists, loads the clear and tick sounds, and sends Next.
 * IdleState waits for Start, and CountUpState adds frame time until Stop. ResultState compares the
 * stopped time with CountUpTime, saves a closer result as the best time, and may show an Excellent
 * or Good banner before sending Next.
 */
using System;
using System.Linq;
using Milarel.Common;
using Milarel.UI.StopwatchScene;
using RenmeTra.ResourceLoader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Milarel.Scene.StopwatchScene
{
    public class StopwatchScene : MilarelSceneBase
    {
        /// <summary>
        /// Inspector prefabs. The matching instances below are created on first use and reused
        /// across states.
        /// </summary>
        [SerializeField]
        private StopwatchUi stopwatchUiPrefab;

        [SerializeField]
        private GoodUi goodUiPrefab;

        [SerializeField]
        private ExellentUi exellentUiPrefab;

        private StopwatchUi stopwatchUi;

        private GoodUi goodUi;

        private ExellentUi exellentUi;

        /// <summary>
        /// Elapsed seconds. CountUpState writes it each frame and ResultState reads it; both
        /// InitializeState and CountUpState reset it to 0.
        /// </summary>
        private float currentTimeSeconds;

        public static string ScenePrefabPath = "Scene/StopwatchScene";
        /// <summary>
        /// Target time in seconds that ResultState measures the stopped time against.
        /// </summary>
        private static float CountUpTime = 10.0f;

        /// <summary>
        /// タイム判定中状態のステートクラスです。
        /// </summary>
        public class CountUpState : MilarelSceneStateBase
        {
            private StopwatchScene scene;

            /// <summary>
            /// One-based index of the next tick sound; it is also the whole second at which that
            /// tick plays.
            /// </summary>
            private int currentSeCount;

            private bool isExecutingCountUp;

            /// <summary>
            /// Number of tick sounds at the start of the count, which play at 1, 2 and 3 seconds.
            /// </summary>
            private int seCount = 3;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<StopwatchScene>();
                this.scene.stopwatchUi.OnClickButtonEvent += this.OnClickButton;

                this.scene.stopwatchUi.StopButtonEnabled(true);
                this.scene.stopwatchUi.StartButtonEnabled(false);

                // Time restarts at zero on every entry, so a second run never adds to the first.
                this.scene.currentTimeSeconds = 0;
                this.scene.stopwatchUi.AcceptTimeSeconds(this.scene.currentTimeSeconds);
                this.scene.stopwatchUi.BeginFadeOutTimeText(3f);

                this.currentSeCount = 1;
                // Counting starts only after the handler and buttons are set. OnUpdateFrame adds
                // time only while this flag is true.
                this.isExecutingCountUp = true;
            }

            /// <inherit_doc/>
            public override void OnUpdateFrame()
            {
                base.OnUpdateFrame();

                if (this.isExecutingCountUp)
                {
                    // Time.deltaTime is added on each frame this state updates, so the total is
                    // the sum of those frame times.
                    this.scene.currentTimeSeconds += Time.deltaTime;
                    this.scene.stopwatchUi.AcceptTimeSeconds(this.scene.currentTimeSeconds);

                    if (this.currentSeCount <= this.seCount)
                    {
                        // At most one tick plays per frame. If a single frame passes two whole
                        // seconds, the second tick plays on the next frame.
                        if (this.scene.currentTimeSeconds >= this.currentSeCount)
                        {
                            // The ratio reduces to 1 / currentSeCount. With seCount 3, tick 1
                            // gives (1/4)/(1/4) = 1, tick 2 gives (1/4)/(2/4) = 0.5, and tick 3
                            // gives (1/4)/(3/4) ≈ 0.33, so each tick is quieter.
                            this.PlayWatchSe(1f / (this.seCount + 1) /
                                             ((float) this.currentSeCount / (this.seCount + 1)));
                            this.currentSeCount++;
                        }
                    }
                }
            }

            private void PlayWatchSe(float volumeRate)
            {
                this.scene.MilarelGameFacilitator.GetAudioManager()
                    .PlaySe(this.scene.MilarelGameFacilitator.sounds.Watch, false, null,
                        volumeRate);
            }

            /// <summary>
            /// Unsubscribes before acting, so only the first tap is handled. Stop freezes the time
            /// and moves on, while Back fades out to the title.
            /// </summary>
            private void OnClickButton(StopwatchUi.ButtonTypes buttonType)
            {
                this.ClearEvents();

                switch (buttonType)
                {
                    case StopwatchUi.ButtonTypes.Back:
                        this.scene.MilarelGameFacilitator.GetAudioManager()
                            .PlaySe(this.scene.MilarelGameFacilitator.sounds.Cancel);
                        this.BackToTitle();
                        break;
                    case StopwatchUi.ButtonTypes.Stop:
                        this.scene.MilarelGameFacilitator.GetAudioManager()
                            .PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        this.StopTime();
                        break;
                }
            }

            private void StopTime()
            {
                // The flag is cleared before Next, so no more frame time is added to the value
                // ResultState reads.
                this.isExecutingCountUp = false;
                this.scene.SendEvent("Next", null);
            }

            /// <inherit_doc/>
            public override void OnPressBackKey()
            {
                this.BackToTitle();
            }

            private void BackToTitle()
            {
                this.scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
                {
                    this.scene.MilarelGameFacilitator.StartScene(TitleScene.TitleScene.ScenePrefabPath, null);
                });
            }

            private void ClearEvents()
            {
                this.scene.stopwatchUi.OnClickButtonEvent -= this.OnClickButton;
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
                // Clears the flag here as well, so counting stops however the state is left.
                this.isExecutingCountUp = false;
                this.ClearEvents();
            }
        }

        /// <summary>
        /// 待機状態のステートクラスです。
        /// </summary>
        public class IdleState : MilarelSceneStateBase
        {
            private StopwatchScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<StopwatchScene>();
                this.scene.stopwatchUi.OnClickButtonEvent += this.OnClickButton;

                // Only Start is usable here; CountUpState swaps this so only Stop is usable.
                this.scene.stopwatchUi.StopButtonEnabled(false);
                this.scene.stopwatchUi.StartButtonEnabled(true);
                // Shows the stored record, which InitializeState makes sure exists.
                this.scene.stopwatchUi.AcceptDatas(this.scene.MilarelGameFacilitator.userScoreData
                    .StopWatchScore);
                this.scene.stopwatchUi.Open(null);
                this.scene.MilarelGameFacilitator.FadeModule.FadeIn(null);
            }

            private void OnClickButton(StopwatchUi.ButtonTypes buttonType)
            {
                this.ClearEvents();

                switch (buttonType)
                {
                    case StopwatchUi.ButtonTypes.Back:
                        this.scene.MilarelGameFacilitator.GetAudioManager()
                            .PlaySe(this.scene.MilarelGameFacilitator.sounds.Cancel);
                        this.BackToTitle();
                        break;
                    case StopwatchUi.ButtonTypes.Start:
                        this.scene.MilarelGameFacilitator.GetAudioManager()
                            .PlaySe(this.scene.MilarelGameFacilitator.sounds.Ok);
                        this.BeginStopWatch();
                        break;
                }
            }

            /// <inherit_doc/>
            public override void OnPressBackKey()
            {
                this.BackToTitle();
            }

            /// <summary>
            /// Only sends Next. Entering CountUpState resets the time and starts counting.
            /// </summary>
            private void BeginStopWatch()
            {
                this.scene.SendEvent("Next", null);
            }

            private void BackToTitle()
            {
                this.scene.MilarelGameFacilitator.FadeModule.FadeOut(() =>
                {
                    this.scene.MilarelGameFacilitator.StartScene(TitleScene.TitleScene.ScenePrefabPath, null);
                });
            }

            private void ClearEvents()
            {
                this.scene.stopwatchUi.OnClickButtonEvent -= this.OnClickButton;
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
            private StopwatchScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<StopwatchScene>();

                // Any BGM still playing is stopped over 0.5 seconds; no state in this scene calls
                // PlayBgm.
                this.scene.MilarelGameFacilitator.GetAudioManager().StopBgm(0.5f);

                if (this.scene.stopwatchUi == null)
                {
                    this.scene.stopwatchUi = Object.Instantiate(this.scene.stopwatchUiPrefab);
                    this.scene.AddUI(this.scene.stopwatchUi, MilarelUICanvas.InContentLayers.ContentLayer);
                    this.scene.stopwatchUi.Closed();
                }

                // A first-time player has no stopwatch record; an empty one is made, as the
                // marathon detail scene makes its record.
                if (this.scene.MilarelGameFacilitator.userScoreData.StopWatchScore == null)
                {
                    this.scene.MilarelGameFacilitator.userScoreData.StopWatchScore = new LocalSaveData.Data.UserScore.StopWatchScoreData();
                    this.scene.MilarelGameFacilitator.userScoreData.StopWatchScore.OnLoaded();
                }

                // The time shows zero before IdleState opens the UI.
                this.scene.currentTimeSeconds = 0;
                this.scene.stopwatchUi.AcceptTimeSeconds(this.scene.currentTimeSeconds);
                this.scene.stopwatchUi.ShowTimeText();
                
                this.LoadSounds(() =>
                {
                    this.scene.SendEvent("Next", null);
                });
            }

            /// <summary>
            /// Each clip is queued only while it is still missing from the shared sounds object. A
            /// later visit may therefore load nothing and call back at once.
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

                // クリアBgm
                if (this.scene.MilarelGameFacilitator.sounds.ClearBgm == null)
                {
                    loadList.Add(
                        this.scene.GetResourceLoader().Load<AudioClip>("Resources://sounds/Clear",
                            (objects, unused) =>
                            {
                                // A null or empty result leaves ClearBgm unset, but its
                                // LoadingInfo still gates the wait.
                                if (objects != null && objects.Length > 0)
                                {
                                    this.scene.MilarelGameFacilitator.sounds.ClearBgm =
                                        (AudioClip) objects[0];
                                }
                            }));
                }

                // 時計Se
                if (this.scene.MilarelGameFacilitator.sounds.Watch == null)
                {
                    loadList.Add(
                        this.scene.GetResourceLoader()
                            .Load<AudioClip>("Resources://sounds/Se/watch",
                                (objects, unused) =>
                                {
                                    if (objects != null && objects.Length > 0)
                                    {
                                        this.scene.MilarelGameFacilitator.sounds.Watch =
                                            (AudioClip) objects[0];
                                    }
                                }));
                }

                this.scene.StartCoroutine(this.WaitLoadResources(loadList, onCompleteLoadCallback));
            }

            /// <summary>
            /// Runs as a coroutine on the scene. It returns at once on an empty list; otherwise it
            /// checks each LoadingInfo every frame and calls back only when all are Done.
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
        /// 結果状態のステートクラスです。
        /// </summary>
        public class ResultState : MilarelSceneStateBase
        {
            private StopwatchScene scene;

            /// <inherit_doc/>
            public override void OnEnterState(object parameter)
            {
                this.scene = this.GetScene<StopwatchScene>();

                // The result time is shown again when this state is entered.
                this.scene.stopwatchUi.ShowTimeText();
                
                this.ShowResultAndSaveScore();
            }

            private void ShowResultAndSaveScore()
            {
                // Distance from the target regardless of direction: stopping at 9.7 or at 10.3
                // seconds both give a diff of 0.3.
                float diff = Mathf.Abs(CountUpTime - this.scene.currentTimeSeconds);

                // Same distance for the stored best time. It only matters once Played is true.
                float beforeDiff =
                    Mathf.Abs(CountUpTime -
                              this.scene.MilarelGameFacilitator.userScoreData.StopWatchScore.BestTime);

                // A first play always records. Afterwards only a strictly closer time replaces the
                // best, so a tie keeps the old one; for example, a best of 9.6 (diff 0.4) is
                // replaced by 10.3 (diff 0.3).
                if (!this.scene.MilarelGameFacilitator.userScoreData.StopWatchScore.Played ||
                    diff < beforeDiff)
                {
                    this.scene.MilarelGameFacilitator.userScoreData.StopWatchScore.Played = true;
                    this.scene.MilarelGameFacilitator.userScoreData.StopWatchScore.BestTime =
                        this.scene.currentTimeSeconds;
                    // Saves only when the record changed, then refreshes the displayed record.
                    this.scene.MilarelGameFacilitator.userScoreData.Save();
                    this.scene.stopwatchUi.AcceptDatas(this.scene.MilarelGameFacilitator.userScoreData
                        .StopWatchScore);
                }

                // Under 0.01 seconds off is Excellent, and up to and including 0.5 seconds is
                // Good. Anything else sends Next with no banner or sound. For example, 10.004
                // gives 0.004 and Excellent, while 10.4 gives 0.4 and Good.
                if (diff < 0.01f)
                {
                    // ClearBgm is played through PlaySe, as a sound effect, for both grades.
                    this.scene.MilarelGameFacilitator.GetAudioManager()
                        .PlaySe(this.scene.MilarelGameFacilitator.sounds.ClearBgm);
                    this.ShowExcellent(() => { this.scene.SendEvent("Next", null); });
                }
                else if (diff <= 0.5f)
                {
                    this.scene.MilarelGameFacilitator.GetAudioManager()
                        .PlaySe(this.scene.MilarelGameFacilitator.sounds.ClearBgm);
                    this.ShowGood(() => { this.scene.SendEvent("Next", null); });
                }
                else
                {
                    this.scene.SendEvent("Next", null);
                }
            }

            /// <summary>
            /// The banner UI is built once and then reused. After Open calls back, it stays up for
            /// 1 second, closes, and only then runs the callback that sends Next.
            /// </summary>
            private void ShowExcellent(Action onCompleteOpen)
            {
                if (this.scene.exellentUi == null)
                {
                    this.scene.exellentUi = Object.Instantiate(this.scene.exellentUiPrefab);
                    this.scene.AddUI(this.scene.exellentUi, MilarelUICanvas.InContentLayers.ContentLayer);
                    this.scene.exellentUi.Closed();
                }

                this.scene.exellentUi.Open(() =>
                {
                    this.Wait(1f, () =>
                    {
                        this.scene.exellentUi.Close(null);
                        onCompleteOpen?.Invoke();
                    });
                });
            }

            /// <summary>
            /// Works like ShowExcellent, but with the Good banner.
            /// </summary>
            private void ShowGood(Action onCompleteOpen)
            {
                if (this.scene.goodUi == null)
                {
                    this.scene.goodUi = Object.Instantiate(this.scene.goodUiPrefab);
                    this.scene.AddUI(this.scene.goodUi, MilarelUICanvas.InContentLayers.ContentLayer);
                    this.scene.goodUi.Closed();
                }

                this.scene.goodUi.Open(() =>
                {
                    this.Wait(1f, () =>
                    {
                        this.scene.goodUi.Close(null);
                        onCompleteOpen?.Invoke();
                    });
                });
            }

            /// <inherit_doc/>
            public override void OnExitState()
            {
            }
        }
    }
}

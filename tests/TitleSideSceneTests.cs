/*
 * Drives the scenes reached from the title (config, stopwatch, help, debug) and the gyro debug
 * scene through host commands such as tap, slide, key and tilt, and checks both what they show and
 * what they write to the save data. Start boots a run to the idle title and takes the host off
 * real time, and Go sends one command, waits for the given state and lets the new view open.
 * Scenes are found by type and their current state name, and UI parts by object name through
 * Named, which also matches instantiated clones. Saved scores and config are read back through
 * SaveData to tell what was stored from what is only in memory.
 */
using System.Linq;
using Milarel.Components.Common.Graphic.ImageNumber;
using Milarel.LocalMasterData;
using Milarel.LocalSaveData;
using Milarel.LocalSaveData.Data;
using Milarel.Scene.ApplicationInitializeScene;
using Milarel.Scene.ConfigScene;
using Milarel.Scene.DebugScene;
using Milarel.Scene.HelpScene;
using Milarel.Scene.StopwatchScene;
using Milarel.Scene.TitleScene;
using Milarel.UI.HelpScene;
using Milarel.UI.StopwatchScene;
using RenmeTra.SceneFsm;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The scenes beside the title: config, stopwatch, help, debug and gyro debug.</summary>
public class TitleSideSceneTests
{
    /// <summary>
    /// Null when no scene of that type is loaded, so a wait on a state also covers the scene not
    /// being there yet.
    /// </summary>
    private static string State<T>() where T : SceneBase => Object.FindObjectOfType<T>()?.CurrentStateName;

    /// <summary>The last object of that name with the part, shown or not.</summary>
    private static T Named<T>(string name) where T : Component =>
        Engine.SceneObjects().Where(o => o.name == name || o.name == name + "(Clone)").Select(o => o.GetComponent<T>()).LastOrDefault(c => c != null);

    /// <summary>
    /// A lock shows as its image object being active; a missing image fails the test with a null
    /// reference from Named.
    /// </summary>
    private static bool Locked(string lockImage) => Named<Image>(lockImage).gameObject.activeSelf;

    /// <summary>
    /// Picks the last playing source with that loop flag: looping for the background music, not
    /// looping for a one-shot effect. Last throws when none is playing, so callers wait or tap
    /// first.
    /// </summary>
    private static AudioSource Playing(bool loop) =>
        Engine.SceneObjects().SelectMany(o => o.GetComponents<AudioSource>()).Last(s => s.loop == loop && s.isPlaying);

    /// <summary>
    /// Reads the stored score from disk, not the facilitator's in-memory copy; null after a delete.
    /// </summary>
    private static UserScore StoredScore() => SaveData.Load<UserScore>();

    /// <summary>The program started on the save folder and left at the open title, frames at full speed.</summary>
    private static GameRun Start(string dataPath = null)
    {
        var run = new GameRun(dataPath);
        Assert.True(run.WaitFor(() => State<TitleScene>() == "Idle"));
        run.Host.RealTime = false;
        // Half a second of frames lets the title's opening finish before the first command.
        run.Host.Wait(0.5f);
        return run;
    }

    private static void Go(GameRun run, string command, System.Func<bool> reached)
    {
        run.Host.Execute(command);
        // The command text is the assert message, so a failed wait names the step.
        Assert.True(run.WaitFor(reached), command);
        // The reached state's view opens on the next frames.
        run.Host.Wait(0.5f);
    }

    /// <summary>
    /// Idle title with none of the side scenes still loaded; a side scene that is still closing
    /// keeps this false.
    /// </summary>
    private static bool TitleIdle() => State<TitleScene>() == "Idle" && Object.FindObjectOfType<DebugScene>() == null
        && Object.FindObjectOfType<ConfigScene>() == null && Object.FindObjectOfType<StopwatchScene>() == null;

    [Fact]
    public void ConfigSlidersPreviewAndBackOrTheBackKeySaveTheVolumesForTheNextStart()
    {
        string dataPath;
        using (var run = Start())
        {
            dataPath = run.DataPath;
            // A fresh start plays at the audio manager's full volume.
            Assert.True(run.WaitFor(() => Playing(true).volume > 0.999f));
            Go(run, "tap configButton", () => State<ConfigScene>() == "Idle");
            // Sliders run 0 to 100 while the volume is 0 to 1: slide 40 gives a music volume of
            // 0.4.
            Assert.Equal(100f, Named<Slider>("bgmVolumeSlider").value);
            Assert.Equal(100f, Named<Slider>("seVolumeSlider").value);
            run.Host.Execute("slide bgmVolumeSlider 40");
            // The slide previews at once, before anything is saved.
            Assert.Equal(0.4f, Playing(true).volume, 3);
            Assert.Equal("40", Named<ImageNumber>("bgmVolumeImageNumber").text);
            Go(run, "tap backButton", TitleIdle);
            // Back saves the volume: 40 on the slider is 0.4 in UserConfig.
            Assert.Equal(0.4f, SaveData.Load<UserConfig>().BgmVolume, 3);

            Go(run, "tap configButton", () => State<ConfigScene>() == "Idle");
            run.Host.Execute("slide seVolumeSlider 150");
            // A value past the slider's end stops at its top, shown as 100.
            Assert.Equal("100", Named<ImageNumber>("seVolumeImageNumber").text);
            run.Host.Execute("slide seVolumeSlider 30");
            // The Escape key leaves config like back and saves too, as the effect volume heard
            // after the help tap shows.
            Go(run, "key Escape", TitleIdle);
            run.Host.Execute("tap helpButton");
            // The help tap plays a one-shot effect at the saved 30, i.e. 0.3.
            Assert.Equal(0.3f, Playing(false).volume, 3);
        }
        // A second run on the same data path loads the saved volumes.
        using (var run = Start(dataPath))
        {
            // Waits for the music to reach the saved 0.4 before the exact check.
            Assert.True(run.WaitFor(() => Playing(true).volume > 0.399f));
            Assert.Equal(0.4f, Playing(true).volume, 3);
            Go(run, "tap configButton", () => State<ConfigScene>() == "Idle");
            Assert.Equal(40f, Named<Slider>("bgmVolumeSlider").value);
            Assert.Equal(30f, Named<Slider>("seVolumeSlider").value, 3);
        }
    }

    [Fact]
    public void DeleteSaveDataCancelReturnsAndOkDeletesTheScoresAndReboots()
    {
        using (var run = Start())
        {
            Go(run, "tap debugButton", () => State<DebugScene>() == "Idle");
            // The marathon clear gives a stored score, so the delete has something to remove.
            run.Host.Execute("tap marathonClearButton");
            Go(run, "tap backButton", TitleIdle);
            Go(run, "tap configButton", () => State<ConfigScene>() == "Idle");

            Go(run, "tap deleteSaveDataButton", () => State<ConfigScene>() == "DeleteSaveConfirm");
            Go(run, "tap cancelButton", () => State<ConfigScene>() == "Idle");
            // Cancel leaves the stored score untouched.
            Assert.True(StoredScore().MarathonScore.Cleared);

            Go(run, "tap deleteSaveDataButton", () => State<ConfigScene>() == "DeleteSaveConfirm");
            Go(run, "tap okButton", () => State<ConfigScene>() == "CompleteDeleteSave");
            // OK removes the stored score at once, while the app has not yet rebooted.
            Assert.Null(StoredScore());
            Assert.Equal("セーブデータを削除しました", Named<Text>("messageText").text);
            Assert.Null(Object.FindObjectOfType<ApplicationInitializeScene>());

            // Back on real time for the reboot, which the following waits follow.
            run.Host.RealTime = true;
            run.Host.Execute("tap okButton");
            Assert.True(run.WaitFor(() => Object.FindObjectOfType<ApplicationInitializeScene>() != null));
            Assert.True(run.WaitFor(() => State<TitleScene>() == "Idle"));
            // After the reboot the stopwatch is locked again, since its lock reads the deleted
            // marathon clear.
            Assert.True(Locked("tenSecondsClockLockedImage"));
        }
    }

    [Fact]
    public void StopwatchStoppedAtTenSecondsIsExcellentAndItsTimeIsSavedAsTheBest()
    {
        using (var run = Start())
        {
            // Unlocked in this session: the scores in memory were made fresh, with no stopwatch record.
            Go(run, "tap debugButton", () => State<DebugScene>() == "Idle");
            run.Host.Execute("tap marathonClearButton");
            Go(run, "tap backButton", TitleIdle);
            Go(run, "tap tenSecondsClockButton", () => State<StopwatchScene>() == "Idle");
            // No best time is shown before the first play.
            Assert.Equal(string.Empty, Named<ImageNumber>("bestTimeText").text);
            Assert.False(Named<Image>("secondsImage").gameObject.activeSelf);

            Go(run, "tap startButton", () => State<StopwatchScene>() == "CountUp");
            while (Named<ImageNumber>("timeText").text != "10.00") run.Host.Wait(1f / 60f);
            // By ten seconds the running time has faded out, so the player stops without seeing
            // it; the result shows it again at full alpha.
            Assert.True(Named<ImageNumber>("timeText").color.a < 0.01f);
            run.Host.Execute("tap stopButton");
            Assert.Equal("Result", State<StopwatchScene>());
            Assert.True(Object.FindObjectOfType<ExellentUi>().IsOpened);
            Assert.Equal(1f, Named<ImageNumber>("timeText").color.a);
            // The stop writes the score to storage straight away.
            Assert.True(StoredScore().StopWatchScore.Played);
            Assert.Equal(10f, StoredScore().StopWatchScore.BestTime, 2);
            // The best time text is the time to two places followed by seconds.
            Assert.Equal("10.00 seconds", Named<ImageNumber>("bestTimeText").text);

            // The result goes back to idle by itself and the popup closes.
            Assert.True(run.WaitFor(() => State<StopwatchScene>() == "Idle"));
            Assert.True(run.WaitFor(() => Object.FindObjectOfType<ExellentUi>().IsClosed));
            Go(run, "tap backButton", TitleIdle);
        }
    }

    [Fact]
    public void StopwatchGoodWithinHalfASecondAndOnlyACloserTimeReplacesTheBest()
    {
        using (var run = Start())
        {
            // Sets the scores on the facilitator's in-memory copy to unlock the stopwatch with a
            // best of 10.6, without going through debug.
            var score = run.Host.Facilitator.userScoreData;
            score.MarathonScore = new UserScore.MarathonScoreData { Cleared = true };
            score.StopWatchScore = new UserScore.StopWatchScoreData { Played = true, BestTime = 10.6f };
            Go(run, "tap tenSecondsClockButton", () => State<StopwatchScene>() == "Idle");
            Assert.Equal("10.60 seconds", Named<ImageNumber>("bestTimeText").text);

            // Far off: no popup, and a worse time keeps the best.
            run.Host.Execute("tap startButton");
            // Stopping at once gives a time near zero, far from 10: no popup and straight back to
            // idle.
            Go(run, "tap stopButton", () => State<StopwatchScene>() == "Idle");
            Assert.Null(Object.FindObjectOfType<GoodUi>());
            // 10.6 is 0.6 off, closer than a near-zero time, so the best stays.
            Assert.Equal(10.6f, score.StopWatchScore.BestTime);

            // 9.6 is 0.4 off: Good, and closer than 10.6.
            Go(run, "tap startButton", () => State<StopwatchScene>() == "CountUp");
            while (Named<ImageNumber>("timeText").text != "9.60") run.Host.Wait(1f / 60f);
            run.Host.Execute("tap stopButton");
            Assert.True(Object.FindObjectOfType<GoodUi>().IsOpened);
            Assert.Null(Object.FindObjectOfType<ExellentUi>());
            // The new best reaches storage, not only memory.
            Assert.Equal(9.6f, StoredScore().StopWatchScore.BestTime, 2);
            Assert.True(run.WaitFor(() => State<StopwatchScene>() == "Idle"));

            Go(run, "key Escape", TitleIdle);
        }
    }

    [Fact]
    public void HelpFromTheTitlePagesThroughWithinItsEndsAndClosesBackToTheTitle()
    {
        using (var run = Start())
        {
            // Pages come from the master data table, so the test holds for any page count of two
            // or more.
            var pages = HelpTable.FindAllHelpDatas();
            Go(run, "tap helpButton", () => State<HelpScene>() == "Idle");
            Assert.Equal(pages[0].Title, Named<Text>("titleText").text);
            Assert.Equal(pages[0].Description, Named<Text>("descriptionText").text);
            Assert.Equal(pages[0].ResourceName, Named<Image>("helpImage").sprite.name);
            Assert.Equal("1 / " + pages.Count, Named<Text>("pageText").text);

            // Prev on the first page stays on page 1.
            run.Host.Execute("tap prevButton");
            Assert.Equal("1 / " + pages.Count, Named<Text>("pageText").text);
            // Count taps from page 1 pass the end by one, and the page stays at the last.
            for (int i = 0; i < pages.Count; i++) run.Host.Execute("tap nextButton");
            Assert.Equal(pages.Count + " / " + pages.Count, Named<Text>("pageText").text);
            Assert.Equal(pages.Last().ResourceName, Named<Image>("helpImage").sprite.name);
            run.Host.Execute("tap prevButton");
            Assert.Equal(pages[pages.Count - 2].Title, Named<Text>("titleText").text);

            // Held before closing, because a destroyed Unity object then compares equal to null.
            var dialog = Object.FindObjectOfType<HelpDialogUi>();
            Go(run, "tap closeButton", () => Object.FindObjectOfType<HelpScene>() == null);
            Assert.True(dialog == null);
            Assert.Equal("Idle", State<TitleScene>());
            // The title takes input again after help closes.
            Go(run, "tap configButton", () => State<ConfigScene>() == "Idle");
        }
    }

    [Fact]
    public void DebugButtonsClearAndDeleteTheScoresThatTheTitleLocksRead()
    {
        using (var run = Start())
        {
            // A fresh save locks both the one-second run and the stopwatch.
            Assert.True(Locked("oneSecondsRunLockedImage") && Locked("tenSecondsClockLockedImage"));

            Go(run, "tap debugButton", () => State<DebugScene>() == "Idle");
            run.Host.Execute("tap trialClearButton");
            // The trial clear marks every course of the one-second group as cleared in trial, and
            // that unlocks the run.
            var courses = RunStageTable.FindCourseList(Milarel.Common.MilarelGameFacilitator.PlayModeSettings.CourseGroups.OneSeconds);
            Assert.All(courses, c => Assert.True(StoredScore().FindScore(c.RunStageId).ClearedInTrial));
            Go(run, "tap backButton", TitleIdle);
            Assert.False(Locked("oneSecondsRunLockedImage"));
            Assert.True(Locked("tenSecondsClockLockedImage"));

            Go(run, "tap debugButton", () => State<DebugScene>() == "Idle");
            run.Host.Execute("tap marathonClearButton");
            Go(run, "key Escape", TitleIdle);
            Assert.False(Locked("tenSecondsClockLockedImage"));

            // After the delete the same visit still clears: the scores in memory start again empty.
            Go(run, "tap debugButton", () => State<DebugScene>() == "Idle");
            // The debug delete removes the stored score at once, with no reboot.
            run.Host.Execute("tap deleteSaveDataButton");
            Assert.Null(StoredScore());
            run.Host.Execute("tap marathonClearButton");
            Go(run, "tap backButton", TitleIdle);
            // The run locks again while the stopwatch stays open, as the marathon clear went into
            // the fresh scores.
            Assert.True(Locked("oneSecondsRunLockedImage"));
            Assert.False(Locked("tenSecondsClockLockedImage"));
        }
    }

    [Fact]
    public void GyroDebugSceneAsTheInitialSceneShowsTheTiltOnlyWhenChecked()
    {
        // The gyro debug scene is the initial scene here, on a fresh data path.
        using (var run = new GameRun(null, "Scene/GyroDebugScene"))
        {
            Assert.True(run.WaitFor(() => Named<Button>("checkButton") != null));
            run.Host.Execute("tilt 10 20 30");
            // Tilting alone writes nothing; the text fills only on a check tap.
            Assert.Equal(string.Empty, Named<Text>("debugText").text);
            run.Host.Execute("tap checkButton");
            var attitude = Quaternion.Euler(10, 20, 30);
            var acceleration = Input.acceleration;
            // Components are written with default float formatting, the attitude in x, y, z, w
            // order.
            Assert.StartsWith("attitude : " + attitude.x + ", " + attitude.y + ", " + attitude.z + ", " + attitude.w, Named<Text>("debugText").text);
            Assert.Contains("acceleration : " + acceleration.x + ", " + acceleration.y + ", " + acceleration.z, Named<Text>("debugText").text);

            run.Host.Execute("tilt 0 0 0");
            // Tilting back to zero keeps the old reading until the next check.
            Assert.StartsWith("attitude : " + attitude.x, Named<Text>("debugText").text);
            run.Host.Execute("tap checkButton");
            // The identity rotation prints as 0, 0, 0, 1.
            Assert.StartsWith("attitude : 0, 0, 0, 1", Named<Text>("debugText").text);
        }
    }
}

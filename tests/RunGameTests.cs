/*
 * Plays the whole game through the Host with text commands such as tap, key, down, drag, tilt and
 * wait, and checks scene states, UI and saved scores on the way. Each test opens one or more
 * GameRun instances in using blocks. Title starts the program over a fresh save folder, optionally
 * seeded with scores; Play goes on from the title through control pattern, mode and stage into the
 * running state. Go and WaitFor step frames until the main scene and its state match, and a failed
 * Go reports the tail of the captured output and any on-screen message texts.
 */
using System;
using System.IO;
using System.Linq;
using Milarel.Components.Common.Graphic.ImageNumber;
using Milarel.LocalSaveData;
using Milarel.LocalSaveData.Data;
using Milarel.Scene.RunScene;
using Milarel.UI.RunScene.Controller;
using Milarel.UI.StageSelectScene;
using RenmeTra.ObjectCache;
using RenmeTra.SceneFsm;
using RenmeTra.UI;
using Run.Components.Run.Player;
using Run.Components.Run.Stage;
using Run.Components.Run.Stage.Effect;
using Run.Components.Run.Stage.Trap;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The title, the stage select, the run game and the marathon, played through the host.</summary>
public class RunGameTests
{
    /// <summary>Starts the program on a save folder, optionally holding scores, and waits for the title.</summary>
    private static GameRun Title(Action<UserScore> scores = null)
    {
        // The folder is chosen here so the seeded scores and the run share it.
        var dataPath = Path.Combine(Path.GetTempPath(), "run-" + Guid.NewGuid().ToString("N"));
        if (scores != null)
        {
            // persistentDataPath is pointed at the folder before saving because SaveData writes
            // there; GameRun sets it again to the same path.
            Application.persistentDataPath = dataPath;
            var score = SaveData.CreateInstance<UserScore>();
            scores(score);
            score.Save();
        }
        var run = new GameRun(dataPath);
        // Both the Idle state and an opened TitleUi are required, so no tap is sent while the
        // title is still opening.
        Assert.True(run.WaitFor(() => InState(run, "TitleScene", "Idle") && Shown<TitleUi>().IsOpened));
        run.Host.RealTime = false;
        return run;
    }

    private static bool InState(GameRun run, string scene, string state)
    {
        var main = run.Host.Facilitator.CurrentMainScene;
        // Matching is by the scene's type name, and a missing main scene never matches.
        return main != null && main.GetType().Name == scene && main.CurrentStateName == state;
    }

    private static void Go(GameRun run, string command, string scene, string state)
    {
        run.Host.Execute(command);
        // On failure, the message carries the last 3000 characters of output and the text of every
        // messageText object.
        Assert.True(run.WaitFor(() => InState(run, scene, state)), command + " did not lead to " + scene + " > " + state + "\n" + run.Output.Substring(Math.Max(0, run.Output.Length - 3000)) + string.Join("|", Engine.SceneObjects().Where(o => o.name == "messageText").Select(o => o.GetComponent<UnityEngine.UI.Text>().text)));
    }

    /// <summary>From the title through the chosen mode and control pattern into the first state of the run.</summary>
    private static GameRun Play(string pattern, string mode, string stage, Action<UserScore> scores = null)
    {
        var run = Title(scores);
        // The control pattern tap is sent without a wait because the title stays in Idle.
        run.Host.Execute("tap " + pattern);
        Go(run, "tap " + mode, "StageSelectScene", "Idle");
        Go(run, "tap " + stage, "StageSelectScene", "StageDetail");
        Go(run, "tap playButton", "RunScene", "Running");
        return run;
    }

    /// <summary>
    /// Looked up on every use, so it finds the current player after a retry or a change of stage.
    /// </summary>
    private static RunPlayer Player => Object.FindObjectOfType<RunPlayer>();

    private static T Shown<T>() where T : UIBase => Object.FindObjectOfType<T>();

    private static UserScore.ScoresData Score(GameRun run, int stageId) =>
        run.Host.Facilitator.userScoreData.FindScore(stageId);

    private static void Hold(GameRun run, float dx)
    {
        // Pressing and then dragging dx sideways holds the pad to one side until an up
        // PadController command is sent.
        run.Host.Execute("down PadController");
        run.Host.Execute("drag PadController " + dx + " 0");
    }

    [Fact]
    public void TitleShowsTheLocksPlaysItsMusicAndLeadsEachOpenButtonToItsMode()
    {
        using (var run = Title())
        {
            // With no scores, both extra modes show their lock images.
            Assert.True(Lock("oneSecondsRunLockedImage"));
            Assert.True(Lock("tenSecondsClockLockedImage"));
            Assert.Contains(Engine.SceneObjects().SelectMany(o => o.GetComponents<AudioSource>()), source => source.isPlaying && source.clip.name == "sounds/BGM00");

            run.Host.Execute("tap oneSecondsRunButton");
            run.Host.Execute("tap tenSecondsClockButton");
            // Taps on the locked buttons leave the title idle.
            Assert.True(InState(run, "TitleScene", "Idle"));

            // titleButton3 selects the JoyPad2 control type without leaving the title.
            run.Host.Execute("tap titleButton3");
            Assert.Equal(Milarel.Common.MilarelGameFacilitator.PlayModeSettings.ControllTypes.JoyPad2, run.Host.Facilitator.playModeSettings.ControllType);
            Go(run, "tap trainingButton", "StageSelectScene", "Idle");
            Assert.Equal(Milarel.Common.MilarelGameFacilitator.PlayModeSettings.PlayModes.Training, run.Host.Facilitator.playModeSettings.PlayMode);
            Go(run, "key Escape", "TitleScene", "Idle");
            Go(run, "tap marathonButton", "MarathonDetailScene", "Idle");
            Go(run, "key Escape", "TitleScene", "Idle");

            // Escape on the title is not taken: Execute returns false.
            Assert.False(run.Host.Execute("key Escape"));
        }

        using (var run = Title(score =>
        {
            // Clearing stages 1 to 3 in trial opens the one-second run mode but not the ten-second
            // clock.
            foreach (var id in new[] { 1, 2, 3 }) score.UpdateScore(new UserScore.ScoresData { StageId = id, ClearedInTrial = true });
        }))
        {
            Assert.False(Lock("oneSecondsRunLockedImage"));
            Assert.True(Lock("tenSecondsClockLockedImage"));
            Go(run, "tap oneSecondsRunButton", "StageSelectScene", "Idle");
            // That mode lists only the courses 2-1 and 2-2.
            Assert.Equal(new[] { "2-1", "2-2" }, StageNames());
        }
    }

    private static bool Lock(string name) => Shown<TitleUi>().transform.Find(name).gameObject.activeSelf;

    /// <summary>Shown slots of the stage list: their cell is not scaled to nothing, their content is active.</summary>
    private static GameObject[] Slots() =>
        Engine.SceneObjects().Where(o => o.GetComponent<StagePartsInStageSelectCell>() != null && o.transform.parent.localScale.x > 0
            && o.transform.Find("content").gameObject.activeSelf).ToArray();

    private static string[] StageNames() => Slots().Select(o => o.transform.Find("content/stageText").GetComponent<ImageNumber>().text).ToArray();

    [Fact]
    public void StageSelectListsTheCoursesWithTheirScoresAndOpensTheDetailWithThePreview()
    {
        // Stage 2 is seeded as cleared in trial, with a best of 4.5 s and 3 deaths.
        using (var run = Title(score => score.UpdateScore(new UserScore.ScoresData { StageId = 2, ClearedInTrial = true, BestTimeInTrial = 4.5f, DeadCountInTrial = 3 })))
        {
            Go(run, "tap trialButton", "StageSelectScene", "Idle");
            Assert.Equal(new[] { "1-1", "1-2", "1-3" }, StageNames());
            // Every slot of a shown cell counts, the empty ones too: their mark lies under their hidden content.
            var cleared = Engine.SceneObjects().Where(o => o.GetComponent<StagePartsInStageSelectCell>() != null && o.transform.parent.localScale.x > 0
                && o.transform.Find("content/clearedImage").gameObject.activeInHierarchy).Select(o => o.name).ToArray();
            Assert.Equal(new[] { "stage2" }, cleared);

            Go(run, "tap stage2", "StageSelectScene", "StageDetail");
            var detail = Shown<StageDetailUi>();
            var numbers = detail.GetComponentsInChildren<ImageNumber>().ToDictionary(n => n.name, n => n.text);
            Assert.Equal("1-2", numbers["courseImageNumber"]);
            // The detail shows the best time with two decimals and the dead count after a colon.
            Assert.Equal("4.50", numbers["bestTimeImageNumber"]);
            Assert.Equal(":3", numbers["deadCountIMageNumber"]);
            // The detail builds a preview stage with a player, and going back removes it.
            Assert.NotNull(detail.GetComponentInChildren<RunStage>());
            Assert.NotNull(detail.GetComponentInChildren<RunPlayer>());

            Go(run, "tap backButton", "StageSelectScene", "Idle");
            Assert.Null(Object.FindObjectOfType<RunStage>());
            Go(run, "tap backButton", "TitleScene", "Idle");
        }
    }

    [Fact]
    public void TrialAndTrainingSaveTheirTimeAndClearOnTheGoalAndANewRecordOnlyBeatsARecordedBest()
    {
        using (var run = Play("titleButton2", "trialButton", "stage1"))
        {
            var start = Player.transform.position;
            // Holding the pad 30 to the right starts the run toward the goal, and the jump button
            // then lifts the player more than 0.5 at once.
            Hold(run, 30);
            run.Host.Execute("down jumpButtn");
            Assert.True(Player.transform.position.y > start.y + 0.5f);
            run.Host.Execute("up jumpButtn");
            Assert.True(run.WaitFor(() => InState(run, "RunScene", "Clear")));
            Assert.False(Shown<ClearUi>().IsClosed);
            // The trial result is saved as soon as Clear is reached: cleared, a time from 0.3 to 3
            // s, and nothing for training.
            var score = SaveData.Load<UserScore>().FindScore(1);
            Assert.True(score.ClearedInTrial);
            Assert.InRange(score.BestTimeInTrial, 0.3f, 3f);
            Assert.False(score.ClearedInTraining);
            // No NewRecordUi opens within a second, because stage 1 had no recorded trial best to
            // beat.
            Assert.False(run.WaitFor(() => !Shown<NewRecordUi>().IsClosed, 1f));
            // The clear leads into Running on the next course, whose stage name starts with
            // Course02.
            Assert.True(run.WaitFor(() => InState(run, "RunScene", "Running")));
            Assert.StartsWith("Course02", Object.FindObjectOfType<RunStage>().name);
        }

        using (var run = Play("titleButton2", "trainingButton", "stage1",
            score => score.UpdateScore(new UserScore.ScoresData { StageId = 1, BestTimeInTraining = 99f })))
        {
            // With a recorded training best of 99 s, the new time beats it and NewRecordUi opens.
            Hold(run, 100);
            Assert.True(run.WaitFor(() => InState(run, "RunScene", "Clear")));
            Assert.True(run.WaitFor(() => !Shown<NewRecordUi>().IsClosed, 1f));
            var score = SaveData.Load<UserScore>().FindScore(1);
            Assert.True(score.ClearedInTraining);
            Assert.InRange(score.BestTimeInTraining, 0.3f, 3f);
            Assert.False(score.ClearedInTrial);
        }
    }

    [Fact]
    public void AnEnemyAFallOrTheTimeLimitFailsTheRunAndSavesTheDeadCount()
    {
        using (var run = Play("titleButton2", "trialButton", "stage1"))
        {
            var start = Player.transform.position;
            // Holding the pad hard left ends the run in Failure, and the death is saved at once.
            Hold(run, -100);
            Assert.True(run.WaitFor(() => InState(run, "RunScene", "Failure")));
            Assert.False(Shown<FailureUi>().IsClosed);
            Assert.Equal(1, SaveData.Load<UserScore>().FindScore(1).DeadCountInTrial);
            Assert.True(run.WaitFor(() => Shown<PauseDialogUi>().IsOpened));
            run.Host.Execute("up PadController");
            // Retry puts the player back within 0.1 of where the run began.
            Go(run, "tap retryButton", "RunScene", "Running");
            Assert.True(Vector3.Distance(start, Player.transform.position) < 0.1f);
        }

        using (var run = Play("titleButton2", "trainingButton", "stage2"))
        {
            // In stage 2, a hard push right ends in Failure, counted as a training death.
            Hold(run, 100);
            Assert.True(run.WaitFor(() => InState(run, "RunScene", "Failure")));
            Assert.Equal(1, SaveData.Load<UserScore>().FindScore(2).DeadCountInTraining);
            Go(run, "key Escape", "StageSelectScene", "Idle");
        }

        using (var run = Play("titleButton2", "trialButton", "stage3"))
        {
            // After 4 s the run is still going, and it fails within 1.5 s more with no input, so
            // stage 3's time limit ends that run between 4 and 5.5 s.
            run.Host.Execute("wait 4");
            Assert.True(InState(run, "RunScene", "Running"));
            Assert.True(run.WaitFor(() => InState(run, "RunScene", "Failure"), 1.5f));
            Assert.Equal(1, SaveData.Load<UserScore>().FindScore(3).DeadCountInTrial);

            // Going back again while the stage select still loads does nothing.
            run.Host.Facilitator.StartPreviousScene();
            run.Host.Facilitator.StartPreviousScene();
            Assert.True(run.WaitFor(() => InState(run, "StageSelectScene", "Idle")));
        }
    }

    [Fact]
    public void ThePauseButtonStopsTheRunAndItsDialogResumesRetriesOrFinishes()
    {
        using (var run = Play("titleButton2", "trialButton", "stage1"))
        {
            var start = Player.transform.position;
            Hold(run, 30);
            Go(run, "tap pauseButton", "RunScene", "Pause");
            Assert.True(run.WaitFor(() => Shown<PauseDialogUi>().IsOpened));
            var paused = Player.transform.position;
            // While paused, a second of waiting leaves the player exactly where it was.
            run.Host.Execute("wait 1");
            Assert.Equal(paused, Player.transform.position);

            Go(run, "tap cancelButton", "RunScene", "Running");
            // After Cancel, the still-held pad moves the player on again.
            run.Host.Execute("wait 0.5");
            Assert.True(Player.transform.position.x > paused.x);

            Go(run, "tap pauseButton", "RunScene", "Pause");
            Go(run, "tap retryButton", "RunScene", "Running");
            Assert.True(Vector3.Distance(start, Player.transform.position) < 0.1f);

            Go(run, "tap pauseButton", "RunScene", "Pause");
            // Finish leaves the run for the stage select.
            Go(run, "tap finishButton", "StageSelectScene", "Idle");
        }
    }

    [Fact]
    public void WithGyroControlTheTiltMovesThePlayer()
    {
        using (var run = Play("titleButton", "trialButton", "stage1"))
        {
            // titleButton selects the gyro pattern, so a GyroController is present.
            Assert.NotNull(Object.FindObjectOfType<GyroController>());
            var start = Player.transform.position.x;
            // A tilt of 20 moves the player right by more than 1. A tilt of 2 keeps it still to
            // three decimals over half a second, and a tilt of -20 moves it back left.
            run.Host.Execute("tilt 0 20 0");
            Assert.True(Player.transform.position.x > start + 1f);
            run.Host.Execute("tilt 0 2 0");
            var right = Player.transform.position.x;
            run.Host.Execute("wait 0.5");
            Assert.Equal(right, Player.transform.position.x, 3);
            run.Host.Execute("tilt 0 -20 0");
            Assert.True(Player.transform.position.x < right - 1f);
        }
    }

    private static string Number(UIBase ui, string name) => ui.transform.Find(name).GetComponent<ImageNumber>().text;

    [Fact]
    public void TheMarathonRunsItsStagesInTurnAndSavesAndShowsItsRecord()
    {
        using (var run = Title())
        {
            run.Host.Execute("tap titleButton2");
            Go(run, "tap marathonButton", "MarathonDetailScene", "Idle");
            var detail = Shown<Milarel.UI.StopwatchScene.MarathonDetailUi>();
            // With no marathon record, the detail shows - for the best time, 0 deaths and no
            // cleared mark.
            Assert.Equal("-", Number(detail, "bestTimeText"));
            Assert.Equal("0", Number(detail, "deadCountText"));
            Assert.False(detail.transform.Find("clearedImage").gameObject.activeSelf);

            Go(run, "tap playButton", "RunScene", "Running");
            // An attempt left by pause and Retry counts toward the time, but not as a death.
            run.Host.Execute("wait 4");
            Go(run, "tap pauseButton", "RunScene", "Pause");
            Go(run, "tap retryButton", "RunScene", "Running");
            // The stages follow in order, Marathon01 then Marathon02, and each is cleared by
            // holding right.
            foreach (var stage in new[] { "Marathon01", "Marathon02" })
            {
                Assert.True(run.WaitFor(() => InState(run, "RunScene", "Running")));
                Assert.StartsWith(stage, Object.FindObjectOfType<RunStage>().name);
                Hold(run, 100);
                Assert.True(run.WaitFor(() => InState(run, "RunScene", "Clear")));
            }

            // After the last clear, the marathon returns to its detail scene with the record
            // saved.
            Assert.True(run.WaitFor(() => InState(run, "MarathonDetailScene", "Idle")));
            var record = SaveData.Load<UserScore>().MarathonScore;
            Assert.True(record.Cleared);
            Assert.InRange(record.BestTime, 4.5f, 8f);
            Assert.Equal(0, record.DeadCount);
            detail = Shown<Milarel.UI.StopwatchScene.MarathonDetailUi>();
            // The shown best time begins with the saved time in n2 format.
            Assert.StartsWith(record.BestTime.ToString("n2"), Number(detail, "bestTimeText"));
            Assert.True(detail.transform.Find("clearedImage").gameObject.activeSelf);
        }
    }

    [Fact]
    public void ARidePlatformCarriesThePlayerAndABreakableBlockBreaksWithItsEffect()
    {
        using (var run = Play("titleButton2", "trainingButton", "stage2"))
        {
            // Commands advance a 60th of a second at a time, so the platform and the player are
            // caught at positions they pass quickly.
            run.Host.CommandSeconds = 1f / 60f;
            var platform = Object.FindObjectOfType<RideTrap>().transform;
            // Waits up to 10 s for the platform to come within reach, below local x 3.3.
            Assert.True(run.WaitFor(() => platform.localPosition.x < 3.3f, 10f, 1f / 60f));
            Hold(run, 100);
            // The player walks on until x 2.8 and is then released onto the platform.
            Assert.True(run.WaitFor(() => Player.transform.position.x >= 2.8f, 2f, 1f / 60f));
            run.Host.Execute("up PadController");
            run.Host.Execute("wait 0.2");
            // Standing on the ride makes the platform the player's parent.
            Assert.Equal(platform, Player.transform.parent);
            var riding = Player.transform.position.x;
            run.Host.Execute("wait 1");
            // One second of riding carries the player 1.2 to 1.8 units with the platform.
            Assert.InRange(Player.transform.position.x - riding, 1.2f, 1.8f);
        }

        using (var run = Play("titleButton2", "trainingButton", "stage3"))
        {
            run.Host.CommandSeconds = 1f / 60f;
            // Holding 30 to the right brings the player onto the breakable block.
            Hold(run, 30);
            Assert.True(run.WaitFor(() => Player.transform.position.x >= 3f, 3f, 1f / 60f));
            run.Host.Execute("up PadController");
            // The block breaks within 2 s, after which no BreakableTrap remains.
            Assert.True(run.WaitFor(() => Object.FindObjectOfType<BreakableTrap>() == null, 2f, 1f / 60f));
            // Its break effect comes through the object cache, which is now in use, and plays as a
            // OneShotParticleEffect.
            Assert.True(ObjectCacheManager.InUse);
            Assert.NotNull(Object.FindObjectOfType<OneShotParticleEffect>());
            // With the block gone, the player falls to Failure, and the effect removes itself
            // afterward.
            Assert.True(run.WaitFor(() => InState(run, "RunScene", "Failure")));
            Assert.True(run.WaitFor(() => Object.FindObjectOfType<OneShotParticleEffect>() == null));
        }
    }
}

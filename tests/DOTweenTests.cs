/*
 * Drives the game's tween components frame by frame through Engine. It checks the positions,
 * angles, scales and alpha they set against values worked out from the OutQuad ease. Each test
 * resets the engine, builds its objects, advances time with Engine.Frame and Engine.Run, and
 * samples the targets at fixed checkpoints. Every expected value is a tween's progress at that
 * moment, passed through OutQuad.
 */
using System.Linq;
using Milarel.Components.Common.Graphic.ImageNumber;
using Milarel.UI.StopwatchScene;
using Run.Components.Run.Stage;
using UnityEngine;
using Xunit;

/// <summary>The game's tweens on the DOTween replacement: the demos, moving platforms, the stopwatch fade.</summary>
public class DOTweenTests
{
    /// <summary>
    /// Frame length in seconds for every Engine.Run here; every checkpoint below is a multiple of
    /// it, so no checkpoint falls between two frames.
    /// </summary>
    private const float Step = 0.25f;

    /// <summary>
    /// A distance tolerance of 0.001 keeps float rounding inside the tweens from failing the test,
    /// and the message prints both vectors.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", was " + actual);

    private static void Near(float expected, float actual) => Assert.InRange(actual, expected - 1e-3f, expected + 1e-3f);

    /// <summary>Default ease, OutQuad.</summary>
    private static float OutQuad(float t) => t * (2f - t);

    [Fact]
    public void BasicsMovesBothCubesRelativelyThereAndBackWithoutEnd()
    {
        Engine.Reset();
        var basics = new GameObject("Basics").AddComponent<Basics>();
        basics.cubeA = new GameObject("CubeA").transform;
        basics.cubeB = new GameObject("CubeB").transform;
        basics.cubeA.position = new Vector3(1, 0, 0);
        basics.cubeB.position = new Vector3(0, 1, 5);
        // This first frame runs Basics' start-up so its tweens exist; the checkpoints below are
        // counted from the end of this frame.
        Engine.Frame(Step);

        // Both cubes move by the same relative offset, so each one is expected at its own start
        // plus this vector times the eased progress.
        var offset = new Vector3(-2, 2, 0);
        // Progress reaches 1 at one second and falls back to 0 at two, eased the same both ways,
        // so 1.5 s mirrors 0.5 s (OutQuad(0.5) = 0.75). At 10 s, five whole round trips have
        // passed and the cubes are at their start again.
        foreach (var (time, at) in new[] { (0.5f, OutQuad(0.5f)), (1f, 1f), (1.5f, OutQuad(0.5f)), (2f, 0f), (3f, 1f), (10f, 0f) })
        {
            // Subtracting Time.time less one Step turns each absolute checkpoint into the time
            // still to run. With Time.time at one Step after the first frame, the 0.5 checkpoint
            // runs 0.5 s, then the 1 checkpoint runs the remaining 0.5 s.
            Engine.Run(time - (Time.time - Step), Step);
            Near(new Vector3(1, 0, 0) + offset * at, basics.cubeA.position);
            Near(new Vector3(0, 1, 5) + offset * at, basics.cubeB.position);
        }
    }

    [Fact]
    public void SequencesRisesTurnsThenSquashesWhileMovingSidewaysAndStopsAfterFourYoyos()
    {
        Engine.Reset();
        // Expected shape of the sequence: x covers 4 units over two seconds, y rises 2 and the 135
        // degree turn runs in the first second, and the y scale drops to 0.2 in the second. For
        // example, at 0.5 s x is 1 + 4·OutQuad(0.25) = 2.75.
        var target = new GameObject("Cube").transform;
        target.position = new Vector3(1, 0, 0);
        new GameObject("Sequences").AddComponent<Sequences>().target = target;
        Engine.Frame(Step);

        // time, x, y, turn, scale y
        foreach (var (time, x, y, turn, scale) in new[]
                 {
                     (0.5f, 1 + 4 * OutQuad(0.25f), 2 * OutQuad(0.5f), 135 * OutQuad(0.5f), 1f),
                     (1.5f, 1 + 4 * OutQuad(0.75f), 2f, 135f, 1 - 0.8f * OutQuad(0.5f)),
                     (2f, 5f, 2f, 135f, 0.2f),
                     (3f, 1 + 4 * OutQuad(0.5f), 2f, 135f, 1f),
                     (5f, 1 + 4 * OutQuad(0.5f), 2f, 135f, 1f),
                     (8f, 1f, 0f, 0f, 1f),
                     (9f, 1f, 0f, 0f, 1f),
                 })
        {
            // Each yoyo replays the two-second sequence the other way. At 3 s the way back is one
            // second from its end, so it matches forward time 1 s (x = 4, scale 1). Four yoyos end
            // at 8 s on the start, and 9 s shows it has stopped.
            Engine.Run(time - (Time.time - Step), Step);
            Near(new Vector3(x, y, 0), target.position);
            Near(turn, target.eulerAngles.y);
            Near(scale, target.localScale.y);
        }
    }

    /// <summary>A ride platform under a stage at (10, 0, 0): its local path at 2 units a second, 7 units long.</summary>
    private static RunObjectTween Ride()
    {
        var stage = new GameObject("Stage").transform;
        stage.position = new Vector3(10, 0, 0);
        var ride = new GameObject("Ride");
        ride.transform.SetParent(stage);
        // This local position is overwritten: the test expects the ride at its startLocalPosition,
        // the origin, before any frame runs.
        ride.transform.localPosition = new Vector3(5, 5, 0);
        // The ride stays inactive while its settings are written, because Unity defers Awake and
        // OnEnable of a component added to an inactive object until activation, so the tween
        // starts from the JSON values.
        ride.SetActive(false);
        var tween = ride.AddComponent<RunObjectTween>();
        // The path runs from the origin to (3,0,0), then to (3,4,0): 3 + 4 = 7 units at 2 units a
        // second, so one lap lasts 3.5 s.
        JsonUtility.FromJsonOverwrite("{\"tweenInfo\":{\"pathType\":0,\"localPositions\":[{\"x\":3,\"y\":0,\"z\":0},{\"x\":3,\"y\":4,\"z\":0}],"
                                      + "\"startLocalPosition\":{\"x\":0,\"y\":0,\"z\":0},\"tweenSpeed\":2}}", tween);
        ride.SetActive(true);
        return tween;
    }

    [Fact]
    public void RunObjectTweenFollowsItsLocalPathAtItsSpeedAndLoops()
    {
        Engine.Reset();
        var ride = Ride().transform;
        Near(Vector3.zero, ride.localPosition);
        // Distance travelled is 2·t: 1 s gives 2 units (2,0,0); 2 s gives 4, one past the corner
        // (3,1,0); 3.25 s gives 6.5 (3,3.5,0); 4 s gives 8, one unit into a new lap from the start
        // (1,0,0).
        foreach (var (time, local) in new[] { (1f, new Vector3(2, 0, 0)), (2f, new Vector3(3, 1, 0)), (3.25f, new Vector3(3, 3.5f, 0)), (4f, new Vector3(1, 0, 0)) })
        {
            // No first frame is run in this test, so each checkpoint is measured straight against
            // Time.time.
            Engine.Run(time - Time.time, Step);
            Near(local, ride.localPosition);
        }
        // The world position adds the stage's (10,0,0) to the local (1,0,0).
        Near(new Vector3(11, 0, 0), ride.position);
    }

    [Fact]
    public void StopwatchTimeTextFadesOutOverItsDurationAndAKilledFadeStopsChangingIt()
    {
        Engine.Reset();
        var ui = Object.Instantiate(Resources.Load<StopwatchUi>("UI/StopwatchScene/StopwatchUi"));
        var timeText = ui.GetComponentsInChildren<ImageNumber>().Single(t => t.name == "timeText");
        ui.AcceptTimeSeconds(1.5f);
        ui.BeginFadeOutTimeText(2f);
        Engine.Run(1f, Step);
        // At the halfway point of a two-second fade, alpha is 1 − OutQuad(0.5) = 0.25.
        Near(1 - OutQuad(0.5f), timeText.color.a);
        Engine.Run(1f, Step);
        Near(0f, timeText.color.a);
        Assert.Equal(new Color(1, 1, 1, 0), timeText.color);

        ui.BeginFadeOutTimeText(2f);
        Engine.Run(0.5f, Step);
        // Half a second into the new fade, alpha is 1 − OutQuad(0.25) = 0.5625, so the fade began
        // again from full alpha, not from the 0 left by the last one.
        Near(1 - OutQuad(0.25f), timeText.color.a);
        // ShowTimeText leaves alpha at exactly 1, and a further second does not move it, so the
        // running fade no longer writes to the text.
        ui.ShowTimeText();
        Engine.Run(1f, Step);
        Assert.Equal(1f, timeText.color.a);
    }

    [Fact]
    public void DestroyingTheRideOrTheStopwatchKillsItsTween()
    {
        Engine.Reset();
        var ride = Ride().gameObject;
        var ui = Object.Instantiate(Resources.Load<StopwatchUi>("UI/StopwatchScene/StopwatchUi"));
        var timeText = ui.GetComponentsInChildren<ImageNumber>().Single(t => t.name == "timeText");
        ui.BeginFadeOutTimeText(2f);
        Engine.Run(1f, Step);
        // Both objects are destroyed halfway through the time text fade and two units into the
        // ride's lap.
        Object.Destroy(ride);
        Object.Destroy(ui.gameObject);
        // Unity carries out Object.Destroy at the end of the frame, so one frame runs before the
        // values are taken as the baseline.
        Engine.Frame(Step);
        var (at, alpha) = (ride.transform.localPosition, timeText.color.a);

        Engine.Run(1f, Step);
        Assert.Equal(at, ride.transform.localPosition);
        Assert.Equal(alpha, timeText.color.a);
    }
}

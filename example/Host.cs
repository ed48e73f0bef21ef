using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Linq;
using Milarel.Common;
using Milarel.Components.Common.Graphic.ImageNumber;
using RenmeTra.SceneFsm;
using RenmeTra.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// What Unity does around the game: the boot object made from its settings, frames in real time,
/// touches and keys delivered to what is on screen. It prints each main scene and state change.
/// </summary>
public class Host
{
    private const float FrameSeconds = 1f / 60f;
    private readonly Dictionary<SceneBase, string> states = new Dictionary<SceneBase, string>();
    private SceneBase mainScene;
    private bool quitting;

    /// <summary>Starts the game; initialScene, when given, replaces the settings' initial scene.</summary>
    public Host(string initialScene = null)
    {
        Engine.Reset();
        // The game's Quit ends the program, as it ends Unity's player.
        Application.quitting += () => quitting = true;
        var settings = Resources.Load<MilarelGameFacilitator>("MilarelGameFacilitator");
        // Measuring makes the game log each state as it ends, so every state change is printed.
        JsonUtility.FromJsonOverwrite("{\"measureStatePerformance\":true}", settings);
        if (initialScene != null) JsonUtility.FromJsonOverwrite("{\"initialScenePrefabName\":\"" + initialScene + "\"}", settings);
        Facilitator = UnityEngine.Object.Instantiate(settings);
    }

    public MilarelGameFacilitator Facilitator { get; }

    /// <summary>Frames keep to the clock; a test may run them at full speed once nothing waits on the network.</summary>
    public bool RealTime { get; set; } = true;

    /// <summary>The time each command lets the game run after it.</summary>
    public float CommandSeconds { get; set; } = 0.5f;

    /// <summary>Runs frames for the given time, as fast as the clock allows.</summary>
    public void Wait(float seconds)
    {
        var clock = Stopwatch.StartNew();
        for (int frame = 1; frame * FrameSeconds <= seconds + 1e-4f; frame++)
        {
            Engine.Frame(FrameSeconds);
            Report();
            var ahead = frame * FrameSeconds - clock.Elapsed.TotalSeconds;
            if (RealTime && ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }

    private void Report()
    {
        if (Facilitator.CurrentMainScene != mainScene)
        {
            mainScene = Facilitator.CurrentMainScene;
            if (mainScene != null) Console.WriteLine("[scene] " + mainScene.GetType().Name);
        }
        foreach (var scene in Engine.SceneObjects().Select(o => o.GetComponent<SceneBase>()).Where(s => s != null))
        {
            var state = scene.CurrentStateName;
            if (states.TryGetValue(scene, out var before) && before == state) continue;
            states[scene] = state;
            Console.WriteLine("[state] " + scene.GetType().Name + " > " + state);
        }
    }

    /// <summary>Runs one command; false for quit, or once the game has quit.</summary>
    public bool Execute(string line)
    {
        var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Wait(Number(1));
                return true;
            case "screen":
                Screen();
                return true;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                Engine.Frame(FrameSeconds);
                Input.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                break;
            case "tilt":
                Input.gyro.attitude = Quaternion.Euler(Number(1), Number(2), Number(3));
                Input.acceleration = Quaternion.Inverse(Input.gyro.attitude) * new Vector3(0, 0, -1);
                break;
            case "slide":
                Deliver<Slider>(words[1], s => s.value = Number(2));
                break;
            case "tap":
                Deliver<IPointerClickHandler>(words[1], h => h.OnPointerClick(new PointerEventData()));
                break;
            case "down":
                Deliver<IPointerDownHandler>(words[1], h => h.OnPointerDown(new PointerEventData()));
                break;
            case "up":
                Deliver<IPointerUpHandler>(words[1], h => h.OnPointerUp(new PointerEventData()));
                break;
            case "drag":
                var delta = new Vector2(Number(2), Number(3));
                Deliver<IDragHandler>(words[1], h => h.OnDrag(new PointerEventData { delta = delta, position = delta }));
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                return true;
        }
        Wait(CommandSeconds);
        return !quitting;
    }

    /// <summary>
    /// Hands the event to each handler on the last shown object of that name; an exception is
    /// logged, as Unity's event system logs it.
    /// </summary>
    private void Deliver<T>(string name, Action<T> handle)
    {
        var found = Shown().LastOrDefault(o => (o.name == name || o.name == name + "(Clone)") && o.GetComponents<T>().Length > 0);
        if (found == null)
        {
            Console.WriteLine("nothing to " + typeof(T).Name + " named " + name);
            return;
        }
        foreach (var handler in found.GetComponents<T>())
        {
            try
            {
                handle(handler);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }

    /// <summary>Active objects, leaving out a closed UI, a thing scaled to nothing, and what lies under them.</summary>
    private static IEnumerable<GameObject> Shown()
    {
        return Engine.SceneObjects().Where(o => o.activeInHierarchy && !Hidden(o.transform));
    }

    private static bool Hidden(Transform node)
    {
        for (var t = node; t != null; t = t.parent)
        {
            var ui = t.GetComponent<UIBase>();
            if ((ui != null && ui.IsClosed) || t.localScale.x == 0f || t.localScale.y == 0f) return true;
        }
        return false;
    }

    /// <summary>Prints the UI on screen: each shown object that carries a UI part, with its text.</summary>
    private void Screen()
    {
        foreach (var o in Shown())
        {
            var text = o.GetComponent<Text>()?.text ?? o.GetComponent<ImageNumber>()?.text ?? string.Empty;
            var parts = o.GetComponents<Component>().Where(c => c is UIBase || c is Selectable || c is Graphic)
                .Select(c => c.GetType().Name).ToList();
            if (parts.Count == 0) continue;
            var depth = 0;
            for (var t = o.transform.parent; t != null; t = t.parent) depth++;
            var slider = o.GetComponent<Slider>();
            Console.WriteLine(new string(' ', depth * 2) + o.name + " [" + string.Join(", ", parts) + "]"
                + (text.Length > 0 ? " \"" + text.Replace("\n", "\\n") + "\"" : "")
                + (slider != null ? " = " + slider.value.ToString(CultureInfo.InvariantCulture) : ""));
        }
    }
}

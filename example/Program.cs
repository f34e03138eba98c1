/*
 * Runs a typed session of one of two scenes through StandIn's frame loop. Main registers both
 * scene builders, loads the chosen one, steps it once and then reads commands from standard input
 * until input ends. Each valid command is followed by a printout of the active texts and buttons.
 * run, tap, drag and press advance time in whole 1/60 s steps. Touches reach the scene as one
 * finger per frame through Drag and Touch. select and show only print: gizmo lines, or each
 * object's placement, without stepping.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// The host's part: starts a scene, runs the stand-in's frame loop at 60 steps a second, feeds the
/// typed touches and button presses, and prints what a player would see.
/// </summary>
public static class Program
{
    /// <summary>
    /// One frame's length. "run S" takes Math.Round(S * 60) of these steps, so run 2 takes 120, and
    /// run 0.01 still takes one because 0.6 rounds to 1.
    /// </summary>
    public const float StepTime = 1f / 60f;

    private const string Usage =
        "Commands: run S | tap X Y | drag X1 Y1 X2 Y2 | press NAME | select NAME | show  (screen pixels, origin bottom left)";

    public static int Main(string[] args)
    {
        var scene = args.Length > 0 ? args[0] : "Town";
        StandIn.AddScene("Town", Scenes.Town);
        StandIn.AddScene("Widgets", Scenes.Widgets);
        // Both builders are registered first. Any other scene name then prints usage and ends with
        // exit code 1 before a scene loads.
        if (scene != "Town" && scene != "Widgets")
        {
            Console.WriteLine("Usage: dotnet run --project example [-- Town|Widgets]");
            return 1;
        }
        // Set before loading, so scripts that read it as the scene starts already see a touch
        // screen.
        Input.touchSupported = true;
        // A fixed seed, so that a typed session plays the same way each time.
        UnityEngine.Random.InitState(1);
        Console.WriteLine($"Scene {scene}, a touch screen of {Screen.width}x{Screen.height} pixels. {Usage}");
        StandIn.LoadScene(scene);
        // One step before the first printout gives the loaded scene's scripts a frame to run.
        StandIn.Step(StepTime);
        PrintHud();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            // Words are split on spaces with empty entries dropped. A command that Run rejects
            // prints usage and skips the HUD printout.
            if (!Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            {
                Console.WriteLine(Usage);
                continue;
            }
            PrintHud();
        }
        return 0;
    }

    private static bool Run(string[] words)
    {
        // Each argument after the command becomes a float, or NaN when it does not parse, so "tap
        // 10 x" gives [10, NaN] and fails its guard. run's test numbers[0] >= 0 is also false for
        // NaN, so every numeric command with a bad number falls through to false.
        var numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
        // The arguments joined back with single spaces, so names that contain a space, such as
        // Main Camera, can be pressed or selected.
        var name = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "run" when numbers.Length == 1 && numbers[0] >= 0f:
                for (int i = 0; i < Math.Round(numbers[0] * 60f); i++) StandIn.Step(StepTime);
                return true;
            case "tap" when numbers.Length == 2 && !numbers.Any(float.IsNaN):
                Drag(new Vector2(numbers[0], numbers[1]), new Vector2(numbers[0], numbers[1]), 0);
                return true;
            case "drag" when numbers.Length == 4 && !numbers.Any(float.IsNaN):
                Drag(new Vector2(numbers[0], numbers[1]), new Vector2(numbers[2], numbers[3]), 20);
                return true;
            // A frame is stepped even when no button was found or it was disabled, and the command
            // still counts as valid.
            case "press" when words.Length > 1:
                var button = Find(name)?.GetComponent<Button>();
                if (button == null) Console.WriteLine($"No button named {name}.");
                else if (!button.Click()) Console.WriteLine($"{name} is disabled.");
                StandIn.Step(StepTime);
                return true;
            // A missing name is reported but still returns true, so the HUD is printed and usage
            // is not.
            case "select" when words.Length > 1:
                var selected = Find(name);
                if (selected == null)
                {
                    Console.WriteLine($"No object named {name}.");
                    return true;
                }
                var lines = Gizmos.DrawSelected(selected);
                Console.WriteLine($"{name}: {lines.Count} gizmo lines");
                foreach (var (from, to) in lines) Console.WriteLine($"  {from} -> {to}");
                return true;
            case "show" when words.Length == 1:
                Show();
                return true;
        }
        return false;
    }

    /// <summary>A finger down at the start, moved there in the given number of frames, held a frame, lifted.</summary>
    public static void Drag(Vector2 from, Vector2 to, int moveFrames)
    {
        // A tap (moveFrames 0) is two frames, Began then Ended, and the loop never runs, so
        // nothing divides by zero. drag uses 20 and gives Began, 20 Moved, Stationary and Ended,
        // 23 frames. From (0, 0) to (100, 0) each Moved frame has delta (5, 0), always taken from
        // the previous point.
        Touch(from, Vector2.zero, TouchPhase.Began);
        var last = from;
        for (int i = 1; i <= moveFrames; i++)
        {
            var p = from + (to - from) * ((float)i / moveFrames);
            Touch(p, p - last, TouchPhase.Moved);
            last = p;
        }
        if (moveFrames > 0) Touch(to, Vector2.zero, TouchPhase.Stationary);
        Touch(to, Vector2.zero, TouchPhase.Ended);
    }

    public static void Touch(Vector2 position, Vector2 delta, TouchPhase phase)
    {
        // Each call is one finger with id 0 and exactly one stepped frame, so touches never
        // overlap.
        Input.SetTouches(new Touch { fingerId = 0, position = position, deltaPosition = delta, phase = phase });
        StandIn.Step(StepTime);
    }

    /// <summary>
    /// Names need not be unique, as with every worker's Fill or HealthBar child. The first match in
    /// StandIn.Objects wins.
    /// </summary>
    private static GameObject Find(string name) => StandIn.Objects.FirstOrDefault(o => o.name == name);

    private static void PrintHud()
    {
        // Deferred queries, evaluated again by Any and by each printout below. Only active and
        // enabled texts and buttons appear.
        var texts = StandIn.Objects.SelectMany(o => o.GetComponents<TMP_Text>()).Where(t => t.isActiveAndEnabled);
        var buttons = StandIn.Objects.SelectMany(o => o.GetComponents<Button>()).Where(b => b.isActiveAndEnabled);
        // A scene without any active text or button prints no HUD lines.
        if (!texts.Any() && !buttons.Any()) return;
        Console.WriteLine("HUD: " + string.Join(" | ", texts.Select(t => $"{Path(t.transform)} \"{t.text}\"")));
        Console.WriteLine("Buttons: " + string.Join(" | ", buttons.Select(b => $"{b.name} {(b.interactable ? "enabled" : "disabled")}")));
    }

    /// <summary>
    /// Names from the root down, joined by slashes, for example Canvas/NPC/Label.
    /// </summary>
    private static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    /// <summary>One line per active object: where it is on the screen and in the world, and what shows on it.</summary>
    private static void Show()
    {
        var camera = Camera.main;
        foreach (var go in StandIn.Objects)
        {
            var t = go.transform;
            var screen = camera.WorldToScreenPoint(t.position);
            var seen = "";
            // When a component is absent, GetComponent yields null and the pattern fails, so only
            // the parts present are added to the line.
            if (go.GetComponent<SpriteSlider>() is SpriteSlider bar) seen += $" bar {bar.Value:0.00}";
            if (go.GetComponent<TextMesh>() is TextMesh text) seen += $" text \"{text.text}\"";
            if (go.GetComponent<PlayableDirector>() is PlayableDirector director) seen += $" timeline {director.time:0.00}s";
            Console.WriteLine($"{Path(t)}: screen ({screen.x:0}, {screen.y:0}) world {t.position} rotation {t.rotation.eulerAngles} scale {t.lossyScale}{seen}");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's scenes and drives them the way the example does.
/// </summary>
public static class Play
{
    public static void Load(string scene)
    {
        StandIn.Reset();
        UnityEngine.Random.InitState(1);
        StandIn.AddScene("Town", Scenes.Town);
        StandIn.AddScene("Widgets", Scenes.Widgets);
        StandIn.LoadScene(scene);
        // The first frame starts the scene; the second starts what the first made.
        StandIn.Step(Program.StepTime);
        StandIn.Step(Program.StepTime);
    }

    public static void Run(float seconds)
    {
        // Seconds become whole frames at 60 a second: 1.1 s gives 66 Steps and 0.05 s gives 3.
        for (int i = 0; i < Math.Round(seconds * 60f); i++)
        {
            StandIn.Step(Program.StepTime);
        }
    }

    public static GameObject Find(string name) => StandIn.Objects.FirstOrDefault(o => o.name == name);

    public static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    public static Vector2 OnScreen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

    public static void Drag(Vector3 from, Vector3 to) => Program.Drag(OnScreen(from), OnScreen(to), 20);

    public static void Tap(Vector3 world) => Program.Drag(OnScreen(world), OnScreen(world), 0);

    public static int Logged(string line) => Debug.Lines.Count(l => l == line);

    public static IEnumerable<Transform> Children(this Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild);

    public static T Get<T>(object target, string field) => (T)StandIn.Get(target, field);
}

// Stand-in for the Unity engine's player loop (not the engine): the host registers the build list, loads
// scenes, sets input and steps frames of 0.02 s real time; each frame calls the scripts' messages by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Host
{
    /// <summary>
    /// One builder for each build index; it makes the scene's objects in code.
    /// </summary>
    public static readonly List<Action> buildList = new();
    /// <summary>
    /// The engine's layer names; a project sets its own from 6 on.
    /// </summary>
    public static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
    public static readonly Dictionary<string, float> axes = new();
    public static int loadedScene;
    public static bool quit;

    internal static List<GameObject> scene = new();
    internal static readonly List<GameObject> destroys = new();
    internal static readonly List<Routine> routines = new();
    internal static readonly HashSet<object> downs = new();
    internal static int? pending;
    static readonly HashSet<MonoBehaviour> started = new();
    static double time, realtime;
    static int frame;

    internal class Routine
    {
        public MonoBehaviour owner;
        public IEnumerator body;
        public Func<bool> ready;
        public bool stopped;
    }

    /// <summary>
    /// The objects of the loaded scene go, and the builder of that index makes the next.
    /// </summary>
    public static void Load(int buildIndex)
    {
        (scene, pending, loadedScene) = (new(), null, buildIndex);
        routines.Clear();
        buildList[buildIndex]();
    }

    public static void Press(KeyCode key) => downs.Add(key);

    public static void Click() => downs.Add(0);

    public static void Wait(float seconds)
    {
        for (var n = (int)Math.Round(seconds / .02f); n > 0 && !quit; n--) {
            Frame();
        }
    }

    public static void Frame()
    {
        frame++;
        realtime += .02;
        time += .02 * Time.timeScale;
        var objects = scene.ToList();
        foreach (var b in Scripts(objects).Where(started.Add)) {
            Call(b, "Start", null);
        }
        if (Time.timeScale > 0f) {
            Each(objects, "FixedUpdate");
            Physics.Step(Time.deltaTime);
        }
        Each(objects, "Update");
        foreach (var r in routines.ToList().Where(r => !r.stopped && r.ready())) {
            Resume(r);
        }
        foreach (var o in destroys) {
            o.transform.SetParent(null);
            Remove(o);
        }
        destroys.Clear();
        if (pending is int next) {
            Load(next);
        }
        downs.Clear();
    }

    static void Remove(GameObject o)
    {
        scene.Remove(o);
        foreach (var b in o.components.OfType<MonoBehaviour>()) {
            b.StopAllCoroutines();
        }
        foreach (Transform child in o.transform) {
            Remove(child.gameObject);
        }
    }

    internal static IEnumerable<T> Active<T>() => scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>());

    static List<MonoBehaviour> Scripts(List<GameObject> objects) =>
        objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled && b.gameObject.activeInHierarchy).ToList();

    static void Each(List<GameObject> objects, string message)
    {
        foreach (var b in Scripts(objects).Where(started.Contains)) {
            if (b.enabled) {
                Call(b, message, null);
            }
        }
    }

    /// <summary>
    /// Calls the message, private ones too, on the enabled scripts of an active object.
    /// </summary>
    internal static bool Send(GameObject o, string message, object value) =>
        Scripts(new() { o }).Aggregate(false, (found, b) => Call(b, message, value) | found);

    static bool Call(MonoBehaviour b, string message, object value)
    {
        var m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        m?.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { value });
        return m != null;
    }

    /// <summary>
    /// Runs a routine to its next yield: null waits a frame, WaitForSeconds game time and
    /// WaitForSecondsRealtime real time.
    /// </summary>
    internal static void Resume(Routine r)
    {
        if (!r.body.MoveNext() || r.stopped) {
            routines.Remove(r);
            return;
        }
        var f = frame;
        var wait = r.body.Current as WaitForSeconds;
        var real = wait is WaitForSecondsRealtime;
        var until = (real ? realtime : time) + (wait?.seconds ?? 0f) - 1e-5;
        r.ready = wait == null ? () => frame > f : () => (real ? realtime : time) >= until;
        if (!routines.Contains(r)) {
            routines.Add(r);
        }
    }
}

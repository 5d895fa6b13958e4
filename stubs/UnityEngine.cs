// Stand-in for the Unity engine (not the engine): objects, components, transforms, math, input, physics
// and, in Host, the player loop, with only the members that src/, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    // Copies a GameObject with its children and components; a copied field that points at a part of
    // the original points at the copy's part.
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        // Only a GameObject can be copied here; the cast throws for a component. Unity also
        // instantiates a component, copying its object and returning the copy's component.
        var map = new Dictionary<object, object>();
        var copy = Copy((GameObject)(object)original, null, map);
        copy.name += "(Clone)";
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        foreach (var c in map.Values.OfType<Component>()) {
            foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                var v = f.GetValue(c);
                if (v is Object[] parts) {
                    parts = (Object[])parts.Clone();
                    for (var i = 0; i < parts.Length; i++) {
                        parts[i] = parts[i] != null && map.TryGetValue(parts[i], out var p) ? (Object)p : parts[i];
                    }
                    f.SetValue(c, parts);
                }
                else if (v is Dictionary<string, float> d) {
                    f.SetValue(c, new Dictionary<string, float>(d));
                }
                else if (v != null && map.TryGetValue(v, out var part)) {
                    f.SetValue(c, part);
                }
            }
        }
        return (T)(object)copy;
    }

    static GameObject Copy(GameObject o, Transform parent, Dictionary<object, object> map)
    {
        var c = new GameObject(o.name) { tag = o.tag, layer = o.layer };
        c.SetActive(o.activeSelf);
        c.transform.SetParent(parent);
        c.transform.localPosition = o.transform.localPosition;
        c.transform.localRotation = o.transform.localRotation;
        map[o] = c;
        map[o.transform] = c.transform;
        foreach (var k in o.components.Skip(1)) {
            var n = (Component)k.MemberwiseClone();
            n.gameObject = c;
            c.components.Add(n);
            map[k] = n;
        }
        foreach (Transform child in o.transform) {
            Copy(child.gameObject, c.transform, map);
        }
        return c;
    }

    // The object and its children leave the scene at the end of the frame.
    public static void Destroy(Object obj) => Host.destroys.Add((GameObject)obj);
}

public class GameObject : Object
{
    public string name, tag = "Untagged";
    public int layer;
    public bool activeSelf { get; private set; } = true;
    public readonly Transform transform;
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Host.scene.Add(this);
    }

    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    /// <summary>
    /// This only flips the flag. Unity also calls OnEnable or OnDisable on the object's scripts.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public bool CompareTag(string value) => tag == value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// This matches a whole name only. Unity also accepts a path, with a slash between a parent's
    /// name and a child's.
    /// </summary>
    public static GameObject Find(string name) => Host.scene.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        return c;
    }

    public void SendMessage(string methodName, object value = null)
    {
        // A message with no receiver throws here. Unity's SendMessage, with its default options,
        // logs an error instead and goes on.
        if (!Host.Send(this, methodName, value)) {
            throw new MissingMethodException($"{name} has no {methodName}");
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string name => gameObject.name;
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public bool CompareTag(string value) => gameObject.CompareTag(value);
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    // Runs the routine to its first yield at once; the frames resume it.
    public void StartCoroutine(IEnumerator routine) => Host.Resume(new Host.Routine { owner = this, body = routine });

    public void StopAllCoroutines()
    {
        foreach (var r in Host.routines.Where(r => r.owner == this).ToList()) {
            r.stopped = true;
            Host.routines.Remove(r);
        }
    }
}

public class Transform : Component, IEnumerable
{
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Transform parent { get; private set; }
    readonly List<Transform> children = new();

    public Vector3 position {
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
    }

    public Quaternion rotation {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 localEulerAngles => localRotation.eulerAngles;
    public Vector3 forward => rotation * Vector3.forward;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.GetEnumerator();
    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

    // Keeps the world pose.
    public void SetParent(Transform value)
    {
        var (p, r) = (position, rotation);
        parent?.children.Remove(this);
        parent = value;
        value?.children.Add(this);
        (position, rotation) = (p, r);
    }
}

public class Camera : Behaviour { }

// Every collider of the stand-in is a sphere around its object's position.
public class Collider : Behaviour
{
    public float radius = .5f;
}

public enum ForceMode { Impulse }

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool isKinematic;
    public float mass = 1f;
    public void AddForce(Vector3 force, ForceMode mode) => velocity += force * (1f / mass);
}

public class Collision { public Transform transform; }

public struct RaycastHit { public Transform transform; }

public static class Physics
{
    static HashSet<(Collider, Collider)> touching = new();

    // The nearest enabled collider crossed within maxDistance, not one the ray starts inside.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        var d = direction.normalized;
        foreach (var c in Colliders()) {
            var o = origin - c.transform.position;
            var b = Vector3.Dot(o, d);
            var q = Vector3.Dot(o, o) - c.radius * c.radius;
            var t = -b - MathF.Sqrt(b * b - q);
            if (q >= 0 && b * b >= q && t >= 0 && t <= maxDistance) {
                maxDistance = t;
                hitInfo.transform = c.transform;
            }
        }
        return hitInfo.transform != null;
    }

    static List<Collider> Colliders() => Host.Active<Collider>().Where(c => c.enabled).ToList();

    // Moves non-kinematic bodies under gravity and stops them on the ground y = 0, then sends
    // OnCollisionEnter to both sides of each pair of colliders that starts to overlap.
    internal static void Step(float dt)
    {
        foreach (var rb in Host.Active<Rigidbody>().Where(r => !r.isKinematic).ToList()) {
            rb.velocity.y -= 9.81f * dt;
            var p = rb.transform.position + rb.velocity * dt;
            if (p.y <= 0f) {
                (p.y, rb.velocity) = (0f, Vector3.zero);
            }
            rb.transform.position = p;
        }
        var now = new HashSet<(Collider, Collider)>();
        var cols = Colliders();
        foreach (var a in cols.Where(c => c.GetComponent<Rigidbody>() is { isKinematic: false })) {
            foreach (var b in cols) {
                if (a == b || now.Contains((b, a)) || Vector3.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius) {
                    continue;
                }
                now.Add((a, b));
                if (!touching.Contains((a, b)) && !touching.Contains((b, a))) {
                    Host.Send(a.gameObject, "OnCollisionEnter", new Collision { transform = b.transform });
                    Host.Send(b.gameObject, "OnCollisionEnter", new Collision { transform = a.transform });
                }
            }
        }
        touching = now;
    }
}

public class Animator : Behaviour
{
    Dictionary<string, float> floats = new();
    public void SetFloat(string name, float value) => floats[name] = value;
    public float GetFloat(string name) => floats.GetValueOrDefault(name);
}

public class AudioSource : Behaviour
{
    public int plays;

    public void Play()
    {
        plays++;
        // This only counts and prints the source's name; nothing is heard.
        Console.WriteLine("sound " + name);
    }
}

public enum KeyCode { E, F, Space }

public static class Input
{
    public static float GetAxis(string axisName) => Host.axes.GetValueOrDefault(axisName);
    public static bool GetKeyDown(KeyCode key) => Host.downs.Contains(key);
    public static bool GetMouseButtonDown(int button) => Host.downs.Contains(button);
}

public enum CursorLockMode { None, Locked }

public static class Cursor
{
    public static CursorLockMode lockState;
}

public static class Application
{
    public static void Quit() => Host.quit = true;
}

public static class Time
{
    public static float timeScale = 1f;
    /// <summary>
    /// Every frame counts as 0.02 s, scaled by timeScale. In Unity, deltaTime is the measured
    /// length of the last frame, scaled the same way.
    /// </summary>
    public static float deltaTime => .02f * timeScale;
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

// Counts real time, so it ends while timeScale is 0.
public class WaitForSecondsRealtime : WaitForSeconds
{
    /// <summary>
    /// Unity's WaitForSecondsRealtime does not derive from WaitForSeconds. Here it does, so Resume
    /// reads seconds from either.
    /// </summary>
    public WaitForSecondsRealtime(float time) : base(time) { }
}

public struct LayerMask
{
    public static int NameToLayer(string layerName) => Array.IndexOf(Host.layers, layerName);
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) => (this.x, this.y) = (x, y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public static Vector3 zero => default;
    public static Vector3 forward => new(0f, 0f, 1f);
    public float magnitude => MathF.Sqrt(Dot(this, this));
    /// <summary>
    /// A zero vector gives NaN here, since it divides by a magnitude of 0. Unity returns the zero
    /// vector for a vector too short to normalize.
    /// </summary>
    public Vector3 normalized => this * (1f / magnitude);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
}

// Euler angles in degrees, turned about z, then x, then y, as the engine does.
public struct Quaternion
{
    public float x, y, z, w;
    Quaternion(System.Numerics.Quaternion q) => (x, y, z, w) = (q.X, q.Y, q.Z, q.W);
    System.Numerics.Quaternion q => new(x, y, z, w);
    public static Quaternion identity => new(System.Numerics.Quaternion.Identity);
    public static Quaternion Euler(float x, float y, float z) => new(System.Numerics.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
    public static Quaternion Inverse(Quaternion r) => new(System.Numerics.Quaternion.Inverse(r.q));
    public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);

    public static Vector3 operator *(Quaternion r, Vector3 v)
    {
        var t = System.Numerics.Vector3.Transform(new(v.x, v.y, v.z), r.q);
        return new(t.X, t.Y, t.Z);
    }

    // Each angle in 0 to 360.
    public Vector3 eulerAngles => new(
        Degrees(MathF.Asin(Math.Clamp(2f * (w * x - y * z), -1f, 1f))),
        Degrees(MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y))),
        Degrees(MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z))));

    static float Degrees(float radians) => (radians * Mathf.Rad2Deg % 360f + 360f) % 360f;
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180f, Rad2Deg = 180f / MathF.PI;
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public class ScriptableObject : Object { }

public class Texture2D : Object { }

public class SpaceAttribute : Attribute { }

public class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header) { }
}

// The host's side: it registers the build list, loads scenes, sets input and steps frames of 0.02 s real
// time; each frame calls the scripts' messages by name.
public static class Host
{
    // One builder of the scene's objects for each build index.
    public static readonly List<Action> buildList = new();
    // The engine's layer names; a project sets its own from 6 on.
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

    // The objects of the loaded scene go, and the builder of that index makes the next.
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
        // FixedUpdate runs once per frame here whenever timeScale is above 0. Unity runs it once
        // per fixed step of game time, so at a timeScale of 0.5 it would run about every other
        // frame.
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

    // Calls the message, private ones too, on the enabled scripts of an active object.
    internal static bool Send(GameObject o, string message, object value) =>
        Scripts(new() { o }).Aggregate(false, (found, b) => Call(b, message, value) | found);

    static bool Call(MonoBehaviour b, string message, object value)
    {
        var m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        m?.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { value });
        return m != null;
    }

    // Runs a routine to its next yield: null waits a frame, WaitForSeconds game time and
    // WaitForSecondsRealtime real time.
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

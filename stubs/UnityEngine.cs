// A plain stand-in for the Unity engine, not the real one; Time.Step plays its frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;

    public string name;

    public static bool operator ==(Object a, Object b) => ReferenceEquals(Live(a), Live(b));
    public static bool operator !=(Object a, Object b) => !(a == b);

    private static Object Live(Object o) => o is null || o.destroyed ? null : o;

    /// <summary>
    /// Destroys at once and casts its argument to GameObject, so passing a Component throws; Unity
    /// defers destruction to the end of the frame and accepts components.
    /// </summary>
    public static void Destroy(Object o)
    {
        var go = (GameObject)o;
        go.transform.children.ForEach(child => Destroy(child.gameObject));
        go.components.ForEach(c => c.destroyed = true);
        go.destroyed = true;
    }

    public static T Instantiate<T>(T original) where T : Object
    {
        var map = new Dictionary<object, object>();
        var root = Clone(original as GameObject ?? (original as Component).gameObject, map);
        foreach (var copy in map.Values)
        {
            for (var t = copy.GetType(); t != null; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    f.SetValue(copy, Remap(f.GetValue(copy), map));
                }
            }
        }
        root.transform.parent = null;
        map.Values.OfType<MonoBehaviour>().ToList().ForEach(b => b.Wake());
        return (T)map[original];
    }

    public static T[] FindObjectsOfType<T>() where T : Object =>
        MonoBehaviour.all.Where(b => b != null && b.gameObject.activeInHierarchy).OfType<T>().ToArray();

    private static GameObject Clone(GameObject from, Dictionary<object, object> map)
    {
        map[from] = from.MemberwiseClone();
        from.components.ForEach(c => map[c] = c.MemberwiseClone());
        from.transform.children.ForEach(child => Clone(child.gameObject, map));
        return (GameObject)map[from];
    }

    private static object Remap(object value, Dictionary<object, object> map)
    {
        if (value is IList list && value.GetType().IsGenericType)
        {
            var copy = (IList)Activator.CreateInstance(value.GetType());
            list.Cast<object>().ToList().ForEach(item => copy.Add(Remap(item, map)));
            return copy;
        }
        return value != null && map.TryGetValue(value, out var mapped) ? mapped : value;
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public int layer;
    public string tag = "Untagged";

    public GameObject(string name)
    {
        this.name = name;
        components.Add(new Transform { gameObject = this });
    }

    public Transform transform => (Transform)components[0];
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && transform.parent?.gameObject.activeInHierarchy != false;

    /// <summary>
    /// Only sets the flag: unlike Unity, no OnEnable or OnDisable is sent.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    private Component AddComponent(Type type)
    {
        type.GetCustomAttributes<RequireComponent>(true).Where(r => !components.Any(r.type.IsInstanceOfType)).ToList().ForEach(r => AddComponent(r.type));
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        components.Add(component);
        (component as MonoBehaviour)?.Wake();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    public void SendMessage(string methodName, params object[] value) =>
        components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Send(methodName, value));
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

    public T[] GetComponentsInChildren<T>() =>
        gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();

    public bool CompareTag(string tag) => gameObject.tag == tag;
}

public class Transform : Component
{
    public Vector3 position;
    /// <summary>
    /// forward and up are plain fields not tied to any rotation, whereas in Unity they follow the
    /// transform's rotation.
    /// </summary>
    public Vector3 forward = new(0, 0, 1);
    public Vector3 up = Vector3.up;
    public Vector3 localScale = Vector3.one;
    internal Transform parent;
    internal List<Transform> children = new();

    public Transform root => parent?.root ?? this;

    /// <summary>
    /// Does not remove this transform from an old parent's children, and a null parent throws;
    /// Unity moves the transform and accepts null to unparent it.
    /// </summary>
    public void SetParent(Transform newParent)
    {
        parent = newParent;
        newParent.children.Add(this);
    }
}

public class Behaviour : Component
{
}

public class MonoBehaviour : Behaviour
{
    internal static readonly List<MonoBehaviour> all = new();
    internal readonly List<Coroutine> routines = new();
    internal bool started;

    /// <summary>
    /// Returns nothing, whereas Unity returns a Coroutine handle. Any yielded value other than
    /// WaitForSeconds resumes on the next Step of at least 0.001 seconds, while Unity resumes after
    /// a null yield on the next frame.
    /// </summary>
    public void StartCoroutine(IEnumerator routine)
    {
        var coroutine = new Coroutine { routine = routine };
        routines.Add(coroutine);
        Resume(coroutine);
    }

    public void StopAllCoroutines() => routines.Clear();

    internal void Wake()
    {
        all.Add(this);
        Send("Awake");
    }

    internal void Send(string method, params object[] args) =>
        (destroyed ? null : GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))?.Invoke(this, args);

    internal void Resume(Coroutine coroutine)
    {
        if (routines.Contains(coroutine) && coroutine.routine.MoveNext())
        {
            coroutine.wake = Time.time + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : 0.001f);
        }
        else
        {
            routines.Remove(coroutine);
        }
    }
}

public class Coroutine
{
    internal IEnumerator routine;
    internal float wake;
}

public static class Time
{
    public static float time { get; private set; }

    /// <summary>
    /// Sends only Start, FixedUpdate and due coroutine steps; unlike a Unity frame, Update,
    /// LateUpdate and OnEnable are never sent.
    /// </summary>
    public static void Step(float seconds)
    {
        time += seconds;
        MonoBehaviour.all.RemoveAll(b => b == null);
        var live = MonoBehaviour.all.Where(b => b.gameObject.activeInHierarchy).ToList();
        foreach (var b in live.Where(b => !b.started))
        {
            b.started = true;
            b.Send("Start");
        }
        live.ForEach(b => b.Send("FixedUpdate"));
        live.ForEach(b => b.routines.Where(c => c.wake <= time).ToList().ForEach(b.Resume));
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class WaitForSecondsRealtime : WaitForSeconds
{
    public WaitForSecondsRealtime(float seconds) : base(seconds)
    {
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool isKinematic;
}

public class Collider : Component
{
    public bool enabled = true;
}

public class Renderer : Component
{
    public bool enabled = true;
    private Dictionary<int, Color> colors = new();

    public void SetPropertyBlock(MaterialPropertyBlock block) => colors = new(block.colors);

    public void GetPropertyBlock(MaterialPropertyBlock block) => block.colors = new(colors);
}

public class MeshRenderer : Renderer
{
}

public class MaterialPropertyBlock
{
    internal Dictionary<int, Color> colors = new();

    public void SetColor(int id, Color color) => colors[id] = color;

    public Color GetColor(int id) => colors.TryGetValue(id, out var color) ? color : default;
}

public static class Shader
{
    public static int PropertyToID(string name) => name.GetHashCode();
}

[RequireComponent(typeof(Renderer))]
public class ParticleSystem : Component
{
    private readonly Burst[] bursts = new Burst[1];

    public bool isPlaying { get; private set; }
    public ParticleSystem emission => this;

    public void Play() => isPlaying = true;

    public void Stop() => isPlaying = false;

    public Burst GetBurst(int index) => bursts[index];

    public void SetBurst(int index, Burst burst) => bursts[index] = burst;

    public struct Burst
    {
        public int cycleCount;
    }
}

public class Animator : Behaviour
{
    private readonly Dictionary<string, bool> bools = new();

    public void SetBool(string name, bool value) => bools[name] = value;

    public bool GetBool(string name) => bools.TryGetValue(name, out var value) && value;
}

public class AudioClip : Object
{
}

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public AudioClip lastPlayed;

    public void PlayOneShot(AudioClip clip) => lastPlayed = clip;
}

public static class Physics
{
    private static readonly HashSet<(Collider, Collider)> ignored = new();

    public static void IgnoreCollision(Collider a, Collider b) => ignored.Add((a, b));

    public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains((a, b)) || ignored.Contains((b, a));
}

public class Collision
{
    public readonly Collider collider;
    public readonly ContactPoint[] contacts;

    public Collision(Collider collider, params ContactPoint[] contacts) => (this.collider, this.contacts) = (collider, contacts);

    public GameObject gameObject => collider.gameObject;
    public Transform transform => collider.transform;

    public ContactPoint GetContact(int index) => contacts[index];
}

public struct ContactPoint
{
    public readonly Vector3 point;
    public readonly Vector3 normal;

    public ContactPoint(Vector3 point, Vector3 normal) => (this.point, this.normal) = (point, normal);
}

public struct LayerMask
{
    private static readonly Dictionary<string, int> layers = new();
    public int value;

    /// <summary>
    /// An unknown name gets a new layer numbered from 8 upward, where Unity returns -1.
    /// </summary>
    public static int NameToLayer(string name) => layers.TryGetValue(name, out var layer) ? layer : layers[name] = 8 + layers.Count;
}

public class AnimationCurve
{
    private float t0, v0, t1, v1;

    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
        new AnimationCurve { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd };

    public float Evaluate(float time) => v0 + (v1 - v0) * Math.Clamp((time - t0) / (t1 - t0), 0f, 1f);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 up => new(0, 1, 0);
    public static Vector3 one => new(1, 1, 1);
    public float magnitude => (float)Math.Sqrt(Dot(this, this));

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static float Angle(Vector3 a, Vector3 b) => Mathf.Acos(Math.Clamp(Dot(a, b) / (a.magnitude * b.magnitude), -1f, 1f)) * Mathf.Rad2Deg;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public static class Mathf
{
    public const float Rad2Deg = 57.29578f;

    public static float Acos(float f) => (float)Math.Acos(f);
}

public static class Random
{
    private static readonly System.Random random = new();

    public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
}

public static class Debug
{
    /// <summary>
    /// Writes to standard output rather than to a Unity log.
    /// </summary>
    public static void Log(object message) => Console.WriteLine(message);
}

public class SerializeField : Attribute
{
}

public class RequireComponent : Attribute
{
    internal readonly Type type;

    public RequireComponent(Type type) => this.type = type;
}

public abstract class PropertyAttribute : Attribute
{
}

public class RangeAttribute : PropertyAttribute
{
    public RangeAttribute(float min, float max)
    {
    }
}

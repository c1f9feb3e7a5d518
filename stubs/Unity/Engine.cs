// Stand-in for the Unity engine: the frame loop, object lifetime, cloning, Time and Input (not the real engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine;

// Stand-in only: drives frames and lifetimes the way the engine would.
public static class Engine
{
    internal static readonly List<GameObject> objects = new();
    internal static readonly List<Object> pending = new();
    internal static readonly List<Object> assets = new();
    // Objects passed to DontDestroyOnLoad outlive Reset, as they outlive a scene change.
    internal static readonly HashSet<GameObject> kept = new();
    static bool Kept(GameObject o) => kept.Contains(o.transform.root.gameObject);
    static readonly Dictionary<(Type, string), MethodInfo> messages = new();
    internal static int frame;

    // One frame: Start (first time), Update, coroutines, LateUpdate, then pending Destroy, then Time advances.
    public static void RunFrames(int count = 1, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++)
        {
            frame++;
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            var all = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in all)
                if (Live(b) && !b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in all) if (Live(b)) Send(b, "Update");
            foreach (var b in all) if (b) b.StepCoroutines();
            foreach (var b in all) if (Live(b)) Send(b, "LateUpdate");
            Input.EndFrame();
            FlushDestroy();
            Time.Advance(deltaTime);
        }
    }

    // Destroys every object but the kept ones at once (OnDisable/OnDestroy run), forgets loaded assets (they stay usable) and resets Time's frame step and Input.
    public static void Reset()
    {
        try
        {
            for (int i = 0; i < 10 && objects.Any(o => !Kept(o)); i++)
            {
                foreach (var root in objects.Where(o => !o.transform.parentT && !Kept(o)).ToList()) DestroyNow(root);
                FlushDestroy();
            }
        }
        finally
        {
            objects.RemoveAll(o => !Kept(o));
            pending.Clear();
            assets.Clear();
            Time.Reset();
            Input.Reset();
        }
    }

    static bool Live(MonoBehaviour b) => b && b.awoken && b.isActiveAndEnabled;

    internal static void Send(MonoBehaviour b, string message)
    {
        var key = (b.GetType(), message);
        if (!messages.TryGetValue(key, out var m))
        {
            for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            messages[key] = m;
        }
        if (m == null) return;
        try { m.Invoke(b, null); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException!).Throw(); }
    }

    internal static void Wake(MonoBehaviour b)
    {
        if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
        if (b.enabled && b && b.go.activeInHierarchy) Enable(b);
    }

    internal static void Enable(MonoBehaviour b)
    {
        if (b.onEnableCalled) return;
        b.onEnableCalled = true;
        Send(b, "OnEnable");
    }

    internal static void Disable(MonoBehaviour b)
    {
        if (!b.onEnableCalled) return;
        b.onEnableCalled = false;
        Send(b, "OnDisable");
    }

    internal static void Activate(GameObject g)
    {
        foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
            if (b && g.activeInHierarchy) Wake(b);
        foreach (var c in g.transform.children.ToList())
            if (c.gameObject.activeInHierarchy) Activate(c.gameObject);
    }

    internal static void Deactivate(GameObject g)
    {
        foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
        {
            Disable(b);
            b.StopAllCoroutines();
        }
        foreach (var c in g.transform.children.ToList()) Deactivate(c.gameObject);
    }

    static void FlushDestroy()
    {
        while (pending.Count > 0)
        {
            var batch = pending.ToList();
            pending.Clear();
            foreach (var o in batch) if (o) DestroyNow(o);
        }
    }

    internal static void DestroyNow(Object o)
    {
        switch (o)
        {
            case GameObject g:
                Deactivate(g);
                g.transform.parentT?.children.Remove(g.transform);
                MarkDestroyed(g);
                break;
            // Destroying a Transform does nothing here, silently; Unity also leaves it in place
            // but logs an error that destroying the transform component is not permitted.
            case Transform:
                break;
            case Component c:
                if (c is MonoBehaviour b)
                {
                    Disable(b);
                    b.StopAllCoroutines();
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.go.components.Remove(c);
                c.destroyed = true;
                break;
            default:
                o.destroyed = true;
                assets.Remove(o);
                break;
        }
    }

    static void MarkDestroyed(GameObject g)
    {
        foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
            if (b.awoken) Send(b, "OnDestroy");
        foreach (var c in g.transform.children.ToList()) MarkDestroyed(c.gameObject);
        foreach (var c in g.components) c.destroyed = true;
        g.destroyed = true;
        objects.Remove(g);
    }

    internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
    {
        GameObject src = original as GameObject ?? (original as Component)?.gameObject;
        if (src == null)
        {
            var asset = original.CloneAsset();
            assets.Add(asset);
            asset.name = original.name + "(Clone)";
            return asset;
        }
        var map = new Dictionary<Object, Object>();
        var root = CloneTree(src, map);
        foreach (var (from, to) in map)
            if (from is Component) CopyFields(from, to, map, 0);
        root.name = src.name + "(Clone)";
        root.transform.parentT = parent;
        parent?.children.Add(root.transform);
        if (parent == null || worldPositionStays)
        {
            root.transform.position = src.transform.position;
            root.transform.rotation = src.transform.rotation;
        }
        if (root.activeInHierarchy) Activate(root);
        return map[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var g = new GameObject(src.name, (Transform)Activator.CreateInstance(src.transform.GetType(), true));
        g.SetActiveRaw(src.activeSelf);
        map[src] = g;
        map[src.transform] = g.transform;
        foreach (var c in src.components)
        {
            if (c is Transform) continue;
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            g.Attach(copy);
            map[c] = copy;
        }
        foreach (var child in src.transform.children)
        {
            var t = CloneTree(child.gameObject, map).transform;
            t.parentT = g.transform;
            g.transform.children.Add(t);
        }
        return g;
    }

    // Copies what the engine would serialize: public and [SerializeField] fields (all fields of engine types),
    // not readonly, not [NonSerialized]; references into the cloned hierarchy point at the clones.
    static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
    {
        for (var t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
        {
            bool engine = t.Namespace is { } ns && (ns.StartsWith("UnityEngine") || ns == "TMPro");
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                if (!(engine || f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                var v = f.GetValue(from);
                // UnityEvent fields are never copied, so the clone keeps the event its own
                // constructor made; Unity's Instantiate copies the serialized persistent
                // listeners, though not those added with AddListener.
                if (v is Events.UnityEventBase) continue;
                f.SetValue(to, CopyValue(v, map, depth));
            }
        }
    }

    // A [Serializable] class of the game's own (not the runtime's): the engine copies it by value.
    static bool IsSerializableClass(Type t) =>
        t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");

    static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
    {
        switch (v)
        {
            case Object o:
                return map.TryGetValue(o, out var c) ? c : o;
            case Array { Rank: 1 } a:
                var arr = (Array)a.Clone();
                for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(arr.GetValue(i), map, depth), i);
                return arr;
            case IList l when l.GetType().IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>):
                var list = (IList)Activator.CreateInstance(l.GetType());
                foreach (var e in l) list.Add(CopyValue(e, map, depth));
                return list;
            case not null when depth < 10 && IsSerializableClass(v.GetType()):
                var copy = Activator.CreateInstance(v.GetType(), true);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            // Any other reference value, such as a Dictionary or an instance of a class without
            // [Serializable], comes back as the same object, so original and clone share it;
            // Unity's Instantiate does not serialize such fields and leaves them as the clone's
            // own constructor set them.
            default:
                return v;
        }
    }
}

public static class Resources
{
    // Every loaded object of the type: assets, and game objects and components, active or not.
    public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
        Engine.assets.OfType<T>().Concat(Engine.objects.OfType<T>()).Concat(Engine.objects.SelectMany(o => o.components).OfType<T>()).ToArray();
}

public static class Time
{
    public static float time { get; private set; }
    public static double timeAsDouble => time;
    public static float deltaTime { get; internal set; }
    public static float unscaledTime => time;
    public static float unscaledDeltaTime { get; internal set; }
    /// <summary>
    /// Follows the frame clock here, so it stands still within a frame and only moves when a frame
    /// ends; in Unity it is real elapsed time and moves on even within a frame.
    /// </summary>
    public static float realtimeSinceStartup => time;
    public static int frameCount { get; private set; }

    internal static void Advance(float dt) { time += dt; frameCount++; }
    // Time runs on across a world's end, as the engine's clock runs on across a scene change; only the frame step resets.
    internal static void Reset() => deltaTime = unscaledDeltaTime = 0;
}

public static class Input
{
    static readonly HashSet<KeyCode> held = new(), down = new(), up = new();

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    public static Vector3 mousePosition { get; set; }
    public static Vector2 mouseScrollDelta { get; set; }

    // Stand-in only: the key goes down now; GetKeyDown/GetKeyUp hold until the end of the next frame.
    public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
    public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }

    internal static void EndFrame() { down.Clear(); up.Clear(); mouseScrollDelta = default; }
    internal static void Reset() { held.Clear(); EndFrame(); mousePosition = default; }
}

public static class QualitySettings
{
    public static float lodBias = 2;
}

// Blank: carries a name only.
public class Sprite : Object
{
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { name = texture?.name ?? "" };
}

public class Texture2D : Object
{
    public int width { get; internal set; }
    public int height { get; internal set; }
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
}

public static class ImageConversion
{
    // No decoding: reads the size from a PNG header when there is one; the picture stays blank.
    public static bool LoadImage(this Texture2D tex, byte[] data)
    {
        // Anything but PNG data gives false here, while Unity's LoadImage also decodes JPG data.
        if (data is not { Length: >= 24 } || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
        tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
        tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
        return true;
    }
}

public class Material : Object
{
    /// <summary>
    /// Only the name is taken here; Unity's copy constructor also takes the source's shader and
    /// property values.
    /// </summary>
    public Material(Material source) => name = source?.name ?? "";
}

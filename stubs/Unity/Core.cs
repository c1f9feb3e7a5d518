// Stand-in for the Unity engine: objects, game objects, components, transforms and coroutines (not the real engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

public class Object
{
    [NonSerialized] internal bool destroyed;
    [NonSerialized] string _name = "";
    public virtual string name { get => _name; set => _name = value; }

    public Object() { if (this is not (GameObject or Component)) Engine.assets.Add(this); }

    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    /// <summary>
    /// Two different destroyed objects compare equal here, as do a destroyed object and null; Unity
    /// also treats a destroyed object as equal to null, but it compares two non-null references by
    /// identity, so two distinct destroyed objects differ there.
    /// </summary>
    public static bool operator ==(Object a, Object b) => a || b ? ReferenceEquals(a, b) : true;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object u ? this == u : o is null && !this;
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => $"{name} ({GetType().FullName})";

    public static void Destroy(Object obj) { if (obj) Engine.pending.Add(obj); }
    public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
    public static void DontDestroyOnLoad(Object target)
    {
        // A child object or a component on it keeps its whole root hierarchy here; Unity applies
        // DontDestroyOnLoad only to root objects or components on them, and gives a warning for a
        // child.
        if ((target as GameObject ?? (target as Component)?.gameObject) is { } go) Engine.kept.Add(go.transform.root.gameObject);
    }

    public static T Instantiate<T>(T original, Transform parent = null, bool worldPositionStays = false) where T : Object =>
        (T)Engine.Clone(original, parent, worldPositionStays);

    internal Object CloneAsset() => (Object)MemberwiseClone();
}

public sealed class GameObject : Object
{
    [NonSerialized] internal readonly List<Component> components = new();
    bool _active = true;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        Engine.objects.Add(this);
        foreach (var t in components)
            if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    internal GameObject(string name, Transform transform)
    {
        this.name = name;
        Attach(transform);
        Engine.objects.Add(this);
    }

    public Transform transform { get; private set; }
    public GameObject gameObject => this;
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (transform.parent is not { } p || p.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (_active == value) return;
        bool was = activeInHierarchy;
        _active = value;
        if (!was && activeInHierarchy) Engine.Activate(this);
        else if (was && !activeInHierarchy) Engine.Deactivate(this);
    }

    internal void SetActiveRaw(bool value) => _active = value;

    internal void Attach(Component c)
    {
        c.go = this;
        if (c is Transform t) transform = t;
        components.Add(c);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        if ((typeof(UI.UIBehaviour).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type)) && transform is not RectTransform)
            ToRectTransform();
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        if (c is MonoBehaviour mb && activeInHierarchy) Engine.Wake(mb);
        return c;
    }

    void ToRectTransform()
    {
        Transform old = transform;
        var rt = new RectTransform { localRotation = old.localRotation, localScale = old.localScale };
        rt.go = this;
        rt.parentT = old.parentT;
        rt.children.AddRange(old.children);
        foreach (var c in rt.children) c.parentT = rt;
        if (old.parentT is { } p) p.children[p.children.IndexOf(old)] = rt;
        components[components.IndexOf(old)] = rt;
        transform = rt;
        rt.localPosition = old.localPosition;
        old.destroyed = true;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(this, includeInactive, list);
        return list.ToArray();
    }

    static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
    {
        if (!includeInactive && !g.activeInHierarchy) return;
        list.AddRange(g.components.OfType<T>());
        foreach (var child in g.transform.children) Collect(child.gameObject, includeInactive, list);
    }

    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        for (var t = transform; t; t = t.parent)
            if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent<T>() is { } c) return c;
        return default;
    }
}

public class Component : Object
{
    [NonSerialized] internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go?.transform;
    public override string name { get => go.name; set => go.name = value; }

    public T GetComponent<T>() => go.GetComponent<T>();
    public Component GetComponent(Type type) => go.GetComponent(type);
    public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
}

public class Behaviour : Component
{
    bool m_Enabled = true;

    public bool enabled
    {
        get => m_Enabled;
        set
        {
            m_Enabled = value;
            if (this is MonoBehaviour mb && mb.awoken && go.activeInHierarchy)
            {
                if (value) Engine.Enable(mb);
                else Engine.Disable(mb);
            }
        }
    }

    public bool isActiveAndEnabled => m_Enabled && go != null && go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    [NonSerialized] internal bool awoken, started, onEnableCalled;
    [NonSerialized] internal readonly List<Coroutine> routines = new();

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        // On a destroyed behaviour or an inactive object this quietly returns null; Unity also
        // returns null for an inactive object, but it logs an error first.
        if (!this || !gameObject.activeInHierarchy) return null;
        var c = new Coroutine(routine);
        routines.Add(c);
        if (!c.Step()) routines.Remove(c);
        return c;
    }

    public void StopCoroutine(Coroutine routine)
    {
        if (routine == null) return;
        routine.done = true;
        routines.Remove(routine);
    }

    public void StopAllCoroutines()
    {
        foreach (var c in routines) c.done = true;
        routines.Clear();
    }

    internal void StepCoroutines()
    {
        foreach (var c in routines.ToList())
            if (c.startFrame != Engine.frame && (c.done || !this || !go.activeInHierarchy || !c.Step())) routines.Remove(c);
    }
}

public sealed class Coroutine
{
    readonly Stack<IEnumerator> stack = new();
    internal readonly int startFrame = Engine.frame;
    internal bool done;
    object wait;

    internal Coroutine(IEnumerator routine) => stack.Push(routine);

    // Runs the routine to its next yield; false once it has finished.
    internal bool Step()
    {
        while (!done && stack.Count > 0)
        {
            if (wait is Coroutine { done: false }) return true;
            wait = null;
            var top = stack.Peek();
            if (!top.MoveNext()) { stack.Pop(); continue; }
            if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
            wait = top.Current;
            return true;
        }
        done = true;
        return false;
    }
}

public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() { }
}

public class WaitForSecondsRealtime : CustomYieldInstruction
{
    readonly float waitTime;
    float until = -1;

    public WaitForSecondsRealtime(float time) => waitTime = time;

    public override bool keepWaiting
    {
        get
        {
            if (until < 0) until = Time.realtimeSinceStartup + waitTime;
            if (Time.realtimeSinceStartup < until) return true;
            until = -1;
            return false;
        }
    }
}

public class Transform : Component, IEnumerable
{
    [NonSerialized] internal Transform parentT;
    [NonSerialized] internal readonly List<Transform> children = new();
    Vector3 m_LocalPosition;
    Quaternion m_LocalRotation = Quaternion.identity;
    Vector3 m_LocalScale = Vector3.one;

    public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
    public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
    public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

    public Vector3 position
    {
        get => parentT ? parentT.TransformPoint(localPosition) : localPosition;
        set => localPosition = parentT ? parentT.InverseTransformPoint(value) : value;
    }

    public Quaternion rotation
    {
        get => parentT ? parentT.rotation * localRotation : localRotation;
        set => localRotation = parentT ? Quaternion.Inverse(parentT.rotation) * value : value;
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    /// <summary>
    /// Scales multiply axis by axis and ignore rotation. Under a rotated parent with uneven scale
    /// this differs from Unity's lossyScale, which is taken from the full world matrix.
    /// </summary>
    public Vector3 lossyScale => parentT ? Vector3.Scale(parentT.lossyScale, localScale) : localScale;
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

    public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
        return new(l.x / s.x, l.y / s.y, l.z / s.z);
    }

    public Transform parent { get => parentT; set => SetParent(value); }
    public Transform root => parentT ? parentT.root : this;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        if (parent == parentT) return;
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        bool was = go.activeInHierarchy;
        parentT?.children.Remove(this);
        parentT = parent;
        parent?.children.Add(this);
        if (worldPositionStays)
        {
            Vector3 ps = parent ? parent.lossyScale : Vector3.one;
            position = pos;
            rotation = rot;
            localScale = new(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }
        if (!was && go.activeInHierarchy) Engine.Activate(go);
        else if (was && !go.activeInHierarchy) Engine.Deactivate(go);
    }

    public Transform Find(string path)
    {
        Transform t = this;
        foreach (var part in path.Split('/'))
            if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
        return t;
    }

    List<Transform> Siblings => parentT?.children ?? Engine.objects.Select(o => o.transform).Where(t => !t.parentT).ToList();
    public int GetSiblingIndex() => Siblings.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        // A root transform keeps its place in this stub, unlike Unity, which reorders root objects
        // within their scene.
        if (parentT is not { } p) return;
        p.children.Remove(this);
        p.children.Insert(Math.Clamp(index, 0, p.children.Count), this);
    }

    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
}

public class RectTransform : Transform
{
    Vector2 m_AnchorMin = new(0.5f, 0.5f), m_AnchorMax = new(0.5f, 0.5f), m_Pivot = new(0.5f, 0.5f);
    Vector2 m_AnchoredPosition, m_SizeDelta = new(100, 100);
    float m_Z;

    public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
    public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
    public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
    public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
    public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

    Rect ParentRect => parentT is RectTransform p ? p.rect : default;

    // The point in the parent's rect that anchoredPosition is measured from.
    Vector2 AnchorReference
    {
        get
        {
            Rect pr = ParentRect;
            return pr.min + Vector2.Scale(anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot), pr.size);
        }
    }

    public override Vector3 localPosition
    {
        get { Vector2 p = AnchorReference + anchoredPosition; return new(p.x, p.y, m_Z); }
        set { anchoredPosition = (Vector2)value - AnchorReference; m_Z = value.z; }
    }

    public Rect rect
    {
        get
        {
            Vector2 size = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
            return new(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }
    }

    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set
        {
            Vector2 change = value - offsetMin;
            sizeDelta -= change;
            anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
        }
    }

    public Vector2 offsetMax
    {
        get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
        set
        {
            Vector2 change = value - offsetMax;
            sizeDelta += change;
            anchoredPosition += Vector2.Scale(change, pivot);
        }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        int i = (int)axis;
        Vector2 d = sizeDelta, parent = ParentRect.size;
        float v = size - (i == 0 ? parent.x * (anchorMax.x - anchorMin.x) : parent.y * (anchorMax.y - anchorMin.y));
        sizeDelta = i == 0 ? new(v, d.y) : new(d.x, v);
    }

    public enum Axis { Horizontal, Vertical }
}

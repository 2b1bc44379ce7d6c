// Stand-in for the Unity engine: objects, game objects, components and the behaviour life cycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

public class UnityException : Exception
{
    public UnityException() { }
    public UnityException(string message) : base(message) { }
}

public partial class Object
{
    // Every live object in creation order; destroyed ones are swept at the end of each frame.
    internal static readonly List<Object> s_All = new();
    static int s_NextId;
    int m_Id = ++s_NextId;
    string m_Name = "";
    internal bool m_Destroyed, m_Destroying, m_DontDestroy;

    public Object() { s_All.Add(this); }

    public string name { get => GetName(); set => SetName(value); }
    internal virtual string GetName() => m_Name;
    internal virtual void SetName(string value) => m_Name = value;
    public int GetInstanceID() => m_Id;
    public override string ToString() => $"{name} ({GetType().FullName})";
    public override int GetHashCode() => m_Id;
    public override bool Equals(object other) => other is Object o ? this == o : other is null && !Alive(this);

    internal static bool Alive(Object o) => o is not null && !o.m_Destroyed;
    public static implicit operator bool(Object o) => Alive(o);
    public static bool operator ==(Object a, Object b)
    {
        bool la = Alive(a), lb = Alive(b);
        return la && lb ? ReferenceEquals(a, b) : la == lb;
    }
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static void Destroy(Object obj, float t = 0f)
    {
        if (Alive(obj)) EngineLoop.s_Pending.Add((obj, Time.time + Math.Max(0f, t)));
    }
    /// <summary>
    /// allowDestroyingAssets is ignored; Unity refuses to destroy assets unless it is true.
    /// </summary>
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => DestroyNow(obj);
    /// <summary>
    /// The flag only marks the object passed; UnloadScene reads it on root GameObjects alone, so
    /// passing a component keeps nothing, while Unity keeps that component's GameObject hierarchy.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { if (Alive(target)) target.m_DontDestroy = true; }

    /// <summary>
    /// Results come in creation order here; Unity gives no order.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object => s_All
        .Where(o => Alive(o) && o is T && (o is GameObject g ? g.activeInHierarchy
            : o is Component c && c.m_GameObject is not null && c.m_GameObject.activeInHierarchy))
        .Cast<T>().ToArray();
    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

    internal static void DestroyNow(Object obj)
    {
        if (!Alive(obj) || obj.m_Destroying) return;
        switch (obj)
        {
            case Transform t when t.m_GameObject is not null && Alive(t.m_GameObject):
                Debug.LogError($"Can't destroy Transform component of '{t.name}'. Destroy the GameObject instead.");
                return;
            case GameObject go:
                var tree = go.Tree(true).ToList();
                foreach (var g in tree) g.m_Destroying = true;
                foreach (var g in tree)
                    foreach (var c in g.m_Components.ToArray()) { c.m_Destroying = true; (c as MonoBehaviour)?.CallOnDestroy(); }
                go.transform.SetParentRaw(null);
                foreach (var g in tree)
                {
                    foreach (var c in g.m_Components) c.m_Destroyed = true;
                    g.m_Destroyed = true;
                }
                break;
            case Component c:
                c.m_Destroying = true;
                (c as MonoBehaviour)?.CallOnDestroy();
                c.m_GameObject?.m_Components.Remove(c);
                c.m_Destroyed = true;
                break;
            default:
                obj.m_Destroyed = true;
                break;
        }
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> m_Components = new();
    internal bool m_Active = true;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform();
        Attach(transform, false);
    }
    public GameObject(string name, params Type[] components) : this(name)
    {
        foreach (var type in components) AddComponent(type);
    }

    public Transform transform { get; }
    public int layer { get; set; }
    public bool activeSelf => m_Active;
    public bool activeInHierarchy => m_Active && (transform.m_Parent is null || transform.m_Parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (m_Active == value) return;
        m_Active = value;
        if (value) AwakeTree();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type componentType)
    {
        var c = (Component)Activator.CreateInstance(componentType, nonPublic: true);
        Attach(c, true);
        return c;
    }

    public T GetComponent<T>()
    {
        foreach (var c in m_Components) if (c is T t) return t;
        return default;
    }
    public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);
    public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();
    /// <summary>
    /// Parents are searched here even when inactive, while Unity's default skips components on
    /// inactive GameObjects.
    /// </summary>
    public T GetComponentInParent<T>()
    {
        for (var t = transform; t is not null; t = t.m_Parent)
        {
            var c = t.gameObject.GetComponent<T>();
            if (c != null) return c;
        }
        return default;
    }
    public T GetComponentInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).ToArray();

    IEnumerable<T> InChildren<T>(bool includeInactive) =>
        includeInactive || activeInHierarchy ? Tree(includeInactive).SelectMany(g => g.m_Components.OfType<T>()) : Enumerable.Empty<T>();

    // Self and descendants, depth first; lazily evaluated so changes made by callbacks are seen.
    internal IEnumerable<GameObject> Tree(bool includeInactive)
    {
        if (!includeInactive && !m_Active) yield break;
        yield return this;
        foreach (var child in transform.m_Children.ToArray())
            foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
    }

    internal void Attach(Component c, bool awake)
    {
        c.m_GameObject = this;
        m_Components.Add(c);
        if (awake && c is MonoBehaviour b && activeInHierarchy) b.CallAwake();
    }

    // Awakes every not-yet-awoken behaviour in the active part of this hierarchy, parents first.
    internal void AwakeTree()
    {
        if (!activeInHierarchy) return;
        foreach (var g in Tree(false))
            if (g.activeInHierarchy && !g.m_Destroying)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour b && !b.m_Awoken && Alive(b)) b.CallAwake();
    }
}

public class Component : Object
{
    internal GameObject m_GameObject;

    public GameObject gameObject => m_GameObject;
    public Transform transform => m_GameObject?.transform;
    internal override string GetName() => m_GameObject is null ? base.GetName() : m_GameObject.name;
    internal override void SetName(string value) { if (m_GameObject is null) base.SetName(value); else m_GameObject.name = value; }

    public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
    public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
    public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
    internal bool m_Enabled = true;
    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public bool isActiveAndEnabled => m_Enabled && m_GameObject is not null && m_GameObject.activeInHierarchy;
}

/// <summary>
/// OnEnable and OnDisable are never invoked in this stub, not by SetActive, enabled or Destroy,
/// while Unity calls them.
/// </summary>
public class MonoBehaviour : Behaviour
{
    static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new();
    internal bool m_Awoken, m_Started;

    internal void CallAwake() { m_Awoken = true; Call("Awake"); }
    internal void CallOnDestroy() { if (m_Awoken) Call("OnDestroy"); }

    // Invoked through MethodInfo every time so that methods patched at run time run patched.
    internal void Call(string method)
    {
        var m = Find(GetType(), method);
        if (m is null) return;
        try { m.Invoke(this, null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        catch (Exception e) { Debug.LogException(e); }
    }

    static MethodInfo Find(Type type, string method)
    {
        lock (s_Methods)
        {
            if (s_Methods.TryGetValue((type, method), out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t is not null && t != typeof(MonoBehaviour) && found is null; t = t.BaseType)
                found = t.GetMethod(method, flags, null, Type.EmptyTypes, null);
            return s_Methods[(type, method)] = found;
        }
    }
}

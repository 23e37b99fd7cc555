// Stand-in for Unity's core object model (UnityEngine: Object, GameObject, components, lifecycle, player loop), written for this project's build and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine;

public class Object
{
    static int s_nextId;
    int _id = ++s_nextId;
    string _name = "";
    internal bool _destroyed;

    public virtual string name { get => _name; set => _name = value; }
    public int GetInstanceID() => _id;
    internal void NewId() => _id = ++s_nextId;

    static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

    /// <summary>
    /// Does nothing in this stub, where loading a scene destroys no objects anyway; Unity moves the
    /// target into a separate scene so that it survives later scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }

    /// <summary>
    /// Searches only the components of GameObjects that are active in the hierarchy, so asking for
    /// GameObject or a ScriptableObject type gives an empty array here, whereas Unity returns the
    /// loaded objects of those types too.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.Live.Where(go => go.activeInHierarchy).SelectMany(go => go._components.OfType<T>()).ToArray();

    /// <summary>
    /// Takes effect at once in this stub: the object compares equal to null and leaves Live before
    /// the call returns, and OnDisable may run but OnDestroy never does. Unity delays destruction
    /// until after the current Update loop and then calls OnDestroy.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (IsNull(obj)) return;
        if (obj is GameObject go)
        {
            go.SetActive(false);
            go.transform.SetParent(null, false);
            Kill(go);
        }
        else if (obj is Component c && c is not Transform)
        {
            c.Deactivate();
            c.gameObject._components.Remove(c);
        }
        obj._destroyed = true;
    }

    static void Kill(GameObject go)
    {
        go._destroyed = true;
        GameObject.Live.Remove(go);
        foreach (var c in go._components) c._destroyed = true;
        foreach (var child in go.transform._children.ToArray()) Kill(child.gameObject);
    }

    public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) =>
        Clone(original, parent, worldPositionStays ? original.transform.position : null, new Dictionary<Object, Object>());

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        var map = new Dictionary<Object, Object>();
        var copy = Clone(original as GameObject ?? ((Component)(Object)original).gameObject, null, position, map);
        return (T)(original is GameObject ? copy : map[original]);
    }

    // Copies the hierarchy inactive, points references inside it at the copies, then activates it.
    static GameObject Clone(GameObject src, Transform parent, Vector3? position, Dictionary<Object, Object> map)
    {
        var copy = CloneTree(src, map);
        // Every instance field, private or not, is carried over by MemberwiseClone and then
        // remapped to the copies; Unity's Instantiate copies only serialized fields and leaves the
        // others at their initializer values.
        foreach (var c in map.Values.OfType<Component>().Where(c => c is not Transform))
            for (var t = c.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(c, Remap(f.GetValue(c), map));
        copy.name = src.name + "(Clone)";
        bool active = copy._active;
        copy._active = false;
        copy.transform.SetParent(parent, false);
        if (position is Vector3 p) copy.transform.position = p;
        copy.SetActive(active);
        return copy;
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var go = (GameObject)src.MemberwiseClone();
        go.NewId();
        go._components = new List<Component>();
        GameObject.Live.Add(go);
        map[src] = go;
        foreach (var c in src._components)
        {
            var cc = (Component)c.MemberwiseClone();
            cc.NewId();
            cc.gameObject = go;
            cc._awoken = cc._onEnabled = cc._started = false;
            go._components.Add(cc);
            map[c] = cc;
            if (cc is Transform t)
            {
                go.transform = t;
                t._parent = null;
                t._children = new List<Transform>();
            }
        }
        foreach (var child in src.transform._children)
        {
            var cg = CloneTree(child.gameObject, map);
            cg.transform._parent = go.transform;
            go.transform._children.Add(cg.transform);
        }
        return go;
    }

    static object Remap(object v, Dictionary<Object, Object> map)
    {
        var type = v?.GetType();
        switch (v)
        {
            case null: return null;
            case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
            case UnityEventBase: return Activator.CreateInstance(type);
            case Array a when typeof(Object).IsAssignableFrom(type.GetElementType()):
                var na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return na;
            case IList l when type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
                              && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0]):
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var x in l) nl.Add(Remap(x, map));
                return nl;
            case ValueType when !type.IsPrimitive && !type.IsEnum && type.Assembly != typeof(object).Assembly:
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(v, Remap(f.GetValue(v), map));
                return v;
            default: return v;
        }
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> Live = new();
    internal List<Component> _components = new();
    internal bool _active = true;

    public int layer { get; set; }
    public Transform transform { get; internal set; }
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

    public GameObject() : this("New Game Object") { }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Live.Add(this);
        transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        transform.gameObject = this;
        _components.Add(transform);
        foreach (var t in components)
            if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    public void SetActive(bool value)
    {
        if (_active == value) return;
        bool was = activeInHierarchy;
        _active = value;
        ActiveChanged(was);
    }

    internal void ActiveChanged(bool was)
    {
        if (was != activeInHierarchy) Propagate(this, !was);
    }

    static void Propagate(GameObject go, bool active)
    {
        foreach (var c in go._components.ToArray())
            if (!c._destroyed)
            {
                if (active) c.Activate();
                else c.Deactivate();
            }
        foreach (var t in go.transform._children.ToArray())
            if (t.gameObject._active) Propagate(t.gameObject, active);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        var c = (Component)Activator.CreateInstance(componentType, true);
        c.gameObject = this;
        _components.Add(c);
        c.Activate();
        return c;
    }

    public T GetComponent<T>()
    {
        foreach (var c in _components)
            if (c is T t) return t;
        return default;
    }

    public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        Collect(found, includeInactive);
        return found.ToArray();
    }

    void Collect<T>(List<T> found, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return;
        found.AddRange(_components.OfType<T>());
        foreach (var child in transform._children) child.gameObject.Collect(found, includeInactive);
    }

    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        for (var t = transform; t != null; t = t._parent)
            if (includeInactive || t.gameObject.activeInHierarchy)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
        return default;
    }
}

public class Component : Object
{
    internal bool _awoken, _onEnabled, _started;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    internal virtual bool Enabled => true;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

    internal void Activate()
    {
        if (!gameObject.activeInHierarchy) return;
        if (!_awoken)
        {
            _awoken = true;
            Call("Awake");
        }
        if (Enabled && !_onEnabled && !_destroyed && gameObject.activeInHierarchy)
        {
            _onEnabled = true;
            Call("OnEnable");
        }
    }

    internal void Deactivate()
    {
        if (!_onEnabled) return;
        _onEnabled = false;
        Call("OnDisable");
    }

    static readonly Dictionary<(Type, string), MethodInfo> Methods = new();

    internal void Call(string method)
    {
        var key = (GetType(), method);
        if (!Methods.TryGetValue(key, out var m))
        {
            for (var t = key.Item1; m == null && t != null; t = t.BaseType)
                m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            Methods[key] = m;
        }
        try { m?.Invoke(this, null); }
        catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
    }
}

public class Behaviour : Component
{
    bool _enabled = true;

    internal override bool Enabled => _enabled;
    public bool isActiveAndEnabled => _onEnabled;

    public bool enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value) return;
            _enabled = value;
            if (value) Activate();
            else Deactivate();
        }
    }
}

public class MonoBehaviour : Behaviour { }

// Stub-only: the engine's player loop, driven by the example and the tests.
public static class Frame
{
    public static void Run(float seconds = 1f / 60f)
    {
        Time.Advance(seconds);
        var all = GameObject.Live.ToArray();
        foreach (var go in all) Each(go, m =>
        {
            if (!m._started)
            {
                m._started = true;
                m.Call("Start");
            }
            if (m.isActiveAndEnabled) m.Call("Update");
        });
        foreach (var go in all) Each(go, m =>
        {
            if (m._started) m.Call("LateUpdate");
        });
        UnityEngine.InputSystem.Keyboard.current?.EndFrame();
    }

    static void Each(GameObject go, Action<MonoBehaviour> run)
    {
        foreach (var c in go._components.ToArray())
            if (c is MonoBehaviour m && !m._destroyed && m.isActiveAndEnabled) run(m);
    }

    public static void Reset()
    {
        foreach (var go in GameObject.Live.ToArray()) Object.Destroy(go);
        Time.Reset();
        EventSystems.EventSystem.current = null;
    }
}

// Stand-in for the Unity engine (UnityEngine): objects, game objects, components, transforms and the scene graph.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Imitates the engine's object model: objects that compare equal to null once destroyed, game
/// objects holding components in a transform tree under scene roots, and lifecycle methods (Awake,
/// OnEnable, OnDisable, OnDestroy) found by reflection and called as activity changes. Instantiate
/// rebuilds or copies a tree and brings it into the scene, and Destroy either waits in
/// Player.destroyQueue or happens at once. Coroutines go to the shared Player.coroutines list.
/// </summary>
public class Object
{
    internal bool destroyed;
    string objectName;

    public string name
    {
        get { return this is Component c ? c.gameObject?.name : objectName; }
        set
        {
            if (this is Component c)
            {
                c.gameObject.name = value;
            }
            else
            {
                objectName = value;
            }
        }
    }

    public override string ToString() => name + " (" + GetType().FullName + ")";
    /// <summary>
    /// Equals compares references only, so a destroyed object is not Equals(null) in this stub. In
    /// Unity, Equals treats a destroyed object as equal to null, just as == does.
    /// </summary>
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();
    static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
    public static bool operator ==(Object a, Object b) => Alive(a) && Alive(b) ? ReferenceEquals(a, b) : Alive(a) == Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => Alive(o);

    public static Object Instantiate(Object original) => Instantiate(original, null);
    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate(original, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

    /// <summary>A scene copy named "(Clone)": a view-built object is rebuilt from its view node, any other is copied.</summary>
    public static Object Instantiate(Object original, Transform parent)
    {
        Component comp = original as Component;
        GameObject go = comp != null ? comp.gameObject : original as GameObject;
        if (!Alive(original) || go == null)
        {
            // An object outside any game object is copied field by field here, so its lists and
            // arrays stay shared with the original. Unity duplicates the serialized data instead.
            Object copy = Alive(original) ? (Object)original.MemberwiseClone() : throw new ArgumentException("The Object you want to instantiate is null.");
            copy.name = original.name + "(Clone)";
            return copy;
        }
        GameObject clone = go.node != null ? View.Build(go.node) : GameObject.Copy(go);
        clone.name = go.name + "(Clone)";
        clone.Enter(parent);
        int i = go.components.IndexOf(comp);
        return comp == null ? clone : i < clone.components.Count && clone.components[i].GetType() == comp.GetType() ? clone.components[i] : clone.GetComponent(comp.GetType());
    }

    public static void Destroy(Object obj) => Destroy(obj, 0f);

    /// <summary>Destroyed at the end of the frame in which t seconds have passed.</summary>
    public static void Destroy(Object obj, float t)
    {
        if (Alive(obj))
        {
            Player.destroyQueue.Add((obj, Time.time + t));
        }
    }

    public static void DestroyImmediate(Object obj)
    {
        if (Alive(obj))
        {
            obj.DestroyNow();
        }
    }

    internal virtual void DestroyNow() => destroyed = true;

    /// <summary>Keeps the root of the object through SceneManager.LoadScene.</summary>
    public static void DontDestroyOnLoad(Object target)
    {
        // Given a child, this stub keeps its topmost ancestor. Unity accepts only root objects, or
        // components on them, and logs a warning for any other object.
        Transform t = (target as GameObject)?.transform ?? (target as Component)?.transform;
        while (t?.parentT != null)
        {
            t = t.parentT;
        }
        if (t != null)
        {
            t.gameObject.keep = true;
        }
    }

    public static Object FindObjectOfType(Type type) => Find(type).FirstOrDefault();
    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T)).Cast<T>().ToArray();

    static IEnumerable<Object> Find(Type type)
    {
        List<GameObject> all = GameObject.ActiveObjects();
        return all.Cast<Object>().Concat(all.SelectMany(g => g.components)).Where(type.IsInstanceOfType);
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>While set, new game objects are assets: outside the scene, running nothing.</summary>
    internal static bool makingAsset;
    internal readonly List<Component> components = new List<Component>();
    internal bool isAsset = makingAsset, keep, self = true;
    internal View.Node node;
    readonly Transform tr;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        components = components ?? Type.EmptyTypes;
        tr = (Transform)AddInternal(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
        tr.Attach(null);
        foreach (Type t in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
        {
            AddComponent(t);
        }
    }

    public Transform transform => tr;
    public GameObject gameObject => this;
    /// <summary>
    /// Any layer number is stored here. Unity accepts only 0 to 31 and logs an error for any other
    /// value.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string is accepted as a tag here. Unity throws when the tag is not defined in its tag
    /// list.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool activeSelf => self;
    public bool activeInHierarchy => !isAsset && !destroyed && self && (tr.parentT == null || tr.parentT.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        bool was = activeInHierarchy;
        self = destroyed ? self : value;
        Changed(was);
    }

    /// <summary>Runs Awake (first time) and OnEnable, or OnDisable, down the subtree whose activity changed.</summary>
    internal void Changed(bool was)
    {
        if (was && !activeInHierarchy)
        {
            Deactivate();
        }
        else if (!was && activeInHierarchy)
        {
            Activate();
        }
    }

    void Activate()
    {
        foreach (Component c in components.ToList().Where(c => activeInHierarchy))
        {
            c.Wake();
        }
        foreach (Transform t in tr.children.ToList().Where(t => t.parentT == tr && t.gameObject.self && activeInHierarchy))
        {
            t.gameObject.Activate();
        }
    }

    void Deactivate()
    {
        foreach (Component c in components.ToList())
        {
            c.Disable();
            Player.StopCoroutines(c);
        }
        tr.children.ToList().Where(t => t.gameObject.self).ToList().ForEach(t => t.gameObject.Deactivate());
    }

    /// <summary>A built (asset) tree joins the scene under parent, then wakes if active.</summary>
    internal void Enter(Transform parent)
    {
        SetAsset(false);
        tr.Attach(parent);
        Changed(false);
    }

    void SetAsset(bool value)
    {
        isAsset = value;
        tr.children.ForEach(t => t.gameObject.SetAsset(value));
    }

    internal override void DestroyNow()
    {
        if (activeInHierarchy)
        {
            Deactivate();
        }
        Kill();
        tr.Detach();
    }

    void Kill()
    {
        components.ToList().ForEach(c => c.Kill());
        tr.children.ToList().ForEach(t => t.gameObject.Kill());
        destroyed = true;
    }

    /// <summary>The scene objects active in the hierarchy, depth first.</summary>
    internal static List<GameObject> ActiveObjects()
    {
        var list = new List<GameObject>();
        roots.ToList().ForEach(r => r.Collect(list, false));
        return list;
    }

    void Collect(List<GameObject> list, bool inactive)
    {
        if ((self || inactive) && !destroyed)
        {
            list.Add(this);
            tr.children.ForEach(t => t.gameObject.Collect(list, inactive));
        }
    }

    /// <summary>An active object: a name anywhere, or a path "a/b/c" from a root.</summary>
    public static GameObject Find(string name)
    {
        string[] parts = name.TrimStart('/').Split('/');
        return parts.Length == 1 ? ActiveObjects().FirstOrDefault(g => g.name == name) : roots.Where(r => r.name == parts[0])
            .Select(r => r.tr.Find(string.Join("/", parts.Skip(1)))).FirstOrDefault(t => t != null && t.gameObject.activeInHierarchy)?.gameObject;
    }

    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<GameObject>();
        Collect(list, includeInactive);
        return list.SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public T GetComponentInParent<T>() => GetComponent(typeof(T)) != null || tr.parentT == null ? GetComponent<T>() : tr.parentT.gameObject.GetComponentInParent<T>();

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>On an active object Awake then OnEnable run at once.</summary>
    public Component AddComponent(Type componentType)
    {
        Component c = AddInternal(componentType);
        foreach (Component w in components.ToList().Where(w => !w.awoken && activeInHierarchy))
        {
            w.Wake();
        }
        return c;
    }

    internal Component AddInternal(Type type, bool required = true)
    {
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || (tr != null && typeof(Transform).IsAssignableFrom(type)))
        {
            return type.IsInstanceOfType(tr) ? tr : throw new ArgumentException("AddComponent: " + type + " can't be added (a RectTransform comes with new GameObject(name, typeof(RectTransform)))");
        }
        foreach (RequireComponent r in required ? type.GetCustomAttributes(typeof(RequireComponent), true) : new object[0])
        {
            if (GetComponent(r.type) == null)
            {
                AddInternal(r.type);
            }
        }
        Component.owner = this;
        try
        {
            components.Add((Component)Activator.CreateInstance(type, true));
            return components[components.Count - 1];
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
        finally
        {
            Component.owner = null;
        }
    }

    /// <summary>Calls the named method (0 or 1 parameter; a text argument is converted) on every component of this object.</summary>
    public void SendMessage(string methodName, object value = null)
    {
        bool found = false;
        foreach (Component c in components.ToList())
        {
            MethodInfo m = Component.Method(c.GetType(), methodName, value == null ? 0 : 1) ?? Component.Method(c.GetType(), methodName, value == null ? 1 : 0);
            Type p = m?.GetParameters().FirstOrDefault()?.ParameterType;
            if (m != null && !c.destroyed)
            {
                found = true;
                object arg = p == null || value == null || p.IsInstanceOfType(value) ? value : View.Convert(value.ToString(), p);
                Component.Invoke(c, m, p == null ? new object[0] : new[] { arg ?? (p.IsValueType ? Activator.CreateInstance(p) : null) });
            }
        }
        if (!found)
        {
            Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    /// <summary>A copy of an object made in code: components, serialized fields (references into the tree remapped), children.</summary>
    internal static GameObject Copy(GameObject source)
    {
        var map = new Dictionary<Object, Object>();
        bool old = makingAsset;
        makingAsset = true;
        try
        {
            GameObject root = CopyTree(source, map);
            map.Where(p => p.Key is Component).ToList().ForEach(p => Component.CopyFields((Component)p.Key, (Component)p.Value, map));
            return root;
        }
        finally
        {
            makingAsset = old;
        }
    }

    static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
    {
        var dst = new GameObject(src.name, src.tr is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { self = src.self, layer = src.layer, tag = src.tag };
        map[src] = dst;
        src.components.ForEach(c => map[c] = c is Transform ? dst.tr : dst.AddInternal(c.GetType(), false));
        src.tr.children.ForEach(t => CopyTree(t.gameObject, map).tr.Attach(dst.tr));
        return dst;
    }
}

public class Component : Object
{
    internal static GameObject owner;
    static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
    static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
    readonly GameObject go = owner;
    internal bool awoken, on, started;

    public Component()
    {
        owner = null;
    }

    public GameObject gameObject => go;
    public Transform transform => go?.transform;
    public string tag { get { return go.tag; } set { go.tag = value; } }
    internal virtual bool IsOn => true;

    public Component GetComponent(Type type) => go.GetComponent(type);
    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);

    internal void Wake()
    {
        if (!awoken && !destroyed)
        {
            awoken = true;
            Call("Awake");
        }
        if (!on && IsOn && !destroyed && go.activeInHierarchy)
        {
            on = true;
            Call("OnEnable");
        }
    }

    internal void Disable()
    {
        if (on)
        {
            on = false;
            Call("OnDisable");
        }
    }

    internal void Kill()
    {
        Player.StopCoroutines(this);
        if (awoken && !destroyed)
        {
            Call("OnDestroy");
        }
        destroyed = true;
    }

    internal override void DestroyNow()
    {
        if (this is Transform)
        {
            Debug.LogError("Can't destroy the Transform component of '" + name + "'. Destroy the GameObject instead.");
            return;
        }
        Disable();
        Kill();
        go.components.Remove(this);
    }

    /// <summary>Calls a lifecycle method (any visibility) if the component has one; an exception is logged.</summary>
    internal void Call(string method, params object[] args) => Invoke(this, Method(GetType(), method, args.Length), args);

    internal static void Invoke(Component c, MethodInfo m, object[] args)
    {
        try
        {
            m?.Invoke(c, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    internal static MethodInfo Method(Type type, string name, int parameters)
    {
        lock (methods)
        {
            if (!methods.TryGetValue((type, name, parameters), out MethodInfo found))
            {
                for (Type t = type; t != null && t != typeof(Component) && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition);
                }
                methods[(type, name, parameters)] = found;
            }
            return found;
        }
    }

    /// <summary>Instance fields declared below the engine's base classes, not readonly and not delegates.</summary>
    internal static FieldInfo[] Fields(Type type)
    {
        lock (fields)
        {
            if (!fields.TryGetValue(type, out FieldInfo[] list))
            {
                var all = new List<FieldInfo>();
                for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
                {
                    all.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                }
                fields[type] = list = all.ToArray();
            }
            return list;
        }
    }

    static bool IsCore(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || typeof(Transform).IsAssignableFrom(t);

    /// <summary>Serialized as in Unity: public or [SerializeField], not [NonSerialized].</summary>
    internal static bool Serialized(FieldInfo f) => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute));

    /// <summary>
    /// Copies plain values, object references (remapped into the copy), arrays and lists: the serialized fields of the
    /// project's types, all such fields of the engine's own.
    /// </summary>
    internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
    {
        if (from is Transform a)
        {
            ((Transform)to).localPosition = a.localPosition;
            ((Transform)to).localRotation = a.localRotation;
            ((Transform)to).localScale = a.localScale;
            if (to is RectTransform rt)
            {
                rt.sizeDelta = ((RectTransform)a).sizeDelta;
            }
        }
        if (from is Behaviour fb)
        {
            ((Behaviour)to).enabled = fb.enabled;
        }
        foreach (FieldInfo f in Fields(from.GetType()))
        {
            bool own = f.DeclaringType.Assembly == typeof(Component).Assembly;
            Type t = f.FieldType;
            if ((t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(IList).IsAssignableFrom(t)
                || (!own && t.IsDefined(typeof(SerializableAttribute), false))) && (own || Serialized(f)))
            {
                f.SetValue(to, Remap(f.GetValue(from), map));
            }
        }
    }

    static object Remap(object v, Dictionary<Object, Object> map)
    {
        if (v is Object o)
        {
            return map.TryGetValue(o, out Object m) ? m : o;
        }
        if (!(v is IList list) || (!(v is Array) && v.GetType().GetConstructor(Type.EmptyTypes) == null))
        {
            return v;
        }
        IList copy = v is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(v.GetType());
        for (int i = 0; i < list.Count; i++)
        {
            if (v is Array)
            {
                copy[i] = Remap(list[i], map);
            }
            else
            {
                copy.Add(Remap(list[i], map));
            }
        }
        return copy;
    }
}

public class Behaviour : Component
{
    bool isEnabled = true;

    public bool enabled
    {
        get { return isEnabled; }
        set
        {
            isEnabled = value;
            if (value && gameObject != null && gameObject.activeInHierarchy)
            {
                Wake();
            }
            else if (!value)
            {
                Disable();
            }
        }
    }

    public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy;
    internal override bool IsOn => isEnabled;
}

public class MonoBehaviour : Behaviour
{
    /// <summary>Runs the routine to its first yield now; it then resumes in the player loop.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return null;
        }
        var c = new Coroutine(this, routine ?? throw new ArgumentNullException(nameof(routine)));
        Player.coroutines.Add(c);
        c.Advance();
        return c;
    }
}

public class Transform : Component, IEnumerable
{
    internal Transform parentT;
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    public Transform parent { get { return parentT; } set { SetParent(value, true); } }
    public int childCount => children.Count;
    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        for (Transform t = p; t != null; t = t.parentT)
        {
            if (t == this)
            {
                throw new InvalidOperationException("SetParent: '" + name + "' can't be its own ancestor");
            }
        }
        bool was = gameObject.activeInHierarchy;
        Vector3 pos = position, scale = lossyScale, ps = p == null ? Vector3.one : p.lossyScale;
        Quaternion rot = rotation;
        if (!ReferenceEquals(p, parentT))
        {
            Detach();
            Attach(p);
        }
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        gameObject.Changed(was);
    }

    static float Div(float a, float b) => b == 0f ? a : a / b;

    internal void Attach(Transform p)
    {
        parentT = p;
        if (p != null)
        {
            p.children.Add(this);
        }
        else if (!gameObject.isAsset)
        {
            GameObject.roots.Add(gameObject);
        }
    }

    internal void Detach()
    {
        if (parentT == null)
        {
            GameObject.roots.Remove(gameObject);
        }
        parentT?.children.Remove(this);
        parentT = null;
    }

    public void SetAsLastSibling()
    {
        Transform p = parentT;
        Detach();
        Attach(p);
    }

    /// <summary>Path "a/b/c" of children, inactive ones included.</summary>
    public Transform Find(string path)
    {
        Transform cur = this;
        foreach (string part in path.Split('/').Where(p => p.Length > 0))
        {
            cur = cur?.children.FirstOrDefault(c => c.name == part);
        }
        return cur;
    }

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 local = localRotation * Vector3.Scale(localScale, p) + localPosition;
        return parentT == null ? local : parentT.TransformPoint(local);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 local = Quaternion.Inverse(localRotation) * ((parentT == null ? p : parentT.InverseTransformPoint(p)) - localPosition);
        return new Vector3(Div(local.x, localScale.x), Div(local.y, localScale.y), Div(local.z, localScale.z));
    }

    public Vector3 position
    {
        get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
        set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
    }

    public Quaternion rotation
    {
        get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
        set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
    }

    public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(localScale, parentT.lossyScale);
    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
    public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
    public Vector3 up => rotation * Vector3.up;
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position, Vector3.up);
}

/// <summary>The anchored position is the local x and y.</summary>
public sealed class RectTransform : Transform
{
    public Vector2 sizeDelta { get; set; }

    public Vector2 anchoredPosition
    {
        get { return new Vector2(localPosition.x, localPosition.y); }
        set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }
}

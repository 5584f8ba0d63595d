// Stand-in for the Unity engine (UnityEngine): views (the plain-text form of prefabs) and Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// One line an object, two spaces of indent a level, first line the root: "[-]Name: TypeA, TypeB(field=value, ...)";
/// "-" starts the object inactive. Pseudo-types: Transform/RectTransform(...) and GameObject(tag=..., layer=...).
/// </summary>
public static class View
{
    internal sealed class Node
    {
        public string Name;
        public bool Active = true;
        public int Line;
        public readonly List<(string Type, List<(string Key, string Value)> Values)> Parts = new List<(string, List<(string, string)>)>();
        public readonly List<Node> Children = new List<Node>();
    }

    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
    static readonly Dictionary<Type, FieldInfo[]> bindable = new Dictionary<Type, FieldInfo[]>();

    /// <summary>Builds the view as an asset: not in the scene, running nothing until instantiated.</summary>
    public static GameObject Parse(string text)
    {
        var open = new List<Node>();
        string[] lines = text.Replace("\r", "").Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].TrimEnd();
            int indent = line.Length - line.TrimStart(' ').Length, depth = indent / 2;
            if (line.Length == 0)
            {
                continue;
            }
            if (indent % 2 != 0 || depth > open.Count || (depth == 0) == (open.Count > 0))
            {
                throw Error(i + 1, "bad indent (two spaces a level, one root)");
            }
            Node n = ParseLine(line.Trim(), i + 1);
            if (depth > 0)
            {
                open[depth - 1].Children.Add(n);
            }
            open.RemoveRange(depth, open.Count - depth);
            open.Add(n);
        }
        return open.Count > 0 ? Build(open[0]) : throw new FormatException("View: no object in the text");
    }

    static Node ParseLine(string s, int line)
    {
        var n = new Node { Line = line, Active = !s.StartsWith("-") };
        s = s.TrimStart('-');
        int colon = s.IndexOf(':');
        n.Name = (colon < 0 ? s : s.Substring(0, colon)).Trim();
        foreach (string part in colon < 0 ? new List<string>() : Split(s.Substring(colon + 1)).Select(p => p.Trim()).Where(p => p.Length > 0))
        {
            int paren = part.IndexOf('(');
            var values = new List<(string, string)>();
            if (paren >= 0 && !part.EndsWith(")"))
            {
                throw Error(line, "missing ')' in '" + part + "'");
            }
            foreach (string a in paren < 0 ? new List<string>() : Split(part.Substring(paren + 1, part.Length - paren - 2)).Where(a => a.Trim().Length > 0))
            {
                int eq = a.IndexOf('=');
                string v = eq < 0 ? throw Error(line, "expected field=value, got '" + a.Trim() + "'") : a.Substring(eq + 1).Trim();
                values.Add((a.Substring(0, eq).Trim(), v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"' ? v.Substring(1, v.Length - 2) : v));
            }
            n.Parts.Add(((paren < 0 ? part : part.Substring(0, paren)).Trim(), values));
        }
        return n;
    }

    /// <summary>Splits at the commas outside parentheses and quotes.</summary>
    static List<string> Split(string s)
    {
        var list = new List<string>();
        int depth = 0, start = 0;
        bool quoted = false;
        for (int i = 0; i < s.Length; i++)
        {
            quoted ^= s[i] == '"';
            depth += quoted ? 0 : s[i] == '(' ? 1 : s[i] == ')' ? -1 : 0;
            if (!quoted && depth == 0 && s[i] == ',')
            {
                list.Add(s.Substring(start, i - start));
                start = i + 1;
            }
        }
        list.Add(s.Substring(start));
        return list;
    }

    static FormatException Error(int line, string message) => new FormatException("View line " + line + ": " + message);

    /// <summary>A new asset tree from a node, its fields bound.</summary>
    internal static GameObject Build(Node node)
    {
        bool old = GameObject.makingAsset;
        GameObject.makingAsset = true;
        try
        {
            GameObject go = Make(node, null);
            Bind(go);
            return go;
        }
        finally
        {
            GameObject.makingAsset = old;
        }
    }

    static GameObject Make(Node n, Transform parent)
    {
        var go = new GameObject(n.Name, typeof(RectTransform)) { node = n, self = n.Active };
        go.transform.Attach(parent);
        foreach ((string Type, List<(string Key, string Value)> Values) part in n.Parts)
        {
            Type t = FindType(part.Type, n.Line);
            object target = t == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(t) ? go.transform
                : (object)go.components.FirstOrDefault(c => c.GetType() == t) ?? go.AddInternal(t);
            foreach ((string Key, string Value) v in part.Values)
            {
                Set(target, v.Key, v.Value, n.Line);
            }
        }
        foreach (Node c in n.Children)
        {
            Make(c, go.transform);
        }
        return go;
    }

    static void Set(object target, string member, string value, int line)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        try
        {
            if (target is GameObject g && member == "layer" && !int.TryParse(value, out _))
            {
                g.layer = LayerMask.NameToLayer(value) is int layer && layer >= 0 ? layer : throw new FormatException("unknown layer");
                return;
            }
            for (Type k = target.GetType(); k != null; k = k.BaseType)
            {
                FieldInfo f = k.GetField(member, all);
                PropertyInfo p = f == null ? k.GetProperty(member, all) : null;
                if (f != null && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)))
                {
                    return; // a reference field's value names the object it binds to (Bind)
                }
                if (f != null || (p != null && p.CanWrite))
                {
                    f?.SetValue(target, Convert(value, f.FieldType));
                    p?.SetValue(target, Convert(value, p.PropertyType));
                    return;
                }
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is IndexOutOfRangeException)
        {
            throw Error(line, target.GetType().Name + "." + member + "=" + value + ": " + e.Message);
        }
        throw Error(line, target.GetType().Name + " has no field or property '" + member + "'");
    }

    /// <summary>Text to a field type: string, numbers, bool, enum names, Color #RRGGBB[AA], Vector2/3 x;y[;z], string lists a|b|c.</summary>
    internal static object Convert(string s, Type t)
    {
        CultureInfo inv = CultureInfo.InvariantCulture;
        string[] items = s.Length == 0 ? new string[0] : s.Split('|');
        if (t == typeof(string) || t == typeof(object) || t == typeof(string[]) || t == typeof(List<string>))
        {
            return t == typeof(string[]) ? items : t == typeof(List<string>) ? items.ToList() : (object)s;
        }
        if (t.IsEnum || t == typeof(bool) || t.IsPrimitive)
        {
            return t.IsEnum ? Enum.Parse(t, s, true) : t == typeof(bool) ? bool.Parse(s) : System.Convert.ChangeType(s, t, inv);
        }
        if (t == typeof(Color))
        {
            string h = s.Length == 7 || s.Length == 9 ? s.Substring(1) : throw new FormatException("a colour is #RRGGBB or #RRGGBBAA");
            Func<int, float> c = i => i < h.Length ? int.Parse(h.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
            return new Color(c(0), c(2), c(4), c(6));
        }
        float[] v = t == typeof(Vector2) || t == typeof(Vector3) ? s.Split(';').Select(x => float.Parse(x, inv)).ToArray() : throw new FormatException("cannot convert '" + s + "' to " + t.Name);
        return t == typeof(Vector2) ? (object)new Vector2(v[0], v[1]) : new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
    }

    /// <summary>A component type by simple or full name in the loaded assemblies (the program's own are loaded if need be).</summary>
    static Type FindType(string name, int line)
    {
        lock (types)
        {
            if (!types.TryGetValue(name, out Type t))
            {
                List<Type> found = Search(name);
                if (found.Count == 0)
                {
                    foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    {
                        try
                        {
                            Assembly.Load(AssemblyName.GetAssemblyName(dll));
                        }
                        catch (Exception)
                        {
                            // Not a loadable assembly: it holds no component.
                        }
                    }
                    found = Search(name);
                }
                types[name] = t = found.Count == 1 ? found[0] : throw Error(line, found.Count == 0 ? "type '" + name + "' not found (a component type, Transform, RectTransform or GameObject)"
                    : "type '" + name + "' is ambiguous (" + string.Join(", ", found.Select(x => x.FullName)) + "): use the full name");
            }
            return t;
        }
    }

    static List<Type> Search(string name)
    {
        string stubs = typeof(Component).Assembly.GetName().Name;
        var found = new List<Type>();
        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == stubs || a.GetReferencedAssemblies().Any(r => r.Name == stubs)))
        {
            Type[] all;
            try
            {
                all = a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                all = e.Types.Where(x => x != null).ToArray();
            }
            found.AddRange(all.Where(x => (x.Name == name || x.FullName == name) && (typeof(Component).IsAssignableFrom(x) || x == typeof(GameObject))));
        }
        return found;
    }

    /// <summary>
    /// Each null serialized reference field (GameObject, Transform or a component type; not [HideInInspector]) is set
    /// from the nearest descendant-or-self (breadth first) named like the field, or like the name the view gives it as its
    /// value (Type(field=objectName)), that has such a thing.
    /// </summary>
    static void Bind(GameObject go)
    {
        foreach (Component c in go.components)
        {
            foreach (FieldInfo f in Bindable(c.GetType()).Where(f => f.GetValue(c) == null))
            {
                string name = go.node?.Parts.Where(p => FindType(p.Type, go.node.Line) == c.GetType()).SelectMany(p => p.Values).FirstOrDefault(v => v.Key == f.Name).Value ?? f.Name;
                var queue = new Queue<Transform>(new[] { go.transform });
                while (queue.Count > 0)
                {
                    Transform t = queue.Dequeue();
                    Object v = t.name != name ? null : f.FieldType == typeof(GameObject) ? t.gameObject : t.gameObject.GetComponent(f.FieldType);
                    if (v != null)
                    {
                        f.SetValue(c, v);
                        break;
                    }
                    t.children.ForEach(queue.Enqueue);
                }
            }
        }
        go.transform.children.ForEach(t => Bind(t.gameObject));
    }

    static FieldInfo[] Bindable(Type type)
    {
        lock (bindable)
        {
            if (!bindable.TryGetValue(type, out FieldInfo[] list))
            {
                bindable[type] = list = Component.Fields(type).Where(f => Component.Serialized(f) && !f.IsDefined(typeof(HideInInspector), true)
                    && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))).ToArray();
            }
            return list;
        }
    }
}

/// <summary>
/// Unlike Unity's Resources, which loads any asset type from the Resources folders built into the
/// player, this stub reads only files under Root. A path.prefab file is parsed as a view and is
/// used ahead of a path.png or path.jpg file; an image gives a Texture2D named after the last part
/// of the path. A view text that fails to parse raises FormatException, prefixed with the file.
/// Each result is cached by its full file path until that object is destroyed.
/// </summary>
public static class Resources
{
    static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

    /// <summary>Stand-in only: the folder of the resources.</summary>
    public static string Root { get; set; } = AppContext.BaseDirectory + "Resources";

    /// <summary>"path.prefab" gives a view asset, "path.png|.jpg" a Texture2D, nothing there null.</summary>
    public static Object Load(string path)
    {
        string file = Path.Combine(Root, path);
        if (cache.TryGetValue(file, out Object o) && o)
        {
            return o;
        }
        string image = new[] { ".png", ".jpg" }.Select(e => file + e).FirstOrDefault(File.Exists);
        try
        {
            o = File.Exists(file + ".prefab") ? View.Parse(File.ReadAllText(file + ".prefab")) : null;
        }
        catch (FormatException e)
        {
            throw new FormatException(file + ".prefab: " + e.Message, e);
        }
        if (o == null && image != null)
        {
            var texture = new Texture2D(2, 2) { name = Path.GetFileName(path) };
            texture.LoadImage(File.ReadAllBytes(image));
            o = texture;
        }
        return o == null ? null : cache[file] = o;
    }

    /// <summary>
    /// Unity's Load&lt;T&gt; picks the asset of type T at the path, but this stub loads first and
    /// then casts, so a path with both a prefab and an image asked for as Texture2D gives null.
    /// </summary>
    public static T Load<T>(string path) where T : Object => Load(path) as T;
    /// <summary>
    /// Unlike Unity, where this frees assets that nothing references and completes later, the stub
    /// frees nothing and keeps the Load cache as it is; the operation it returns is already done,
    /// with progress 1.
    /// </summary>
    public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1f };

    internal static void Reset()
    {
        cache.Clear();
        Root = AppContext.BaseDirectory + "Resources";
    }
}

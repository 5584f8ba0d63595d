// The host's part that Unity plays on a device: opens the splash, builds the AR scene when it is
// loaded, runs the player loop and reads commands from stdin (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        // UTF-8 output, so non-ASCII names and texts print unchanged in the log.
        Console.OutputEncoding = Encoding.UTF8;
        string server = Arg(args, "--server", null);
        string data = Arg(args, "--data", Path.Combine(Path.GetTempPath(), "ar-host-data"));
        if (server != null)
        {
            // Every HttpClient that uses the default proxy then sends its requests through this
            // server.
            HttpClient.DefaultProxy = new WebProxy(server);
        }
        Directory.CreateDirectory(data);
        // Set before the splash opens, so everything saved under persistentDataPath goes into this
        // folder.
        Application.SetPersistentDataPath(data);
        // The device's camera folder, which the code expects to exist.
        Directory.CreateDirectory(ConstSettings.ANDROID_SYSTEM_CAMERA_PATH);
        // Registered before anything can load a scene, so the AR scene gets its views the first
        // time it loads.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "HelloARRecording")
            {
                BuildScene("HelloARRecording.scene");
            }
        };
        // --offline: no network from the start, so the splash's Awake already finds none.
        Application.Offline = Array.IndexOf(args, "--offline") >= 0;
        UISplash.Open();
        Player.Step();
        string line;
        // Stops when the player quits or stdin ends.
        while (!Player.Quit && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with '#' are script comments. They are not echoed,
            // not run, and get no step.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                // Runs of spaces give no empty arguments. A missing argument throws and is printed
                // like any other error.
                Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                // Reflection calls (open, listdata) wrap the real exception, so the inner message
                // is the useful one.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
        Console.WriteLine("host: quit");
        // As the player does on quit: the scene is destroyed (OnDestroy runs).
        Player.Reset();
        return 0;
    }

    static string Arg(string[] args, string name, string fallback)
    {
        int i = Array.IndexOf(args, name);
        // A flag given last, with no value after it, counts as absent.
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
    }

    static void Command(string[] a)
    {
        // Never empty, since blank lines are skipped before. Read-only commands, wait and quit
        // return; the rest break to the one step below, so their effect shows before the next
        // command.
        switch (a[0])
        {
            case "send":
                Find(a[1]).SendMessage(a[2], a.Length > 3 ? string.Join(" ", a.Skip(3)) : null);
                break;
            case "wait":
                Player.Run(float.Parse(a[1]));
                return;
            case "tree":
                Tree(a.Length > 1 ? Find(a[1]).transform : null);
                return;
            case "transform":
                Transform tr = Find(a[1]).transform;
                Console.WriteLine(tr.name + " position=" + Xyz(tr.position) + " localEulerAngles=" + Xyz(tr.localEulerAngles) + " localScale=" + Xyz(tr.localScale));
                return;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1]));
                break;
            case "touch":
                Touches(a);
                break;
            case "pointer":
                Pointer(a);
                break;
            case "gui":
                GUI.Press(string.Join(" ", a.Skip(1)));
                break;
            case "offline":
                Application.Offline = a[1] == "on";
                break;
            case "open":
                Open(a[1]);
                break;
            case "listdata":
                ListData(a[1]);
                break;
            case "quit":
                Application.Quit();
                return;
            default:
                Console.WriteLine("unknown command: " + a[0]);
                return;
        }
        Player.Step();
    }

    static void BuildScene(string file)
    {
        // One root view a block: a line without indent starts the next root.
        string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file));
        var block = new StringBuilder();
        // The appended empty line ends the last block, so the file needs no trailing blank line.
        foreach (string l in text.Split('\n').Append(""))
        {
            // Only space-indented lines continue a root. A blank line, an unindented line or a
            // tab-indented line closes the block.
            if (block.Length > 0 && (l.Length == 0 || (l[0] != ' ')))
            {
                GameObject go = UnityEngine.Object.Instantiate(View.Parse(block.ToString()));
                // Without the "(Clone)" suffix, Find and tree see the names written in the scene
                // file.
                go.name = go.name.Replace("(Clone)", "");
                block.Clear();
            }
            if (l.Trim().Length > 0)
            {
                block.Append(l).Append('\n');
            }
        }
    }

    /// <summary>Path a/b/c from a root (or a name anywhere for the first segment); name#n picks the n-th of that name.</summary>
    static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        IEnumerable<Transform> level = Roots();
        Transform cur = null;
        for (int i = 0; i < parts.Length; i++)
        {
            string name = parts[i];
            int n = 0;
            int hash = name.LastIndexOf('#');
            // With hash > 0, a name that starts with '#' is matched as written. "Panel/Item#2"
            // picks the third active Item under Panel.
            if (hash > 0)
            {
                n = int.Parse(name.Substring(hash + 1));
                name = name.Substring(0, hash);
            }
            // Inactive objects never match, so #n counts active ones only.
            var found = level.Where(t => t.gameObject.activeInHierarchy && t.name == name).ToList();
            // Only the first segment falls back to a depth-first search of the whole scene. Later
            // segments must be direct children.
            if (i == 0 && found.Count == 0)
            {
                found = Roots().SelectMany(Descendants).Where(t => t.gameObject.activeInHierarchy && t.name == name).ToList();
            }
            if (n >= found.Count)
            {
                throw new Exception("not found: " + path);
            }
            cur = found[n];
            level = cur.Cast<Transform>();
        }
        return cur.gameObject;
    }

    static IEnumerable<Transform> Roots()
    {
        return SceneManager.GetActiveScene().GetRootGameObjects().Select(g => g.transform);
    }

    static IEnumerable<Transform> Descendants(Transform t)
    {
        yield return t;
        foreach (Transform c in t)
        {
            foreach (Transform d in Descendants(c))
            {
                yield return d;
            }
        }
    }

    static void Tree(Transform top)
    {
        foreach (Transform t in top != null ? new[] { top } : Roots())
        {
            Print(t, 0);
        }
    }

    static void Print(Transform t, int depth)
    {
        // An inactive object hides its whole subtree.
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        var sb = new StringBuilder(new string(' ', depth * 2)).Append(t.name);
        foreach (Component c in t.GetComponents<Component>())
        {
            if (c is Text text) sb.Append(" \"").Append(text.text).Append('"');
            else if (c is Slider slider) sb.Append(" slider=").Append(slider.value.ToString("0.##"));
            else if (c is Scrollbar bar) sb.Append(" scroll=").Append(bar.value.ToString("0.##"));
            else if (c is Dropdown drop) sb.Append(" dropdown=").Append(drop.value).Append('[').Append(string.Join("|", drop.options.Select(o => o.text))).Append(']');
            else if (c is Button button && !button.interactable) sb.Append(" disabled");
            else if (c is Image image && image.sprite != null) sb.Append(" sprite=").Append(string.IsNullOrEmpty(image.sprite.name) ? "?" : image.sprite.name);
            else if (c is RawImage raw && raw.texture != null) sb.Append(" texture=").Append(raw.texture.width).Append('x').Append(raw.texture.height);
        }
        // For "tree path" the chosen object itself is not printed, only its children, indented one
        // level.
        if (depth > 0 || t.parent == null)
        {
            Console.WriteLine(sb.ToString());
        }
        foreach (Transform c in t)
        {
            Print(c, depth + 1);
        }
    }

    static string Xyz(Vector3 v)
    {
        // Adding 0.0 turns -0 into 0, so -0.001 prints "0", not "-0". 1.234 prints "1.23".
        return string.Join(";", new[] { v.x, v.y, v.z }.Select(f => (Math.Round(f, 2) + 0.0).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)));
    }

    static Vector2 lastTouch;

    /// <summary>touch began|moved|stationary|ended x y [x2 y2]: the touches of the next frame.</summary>
    static void Touches(string[] a)
    {
        var phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), a[1], true);
        var touches = new List<Touch>();
        // Numbers are read in pairs; an odd last number is dropped.
        for (int i = 2; i + 1 < a.Length; i += 2)
        {
            var pos = new Vector2(float.Parse(a[i]), float.Parse(a[i + 1]));
            // Only the first touch gets a delta, measured from the first touch of the previous
            // touch command. After "began 90 200", "moved 100 200" gives (10, 0). Began always
            // gives zero.
            touches.Add(new Touch { fingerId = touches.Count, position = pos, phase = phase, deltaPosition = i == 2 && phase != TouchPhase.Began ? pos - lastTouch : Vector2.zero });
            if (i == 2)
            {
                lastTouch = pos;
            }
        }
        Input.SetTouches(touches.ToArray());
    }

    /// <summary>pointer path click|down|up|begindrag|drag|enddrag|drop x y [dx dy]: the handler call of the EventSystem.</summary>
    static void Pointer(string[] a)
    {
        var names = new Dictionary<string, string> { { "click", "OnPointerClick" }, { "down", "OnPointerDown" }, { "up", "OnPointerUp" }, { "begindrag", "OnBeginDrag" }, { "drag", "OnDrag" }, { "enddrag", "OnEndDrag" }, { "drop", "OnDrop" } };
        var data = new PointerEventData(null);
        data.position = new Vector2(float.Parse(a[3]), float.Parse(a[4]));
        // The delta needs both dx and dy; one alone is ignored.
        data.delta = a.Length > 6 ? new Vector2(float.Parse(a[5]), float.Parse(a[6])) : Vector2.zero;
        // An action not in the table throws KeyNotFoundException, which Main prints as an error.
        Find(a[1]).SendMessage(names[a[2]], data);
    }

    /// <summary>A screen's static Open, or its view placed as it is.</summary>
    static void Open(string name)
    {
        // The name must be a full type name in GameMain's assembly. Otherwise, or without a public
        // static Open, it goes to ResourceManager.Load.
        Type type = typeof(GameMain).Assembly.GetType(name);
        MethodInfo open = type?.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "Open");
        if (open != null)
        {
            // Parameters with a default get it; the others get null.
            open.Invoke(null, open.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray());
        }
        else
        {
            ResourceManager.Load(name);
        }
    }

    /// <summary>The project's own ConfigFileLoader.ParseJson on a loader that never starts.</summary>
    static void ListData(string file)
    {
        var go = new GameObject("listdata");
        // Deactivated before AddComponent, so the loader's Awake, OnEnable and Start never run.
        go.SetActive(false);
        ConfigFileLoader loader = go.AddComponent<ConfigFileLoader>();
        // ParseJson is private, hence reflection. Its exceptions arrive wrapped, and Main prints
        // the inner one.
        typeof(ConfigFileLoader).GetMethod("ParseJson", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(loader, new object[] { File.ReadAllText(file) });
        UnityEngine.Object.Destroy(go);
    }
}

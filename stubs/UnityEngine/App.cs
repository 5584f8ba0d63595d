// Stand-in for the Unity engine (UnityEngine): application, device, input, logging, prefs and JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;

namespace UnityEngine;

public static class Application
{
    static readonly string DefaultDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent-data");

    /// <summary>
    /// Platform, version and identifier are settable defaults here; in Unity these are read-only
    /// and report the running build and device.
    /// </summary>
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
    public static string persistentDataPath { get; private set; } = DefaultDataPath;
    public static string version { get; set; } = "1.0";
    public static string identifier { get; set; } = "com.example.arvideo";
    /// <summary>Stand-in only: no network; WWW and BestHTTP requests fail.</summary>
    public static bool Offline { get; set; }
    public static NetworkReachability internetReachability => Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
    /// <summary>Stand-in only: the data folder of the host.</summary>
    public static void SetPersistentDataPath(string path) => persistentDataPath = path;
    /// <summary>
    /// Quit only sets Player.Quit here; Unity closes the running application.
    /// </summary>
    public static void Quit() => Player.Quit = true;
    /// <summary>
    /// The URL is only logged here; Unity hands it to the device to open.
    /// </summary>
    public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation { isDone = true, progress = 1f };
    public static bool HasUserAuthorization(UserAuthorization mode) => true;

    internal static void Reset()
    {
        platform = RuntimePlatform.Android;
        persistentDataPath = DefaultDataPath;
        version = "1.0";
        identifier = "com.example.arvideo";
        Offline = false;
        Screen.width = 720;
        Screen.height = 1280;
        Screen.orientation = ScreenOrientation.Portrait;
    }
}

/// <summary>Every line goes to stdout; warnings and errors are marked.</summary>
public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message ?? "Null");
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + (message ?? "Null"));
    public static void LogError(object message) => Console.WriteLine("Error: " + (message ?? "Null"));
    public static void LogException(Exception exception) => LogError(exception);

    /// <summary>
    /// Draws nothing here; Unity draws the ray as a line in the Scene view.
    /// </summary>
    public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color))
    {
    }
}

/// <summary>Kept in PlayerPrefs.json under persistentDataPath (a JSON object: ints, floats as 1.0, strings), written at every change.</summary>
public static class PlayerPrefs
{
    static Dictionary<string, object> values;
    static string loadedFrom;

    static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

    static Dictionary<string, object> Values
    {
        get
        {
            if (values == null || loadedFrom != FilePath)
            {
                values = new Dictionary<string, object>();
                try
                {
                    JsonData all = File.Exists(loadedFrom = FilePath) ? JsonMapper.ToObject(File.ReadAllText(loadedFrom)) : new JsonData();
                    foreach (string key in all.IsObject ? all.Keys : new string[0])
                    {
                        values[key] = all[key].IsInt ? (int)all[key] : all[key].IsDouble ? (float)(double)all[key] : (object)(string)all[key];
                    }
                }
                catch (Exception e) when (e is JsonException || e is InvalidCastException || e is IOException)
                {
                    Debug.LogWarning("PlayerPrefs: unreadable " + loadedFrom + ": " + e.Message);
                }
            }
            return values;
        }
    }

    public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    public static void SetInt(string key, int value) => Put(key, value);
    public static void SetFloat(string key, float value) => Put(key, value);
    public static void SetString(string key, string value) => Put(key, value ?? string.Empty);

    static void Put(string key, object value)
    {
        Values[key] = value;
        // Every Set writes the whole file at once here, while Unity keeps changes in memory until
        // Save is called or the application quits.
        Save();
    }

    public static void Save()
    {
        var all = new JsonData();
        all.SetJsonType(JsonType.Object);
        foreach (KeyValuePair<string, object> kv in Values)
        {
            all[kv.Key] = JsonUtility.ToData(kv.Value);
        }
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, all.ToJson());
    }

    internal static void Reset() => values = null;
}

/// <summary>Public (and [SerializeField]) fields over LitJson; absent or mistyped values leave the field as it was.</summary>
public static class JsonUtility
{
    public static T FromJson<T>(string json) => string.IsNullOrWhiteSpace(json) ? default(T) : (T)Read(JsonMapper.ToObject(json), typeof(T), null);
    public static string ToJson(object obj) => obj == null ? string.Empty : ToData(obj).ToJson();

    static IEnumerable<FieldInfo> Fields(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(f => !f.IsInitOnly && Component.Serialized(f));

    /// <summary>The value of d as type t, or fallback when d does not fit t.</summary>
    static object Read(JsonData d, Type t, object fallback)
    {
        Type element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        if (d == null || t == typeof(string))
        {
            return d == null ? (t.IsValueType ? fallback : null) : d.IsString ? (string)d : d.IsObject || d.IsArray ? fallback : d.ToJson();
        }
        if (t == typeof(bool) || t.IsEnum || t.IsPrimitive)
        {
            double n = d.IsInt ? (int)d : d.IsLong ? (long)d : d.IsDouble ? (double)d : double.NaN;
            bool fits = t == typeof(bool) ? d.IsBoolean : !double.IsNaN(n) && (t == typeof(float) || t == typeof(double) || !d.IsDouble);
            return !fits ? fallback : t == typeof(bool) ? (bool)d : t.IsEnum ? Enum.ToObject(t, (long)n) : System.Convert.ChangeType(n, t, CultureInfo.InvariantCulture);
        }
        if (element != null && d.IsArray)
        {
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            for (int i = 0; i < d.Count; i++)
            {
                list.Add(Read(d[i], element, element.IsValueType ? Activator.CreateInstance(element) : null));
            }
            Array array = Array.CreateInstance(element, list.Count);
            list.CopyTo(array, 0);
            return t.IsArray ? array : list;
        }
        object value = element == null && d.IsObject ? Activator.CreateInstance(t, true) : fallback;
        foreach (FieldInfo f in value == fallback ? new FieldInfo[0] : Fields(t).Where(f => d.ContainsKey(f.Name)))
        {
            f.SetValue(value, Read(d[f.Name], f.FieldType, f.GetValue(value)));
        }
        return value;
    }

    internal static JsonData ToData(object v)
    {
        if (v == null || v is string || v is bool || v is int || v is long || v is double || v is float)
        {
            return v == null ? null : new JsonData(v is float f ? double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) : v);
        }
        if (v is Enum || v.GetType().IsPrimitive)
        {
            return new JsonData(System.Convert.ToInt64(v, CultureInfo.InvariantCulture));
        }
        var d = new JsonData();
        d.SetJsonType(v is IList ? JsonType.Array : JsonType.Object);
        foreach (object item in v as IList ?? new object[0])
        {
            d.Add(ToData(item));
        }
        foreach (FieldInfo f in v is IList ? new FieldInfo[0] : Fields(v.GetType()))
        {
            d[f.Name] = ToData(f.GetValue(v));
        }
        return d;
    }
}

/// <summary>The screen of the device; the host may set it.</summary>
public static class Screen
{
    public static int width { get; set; } = 720;
    public static int height { get; set; } = 1280;
    public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
}

public static class SystemInfo
{
    /// <summary>
    /// Fixed answers here for any host; Unity reports the model, identifier and gyroscope support
    /// of the device the app runs on.
    /// </summary>
    public static string deviceModel => "StandIn Phone";
    public static string deviceUniqueIdentifier => "standin-device-0001";
    public static bool supportsGyroscope => true;
}

/// <summary>Keys and touches set by the host hold for the next frame only; the gyro attitude stays.</summary>
public static class Input
{
    static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), nextDown = new HashSet<KeyCode>();
    static Touch[] current = new Touch[0], next;

    public static Gyroscope gyro { get; private set; } = new Gyroscope();
    public static bool compensateSensors { get; set; }
    public static int touchCount => current.Length;
    public static Touch[] touches => (Touch[])current.Clone();
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static Touch GetTouch(int index) => current[index];
    /// <summary>Stand-in only: GetKeyDown(key) is true during the next frame.</summary>
    public static void PressKey(KeyCode key) => nextDown.Add(key);
    /// <summary>Stand-in only: the touches of the next frame.</summary>
    public static void SetTouches(params Touch[] touches) => next = touches ?? new Touch[0];
    /// <summary>Stand-in only: the gyro attitude from now on.</summary>
    public static void SetGyroAttitude(Quaternion attitude) => gyro.attitude = attitude;

    internal static void BeginFrame()
    {
        down.UnionWith(nextDown);
        nextDown.Clear();
        current = next ?? current;
        next = null;
    }

    internal static void EndFrame()
    {
        down.Clear();
        // Touches are dropped after every frame here, so a finger held down must be set again for
        // each frame; in Unity a touch stays reported until it ends or is canceled.
        current = new Touch[0];
    }

    internal static void Reset()
    {
        EndFrame();
        nextDown.Clear();
        next = null;
        gyro = new Gyroscope();
        compensateSensors = false;
    }
}

public sealed class Gyroscope
{
    public bool enabled { get; set; }
    public float updateInterval { get; set; } = 0.1f;
    public Quaternion attitude { get; internal set; } = Quaternion.identity;
    /// <summary>
    /// The sensor readings are fixed here, with no rotation or acceleration and gravity straight
    /// down, while Unity reads them from the device's sensors.
    /// </summary>
    public Vector3 rotationRate => Vector3.zero;
    public Vector3 rotationRateUnbiased => Vector3.zero;
    public Vector3 gravity => new Vector3(0f, -1f, 0f);
    public Vector3 userAcceleration => Vector3.zero;
}

public struct Touch
{
    public int fingerId { get; set; }
    public Vector2 position { get; set; }
    public Vector2 deltaPosition { get; set; }
    public TouchPhase phase { get; set; }
}

public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow = 273, DownArrow, RightArrow, LeftArrow
}

public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

public enum UserAuthorization { WebCam = 1, Microphone = 2 }

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class TooltipAttribute : Attribute
{
    public TooltipAttribute(string tooltip)
    {
    }
}

/// <summary>AddComponent adds the required component first.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    internal readonly Type type;

    /// <summary>
    /// Only a single required type can be named here; Unity's attribute also has constructors that
    /// take two or three types.
    /// </summary>
    public RequireComponent(Type requiredComponent)
    {
        type = requiredComponent;
    }
}

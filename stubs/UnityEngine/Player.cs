// Stand-in for the Unity engine (UnityEngine): the player loop, time, coroutines and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The host's player loop (stand-in only): frames of 1/30 s of simulated time.</summary>
    public static class Player
    {
        const float FrameTime = 1f / 30f;
        static readonly List<(Task Task, DateTime Until)> tracked = new List<(Task, DateTime)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object Target, float Time)> destroyQueue = new List<(Object, float)>();

        /// <summary>Raised once a frame after LateUpdate (messages, tweens and HTTP callbacks are delivered from it).</summary>
        public static event Action OnFrame;

        /// <summary>Set by Application.Quit; Run and Until stop stepping.</summary>
        public static bool Quit { get; set; }

        /// <summary>A pending I/O task: the frames wait for it, in real time, up to 10 s after it was tracked.</summary>
        public static void Track(Task task)
        {
            lock (tracked)
            {
                tracked.Add((task, DateTime.UtcNow.AddSeconds(10)));
            }
        }

        public static void Step()
        {
            WaitForIO();
            Time.frameCount++;
            Time.time = Time.frameCount * FrameTime;
            Time.deltaTime = FrameTime;
            Input.BeginFrame();
            List<Component> all = Components();
            foreach (Component c in all.Where(c => !c.started && Live(c)))
            {
                c.started = true;
                c.Call("Start");
            }
            Each(all, "Update");
            Resume();
            Each(all, "LateUpdate");
            Raise(OnFrame);
            Raise(new Action(Camera.RenderAll));
            Each(Components(), "OnGUI");
            foreach ((Object Target, float Time) d in destroyQueue.Where(d => d.Time <= Time.time + 1e-4f).ToList())
            {
                destroyQueue.Remove(d);
                Object.DestroyImmediate(d.Target);
            }
            SceneManager.Finish();
            Input.EndFrame();
        }

        /// <summary>Steps the frames of the given simulated seconds (at least one).</summary>
        public static void Run(float seconds)
        {
            for (int i = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i > 0 && !Quit; i--)
            {
                Step();
            }
        }

        /// <summary>Steps frames until the condition holds (true) or the real-time limit passes (false).</summary>
        public static bool Until(Func<bool> condition, float realSecondsLimit)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (Quit || clock.Elapsed.TotalSeconds > realSecondsLimit)
                {
                    return false;
                }
                Step();
            }
            return true;
        }

        /// <summary>Clears the engine statics: scene (destroyed), coroutines, queues, time, input, prefs cache, settings.</summary>
        public static void Reset()
        {
            GameObject.roots.ToList().ForEach(Object.DestroyImmediate);
            coroutines.Clear();
            destroyQueue.Clear();
            lock (tracked)
            {
                tracked.Clear();
            }
            Quit = false;
            Time.frameCount = 0;
            Time.time = 0f;
            SceneManager.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Application.Reset();
            Resources.Reset();
            Graphics.ResetStatics();
        }

        internal static void StopCoroutines(Component owner) => coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList().ForEach(c => c.done = true);

        static void WaitForIO()
        {
            (Task Task, DateTime Until)[] pending;
            lock (tracked)
            {
                pending = tracked.ToArray();
            }
            foreach ((Task Task, DateTime Until) p in pending.Where(p => !p.Task.IsCompleted && p.Until > DateTime.UtcNow))
            {
                try
                {
                    p.Task.Wait(p.Until - DateTime.UtcNow);
                }
                catch (Exception)
                {
                    // A failed task is over; its owner reports the failure.
                }
            }
            lock (tracked)
            {
                tracked.RemoveAll(p => p.Task.IsCompleted || p.Until <= DateTime.UtcNow);
            }
        }

        static List<Component> Components() => GameObject.ActiveObjects().SelectMany(g => g.components).ToList();
        static bool Live(Component c) => !c.destroyed && c.IsOn && c.gameObject.activeInHierarchy;

        static void Each(List<Component> all, string method)
        {
            foreach (Component c in all.Where(c => c.started && Live(c)))
            {
                c.Call(method);
            }
        }

        static void Resume()
        {
            foreach (Coroutine c in coroutines.ToList().Where(c => !c.done && c.Ready))
            {
                c.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Calls each handler; an exception is logged and the others still run.</summary>
        internal static void Raise(Delegate handlers, params object[] args)
        {
            foreach (Delegate d in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 30f;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    /// <summary>A running coroutine: a stack of routines (a yielded IEnumerator runs nested) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Resumes at most once a frame, when what it yielded is over (null: the next frame).</summary>
        internal bool Ready => frame != Time.frameCount && (wait is WWW www ? www.isDone
            : wait is AsyncOperation op ? op.isDone : !(wait is Coroutine co) || co.done);

        internal void Advance()
        {
            frame = Time.frameCount;
            while (stack.Count > 0 && !done)
            {
                bool more;
                try
                {
                    more = stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                wait = more ? stack.Peek().Current : null;
                if (!more || wait is IEnumerator)
                {
                    if (more)
                    {
                        stack.Push((IEnumerator)wait);
                    }
                    else
                    {
                        stack.Pop();
                    }
                    continue;
                }
                return;
            }
            done = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }

        /// <summary>All live root objects (those kept by DontDestroyOnLoad too).</summary>
        public GameObject[] GetRootGameObjects() => GameObject.roots.ToArray();
    }

    public static class SceneManager
    {
        static string active = string.Empty, pending;

        /// <summary>Raised after a scene load, so the host builds that scene.</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = active };

        /// <summary>As in Unity the load is not immediate: it happens at the end of the current (or next) frame.</summary>
        public static void LoadScene(string sceneName) => pending = sceneName;

        internal static void Finish()
        {
            if (pending != null)
            {
                active = pending;
                pending = null;
                GameObject.roots.Where(g => !g.keep).ToList().ForEach(Object.DestroyImmediate);
                Player.Raise(sceneLoaded, GetActiveScene(), LoadSceneMode.Single);
            }
        }

        internal static void Reset()
        {
            active = string.Empty;
            pending = null;
        }
    }
}

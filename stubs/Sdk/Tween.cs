// Stand-in for the tween libraries LeanTween (LeanTween, LTDescr) and DOTween (DG.Tweening): real tweens run on the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tween: from -> to over time seconds of Time.time, counted from the frame it was made in.
/// The start value of a property tween is read on its first frame (a rotation keeps the other
/// two angles it had then). A tween on a GameObject stops
/// when that object is destroyed. Cancel stops it without calling onComplete.
/// </summary>
public class LTDescr
{
    private static int lastId;

    internal GameObject target;
    internal float from;
    internal float to;
    internal float time;
    internal Func<float> getter;
    internal Action<float> setter;

    private readonly float created;
    private float start;
    private bool started;
    private bool cancelled;
    private int loops = 1;
    private Func<float, float> ease = p => p;
    private Action onStart;
    private Action<float, object> onUpdate;
    private Action onComplete;

    internal LTDescr(GameObject target, float from, float to, float time)
    {
        id = ++lastId;
        this.target = target;
        this.from = from;
        this.to = to;
        this.time = time;
        created = Time.time;
        LeanTween.running[id] = this;
        SdkLoop.Add(Step);
    }

    public int id { get; private set; }

    public LTDescr setOnStart(Action onStart)
    {
        this.onStart = onStart;
        return this;
    }

    public LTDescr setOnUpdate(Action<float, object> onUpdate)
    {
        this.onUpdate = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    // -1 repeats without end.
    public LTDescr setLoopCount(int loopCount)
    {
        loops = loopCount;
        return this;
    }

    public LTDescr setEaseInBack()
    {
        ease = p => p * p * (2.70158f * p - 1.70158f);
        return this;
    }

    public LTDescr setEaseOutBack()
    {
        ease = p =>
        {
            float q = p - 1f;
            return 1f + q * q * (2.70158f * q + 1.70158f);
        };
        return this;
    }

    internal void Cancel()
    {
        cancelled = true;
        LeanTween.running.Remove(id);
    }

    private bool Step()
    {
        if (cancelled || (target is object && target == null))
        {
            Cancel();
            return true;
        }
        if (!started)
        {
            started = true;
            start = created;
            if (getter != null)
            {
                from = getter();
            }
            onStart?.Invoke();
        }
        bool end = SdkLoop.Reached(start, time);
        float p = end || time <= 0f ? 1f : Math.Max(0f, (Time.time - start) / time);
        float value = from + (to - from) * ease(p);
        setter?.Invoke(value);
        onUpdate?.Invoke(value, null);
        if (!end)
        {
            return false;
        }
        if (loops < 0 || --loops > 0)
        {
            start += Math.Max(time, 0.0001f);
            return false;
        }
        LeanTween.running.Remove(id);
        onComplete?.Invoke();
        return true;
    }
}

public static class LeanTween
{
    internal static readonly Dictionary<int, LTDescr> running = new Dictionary<int, LTDescr>();

    public static LTDescr value(float from, float to, float time)
    {
        return new LTDescr(null, from, to, time);
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return new LTDescr(null, 0f, 0f, delayTime).setOnComplete(callback);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        return Property(gameObject, to, time, () => t.localPosition.x, v =>
        {
            Vector3 p = t.localPosition;
            t.localPosition = new Vector3(v, p.y, p.z);
        });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        return Property(gameObject, to, time, () => t.localPosition.y, v =>
        {
            Vector3 p = t.localPosition;
            t.localPosition = new Vector3(p.x, v, p.z);
        });
    }

    public static LTDescr rotateY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        Vector3 e = Vector3.zero;
        return Property(gameObject, to, time, () => (e = t.localEulerAngles).y, v => t.localEulerAngles = new Vector3(e.x, v, e.z));
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        Vector3 e = Vector3.zero;
        return Property(gameObject, to, time, () => (e = t.localEulerAngles).z, v => t.localEulerAngles = new Vector3(e.x, e.y, v));
    }

    public static void cancel(int uniqueId)
    {
        if (running.TryGetValue(uniqueId, out LTDescr descr))
        {
            descr.Cancel();
        }
    }

    private static LTDescr Property(GameObject gameObject, float to, float time, Func<float> getter, Action<float> setter)
    {
        LTDescr descr = new LTDescr(gameObject, 0f, to, time);
        descr.getter = getter;
        descr.setter = setter;
        return descr;
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum RotateMode
    {
        /// <summary>
        /// Only Fast exists here, so DORotate cannot be given another mode; DOTween also offers
        /// FastBeyond360, WorldAxisAdd and LocalAxisAdd.
        /// </summary>
        Fast,
    }

    /// <summary>Named by a using alias in the project; no member is called.</summary>
    public class Sequence
    {
    }

    /// <summary>
    /// A rotation to endValue (world euler angles, each axis the short way round) with an out-quad
    /// ease, advanced on the player loop; stops when its transform is destroyed.
    /// </summary>
    public class Tweener
    {
        private TweenCallback onUpdate;
        private TweenCallback onComplete;
        private object id;

        internal Tweener(Transform target, Vector3 endValue, float duration)
        {
            float created = Time.time;
            Vector3 from = target.eulerAngles;
            Vector3 delta = new Vector3(Short(endValue.x - from.x), Short(endValue.y - from.y), Short(endValue.z - from.z));
            SdkLoop.Add(() =>
            {
                if (target == null)
                {
                    return true;
                }
                bool end = SdkLoop.Reached(created, duration);
                float p = end ? 1f : (Time.time - created) / duration;
                p = 1f - (1f - p) * (1f - p);
                target.eulerAngles = end ? endValue : from + delta * p;
                onUpdate?.Invoke();
                if (end)
                {
                    onComplete?.Invoke();
                }
                return end;
            });
        }

        public Tweener OnUpdate(TweenCallback action)
        {
            onUpdate = action;
            return this;
        }

        public Tweener SetId(object id)
        {
            // The id is only stored here and nothing looks a tween up by it, while in DOTween an
            // id lets calls such as DOTween.Kill(id) find the tween.
            this.id = id;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        private static float Short(float degrees)
        {
            float d = degrees % 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(target, endValue, duration);
        }
    }
}

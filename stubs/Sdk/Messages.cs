// Stand-in for the ootii message dispatcher (com.ootii.Messages): listeners by message type, delayed messages delivered by the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.ootii.Messages
{
    public delegate void MessageHandler(IMessage rMessage);

    public interface IMessage
    {
        string Type { get; }
        object Sender { get; }
        object Data { get; }
    }

    public static class MessageDispatcher
    {
        private sealed class Message : IMessage
        {
            public string Type { get; set; }
            public object Sender { get; set; }
            public object Data { get; set; }
        }

        private static readonly Dictionary<string, List<MessageHandler>> listeners = new Dictionary<string, List<MessageHandler>>();
        private static int generation;

        public static void AddListener(string rMessageType, MessageHandler rHandler)
        {
            Fresh();
            if (!listeners.TryGetValue(rMessageType, out List<MessageHandler> list))
            {
                list = new List<MessageHandler>();
                listeners[rMessageType] = list;
            }
            list.Add(rHandler);
        }

        public static void RemoveListener(string rMessageType, MessageHandler rHandler)
        {
            if (listeners.TryGetValue(rMessageType, out List<MessageHandler> list))
            {
                list.Remove(rHandler);
            }
        }

        public static void SendMessage(string rType, float rDelay = 0f)
        {
            Send(new Message { Type = rType }, rDelay);
        }

        public static void SendMessage(object rSender, string rType, object rData, float rDelay = 0f)
        {
            Send(new Message { Type = rType, Sender = rSender, Data = rData }, rDelay);
        }

        public static void SendMessageData(string rType, object rData, float rDelay = 0f)
        {
            Send(new Message { Type = rType, Data = rData }, rDelay);
        }

        // Delay 0: now. Delay > 0: the first frame at least that many seconds of Time.time later.
        // Delay < 0: the next frame.
        private static void Send(Message message, float delay)
        {
            Fresh();
            if (delay == 0f)
            {
                Dispatch(message);
                return;
            }
            float sent = Time.time;
            SdkLoop.Add(() =>
            {
                if (delay < 0f ? Time.time <= sent : !SdkLoop.Reached(sent, delay))
                {
                    return false;
                }
                Dispatch(message);
                return true;
            });
        }

        // After Player.Reset the listeners of the old scene are dropped.
        private static void Fresh()
        {
            if (SdkLoop.Restarted(ref generation))
            {
                listeners.Clear();
            }
        }

        private static void Dispatch(Message message)
        {
            if (!listeners.TryGetValue(message.Type, out List<MessageHandler> list))
            {
                return;
            }
            foreach (MessageHandler handler in list.ToArray())
            {
                // A listener removed by an earlier one in this dispatch is not called.
                if (list.Contains(handler))
                {
                    handler(message);
                }
            }
        }
    }
}

/// <summary>
/// Jobs of the SDK stand-ins run on each frame's Player.OnFrame until they return true.
/// An exception in a job is logged and ends that job, as Unity logs an exception in a callback.
/// Time.time going back means Player.Reset ran: the pending jobs of the old run are dropped.
/// </summary>
internal static class SdkLoop
{
    private static readonly List<Func<bool>> jobs = new List<Func<bool>>();
    private static float lastTime;
    private static int generation;

    public static void Add(Func<bool> job)
    {
        Check();
        jobs.Add(job);
        Player.OnFrame -= Tick;
        Player.OnFrame += Tick;
    }

    // True (once for each caller's counter) when a reset was seen since that caller last asked.
    public static bool Restarted(ref int seen)
    {
        Check();
        bool restarted = seen != generation;
        seen = generation;
        return restarted;
    }

    // True once seconds of Time.time have passed since start (with a little slack for float sums).
    public static bool Reached(float start, float seconds)
    {
        return Time.time - start >= seconds - 0.0001f;
    }

    // Runs job on the first frame after this one (Time.time has moved on).
    public static void NextFrame(Action action)
    {
        float now = Time.time;
        Add(() =>
        {
            if (Time.time <= now)
            {
                return false;
            }
            action();
            return true;
        });
    }

    private static void Check()
    {
        if (Time.time < lastTime)
        {
            generation++;
            jobs.Clear();
        }
        lastTime = Time.time;
    }

    private static void Tick()
    {
        Check();
        foreach (Func<bool> job in jobs.ToArray())
        {
            bool done;
            try
            {
                done = job();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                done = true;
            }
            if (done)
            {
                jobs.Remove(job);
            }
        }
    }
}

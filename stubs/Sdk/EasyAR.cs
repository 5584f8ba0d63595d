// Stand-in for the EasyAR SDK (namespace EasyAR): builder, camera device, recorder and video player, no real device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace EasyAR
{
    public enum StorageType
    {
        Absolute,
    }

    /// <summary>
    /// Scene component that builds ARBuilder.Instance from the EasyAR components in the scene.
    /// </summary>
    public class EasyARBehaviour : MonoBehaviour
    {
        public void Initialize()
        {
            var builder = new ARBuilder();
            builder.CameraDeviceBehaviours.AddRange(FindObjectsOfType<CameraDeviceBaseBehaviour>());
            var recorders = FindObjectsOfType<RecorderBaseBehaviour>();
            builder.RecorderBehaviour = recorders.Length > 0 ? recorders[0] : null;
            ARBuilder.Instance = builder;
            Debug.Log("[EasyAR] Initialize: " + builder.CameraDeviceBehaviours.Count + " camera device(s), recorder " + (builder.RecorderBehaviour ? "found" : "none"));
            foreach (var device in builder.CameraDeviceBehaviours)
            {
                if (!device.IsOpened)
                {
                    device.OpenAndStart();
                }
            }
        }
    }

    /// <summary>
    /// What EasyARBehaviour.Initialize found in the scene; empty until then.
    /// </summary>
    public class ARBuilder
    {
        public static ARBuilder Instance { get; internal set; } = new ARBuilder();

        public List<CameraDeviceBaseBehaviour> CameraDeviceBehaviours { get; } = new List<CameraDeviceBaseBehaviour>();

        public RecorderBaseBehaviour RecorderBehaviour { get; internal set; }
    }

    /// <summary>
    /// Runs actions on a later frame (the owner calls Run from its Update).
    /// </summary>
    internal class LaterFrames
    {
        private readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

        public void Add(int framesLater, Action action)
        {
            pending.Add(new KeyValuePair<int, Action>(Time.frameCount + framesLater, action));
        }

        public void Clear()
        {
            pending.Clear();
        }

        public void Run()
        {
            while (pending.Count > 0 && pending[0].Key <= Time.frameCount)
            {
                Action action = pending[0].Value;
                pending.RemoveAt(0);
                action();
            }
        }
    }

    /// <summary>
    /// Size and length of a video file: a recorder output file tells its own, any other file is 10 s
    /// of 1280x720.
    /// </summary>
    internal static class VideoFileInfo
    {
        public const string Magic = "EASYAR-RECORDING";

        public static void Read(string path, out float seconds, out int width, out int height)
        {
            seconds = 10f;
            width = 1280;
            height = 720;
            if (path == null || !File.Exists(path))
            {
                return;
            }
            var head = new byte[200];
            int n;
            using (var stream = File.OpenRead(path))
            {
                n = stream.Read(head, 0, head.Length);
            }
            string line = Encoding.ASCII.GetString(head, 0, n).Split('\n')[0];
            if (!line.StartsWith(Magic))
            {
                return;
            }
            foreach (string part in line.Split(' '))
            {
                string[] kv = part.Split('=');
                if (kv.Length != 2)
                {
                    continue;
                }
                if (kv[0] == "seconds")
                {
                    seconds = float.Parse(kv[1], CultureInfo.InvariantCulture);
                }
                else if (kv[0] == "width")
                {
                    width = int.Parse(kv[1]);
                }
                else if (kv[0] == "height")
                {
                    height = int.Parse(kv[1]);
                }
            }
        }
    }

    public class CameraDeviceBaseBehaviour : MonoBehaviour
    {
        public enum DeviceType
        {
            Default,
            Back,
            Front,
            RearCameraPreferred = Back,
            FrontCameraPreferred = Front,
        }

        [SerializeField]
        private DeviceType cameraDeviceType = DeviceType.Default;

        internal bool IsOpened { get; private set; }

        public DeviceType CameraDeviceType
        {
            get { return cameraDeviceType; }
            set
            {
                cameraDeviceType = value;
                Debug.Log("[EasyAR] CameraDevice type set to " + TypeName(value));
            }
        }

        /// <summary>
        /// Only sets IsOpened and logs. The EasyAR camera device opens and starts the physical
        /// camera; no camera frames ever come from this stub.
        /// </summary>
        public void OpenAndStart()
        {
            IsOpened = true;
            Debug.Log("[EasyAR] CameraDevice open and start: " + TypeName(cameraDeviceType));
        }

        public void Close()
        {
            IsOpened = false;
            Debug.Log("[EasyAR] CameraDevice close: " + TypeName(cameraDeviceType));
        }

        private static string TypeName(DeviceType type)
        {
            return type == DeviceType.Back ? "Back" : type == DeviceType.Front ? "Front" : "Default";
        }
    }

    public class CameraDeviceBehaviour : CameraDeviceBaseBehaviour
    {
    }

    /// <summary>
    /// Collects the frames given to RecordFrame between StartRecording and StopRecording and writes
    /// OutputFile: one ASCII header line, then the raw RGBA32 bytes of the last frame.
    /// </summary>
    public class RecorderBaseBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The error values are the codes UICameraingSerias compares by number.
        /// </summary>
        public enum Status
        {
            VideoStop = 1,
            Stop = 2,
            Finished = 3,
            Save = 16,
            Saved = 17,
            FileSucceeded = 18,
            InitError = 512 + 2,
            VideoStartError = 1024 + 1,
            VideoError = 2048,
            NotSupport = 4096,
        }

        public event Action<RecorderBaseBehaviour, Status, string> StatusUpdate;

        /// <summary>
        /// Called for each recorded frame with the recorder's frame texture, before it is kept.
        /// </summary>
        public event Action<RecorderBaseBehaviour, RenderTexture> FrameUpdate;

        public string OutputFile { get; set; }

        private readonly LaterFrames later = new LaterFrames();
        private bool recording;
        private int frames;
        private float seconds;
        private RenderTexture frame;

        public void StartRecording()
        {
            if (recording)
            {
                Debug.Log("[EasyAR] Recorder: StartRecording ignored, already recording");
                return;
            }
            if (string.IsNullOrEmpty(OutputFile))
            {
                Debug.Log("[EasyAR] Recorder: StartRecording without OutputFile");
                later.Add(1, () => Report(Status.VideoStartError, "no output file"));
                return;
            }
            recording = true;
            frames = 0;
            seconds = 0;
            Debug.Log("[EasyAR] Recorder: start recording to " + OutputFile);
        }

        public void RecordFrame(RenderTexture src)
        {
            if (!recording || src == null)
            {
                return;
            }
            if (frame == null || frame.width != src.width || frame.height != src.height)
            {
                frame = new RenderTexture(src.width, src.height, 0);
            }
            Graphics.Blit(src, frame);
            FrameUpdate?.Invoke(this, frame);
            frames++;
            seconds += Time.deltaTime;
        }

        public void StopRecording()
        {
            if (!recording)
            {
                Debug.Log("[EasyAR] Recorder: StopRecording ignored, not recording");
                return;
            }
            recording = false;
            string path = OutputFile;
            int count = frames;
            string header = VideoFileInfo.Magic + " frames=" + count + " seconds=" + seconds.ToString("0.###", CultureInfo.InvariantCulture);
            byte[] pixels = null;
            if (count > 0)
            {
                header += " width=" + frame.width + " height=" + frame.height + " format=RGBA32";
                pixels = ReadFrame();
            }
            Debug.Log("[EasyAR] Recorder: stop recording, " + count + " frame(s)");
            string error = Save(path, header, pixels); // the file is complete at stop, its statuses follow
            later.Add(1, () =>
            {
                Report(Status.VideoStop, "stopped");
                Report(Status.Stop, "stopped");
                Report(Status.Finished, "stopped");
            });
            later.Add(2, () =>
            {
                if (error != null)
                {
                    Report(Status.VideoError, error);
                    return;
                }
                Report(Status.Save, path);
                Report(Status.Saved, path);
                Report(Status.FileSucceeded, path);
            });
        }

        private byte[] ReadFrame()
        {
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = frame;
            var texture = new Texture2D(frame.width, frame.height, TextureFormat.RGBA32, false);
            texture.ReadPixels(new Rect(0, 0, frame.width, frame.height), 0, 0);
            texture.Apply();
            RenderTexture.active = previous;
            return texture.GetRawTextureData();
        }

        /// <summary>
        /// Stores just the last frame's raw pixels behind a text header, whereas the EasyAR
        /// recorder encodes the captured frames into a playable video file.
        /// </summary>
        private string Save(string path, string header, byte[] pixels)
        {
            if (pixels == null)
            {
                return "no frames recorded";
            }
            try
            {
                using (var stream = File.Create(path))
                {
                    byte[] line = Encoding.ASCII.GetBytes(header + "\n");
                    stream.Write(line, 0, line.Length);
                    stream.Write(pixels, 0, pixels.Length);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            Debug.Log("[EasyAR] Recorder: wrote " + path);
            return null;
        }

        private void Report(Status status, string msg)
        {
            Debug.Log("[EasyAR] Recorder status " + status + ": " + msg);
            StatusUpdate?.Invoke(this, status, msg);
        }

        protected void Update()
        {
            later.Run();
        }
    }

    /// <summary>
    /// Opens a file by path, reports ready on a later frame and plays by advancing its time with the
    /// frame time; it draws nothing.
    /// </summary>
    public class VideoPlayerBaseBehaviour : MonoBehaviour
    {
        public enum VideoType
        {
            TransparentSideBySide,
        }

        public StorageType Storage = StorageType.Absolute;
        public string Path;
        public VideoType Type;
        public bool EnableAutoPlay;
        public bool EnableLoop;
        public bool OpenWhenStart;

        public event EventHandler VideoReadyEvent;

        private readonly LaterFrames later = new LaterFrames();
        private float volume = 1f;
        private bool opening;
        private bool ready;
        private bool playing;
        private bool playWhenReady;
        private float time;
        private float duration;
        private int width;
        private int height;

        public float Volume
        {
            get { return volume; }
            set
            {
                volume = Mathf.Clamp01(value);
                Debug.Log("[EasyAR] VideoPlayer " + name + " volume " + volume);
            }
        }

        /// <summary>
        /// Opening only checks that the file exists and decodes nothing. Size and length come from
        /// VideoFileInfo, so an ordinary video file reports 10 s at 1280x720, where the EasyAR
        /// player reads them from the video itself.
        /// </summary>
        public void Open()
        {
            Close();
            Debug.Log("[EasyAR] VideoPlayer " + name + " open " + Storage + " " + Path);
            if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
            {
                Debug.Log("[EasyAR] VideoPlayer " + name + " cannot open " + Path);
                return;
            }
            opening = true;
            later.Add(1, () =>
            {
                opening = false;
                ready = true;
                VideoFileInfo.Read(Path, out duration, out width, out height);
                Debug.Log("[EasyAR] VideoPlayer " + name + " ready " + width + "x" + height + " " + duration + " s");
                playing = EnableAutoPlay || playWhenReady;
                VideoReadyEvent?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Play()
        {
            Debug.Log("[EasyAR] VideoPlayer " + name + " play");
            if (ready)
            {
                playing = true;
            }
            else if (opening)
            {
                playWhenReady = true;
            }
        }

        public void Pause()
        {
            Debug.Log("[EasyAR] VideoPlayer " + name + " pause");
            playing = false;
            playWhenReady = false;
        }

        public void Stop()
        {
            Debug.Log("[EasyAR] VideoPlayer " + name + " stop");
            playing = false;
            playWhenReady = false;
            time = 0;
        }

        public void Close()
        {
            later.Clear();
            opening = ready = playing = playWhenReady = false;
            time = duration = 0;
            width = height = 0;
        }

        public float Duration()
        {
            return duration;
        }

        public float CurPosition()
        {
            return time;
        }

        public int Width()
        {
            return width;
        }

        public int Height()
        {
            return height;
        }

        protected void Start()
        {
            if (OpenWhenStart && !opening && !ready)
            {
                Open();
            }
        }

        protected void Update()
        {
            later.Run();
            if (!playing)
            {
                return;
            }
            time += Time.deltaTime;
            if (time >= duration)
            {
                if (EnableLoop)
                {
                    time = duration > 0 ? time % duration : 0;
                }
                else
                {
                    time = duration;
                    playing = false;
                    Debug.Log("[EasyAR] VideoPlayer " + name + " reached the end");
                }
            }
        }
    }

    public class ObjectTargetBaseBehaviour : MonoBehaviour
    {
    }

    public class ObjectTrackerBaseBehaviour : MonoBehaviour
    {
    }

    public class QRCodeScannerBaseBehaviour : MonoBehaviour
    {
    }

    public class RealityPlaneBaseBehaviour : MonoBehaviour
    {
    }

    public class RenderCameraBaseBehaviour : MonoBehaviour
    {
    }
}

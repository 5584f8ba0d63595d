// Stand-in for the media plugins: MediaPlayerCtrl (video playback) and OldMoatGames AnimatedGifPlayer (GIF playback), no decoding.
using System;
using System.IO;
using EasyAR;
using UnityEngine;

/// <summary>
/// Loads a file:// path, reports ready on a later frame and plays by advancing
/// its position with the frame time; the video texture is a blank frame of the video's size.
/// </summary>
public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_ERROR
    {
        MEDIA_ERROR_IO,
    }

    private enum State
    {
        NotReady,
        Loading,
        Ready,
        Playing,
        Paused,
        Stopped,
        End,
        Error,
    }

    public bool m_bAutoPlay;
    public bool m_bLoop;

    public event Action OnReady;
    public event Action OnEnd;

    private readonly LaterFrames later = new LaterFrames();
    private State state = State.NotReady;
    private bool playWhenReady;
    private float position;
    private float duration;
    private Texture2D texture;

    public void Load(string path)
    {
        UnLoad();
        Debug.Log("[MediaPlayerCtrl] " + name + " load " + path);
        string file = path != null && path.StartsWith("file://") ? path.Substring("file://".Length) : path;
        if (string.IsNullOrEmpty(file) || !File.Exists(file))
        {
            state = State.Error;
            Debug.Log("[MediaPlayerCtrl] " + name + " error " + MEDIAPLAYER_ERROR.MEDIA_ERROR_IO + ": cannot read " + path);
            return;
        }
        state = State.Loading;
        later.Add(1, () =>
        {
            int width;
            int height;
            VideoFileInfo.Read(file, out duration, out width, out height);
            texture = new Texture2D(width, height);
            state = m_bAutoPlay || playWhenReady ? State.Playing : State.Ready;
            Debug.Log("[MediaPlayerCtrl] " + name + " ready " + width + "x" + height + " " + duration + " s");
            OnReady?.Invoke();
        });
    }

    public void Play()
    {
        Debug.Log("[MediaPlayerCtrl] " + name + " play");
        if (state == State.Loading)
        {
            playWhenReady = true;
        }
        else if (state == State.Ready || state == State.Paused || state == State.Stopped || state == State.End)
        {
            if (state == State.End)
            {
                position = 0;
            }
            state = State.Playing;
        }
    }

    public void Pause()
    {
        Debug.Log("[MediaPlayerCtrl] " + name + " pause");
        playWhenReady = false;
        if (state == State.Playing)
        {
            state = State.Paused;
        }
    }

    public void Stop()
    {
        Debug.Log("[MediaPlayerCtrl] " + name + " stop");
        playWhenReady = false;
        position = 0;
        if (state == State.Playing || state == State.Paused || state == State.End)
        {
            state = State.Stopped;
        }
    }

    public void UnLoad()
    {
        later.Clear();
        state = State.NotReady;
        playWhenReady = false;
        position = duration = 0;
        texture = null;
    }

    public Texture2D GetVideoTexture()
    {
        return texture;
    }

    protected void Update()
    {
        later.Run();
        if (state != State.Playing)
        {
            return;
        }
        // Playback here only advances a clock, so no frames or sound are produced, while the
        // plugin decodes the video and plays its audio.
        position += Time.deltaTime;
        if (position < duration)
        {
            return;
        }
        if (m_bLoop)
        {
            position = duration > 0 ? position % duration : 0;
            return;
        }
        position = duration;
        state = State.End;
        Debug.Log("[MediaPlayerCtrl] " + name + " end");
        OnEnd?.Invoke();
    }
}

namespace OldMoatGames
{
    public enum GifPath
    {
        PersistentDataPath,
    }

    public enum GifPlayerState
    {
        Uninitialized,
        Idle,
        Loading,
        Ready,
        Playing,
        Error,
    }

    /// <summary>
    /// Init reads the GIF file named FileName under Path on a later frame: its size comes from the
    /// header (bytes 6-9, little-endian), then OnReady, or OnLoadError if it is missing or no GIF.
    /// </summary>
    public class AnimatedGifPlayer : MonoBehaviour
    {
        public string FileName;
        public GifPath Path = GifPath.PersistentDataPath;
        public bool AutoPlay;

        public event Action OnReady;
        public event Action OnLoadError;

        private readonly LaterFrames later = new LaterFrames();

        public GifPlayerState State { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Uninitialized until its own Awake, then idle until Init.</summary>
        protected void Awake()
        {
            State = GifPlayerState.Idle;
        }

        public void Init()
        {
            // Path is ignored here and the file is always taken from persistentDataPath, while the
            // plugin reads it from the folder that Path selects.
            string file = Application.persistentDataPath + "/" + FileName;
            Debug.Log("[AnimatedGifPlayer] " + name + " init " + file);
            later.Clear();
            State = GifPlayerState.Loading;
            later.Add(1, () => Load(file));
        }

        public void Play()
        {
            Debug.Log("[AnimatedGifPlayer] " + name + " play");
            if (State == GifPlayerState.Ready)
            {
                // Playing only changes State here; no frames are decoded or drawn, unlike the
                // plugin, which animates the GIF into a texture.
                State = GifPlayerState.Playing;
            }
        }

        private void Load(string file)
        {
            byte[] head = new byte[10];
            int n = 0;
            if (File.Exists(file))
            {
                using (var stream = File.OpenRead(file))
                {
                    n = stream.Read(head, 0, head.Length);
                }
            }
            if (n < 10 || head[0] != 'G' || head[1] != 'I' || head[2] != 'F')
            {
                State = GifPlayerState.Error;
                Debug.Log("[AnimatedGifPlayer] " + name + " load error " + file);
                OnLoadError?.Invoke();
                return;
            }
            Width = head[6] | head[7] << 8;
            Height = head[8] | head[9] << 8;
            State = AutoPlay ? GifPlayerState.Playing : GifPlayerState.Ready;
            Debug.Log("[AnimatedGifPlayer] " + name + " ready " + Width + "x" + Height);
            OnReady?.Invoke();
        }

        protected void Update()
        {
            later.Run();
        }
    }
}

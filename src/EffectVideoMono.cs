/*
 * Plays a side-by-side transparent video on an EasyAR player; the file is named after the
 * GameObject or after the ConfigData it is given. Start derives the file name, and 0.2 s later
 * PlayVideo hides the player and requests the download. The DOWNLOAD_FILE_SUCC handler then points
 * the player at the saved file and opens it. OnVideoReady only raises hasReady, and Update waits
 * until the player reports a duration and a size before applying the volume and correcting the
 * depth scale, once. Listeners are added in Awake and removed in OnDestroy, which also closes the
 * player.
 */
using UnityEngine;
using com.ootii.Messages;
using UnityEngine.UI;
using EasyAR;

public class EffectVideoMono : MonoBehaviour
{
    [HideInInspector]
    public ConfigData configdata;

    public VideoPlayerBehaviour videoPlayer;

    /// <summary>
    /// Message key for the download; DOWNLOAD_FILE_SUCC reacts only when a message carries exactly
    /// this name.
    /// </summary>
    private string filename;

    /// <summary>
    /// Set by OnVideoReady and cleared by Update after the one-time volume and scale setup.
    /// </summary>
    bool hasReady = false;

    /// <summary>
    /// Depth scale of the player object before any correction; it is cached on first use so that
    /// repeated corrections do not multiply.
    /// </summary>
    float videoZScale = 0;

    void Awake()
    {
        MessageDispatcher.AddListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
        MessageDispatcher.AddListener(MessageCode.SET_VOLUME, SET_VOLUME);
    }

    void OnDestroy()
    {
        UnLoadVideo();
        MessageDispatcher.RemoveListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
        MessageDispatcher.RemoveListener(MessageCode.SET_VOLUME, SET_VOLUME);
    }

    void Start()
    {
        Init();
        LeanTween.delayedCall(0.2f, () =>
        {
            PlayVideo();
        });
    }

    void Update()
    {
        // The ready event alone is not enough: Update also waits for a non-zero duration, width
        // and height, because SetVideoZScale divides by the width.
        if (hasReady &&
            videoPlayer != null &&
            videoPlayer.Duration() > 0 &&
            videoPlayer.Width() != 0 &&
            videoPlayer.Height() != 0
            )
        {
            videoPlayer.Volume = SystemSettings.GetValue(SystemSettings.VOLUME, SystemSettings.VOLUME_DEFAULT);
            SetVideoZScale();
            hasReady = false;
        }
    }

    public void Init()
    {
        // "(Clone)" is stripped from an instantiated object's name, so an object named
        // "Fire(Clone)" yields "Fire" plus EXT_VEBIN.
        filename = gameObject.name.Replace("(Clone)", string.Empty) + ConstSettings.EXT_VEBIN;
    }

    public void SetConfigData(ConfigData _configdata)
    {
        configdata = _configdata;
        filename = configdata.uiName + ConstSettings.EXT_VEBIN;

        // The file is saved in the cache folder under the same name with EXT_VEBIN replaced by
        // EXT_MP4, while the message key keeps EXT_VEBIN.
        DownLoadManager.Instance.StartDownLoad(filename, GameMain.videoeffecturl + filename,
            ConstSettings.GetCachePath() + filename.Replace(ConstSettings.EXT_VEBIN, ConstSettings.EXT_MP4));
    }

    public void PlayVideo()
    {
        // The player stays hidden until the download handler has set its path and opened the file.
        videoPlayer.gameObject.SetActive(false);

        DownLoadManager.Instance.StartDownLoad(filename, GameMain.videoeffecturl + filename,
            ConstSettings.GetCachePath() + filename.Replace(ConstSettings.EXT_VEBIN,ConstSettings.EXT_MP4));
    }

    /// <summary>
    /// 重新播放视频
    /// </summary>
    public void RePlayOrPlayVideo()
    {
        // An active player is restarted from the beginning by calling Stop and then Play; an
        // inactive one runs the download and open sequence again.
        if (videoPlayer.gameObject.activeSelf)
        {
            videoPlayer.Stop();
            videoPlayer.Play();
        }
        else
        {
            PlayVideo();
        }

    }

    public void StopVideo()
    {
        videoPlayer.Stop();
    }

    private void DOWNLOAD_FILE_SUCC(IMessage message)
    {

        string _filename = message.Data as string;
        DownLoadMono mDownLoadMono = message.Sender as DownLoadMono;
        // Both the name match and a DownLoadMono sender are required, so messages about other
        // files or from other senders are ignored.
        if (filename.Equals(_filename) && mDownLoadMono != null)
        {
            Debug.Log("EffectVideoMono DOWNLOAD_FILE_SUCC: " + _filename);

            if (videoPlayer)
            {
                Debug.Log("EffectVideoMono DOWNLOAD_FILE_SUCC 1: " + mDownLoadMono.GetFileFullPath());
                string path = mDownLoadMono.GetFileFullPath();
                videoPlayer.Storage = StorageType.Absolute;
                videoPlayer.Path = path;
                videoPlayer.EnableAutoPlay = true;
                videoPlayer.EnableLoop = true;
                videoPlayer.Type = VideoPlayerBaseBehaviour.VideoType.TransparentSideBySide;
                // Removing the handler before adding it keeps a single subscription when the same
                // download is announced again.
                videoPlayer.VideoReadyEvent -= OnVideoReady;
                videoPlayer.VideoReadyEvent += OnVideoReady;
                videoPlayer.OpenWhenStart = true;
                videoPlayer.Open();
                videoPlayer.gameObject.SetActive(true);
                Debug.Log("EffectVideoMono DOWNLOAD_FILE_SUCC 2: ");
            }
        }
    }

    void OnVideoReady(object sender, System.EventArgs e)
    {
        Debug.Log("Load video success");
        VideoPlayerBaseBehaviour target = sender as VideoPlayerBaseBehaviour;
        if (target)
        {
            Debug.Log("Load video success 1");
            hasReady = true;
        }
    }

    public void UnLoadVideo()
    {
        if (!videoPlayer)
        {
            return;
        }

        videoPlayer.VideoReadyEvent -= OnVideoReady;
        videoPlayer.Close();
    }

    public void SetVideoZScale()
    {
        if (videoPlayer != null)
        {
            Vector3 currentScale = videoPlayer.gameObject.transform.localScale;
            float height = videoPlayer.Height();
            float width = videoPlayer.Width();
            Debug.Log("Video Height:" + height + " Width:" + width);
            if (height != 0 && width != 0)
            {
                // In side-by-side layout each frame takes half the width, so the aspect uses width
                // / 2. A 1920 x 1080 video gives 1080 / 960 = 1.125, and a cached depth of 2
                // becomes 2.25; X and Y keep their values.
                float ratio = height / (width / 2);
                if (videoZScale == 0)
                {
                    videoZScale = currentScale.z;
                }
                Vector3 newscale = new Vector3(currentScale.x, currentScale.y, videoZScale * ratio);
                videoPlayer.gameObject.transform.localScale = newscale;
                Debug.Log("Video New Scale:" + newscale.ToString());
            }

        }
    }

    public void SET_VOLUME(IMessage message)
    {
        if (videoPlayer != null)
        {
            // Re-reads the stored volume setting and ignores the message data.
            videoPlayer.Volume = SystemSettings.GetValue(SystemSettings.VOLUME, SystemSettings.VOLUME_DEFAULT);
        }
    }

    //end of class
}

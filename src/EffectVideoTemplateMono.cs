/*
 * Runs the same download, open and ready sequence as the effect video player, but the video comes
 * from the assigned DataBase entry. The entry's videourl is the file name, the message key and the
 * path under GameMain.urlResources, and the file is saved in the video cache folder. The last
 * instance to run Awake is kept in a static field, so bVolumeOpen can be called without a
 * reference. Besides volume changes, the player obeys pause and resume messages. Every frame in
 * which the duration is known, it broadcasts the play position as a fraction. dataBase must be set
 * before PlayVideo runs, 0.2 s after Start.
 */
using UnityEngine;
using com.ootii.Messages;
using UnityEngine.UI;
using EasyAR;

public class EffectVideoTemplateMono : MonoBehaviour
{
    /// <summary>
    /// Set in each Awake, so it refers to the most recently created player.
    /// </summary>
    public static EffectVideoTemplateMono instance;

    [HideInInspector]
    public DataBase dataBase;

    public VideoPlayerBehaviour videoPlayer;

    bool hasReady = false;

    float videoZScale = 0;

    /// <summary>
    /// Reports sound as on only when a live instance's volume is above 0.9; any lower volume, or no
    /// instance, returns false.
    /// </summary>
    public static bool bVolumeOpen()
    {
        if (instance != null && instance.videoPlayer != null && instance.videoPlayer.Volume > 0.9f)
        {
            return true;
        }
        return false;
    }

    void Awake()
    {
        instance = this;
        MessageDispatcher.AddListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
        MessageDispatcher.AddListener(MessageCode.SET_VOLUME, SET_VOLUME);
        MessageDispatcher.AddListener(MessageCode.VIDEO_PAUSE, VIDEO_PAUSE);
        MessageDispatcher.AddListener(MessageCode.VIDEO_RESUME, VIDEO_RESUME);
    }

    void VIDEO_RESUME(IMessage rMessage)
    {
        if (videoPlayer != null)
        {
            videoPlayer.Play();
        }
    }

    void VIDEO_PAUSE(IMessage rMessage)
    {
        if (videoPlayer != null)
        {
            videoPlayer.Pause();
        }
    }

    void OnDestroy()
    {
        UnLoadVideo();
        MessageDispatcher.RemoveListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
        MessageDispatcher.RemoveListener(MessageCode.SET_VOLUME, SET_VOLUME);
        MessageDispatcher.RemoveListener(MessageCode.VIDEO_PAUSE, VIDEO_PAUSE);
        MessageDispatcher.RemoveListener(MessageCode.VIDEO_RESUME, VIDEO_RESUME);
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
        // Same one-time setup as the effect player: wait for a duration and a size, then apply the
        // volume and the depth correction.
        if (hasReady && videoPlayer != null && videoPlayer.Duration() > 0 && videoPlayer.Width() != 0 && videoPlayer.Height() != 0
            )
        {
            videoPlayer.Volume = SystemSettings.GetValue(SystemSettings.VOLUME, SystemSettings.VOLUME_DEFAULT);
            SetVideoZScale();
            hasReady = false;
        }

        // Sent every frame once the duration is known, so 15 s into a 60 s video sends 0.25.
        if (videoPlayer != null && videoPlayer.Duration() > 0)
        {
            float ret = videoPlayer.CurPosition() / videoPlayer.Duration();
            MessageDispatcher.SendMessageData(MessageCode.VIDEO_PLAY_DURATION, ret);
        }

    }

    /// <summary>
    /// Left empty; the file name is read from dataBase when PlayVideo runs.
    /// </summary>
    public void Init()
    {

    }

    public void PlayVideo()
    {
        videoPlayer.gameObject.SetActive(false);
        // videourl is used unchanged as the message key, the relative URL and the cache file name.
        string filename = dataBase.videourl;
        string url = GameMain.urlResources + dataBase.videourl;
        DownLoadManager.Instance.StartDownLoad(filename, url, ConstSettings.GetVideoCachPath() + filename);
    }

    /// <summary>
    /// 重新播放视频
    /// </summary>
    public void RePlayOrPlayVideo()
    {
        // An active player is restarted with Stop and then Play; an inactive one downloads and
        // opens the file again.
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
        // The match is on dataBase.videourl, so every template player showing the same entry
        // reacts to one download.
        if (dataBase.videourl.Equals(_filename) && mDownLoadMono != null)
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
                // Removing before adding keeps one subscription across repeated announcements.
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
                // Half the width per frame in side-by-side layout: 1920 x 1080 gives a ratio of
                // 1.125, applied to the cached original depth.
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
            // Applies the stored volume setting; the message data is ignored.
            videoPlayer.Volume = SystemSettings.GetValue(SystemSettings.VOLUME, SystemSettings.VOLUME_DEFAULT);
        }
    }

    //end of class
}

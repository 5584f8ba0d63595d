/*
 * Shows one effect entry that has a preview video. SetConfigData has to run before Start, because
 * it sets the video file name and download target that Refresh and the download handler use.
 * PlayVideo starts the download; when a download-success message names this file, the cached file
 * is loaded into the media player with autoplay and looping. A click opens the camera screen for
 * this entry and closes the list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using com.ootii.Messages;

public class EffectGridItem1 : MonoBehaviour, IPointerClickHandler
{
    [HideInInspector]
    public ConfigData configdata;
    Image image;

    MediaPlayerCtrl mediaPlayerCtrl;
    string filenamevideo;

    DownLoadMono downloadMono;

    public GameObject bgGO;

    void Awake()
    {
        image = transform.GetComponent<Image>();
        mediaPlayerCtrl = transform.GetComponent<MediaPlayerCtrl>();
        downloadMono = transform.GetComponent<DownLoadMono>();
        MessageDispatcher.AddListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
    }

    private void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
    }

    // Use this for initialization
    void Start()
    {
        Refresh();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void Refresh()
    {
        Sprite sprite = EffectManager.Instance.LoadSpriteFromUIBundle(configdata.uiName);
        image.overrideSprite = sprite;
        image.color = Color.white;
    }

    void DOWNLOAD_FILE_SUCC(IMessage message)
    {
        string fileName = message.Data as string;
        // Every entry listens to the same message, so only the entry whose file name matches
        // reacts.
        if (filenamevideo.Equals(fileName))
        {
            bgGO.SetActive(true);

            mediaPlayerCtrl.m_bAutoPlay = true;
            mediaPlayerCtrl.m_bLoop = true;
            mediaPlayerCtrl.Load(ConstSettings.PREFIX_FILE + downloadMono.GetFileFullPath());
        }
    }

    public void PlayVideo()
    {
        downloadMono.StartDownLoad();
    }

    public void StopVideo()
    {
        bgGO.SetActive(false);
        mediaPlayerCtrl.UnLoad();
    }

    public void SetConfigData(ConfigData _configdata)
    {
        // The component is looked up here as well as in Awake, so this call does not depend on
        // Awake having run.
        downloadMono = transform.GetComponent<DownLoadMono>();
        configdata = _configdata;
        filenamevideo = configdata.uiName + ConstSettings.EXT_VBIN;
        downloadMono.SetFileName(filenamevideo, GameMain.videodemourl + filenamevideo, ConstSettings.GetCachePath() + filenamevideo);
    }

    public void BtnClick()
    {
        UICameraing.Open(configdata);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        BtnClick();
        UIShowList.Close();
    }
}

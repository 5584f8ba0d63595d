using UnityEngine;
using UnityEngine.UI;
using System;
using com.ootii.Messages;

#if UNITY_EDITOR

using UnityEditor;

#endif

#pragma warning disable 649

public class UITurnRoundItem : MonoBehaviour
{
    [HideInInspector]
    public ConfigData configdata;
    private Image image;
    private MediaPlayerCtrl mediaPlayerCtrl;
    private string filenamevideo;
    private DownLoadMono downloadMono;
    public GameObject bgGO;
    public bool isCurSelected;
    private void Awake()
    {

        image = transform.GetComponent<Image>();
        mediaPlayerCtrl = transform.GetComponent<MediaPlayerCtrl>();
        downloadMono = transform.GetComponent<DownLoadMono>();
        MessageDispatcher.AddListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
    }
    void OnDestroy()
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
        string uiname = message.Data as string;
        if (filenamevideo.Equals(uiname) && isCurSelected)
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

        downloadMono = transform.GetComponent<DownLoadMono>();
        configdata = _configdata;
        filenamevideo = configdata.uiName + ConstSettings.EXT_VBIN;
        downloadMono.SetFileName(filenamevideo, GameMain.videodemourl + filenamevideo, ConstSettings.GetCachePath() + filenamevideo);
    }


}

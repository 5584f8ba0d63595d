/*
 * A preview screen for a recorded video. It plays the video with MediaPlayerCtrl, shares it
 * through NativeShare, copies it to the system camera folder, or deletes it together with its JPG
 * image. Open writes the path in two forms and the name of the previous screen into static fields
 * before loading the prefab, because Awake reads them. If the video can't be read yet in Awake and
 * a recorder exists, the screen waits for the recorder's FileSucceeded status and retries. OnReady
 * starts playback and OnEnd stops it. BtnClickFinish unloads the player, destroys the screen and
 * reopens the previous screen chosen by name.
 */
using DG.Tweening;
using com.ootii.Messages;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class UIShare : UIBase
{
    /// <summary>
    /// The path exactly as passed to Open. It is used for the delete broadcast so that listeners
    /// compare it against the same string they supplied.
    /// </summary>
    public static string filefullpathTmp;    
    /// <summary>
    /// filefullpath has PREFIX_FILE removed and is used for file operations and sharing.
    /// filefullpathWithPrefix always starts with PREFIX_FILE and is what MediaPlayerCtrl loads.
    /// </summary>
    public static string filefullpath;
    public static string filefullpathWithPrefix;
    static string s_lastui = string.Empty;

    public MediaPlayerCtrl mediaPlayerCtrl;
    public GameObject btnPlay;
    public GameObject btnPause;
    public GameObject btnSaveToLocal;

    string imagePath;

    public GameObject PanelBottomGO; 


    /// <summary>
    /// If the input starts with PREFIX_FILE, the plain form is made with Replace, which removes
    /// every occurrence of the prefix. Otherwise the prefix is added in front to make the second
    /// form.
    /// </summary>
    public static void Open(string _filefullpath,string lastui = "UIShowListV2")
    {
        filefullpathTmp = _filefullpath;
        if (_filefullpath.StartsWith(ConstSettings.PREFIX_FILE))
        {
            filefullpathWithPrefix = _filefullpath;
            filefullpath = _filefullpath.Replace(ConstSettings.PREFIX_FILE, string.Empty);
        }
        else
        {
            filefullpath = _filefullpath;
            filefullpathWithPrefix = ConstSettings.PREFIX_FILE + _filefullpath;
        }
        s_lastui = lastui;


        GameObject go = ResourceManager.Load("UIShare");
        UIManagerForExit.PushUI(go);
    }

    // Use this for initialization
    void Awake ()
    {
        // The image path is derived by replacing EXT_MP4 with EXT_JPG everywhere in the plain
        // path.
        imagePath = filefullpath.Replace(ConstSettings.EXT_MP4, ConstSettings.EXT_JPG);
        if (mediaPlayerCtrl != null)
        {
            mediaPlayerCtrl.OnReady += OnReady;
            mediaPlayerCtrl.OnEnd += OnEnd;

            // If the file can't be read yet, this screen listens for recorder status updates and
            // loads the file once the recorder reports success.
            if (!LoadVideoFile() && EasyAR.ARBuilder.Instance.RecorderBehaviour != null)
            {
                EasyAR.ARBuilder.Instance.RecorderBehaviour.StatusUpdate += OnRecorderUpdate;
            }
        }

        InitButton();
    }
    void InitButton()
    {
        btnSaveToLocal.SetActive(true);
    }
    /// <summary>
    /// Removing a handler that was never added has no effect, so this runs whether or not Awake
    /// subscribed.
    /// </summary>
    void OnDestroy()
    {
        if (EasyAR.ARBuilder.Instance.RecorderBehaviour != null)
        {
            EasyAR.ARBuilder.Instance.RecorderBehaviour.StatusUpdate -= OnRecorderUpdate;
        }

        if(mediaPlayerCtrl != null)
        {
            mediaPlayerCtrl.OnReady -= OnReady;
            mediaPlayerCtrl.OnEnd -= OnEnd;
        }
    }

    /// <summary>
    /// Returns true only when a load was started. The play button stays showing until OnReady
    /// fires.
    /// </summary>
    bool LoadVideoFile()
    {
        if (mediaPlayerCtrl != null && Utils.FileCanRead(filefullpath))
        {
            Debug.Log("Utils.FileCanRead :" + filefullpath);
            mediaPlayerCtrl.Load(filefullpathWithPrefix);
            Debug.Log("Utils.FileCanRead mediaPlayerCtrl:" + filefullpathWithPrefix);
            ShowPlayBtn();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The handler is removed only after a successful load, so a later FileSucceeded can still
    /// retry if this one failed.
    /// </summary>
    void OnRecorderUpdate(EasyAR.RecorderBaseBehaviour recorder, EasyAR.RecorderBaseBehaviour.Status status, string msg)
    {
        if (status == EasyAR.RecorderBaseBehaviour.Status.FileSucceeded)
        {
            Debug.Log("OnRecorderUpdate: FileSucceeded" );
            if (LoadVideoFile()) { 
                if (EasyAR.ARBuilder.Instance.RecorderBehaviour != null)
                {
                    EasyAR.ARBuilder.Instance.RecorderBehaviour.StatusUpdate -= OnRecorderUpdate;
                }
            }
            Debug.Log("OnRecorderUpdate: FileSucceeded End" );
        }
      
    }

    // Use this for initialization
    void Start ()
    {
        Debug.Log("UIShare filefullpath:" + filefullpath + " imagePath:" + imagePath);
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    /// <summary>
    /// A s_lastui of "UIOpenFolder" reopens nothing. "UICameraingSerias" reopens that screen. Any
    /// other value, including the default, opens UIShowListV2.
    /// </summary>
    public void BtnClickFinish()
    {
        mediaPlayerCtrl.UnLoad();

        DestroyImmediate(this.gameObject);




        if (s_lastui.Equals("UIOpenFolder"))
        {
        }
        else if (s_lastui.Equals("UICameraingSerias"))
        {
            UICameraingSerias.Open();
        }
        else
        {
            UIShowListV2.Open();
        }
    }

    public void BtnClickShareByWechat()
    {

        Debug.Log("UIShare ShareMono filefullpath:" + filefullpath + " imagePath:" + imagePath);

        // The plain path without the prefix is shared, with the MIME type video/mp4.
        NativeShare.ShareFile(filefullpath,string.Empty, string.Empty, string.Empty,
            "video/mp4");
    }


    /// <summary>
    /// NativeShare's events are static. Subscribing in OnEnable and unsubscribing in OnDisable
    /// limits callbacks to while this screen is enabled.
    /// </summary>
    private void OnEnable()
    {
        NativeShare.OnDownloading += OnDownLoading;
        NativeShare.OnDownloadCompleted += OnDownLoadCompleted;
        NativeShare.OnShareCompleted += OnShareCompleted;
    }


    private void OnDisable()
    {
        NativeShare.OnDownloading -= OnDownLoading;
        NativeShare.OnDownloadCompleted -= OnDownLoadCompleted;
        NativeShare.OnShareCompleted -= OnShareCompleted;

    }

    void OnDownLoading(float progress) { }
    void OnDownLoadCompleted(){ }


    void OnShareCompleted(NativeShare.SharingResult result)
    {
        Debug.Log("OnShareCompleted Callback: " + result);
    }

    public void BtnClickShareBySina()
    {

    }



    public void BtnClickSaveToLocal()
    {

        // The destination is the camera folder plus the file name only, so the folder structure of
        // the source is dropped.
        var dstPath = ConstSettings.ANDROID_SYSTEM_CAMERA_PATH + Path.GetFileName(filefullpath);

        Utils.CopyFile(filefullpath, dstPath);
        UIMessageTimer.OpenUI("保存成功", 1f);
    }

    public void BtnClickPlayVideo()
    {
        mediaPlayerCtrl.Play();
        ShowPauseBtn();
    }
    public void BtnClickPauseVideo()
    {
        mediaPlayerCtrl.Pause();
        ShowPlayBtn();
    }
    /// <summary>
    /// The dialog callback gets the label of the pressed button, so only the "确定" label triggers
    /// the delete. The image and the video are removed, the original path is broadcast so the
    /// gallery drops its item, and then the screen finishes.
    /// </summary>
    public void BtnClickDelete()
    {
        UIMessage.OpenUI("确定删除当前视频?", (string t) =>
        {
            if (t.Equals("确定"))
            {
                Utils.DelFile(imagePath);
                Utils.DelFile(filefullpath);
                MessageDispatcher.SendMessageData(MessageCode.DEL_FILE_ITEM_FROM_UISHARE, filefullpathTmp);
                BtnClickFinish();
            }
        }, "删除", "确定", "取消",TextAnchor.MiddleCenter);
    }

    /// <summary>
    /// The bottom panel shows only while the video is paused or stopped. ShowPauseBtn hides it
    /// during playback.
    /// </summary>
    private void ShowPlayBtn()
    {
        btnPlay.SetActive(true);
        btnPause.SetActive(false);

        PanelBottomGO.SetActive(true);
    }
    private void ShowPauseBtn()
    {
        btnPause.SetActive(true);
        btnPlay.SetActive(false);
        PanelBottomGO.SetActive(false);
    }

    void OnReady()
    {
        BtnClickPlayVideo();
    }

    void OnEnd()
    {
        mediaPlayerCtrl.Stop();
        ShowPlayBtn();
    }

    void OnVideoFirstFrameReady()
    {
    }

    /// <summary>
    /// Returns early if the image already exists. Otherwise it blits the current video texture into
    /// a temporary RenderTexture, reads those pixels back into the same texture, encodes them to
    /// JPG and writes the file. The previously active RenderTexture is restored afterwards.
    /// </summary>
    void SaveToLocalImage()
    {
        Debug.Log("imagePath:" + imagePath);

        if (File.Exists(imagePath)) return;

        Texture2D tex = mediaPlayerCtrl.GetVideoTexture();
        if (tex != null)
        {
            // 从渲染纹理拷贝像素到 Texture2D 后调用 Apply 更新纹理
            var preRT = RenderTexture.active;
            var rt = new RenderTexture(tex.width, tex.height, 24);
            RenderTexture.active = rt;
            Graphics.Blit(tex, rt);
            tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            tex.Apply();

            byte[] data = tex.EncodeToJPG();
            if (data != null && data.Length > 0)
            {
                File.WriteAllBytes(imagePath, data);
                Debug.Log("imagePath :" + imagePath + " data save success len:" + data.Length);
            }
            else
            {
                Debug.Log("imagePath :" + imagePath + " data bit is null");
            }

            RenderTexture.active = preRT;
        }
    }

    public override void closeui()
    {
        base.closeui();
        BtnClickFinish();
    }
}

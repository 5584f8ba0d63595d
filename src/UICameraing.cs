/*
 * Runs the AR video-recording screen: it loads the configured effect, counts down, records the
 * camera view to a timestamped MP4 with a watermark stamped on each frame, and then offers to keep
 * or discard the clip. Recording moves through StartRecordDelay, StartRecord, a LeanTween
 * countdown and StopRecord. The recorder's status callback then drives the UI: a save enables the
 * OK and back buttons, and an error resets to the ready panel. The frame callback and the
 * countdown share the isRecording, bSaveFirstFrame and timePast fields. Camera switching plays a
 * snapshot flip animation that hides the live feed while the device reopens.
 */
using UnityEngine;
using System;
using EasyAR;
using UnityEngine.UI;
using DG.Tweening;
using BestHTTP;
using System.IO;
using LitJson;

public class UICameraing : MonoBehaviour
{


    public GameObject BtnStartRecordGO;
    public GameObject BtnStopRecordGO;
    [HideInInspector]
    public ConfigData configdata;
    /// <summary>
    /// Set true when recording starts and cleared by the first frame callback, so exactly one frame
    /// per recording is saved to disk.
    /// </summary>
    private bool bSaveFirstFrame = false;

    /// <summary>
    /// Handle of the recording countdown tween; nulled on completion or cancel so later cancel
    /// paths skip it.
    /// </summary>
    private LTDescr descrCameraing;
    /// <summary>
    /// Elapsed recording seconds, updated by the countdown and compared with minSeconds in
    /// StopRecord.
    /// </summary>
    private float timePast;
    /// <summary>
    /// Countdown time of the last blink toggle of the seconds hint image.
    /// </summary>
    private float lastSplashTime;
    public GameObject BtnDelayHint;
    public Text BtnDelayHintText;
    /// <summary>
    /// StopRecord refuses to stop until more than this many seconds have been recorded.
    /// </summary>
    private float minSeconds = 5;
    private float maxSeconds = 15;
    /// <summary>
    /// Set by the recorder's VideoStop status and cleared at each StartRecord.
    /// </summary>
    private bool isStop = false;

    /// <summary>
    /// Static, so the watermark texture and TransparentMat are loaded once and shared by every
    /// instance.
    /// </summary>
    private static Texture2D maskTexture;
    public static Material TransparentMat;
    // 正在录制过程标示符.
    private bool isRecording;
    /// <summary>
    /// Non-null while the camera-switch animation runs; showSwitchCameraAnimator ignores taps until
    /// it is cleared.
    /// </summary>
    private LTDescr descrCamera;

    /// <summary>
    /// Start reads configdata to pick the effect bundle, so this assignment must happen before
    /// Start runs; Awake does not use it.
    /// </summary>
    public static void Open(ConfigData _configdata)
    {
        GameObject obj = ResourceManager.Load("UICameraing");
        UICameraing instance = obj.GetComponent<UICameraing>();
        instance.configdata = _configdata;
    }
#region LifeCircle

    void Awake()
    {
        // Requires an EasyARBehaviour in the scene; the recorder subscriptions below depend on
        // EasyAR being initialized first.
        var easyar = FindObjectOfType<EasyARBehaviour>();
        easyar.Initialize();
        if (ARBuilder.Instance.RecorderBehaviour)
        {
            ARBuilder.Instance.RecorderBehaviour.StatusUpdate += OnRecorderUpdate;
            ARBuilder.Instance.RecorderBehaviour.FrameUpdate += OnFrameUpdate;
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            // On Android the save directory is created up front so the recorder and snapshot saves
            // have somewhere to write.
            var dir = new DirectoryInfo(ConstSettings.ANDROID_SAVEING_PATH);
            if (!dir.Exists)
            {
                Directory.CreateDirectory(ConstSettings.ANDROID_SAVEING_PATH);
            }
        }
        com.ootii.Messages.MessageDispatcher.AddListener(MessageCode.NEW_MOVIE_FINISHED, NEW_MOVIE_FINISHED);
    }

    void OnDestroy()
    {
        // Mirrors the Awake subscriptions so the recorder does not call back into a destroyed
        // component.
        if (ARBuilder.Instance.RecorderBehaviour)
        {
            ARBuilder.Instance.RecorderBehaviour.StatusUpdate -= OnRecorderUpdate;
            ARBuilder.Instance.RecorderBehaviour.FrameUpdate -= OnFrameUpdate;
        }
        com.ootii.Messages.MessageDispatcher.RemoveListener(MessageCode.NEW_MOVIE_FINISHED, NEW_MOVIE_FINISHED);
    }

#endregion

    void Start()
    {
        BtnDelayHint.SetActive(false);
        ShowPanelReadyCamera();
        // Loads the effect from configdata, replacing any effect already shown.
        StartShowEffect();
        // 获取水印等资源.
        GetWaterMask();
    }

    void Update()
    {

    }

    /// <summary>
    /// Shows a three-second countdown before recording. The hint shows the ceiling of the remaining
    /// time: at t=0.4 it shows 3, at t=2.1 it shows 1. OK and back stay hidden until the recorder
    /// reports a save.
    /// </summary>
    public void StartRecordDelay()
    {
        float delayTime = 3;
        BtnDelayHint.SetActive(true);
        BtnDelayHintText.text = string.Empty + delayTime;

        LeanTween.value(0, delayTime, delayTime).setOnComplete(() =>
        {
            BtnDelayHint.SetActive(false);
            StartRecord();
        }).setOnUpdate((float t, object o) =>
        {
            var currValue = delayTime - t;
            BtnDelayHintText.text = Mathf.CeilToInt(currValue).ToString();
        });

        ShowPanelCameraingView();
        ShowCameraingViewOKDisable();
        ShowCameraingViewBackDisable();
    }

    public void StartRecord()
    {
        isStop = false;
        // inputfile 的文件后缀名与录制视频的格式相配.
        // hardcoded .mp4.
        var path = ConstSettings.GetPathRoot();
        // The file name comes from the current time to the second, so two recordings started in
        // the same second would share a path.
        ARBuilder.Instance.RecorderBehaviour.OutputFile = path + ConstSettings.PREFIX_VIDEO_FILE + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ConstSettings.EXT_MP4;
        ARBuilder.Instance.RecorderBehaviour.StartRecording();
        bSaveFirstFrame = true;
        // Tween runs from 0 to RECORD_TOTAL_TIME over the same number of seconds, so t equals the
        // elapsed seconds.
        descrCameraing = LeanTween.value(0, ConstSettings.RECORD_TOTAL_TIME, ConstSettings.RECORD_TOTAL_TIME).setOnStart(() =>
             {
                secondHintGO.SetActive(true);
                secondHintText.text = "0.00";
                timePast = 0;
                lastSplashTime = 0;
            }).setOnUpdate((float t, object o) =>
            {
                timePast = t;
                var currValue = ConstSettings.RECORD_TOTAL_TIME - t;
                secondHintText.text = string.Format("{0:f2}", currValue);
                sliderProgress.value = t / ConstSettings.RECORD_TOTAL_TIME;
                // Toggles the hint image about once a second. With lastSplashTime 0, t=1.02 gives
                // 1-0 > 0.9, so it toggles and stores 1.02. At t=2.0, 2-1.02=0.98 toggles again.
                if (Mathf.FloorToInt(t) - lastSplashTime > 0.9)
                {
                    lastSplashTime = t;
                    secondHintImageGO.SetActive(!secondHintImageGO.activeSelf);
                }
            }).setOnComplete(() =>
            {
                // When the full time runs out, recording stops through the same path as the stop
                // button.
                StopRecord();
                descrCameraing = null;
                lastSplashTime = 0;
                timePast = 0;
            });
        // Enables the watermark blit and the first-frame save in OnFrameUpdate.
        isRecording = true;

        com.ootii.Messages.MessageDispatcher.SendMessage(MessageCode.START_RECORD);

        TalkingDataPlugin.TrackEventWithLabel(TalkingDataMsg.SHARE, configdata.uiName + TalkingDataMsg.EFFECT_START);

    }

    public void StopRecord()
    {
        // Shows a "too short" message and keeps recording when 5 seconds or less have passed, or
        // once the recorder has already reported VideoStop.
        if (timePast <= minSeconds || isStop)
        {
            UIMessageTimer.OpenUI("拍摄时间太短", 2.0f);
            return;
        }

        ARBuilder.Instance.RecorderBehaviour.StopRecording();
        // 更改界面显示.
        sliderProgress.value = 0;
        secondHintGO.SetActive(false);
        if (descrCameraing != null)
        {
            LeanTween.cancel(descrCameraing.id);
            descrCameraing = null;
        }
        // Broadcasting this also reaches this component's own listener, which lights the folder
        // red dot.
        com.ootii.Messages.MessageDispatcher.SendMessage(MessageCode.NEW_MOVIE_FINISHED);
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Debug.Log("Recorded at " + ARBuilder.Instance.RecorderBehaviour.OutputFile);
        }
        else
        {
            UIMessageTimer.OpenUI("Recording is available only on Android & iOS. Win32 & Mac will be supported in later EasyAR versions.", 1f);
        }

        TalkingDataPlugin.TrackEventWithLabel(TalkingDataMsg.SHARE, configdata.uiName + TalkingDataMsg.EFFECT_STOP);
        // The loading view stays up until OnRecorderUpdate sends LOADING_FINISH on a save or an
        // error.
        UILoading.Open("正在保存...");
    }

    // 视频输出过程处理
    private void OnRecorderUpdate(RecorderBaseBehaviour recorder, RecorderBaseBehaviour.Status status, string msg)
    {
        Debug.Log("Recorder Status: " + status + " msg: " + msg);
        // VideoStop turns off the per-frame watermark and blocks further StopRecord calls until
        // the next StartRecord.
        if (status == RecorderBaseBehaviour.Status.VideoStop)
        {
            isStop = true;
            this.isRecording = false;
        }
        else if (status == RecorderBaseBehaviour.Status.Save)
        {
            // A completed save closes the loading view and enables the OK and back buttons for the
            // new clip.
            com.ootii.Messages.MessageDispatcher.SendMessage(MessageCode.LOADING_FINISH);
            UIMessageTimer.OpenUI("保存成功." , 1f);
            ShowCameraingViewOK();
            ShowCameraingViewBack();

        }
        else if ((status == RecorderBaseBehaviour.Status.InitError ||
                 status == RecorderBaseBehaviour.Status.NotSupport ||
                 status == RecorderBaseBehaviour.Status.VideoStartError ||
                 status == RecorderBaseBehaviour.Status.VideoError))
        {
            // Any error stops the recording countdown, closes the loading view, returns to the
            // ready panel and hides both result buttons.
            if (descrCameraing != null)
            {
                LeanTween.cancel(descrCameraing.id);
                descrCameraing = null;
            }
            com.ootii.Messages.MessageDispatcher.SendMessage(MessageCode.LOADING_FINISH);
            ShowPanelReadyCamera();
            ShowCameraingViewOKDisable();
            ShowCameraingViewBackDisable();
            UIMessage.OpenUI("ERROR code:" + status + " MSG:" + msg, null, "提示", "OK", "CANCEL", TextAnchor.MiddleCenter);
        }
    }

    /// <summary>
    /// Lazily builds the watermark material and texture together on the first call and returns the
    /// cached texture afterwards.
    /// </summary>
    public static Texture2D GetWaterMask()
    {
        if (maskTexture == null)
        {
            // 用于合成水印的Shader.
            Shader shader = Shader.Find("Unlit/Transparent");
            TransparentMat = new Material(shader);

            // 读取水印资源.
            maskTexture = Resources.Load("watermask") as Texture2D;
            
        }
        return maskTexture;
    }

    // 在每帧回调中为视频添加一个水印.
    private void OnFrameUpdate(RecorderBaseBehaviour recorder, RenderTexture dest)
    {
        // Frames are stamped only between StartRecord and the recorder's VideoStop status.
        if (isRecording)
        {
            if (maskTexture != null)
            {
                // The active render target is saved and restored around the blit so other
                // rendering is not redirected into dest.
                RenderTexture temp = RenderTexture.active;
                RenderTexture.active = dest;
                Graphics.Blit(GetWaterMask(), dest, TransparentMat);
                RenderTexture.active = temp;
            }

            if (bSaveFirstFrame)
            {
                bSaveFirstFrame = false;
                // The delayed call keeps the dest reference and writes its contents one second
                // later, keyed by the current output file path.
                LeanTween.delayedCall(1, () =>
                   {
                       Utils.SaveFileToLocal(ARBuilder.Instance.RecorderBehaviour.OutputFile, dest);
                   });
            }
        }
    }
    #region ShowPanel
    public GameObject panelReadyCameraGO;
    public GameObject panelCameraingGO;
    public GameObject btnBackClickGO;
    public GameObject btnBackClickNOGO;
    public GameObject btnOKClickGO;
    public GameObject btnOKClickNOGO;

    public Slider sliderProgress;
    public GameObject secondHintGO;
    public GameObject secondHintImageGO;
    public Text secondHintText;

    void ShowPanelReadyCamera()
    {
        // Both panels are hidden first, so only the requested one ends up visible.
        HideAllPanel();
        panelReadyCameraGO.SetActive(true);
    }

    void ShowPanelCameraingView()
    {
        HideAllPanel();
        panelCameraingGO.SetActive(true);

        secondHintGO.SetActive(false);
    }

    void HideAllPanel()
    {
        panelCameraingGO.SetActive(false);
        panelReadyCameraGO.SetActive(false);
    }

    /// <summary>
    /// Removes the current effect before destroying this UI, then returns to the list screen.
    /// </summary>
    public void ClickBackBtn()
    {
        EffectManager.Instance.DestroyCurrentEffect();
        DestroyImmediate(gameObject);
        UIShowListV2.Open();
    }
    #endregion
    #region SwitchCamera
    public GameObject imageRedDotGO;
    public UnityEngine.UI.Image imageScreenCapture;
    public UnityEngine.UI.Image imageScreenCapturePanel;
    private LTDescr descrSwitchCamera;

    public void ClickSwitchBtn()
    {
        showSwitchCameraAnimator();
    }

    /// <summary>
    /// Toggles camera slot 0 between front and back, with Default treated as back. The device is
    /// closed before its type changes and then reopened, and other device types are left as they
    /// are.
    /// </summary>
    private void SwitchCamra()
    {
        var cameraDeviceBehaviour = ARBuilder.Instance.CameraDeviceBehaviours[0];
        if (cameraDeviceBehaviour != null)
        {
            if (cameraDeviceBehaviour.CameraDeviceType == CameraDeviceBaseBehaviour.DeviceType.Default ||
                cameraDeviceBehaviour.CameraDeviceType == CameraDeviceBaseBehaviour.DeviceType.Back)
            {
                ARBuilder.Instance.CameraDeviceBehaviours[0].Close();
                ARBuilder.Instance.CameraDeviceBehaviours[0].CameraDeviceType = CameraDeviceBaseBehaviour.DeviceType.Front;
                ARBuilder.Instance.CameraDeviceBehaviours[0].OpenAndStart();
            }
            else if (cameraDeviceBehaviour.CameraDeviceType == CameraDeviceBaseBehaviour.DeviceType.Front)
            {
                ARBuilder.Instance.CameraDeviceBehaviours[0].Close();
                ARBuilder.Instance.CameraDeviceBehaviours[0].CameraDeviceType = CameraDeviceBaseBehaviour.DeviceType.Back;
                ARBuilder.Instance.CameraDeviceBehaviours[0].OpenAndStart();
            }
        }
    }

    #endregion
    /// <summary>
    /// Index 0 means no effect and only clears the current one. Other indices must be valid in the
    /// effect list, and the effect is loaded under the PlaneForClick object.
    /// </summary>
    public void SelectedIndex(int index)
    {
        if (index == 0)
        {
            EffectManager.Instance.DestroyCurrentEffect();
            return;
        }
        var arrEffects = EffectManager.Instance.GetEffectList();
        var path = arrEffects[index].path;

        EffectManager.Instance.LoadEffectGameObject(path, GameObject.Find("PlaneForClick"));
    }
    public void StartShowEffect()
    {
        EffectManager.Instance.DestroyCurrentEffect();
        var bundleName = configdata.assetbundleName;
        var prefabName = configdata.prefabName;
        EffectManager.Instance.LoadFormAssetBundleAsyn(bundleName, prefabName, GameObject.Find("PlaneForClick"));
    }

    #region 录制视频操作
    public void BtnClickBackCameraingView()
    {
        UIMessage.OpenUI("确定放弃这段视频?", (result) =>
        {
            // Only the result string 删除, the same text passed as a button label, deletes the file
            // and returns to the ready panel.
            if (result.Equals("删除"))
            {
                Utils.DeleteVideoFileFromLocal(ARBuilder.Instance.RecorderBehaviour.OutputFile);
                ShowPanelReadyCamera();
            }
        }, "提示", "取消", "删除", TextAnchor.MiddleCenter);
    }
    
    /// <summary>
    /// This UI is destroyed before the share screen opens, and the share screen receives the clip
    /// path and the screen name to return to.
    /// </summary>
    public void BtnClickOKCameraingView()
    {
        DestroyImmediate(gameObject);
        EffectManager.Instance.DestroyCurrentEffect();
        UIShare.Open(ARBuilder.Instance.RecorderBehaviour.OutputFile, "UIShowListV2");
    }

    /// <summary>
    /// Each result button has a pair of objects; the helpers below show one, show the other, or
    /// hide both.
    /// </summary>
    private void ShowCameraingViewBack()
    {
        btnBackClickGO.SetActive(true);
        btnBackClickNOGO.SetActive(false);
    }

    private void ShowCameraingViewBackNO()
    {
        btnBackClickGO.SetActive(false);
        btnBackClickNOGO.SetActive(true);
    }

    private void ShowCameraingViewBackDisable()
    {
        btnBackClickGO.SetActive(false);
        btnBackClickNOGO.SetActive(false);
    }

    private void ShowCameraingViewOK()
    {
        btnOKClickGO.SetActive(true);
        btnOKClickNOGO.SetActive(false);
    }

    private void ShowCameraingViewOKNO()
    {
        btnOKClickGO.SetActive(false);
        btnOKClickNOGO.SetActive(true);
    }

    private void ShowCameraingViewOKDisable()
    {
        btnOKClickGO.SetActive(false);
        btnOKClickNOGO.SetActive(false);
    }
    #endregion

    public void BtnClickOpenFolder()
    {
        // Clears the new-clip red dot that NEW_MOVIE_FINISHED sets.
        imageRedDotGO.SetActive(false);
        UIOpenFolder.Open();
    }


    void NEW_MOVIE_FINISHED(com.ootii.Messages.IMessage message)
    {
        imageRedDotGO.SetActive(true);
    }

    /// <summary>
    /// Freezes the screen as a snapshot image and hides the render camera. The snapshot flips 540
    /// degrees over one second while the camera switches at 0.5 seconds, out of sight. Half a
    /// second after the flip, the live view returns and the snapshot is freed, so taps are ignored
    /// for about 1.5 seconds.
    /// </summary>
    void showSwitchCameraAnimator()
    {
        if (descrCamera != null)
        {
            return;
        }
        var cameraGO = GameObject.Find("EasyAR_Startup/ARCamera/RenderCamera");
        var camera = cameraGO.GetComponent<Camera>();
        Texture2D texture = CaptureCamera(camera, new Rect(0, 0, Screen.width, Screen.height));
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        imageScreenCapture.sprite = sprite;
        imageScreenCapture.overrideSprite = sprite;
        imageScreenCapture.color = Color.white;
        imageScreenCapture.gameObject.SetActive(true);
        imageScreenCapturePanel.gameObject.SetActive(true);
        cameraGO.SetActive(false);


        LeanTween.delayedCall(0.5f, () => { SwitchCamra(); });
        // descrCamera is replaced by the second delayed call on completion, so the reentry guard
        // stays set until cleanup finishes.
        descrCamera = LeanTween.rotateY(imageScreenCapture.gameObject, 540, 1f).setOnComplete(() =>
            {
                descrCamera = LeanTween.delayedCall(0.5f, () =>
                   {
                       imageScreenCapture.gameObject.transform.localRotation = Quaternion.identity;
                       cameraGO.SetActive(true);
                       imageScreenCapturePanel.gameObject.SetActive(false);
                       // The sprite and texture are created per switch, so both are destroyed here
                       // to free them.
                       Destroy(sprite);
                       Destroy(texture);
                       descrCamera = null;
                   });
                imageScreenCapture.gameObject.SetActive(false);
            });
    }
    /// <summary>
    /// Renders the camera once into a temporary render texture and copies it into a new RGB24
    /// texture. The camera target and active render texture are restored afterwards, and the caller
    /// owns the returned texture.
    /// </summary>
    Texture2D CaptureCamera(Camera camera, Rect rect)
    {
        // 创建一个RenderTexture对象
        RenderTexture rt = new RenderTexture((int)rect.width, (int)rect.height, 0);
        // 临时设置相关相机的targetTexture为rt, 并手动渲染相关相机
        camera.targetTexture = rt;
        camera.Render();
        RenderTexture previous = RenderTexture.active;
        //激活这个rt, 并从中中读取像素。
        RenderTexture.active = rt;
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(rect, 0, 0);// 注：这个时候，它是从RenderTexture.active中读取像素
        screenShot.Apply();

        // 重置相关参数，以使用camera继续在屏幕上显示
        camera.targetTexture = null;
        RenderTexture.active = previous;
        Destroy(rt);
        return screenShot;
    }
    #region Show OR Hide Message
    public GameObject hintOperateGO;
    public UnityEngine.UI.Text hintTextParent;
    public UnityEngine.UI.Text hintText;
    /// <summary>
    /// A null or empty message hides the hint; otherwise both text fields receive the same message.
    /// </summary>
    private void ShowHintMessage(string msg)
    {
        if (string.IsNullOrEmpty(msg))
        {
            hintOperateGO.SetActive(false);
        }
        else
        {
            hintText.text = msg;
            hintTextParent.text = msg;
            hintOperateGO.SetActive(true);
        }
    }
    #endregion
    public void BtnClickRefreshPosition()
    {
        // Broadcasts PLANE_RESET to whatever listens for it.
        com.ootii.Messages.MessageDispatcher.SendMessage(MessageCode.PLANE_RESET);
    }
}

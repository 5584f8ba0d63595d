using System;
using UnityEngine;
using DG.Tweening;
using EasyAR;
using System.IO;
using UnityEngine.UI;
using com.ootii.Messages;
using UnityEngine.Events;

#if UNITY_EDITOR
using UnityEditor;
#endif

//录制视频
public class UICameraingSerias : UIBase
{
    public static void Open(DataBase database = null, float delayshow = 0.5f)
    {
        if (curUICameraing != null)
        {
            curUICameraing.database = database ?? curUICameraing.database;
            curUICameraing.gameObject.SetActive(false);
            LeanTween.delayedCall(delayshow,()=>{
                curUICameraing.gameObject.SetActive(true);
            });
            UIManagerForExit.PushUI(curUICameraing.gameObject);
        }
        else
        {
            GameObject o = ResourceManager.Load("UICameraingSerias");
            curUICameraing = o.GetComponent<UICameraingSerias>();
            curUICameraing.database = database;
            curUICameraing.gameObject.SetActive(false);
            LeanTween.delayedCall(delayshow, () => {
                curUICameraing.gameObject.SetActive(true);
            });
            UIManagerForExit.PushUI(curUICameraing.gameObject);
        }

        MessageDispatcher.SendMessage(MessageCode.VIDEO_RESUME, 0f);
    }

    public static void Close()
    {
        UIManagerForExit.PopUI(curUICameraing.gameObject);
        GameObject.DestroyImmediate(curUICameraing.gameObject);
    }

    public static void Hide()
    {
        UIManagerForExit.PopUI(curUICameraing.gameObject);
        MessageDispatcher.SendMessage(MessageCode.VIDEO_PAUSE, 0f);
        curUICameraing.gameObject.SetActive(false);
    }
    static UICameraingSerias curUICameraing = null;

    [HideInInspector]
    public DataBase database;

    private void Awake()
    {
        EasyARBehaviour easyar = FindObjectOfType<EasyARBehaviour>();
        easyar.Initialize();

        if (ARBuilder.Instance.RecorderBehaviour)
        {
            ARBuilder.Instance.RecorderBehaviour.StatusUpdate += OnRecorderUpdate;
            ARBuilder.Instance.RecorderBehaviour.FrameUpdate += OnFrameUpdate;
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            DirectoryInfo dir = new DirectoryInfo(ConstSettings.ANDROID_SAVEING_PATH);
            if (!dir.Exists)
            {
                Directory.CreateDirectory(ConstSettings.ANDROID_SAVEING_PATH);
            }
        }

        MessageDispatcher.AddListener(MessageCode.VIDEO_PLAY_DURATION, VIDEO_PLAY_DURATION);
    }

    private void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.VIDEO_PLAY_DURATION, VIDEO_PLAY_DURATION);
        if (ARBuilder.Instance.RecorderBehaviour)
        {
            ARBuilder.Instance.RecorderBehaviour.StatusUpdate -= OnRecorderUpdate;
            ARBuilder.Instance.RecorderBehaviour.FrameUpdate -= OnFrameUpdate;
        }
    }

    private void VIDEO_PLAY_DURATION(IMessage message)
    {
        float t = (float)message.Data;
        sliderProgress.value = t;
    }

    void Start()
    {
        GetWaterMask();
        ClickSwitchToRecorderMode();
        if (EffectVideoTemplateMono.bVolumeOpen())
        {
            BtnClickVolumeOpen();
        }
        else
        {
            BtnClickVolumeClose();
        }
        ClickPlayVideo();
    }

    bool bModeRecorder = true;
    private float minSeconds = 5f;
    private float maxSeconds = 15f;


    public Slider sliderProgress;
    public Image imageScreenCapture;
    public Image imageScreenCapturePanel;

    void ClickSwitchToRecorderMode()
    {
        bModeRecorder = true;
        BtnBackGO.SetActive(true);
        EnableBtn(BtnBackGO);
        BtnStopRecordGO.SetActive(false);
        BtnStartRecordGO.SetActive(true);
        EnableBtn(BtnStartRecordGO);
        BtnMyPhotoGO.SetActive(true);
        EnableBtn(BtnMyPhotoGO);
        BtnMarketGO.SetActive(true);
        EnableBtn(BtnMarketGO);
        BtnTakePhotoGO.SetActive(false);
        BtnSwitchRecorderGO.SetActive(false);
        BtnSwitchTakePhotoGO.SetActive(true);
        EnableBtn(BtnSwitchTakePhotoGO);
        BtnSwitchCameraBackFront.SetActive(true);
        EnableBtn(BtnSwitchCameraBackFront);
        ImageCircleRecorder.fillAmount = 0;
    }

    void ClickSwitchToTakePhotoMode()
    {
        bModeRecorder = false;
        BtnBackGO.SetActive(true);
        EnableBtn(BtnBackGO);
        BtnStopRecordGO.SetActive(false);
        BtnStartRecordGO.SetActive(false);
        BtnMyPhotoGO.SetActive(true);
        EnableBtn(BtnMyPhotoGO);
        BtnMarketGO.SetActive(true);
        EnableBtn(BtnMarketGO);
        BtnTakePhotoGO.SetActive(true);
        EnableBtn(BtnTakePhotoGO);
        BtnSwitchRecorderGO.SetActive(true);
        EnableBtn(BtnSwitchRecorderGO);
        BtnSwitchTakePhotoGO.SetActive(false);
        BtnSwitchCameraBackFront.SetActive(true);
        EnableBtn(BtnSwitchCameraBackFront);
        ImageCircleRecorder.fillAmount = 0;
    }

    private void ShowRecorderingView()
    {
        BtnStartRecordGO.SetActive(false);
        BtnStopRecordGO.SetActive(true);
        BtnTakePhotoGO.SetActive(false);
        BtnSwitchRecorderGO.SetActive(false);
        DisableBtn(BtnSwitchTakePhotoGO);
        DisableBtn(BtnMyPhotoGO);
        DisableBtn(BtnMarketGO);
        BtnBackGO.SetActive(false);
        DisableBtn(BtnBackGO);
        DisableBtn(BtnSwitchCameraBackFront);
    }

    void DisableBtn(GameObject o)
    {
        o.SetActive(true);
        Button b = o.GetComponentInChildren<Button>();
        if (b!=null)
        {
            b.interactable = false;
        }
    }

    void EnableBtn(GameObject o)
    {
        o.SetActive(true);
        Button b = o.GetComponentInChildren<Button>();
        if (b != null)
        {
            b.interactable = true;
        }
    }

    void Update()
    {
    }

    bool bSaveFirstFrame = false;
    private LTDescr descrCameraing;
    private float timePast;
    private float lastSplashTime;
    private bool isStop;

    public void StartRecord()
    {
        isStop = false;
        string path = ConstSettings.GetPathRoot();
        ARBuilder.Instance.RecorderBehaviour.OutputFile = path + ConstSettings.PREFIX_VIDEO_FILE+DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ConstSettings.EXT_MP4;
        ARBuilder.Instance.RecorderBehaviour.StartRecording();
        bSaveFirstFrame = true;
        descrCameraing = LeanTween.value(0, ConstSettings.RECORD_TOTAL_TIME, ConstSettings.RECORD_TOTAL_TIME)
            .setOnStart(() => {
                timePast = 0;
                lastSplashTime = 0;
                ImageCircleRecorder.fillAmount = 0f;
                ShowRecorderingView();
            }).setOnUpdate((float t, object o) => {
                timePast = t;
                float fillAmount = t / ConstSettings.RECORD_TOTAL_TIME;
                if (Mathf.FloorToInt(t) - lastSplashTime > 0.9)
                {
                    lastSplashTime = t;
                }

                ImageCircleRecorder.fillAmount = fillAmount;
            }).setOnComplete(() => {
                StopRecord();
                ImageCircleRecorder.fillAmount = 0;
                descrCameraing = null;
                lastSplashTime = 0;
                timePast = 0;
            });
        isRecording = true;
        MessageDispatcher.SendMessage(MessageCode.START_RECORD, 0f);

        TalkingDataPlugin.TrackEventWithLabel(TalkingDataMsg.SHARE, database.uiName + TalkingDataMsg.EFFECT_START);
    }

    public void StopRecord()
    {

        if (timePast <= minSeconds || isStop)
        {
            return;
        }

        ARBuilder.Instance.RecorderBehaviour.StopRecording();
        if (descrCameraing != null)
        {
            LeanTween.cancel(descrCameraing.id);
            descrCameraing = null;
        }

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Debug.Log("Recorded at " + ARBuilder.Instance.RecorderBehaviour.OutputFile);
        }
        else
        {
            UIMessageTimer.OpenUI("Recording is available only on Android & iOS. Win32 & Mac will be supported in later EasyAR versions.", 1);
        }
        TalkingDataPlugin.TrackEventWithLabel(TalkingDataMsg.SHARE, database.uiName + TalkingDataMsg.EFFECT_STOP);
        UILoading.Open("正在保存...");
    }

    void OnRecorderUpdate(RecorderBaseBehaviour recorder, RecorderBaseBehaviour.Status status, string msg)
    {
        Debug.Log("Recorder Status: " + status + " msg: " + msg);
        if (status == RecorderBaseBehaviour.Status.Stop)
        {
            isStop = true;
            isRecording = false;
        }else if (status == RecorderBaseBehaviour.Status.Saved)
        {
            UIMessageTimer.OpenUI("保存成功.", 1f);
            Utils.SaveTexture2DToFile(ARBuilder.Instance.RecorderBehaviour.OutputFile, firstFrameTexture);
            ClickSwitchToRecorderMode();
            UIShare.Open(ARBuilder.Instance.RecorderBehaviour.OutputFile, this.GetType().Name);
            Hide();
            LeanTween.delayedCall(1f, () => {
                MessageDispatcher.SendMessage(MessageCode.LOADING_FINISH, 0f);
            });
        }else if (status == RecorderBaseBehaviour.Status.InitError || status == RecorderBaseBehaviour.Status.VideoStartError || status == RecorderBaseBehaviour.Status.NotSupport || status == RecorderBaseBehaviour.Status.VideoError ){
            UIMessage.OpenUI("保存失败 code:"+ status+" MSG:"+msg);
            MessageDispatcher.SendMessage(MessageCode.LOADING_FINISH, 0f);
        }
    }
    Texture2D firstFrameTexture;
    static Texture2D maskTexture = null;
    static public Material TransparentMat = null;
    public static Texture2D GetWaterMask()
    {
        if (maskTexture == null) {
            Shader shader = Shader.Find("Unlit/Transparent");
            TransparentMat = new Material(shader);
            maskTexture = Resources.Load("watermask") as Texture2D;
        }
        return maskTexture;
    }
    bool isRecording = false;
    private void OnFrameUpdate(RecorderBaseBehaviour recorder, RenderTexture dest)
    {

        if (isRecording)
        {
            if (maskTexture!=null)
            {
                RenderTexture old = RenderTexture.active;
                RenderTexture.active = dest;
                Graphics.Blit(GetWaterMask(), dest, TransparentMat);
                RenderTexture.active = old;
            }

            if(bSaveFirstFrame)
            {
                bSaveFirstFrame = false;
                LeanTween.delayedCall(1f, () => {
                    firstFrameTexture = Utils.RenderTextureToTexture2D(dest);
                });
            }
        }
    }

    LTDescr descrCamera = null;

    public void ClickBackBtn()
    {
        Close();
        UIShowListSerias.Open();
    }

    public void ClickSwitchBtn()
    {
        showSwitchCameraAnimator();
    }

    public void ClickTakePhoto()
    {
        GameObject go = GameObject.Find("EasyAR_Startup/ARCamera/RenderCamera");

        Camera camera = go.GetComponent<Camera>();
        Texture2D texture = CaptureCamera(camera, new Rect(0, 0, Screen.width, Screen.height));
        byte[] bytes = texture.EncodeToPNG();
        string path = ConstSettings.GetPathRoot() + ConstSettings.PREFIX_PHOTO_TX + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ConstSettings.EXT_PNG;
        File.WriteAllBytes(path, bytes);
        Destroy(Utils.ScaleTextureSquare(texture, ConstSettings.MIPMAP_SIZE, path.Replace(ConstSettings.EXT_PNG, ConstSettings.EXT_JPG)));
        Destroy(texture);
        Hide();
        UIShareImage.Open(path, this.GetType().Name);
    }

    public void ClickSwitchTakePhotoMode()
    {
        ClickSwitchToTakePhotoMode();
    }

    public void ClickSwitchRecorderMode()
    {
        ClickSwitchToRecorderMode();
    }

    void SwitchCamra()
    {
        if (ARBuilder.Instance.CameraDeviceBehaviours[0] != null)
        {
            if (ARBuilder.Instance.CameraDeviceBehaviours[0].CameraDeviceType == CameraDeviceBaseBehaviour.DeviceType.Default
                || ARBuilder.Instance.CameraDeviceBehaviours[0].CameraDeviceType == CameraDeviceBaseBehaviour.DeviceType.Back)
            {
                ARBuilder.Instance.CameraDeviceBehaviours[0].Close();
                ARBuilder.Instance.CameraDeviceBehaviours[0].CameraDeviceType = CameraDeviceBaseBehaviour.DeviceType.Front;
                ARBuilder.Instance.CameraDeviceBehaviours[0].OpenAndStart();
            }
            else if (ARBuilder.Instance.CameraDeviceBehaviours[0].CameraDeviceType == CameraDeviceBaseBehaviour.DeviceType.Front)
            {
                ARBuilder.Instance.CameraDeviceBehaviours[0].Close();
                ARBuilder.Instance.CameraDeviceBehaviours[0].CameraDeviceType = CameraDeviceBaseBehaviour.DeviceType.Back;
                ARBuilder.Instance.CameraDeviceBehaviours[0].OpenAndStart();
            }
        }
    }

    public void StartShowEffect()
    {
        EffectManager.Instance.DestroyCurrentEffect();
        string assetbundle = database.assetbundleName;
        string prefabname = database.prefabName;
        EffectManager.Instance.LoadFormAssetBundleAsyn(assetbundle, prefabname, GameObject.Find("PlaneForClick"), database);
    }

    public void BtnClickBackCameraingView()
    {
        UIMessage.OpenUI("确定放弃这段视频?", (string result) => {
            if (result.Equals("删除"))
            {
                Utils.DeleteVideoFileFromLocal(ARBuilder.Instance.RecorderBehaviour.OutputFile);
            }
        }, "提示", "取消", "删除");
    }

    private void showSwitchCameraAnimator()
    {
        if (descrCamera != null)
        {
            return;
        }
        GameObject cameraGO = GameObject.Find("EasyAR_Startup/ARCamera/RenderCamera");
        Camera camera = cameraGO.GetComponent<Camera>();
        Texture2D texture = CaptureCamera(camera, new Rect(0, 0, Screen.width, Screen.height));

        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        imageScreenCapture.sprite = sprite;
        imageScreenCapture.overrideSprite = sprite;
        imageScreenCapture.color = Color.white;
        imageScreenCapture.gameObject.SetActive(true);
        imageScreenCapturePanel.gameObject.SetActive(true);
        cameraGO.SetActive(false);

        LeanTween.delayedCall(0.5f, () => {
            SwitchCamra();
        });
        descrCamera = LeanTween.rotateY(imageScreenCapture.gameObject, 540.0f, 1.0f).setOnComplete(() => {
            descrCamera = LeanTween.delayedCall(0.5f, () => {
                imageScreenCapture.gameObject.transform.localRotation = Quaternion.identity;
                cameraGO.SetActive(true);
                imageScreenCapturePanel.gameObject.SetActive(false);
                Destroy(sprite);
                Destroy(texture);
                descrCamera = null;
            });
            imageScreenCapture.gameObject.SetActive(false);
        });
    }

    private Texture2D CaptureCamera(Camera camera, Rect rect)
    {
        // 创建一个RenderTexture对象  
        RenderTexture rt = new RenderTexture((int)rect.width, (int)rect.height, 0);
        // 临时设置相关相机的targetTexture为rt, 并手动渲染相关相机  
        camera.targetTexture = rt;
        camera.Render();

        // 激活这个rt, 并从中中读取像素。  
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = rt;
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(rect, 0, 0);// 注：这个时候，它是从RenderTexture.active中读取像素  
        screenShot.Apply();

        // 重置相关参数，以使用camera继续在屏幕上显示  
        camera.targetTexture = null;
        RenderTexture.active = previous;
        GameObject.Destroy(rt);
        return screenShot;
    }

    public GameObject hintOperateGO;
    public Text hintTextParent;
    public Text hintText;
    private LTDescr descrSwitchCamera;

    private void ShowHintMessage(string msg)
    {
        if (String.IsNullOrEmpty(msg))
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

    public void BtnClickRefreshPosition()
    {
        MessageDispatcher.SendMessage(MessageCode.PLANE_RESET, 0f);
    }

    public GameObject BtnStartRecordGO;
    public GameObject BtnStopRecordGO;
    public GameObject BtnTakePhotoGO;
    public GameObject BtnSwitchRecorderGO;
    public GameObject BtnSwitchTakePhotoGO;
    public GameObject BtnSwitchCameraBackFront;

    public Image ImageCircleRecorder;
    public GameObject BtnBackGO;

    public GameObject BtnVolumeCloseGO;
    public GameObject BtnVolumeOpenGO;
    public GameObject BtnPlayGO;
    public GameObject BtnPauseGO;
    public GameObject BtnMyPhotoGO;
    public GameObject BtnMarketGO;

    public void ClickPlayVideo()
    {
        BtnPlayGO.SetActive(false);
        BtnPauseGO.SetActive(true);
        MessageDispatcher.SendMessage(MessageCode.VIDEO_RESUME, 0f);
    }

    public void ClickPauseVideo()
    {
        BtnPlayGO.SetActive(true);
        BtnPauseGO.SetActive(false);
        MessageDispatcher.SendMessage(MessageCode.VIDEO_PAUSE, 0f);
    }

    public void BtnClickVolumeOpen()
    {
        BtnVolumeCloseGO.SetActive(true);
        BtnVolumeOpenGO.SetActive(false);
        SystemSettings.SetValue(SystemSettings.VOLUME, 1f);
        MessageDispatcher.SendMessage(MessageCode.SET_VOLUME, 0f);
    }

    public void BtnClickVolumeClose()
    {
        BtnVolumeCloseGO.SetActive(false);
        BtnVolumeOpenGO.SetActive(true);
        SystemSettings.SetValue(SystemSettings.VOLUME, 0f);
        MessageDispatcher.SendMessage(MessageCode.SET_VOLUME, 0f);
    }

    public void BtnClickOpenMyPhoto()
    {
        ClickPauseVideo();
        UIOpenFolder.Open();
    }

    public void BtnClickOpenMarket()
    {
        ClickPauseVideo();
        UIAllSerias.Open();
    }

    public override void closeui()
    {
        base.closeui();
        ClickBackBtn();
    }

}

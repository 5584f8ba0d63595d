/*
 * Drives the AR capture screen, which moves between a ready panel and a recording panel. Awake
 * initialises EasyAR, subscribes to recorder status and two messages, and hides the watermark and
 * video planes found under "Root". Start builds the effect grid from GameMain.Instance.listData.
 * StartRecord starts the recorder and a LeanTween timer; that timer updates the counter and
 * slider, enables the back and OK buttons after minSeconds, and calls StopRecord when it reaches
 * maxSeconds. StopRecord sends NEW_MOVIE_FINISHED, which this class also handles to show the album
 * red dot. Switching cameras freezes a captured frame and flips it while the device changes.
 */
using EasyAR;
using DG.Tweening;
using com.ootii.Messages;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public class UIMain : MonoBehaviour {

    // 按钮绑定
    public GameObject BtnStartRecordGO;
    public GameObject BtnStopRecordGO;
    public Dropdown dropdownCom;
    public GameObject gridGO;
    public GameObject waterMaskGO;
    public GameObject planeVideoGO;

    /// <summary>
    /// Handle of the recording timer tween. It is null whenever no timer is running.
    /// </summary>
    private LTDescr descrCameraing;

    //记录当前录制了多少秒
    private float timePast;
    //记录最后一次变换的耗时
    private float lastSplashTime;

    // 是否停止录制
    private bool isStop = false;

    /// <summary>
    /// Set while the camera-switch flip or its trailing delay runs, so showSwitchCameraAnimator
    /// ignores taps until the whole sequence ends.
    /// </summary>
    private LTDescr descrCamera;
    public GameObject btnEffectGO;
    public GameObject btnPanelGO;
    public GameObject panelReadyCameraGO; //拍摄准备中状态
    public GameObject panelCameraingGO; //拍摄中状态
    public GameObject btnBackClickGO; //取消按钮
    public GameObject btnBackClickNOGO; //取消按钮
    public GameObject btnOKClickGO; //完成按钮
    public GameObject btnOKClickNOGO; //完成按钮
    public Slider sliderProgress;
    public GameObject secondHintGO;
    public GameObject secondHintImageGO;
    public Text secondHintText;
    public GameObject imageRedDotGO; //打开相册红点提示

    public Image imageScreenCapture;
    public Image imageScreenCapturePanel;

    private LTDescr descrSwitchCamera;

    /// <summary>
    /// Entries are in the same order as listData, and entry 0 is the one flagged bNoUse.
    /// </summary>
    private List<EffectGridItem> gridList = new List<EffectGridItem>();

    /// <summary>
    /// A recording can't be stopped until it passes minSeconds, and the timer ends it on its own at
    /// maxSeconds.
    /// </summary>
    private float minSeconds = 5f;
    private float maxSeconds = 15f;

    private void Awake() {
        EasyARBehaviour easyARBehaviour = FindObjectOfType<EasyARBehaviour>();
        easyARBehaviour.Initialize();

        if(ARBuilder.Instance.RecorderBehaviour) {
            ARBuilder.Instance.RecorderBehaviour.StatusUpdate += OnRecorderUpdate;
        }

        if(Application.platform == RuntimePlatform.Android) {
            // 判断是否存在保存目录
            DirectoryInfo theFolder = new DirectoryInfo(ConstSettings.ANDROID_SAVEING_PATH);
            if(!theFolder.Exists) {
                Directory.CreateDirectory(ConstSettings.ANDROID_SAVEING_PATH);
            }
        }

        MessageDispatcher.AddListener(MessageCode.UIMAIN_CLEAR_SELECTED, UIMAIN_CLEAR_SELECTED);
        MessageDispatcher.AddListener(MessageCode.NEW_MOVIE_FINISHED, NEW_MOVIE_FINISHED);

        GameObject Root = GameObject.Find("Root");
        waterMaskGO = Root.transform.Find("WaterMaskLogo").gameObject;
        waterMaskGO.SetActive(false);

        planeVideoGO = Root.transform.Find("PlaneVideo").gameObject;
        planeVideoGO.SetActive(false);
    }

    // Use this for initialization
    private void Start() {
        ShowPanelReadyCamera();
        InitGridItem();
        ShowEffectList();
    }

    private void OnDestroy() {
        MessageDispatcher.RemoveListener(MessageCode.UIMAIN_CLEAR_SELECTED, UIMAIN_CLEAR_SELECTED);
        MessageDispatcher.RemoveListener(MessageCode.NEW_MOVIE_FINISHED, NEW_MOVIE_FINISHED);
    }

    // Update is called once per frame
    private void Update() {
    }

    // 设置水印显示
    public void StartRecord() {
        isStop = false;
        string savePath = ConstSettings.GetPathRoot(); //地址确认
        // The file name carries the local time to the second in yyyy-MM-dd_HH-mm-ss form, placed
        // between the prefix and the mp4 extension.
        ARBuilder.Instance.RecorderBehaviour.OutputFile = savePath + ConstSettings.PREFIX_VIDEO_FILE + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ConstSettings.EXT_MP4;

        ShowPanelCameraingView();
        // Back and OK start out in their disabled look; the timer swaps them once minSeconds has
        // passed.
        ShowCameraingViewBackNO();
        ShowCameraingViewOKNO();
        waterMaskGO.SetActive(true);
        planeVideoGO.SetActive(true);

        ARBuilder.Instance.RecorderBehaviour.StartRecording();

        // The value runs from 0 to maxSeconds over maxSeconds seconds, and each t is shown as the
        // seconds counter and the slider position.
        descrCameraing = LeanTween.value(0.0f, maxSeconds, maxSeconds)
            .setOnStart(()=> {
                secondHintGO.SetActive(true);
                secondHintText.text = "0.00";
                timePast = 0;
                lastSplashTime = 0;
            })
            .setOnUpdate((t, o) => {
                timePast = t;
                secondHintText.text = string.Format("{0:f2}", t);
                sliderProgress.value = t;
                // This runs on every update after minSeconds, which just keeps re-enabling the two
                // buttons.
                if(t > minSeconds) {
                    ShowCameraingViewBack();
                    ShowCameraingViewOK();
                }
                // lastSplashTime stores raw t, so the image toggles near each whole second. For
                // example, at t=1.02, floor 1 minus 0 is more than 0.9, so it toggles and stores
                // 1.02. At t=1.5, 1 minus 1.02 is negative. At t=2.01, 2 minus 1.02 is 0.98, so it
                // toggles again.
                if(Mathf.FloorToInt(t) - lastSplashTime > 0.9) {
                    lastSplashTime = t;
                    Debug.Log("secondHintImageGO:" + t);
                    secondHintImageGO.SetActive(!secondHintImageGO.activeSelf);
                }
            })
            .setOnComplete(()=> {
                // At completion timePast is about maxSeconds, so StopRecord passes its minSeconds
                // check unless the recorder already reported Finished.
                StopRecord();
                descrCameraing = null;
                lastSplashTime = 0;
                timePast = 0;
            });
        MessageDispatcher.SendMessage(MessageCode.START_RECORD, 0);
    }

    public void StopRecord() {
        // Returns early at or below minSeconds, for example a stop at 3 seconds does nothing. It
        // also returns once OnRecorderUpdate has set isStop, until StartRecord clears it.
        if(timePast <= minSeconds || isStop) {
            return;
        }
        ARBuilder.Instance.RecorderBehaviour.StopRecording();

        // 录制完成后，关闭Logo显示
        waterMaskGO.SetActive(false);
        planeVideoGO.SetActive(false);
        sliderProgress.value = 0;
        secondHintGO.SetActive(false);
        // Cancelling the timer stops its updates after a manual stop, so it no longer drives the
        // slider or reaches its own completion.
        if(descrCameraing != null) {
            LeanTween.cancel(descrCameraing.id);
            descrCameraing = null;
        }
        MessageDispatcher.SendMessage(MessageCode.NEW_MOVIE_FINISHED, 0);
        // On Android and iOS nothing more happens; on any other platform a notice is opened.
        if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
        } else {
            UIMessageTimer.OpenUI("Recording is available only on Android & iOS. Win32 & Mac will be supported in later EasyAR versions.",1.0f);
        }
    }

    /// <summary>
    /// Subscribed in Awake only when a RecorderBehaviour exists. A Finished status sets isStop,
    /// which makes later StopRecord calls return early.
    /// </summary>
    private void OnRecorderUpdate(RecorderBaseBehaviour recorder, RecorderBaseBehaviour.Status status, string msg) {
        Debug.Log("Recorder Status: " + status + " msg: " + msg);
        if(status == RecorderBaseBehaviour.Status.Finished) {
            isStop = true;
        }
    }

    // 前两个状态（拍摄准备中状态、拍摄中状态）第三个状态视频播放器状态在播放器中
    // 显示相机界面
    private void ShowPanelReadyCamera() {
        HideAllPanel();
        panelReadyCameraGO.SetActive(true);
    }

    // 录制中的界面
    private void ShowPanelCameraingView() {
        HideAllPanel();
        panelCameraingGO.SetActive(true);
        secondHintGO.SetActive(false);
    }

    private void HideAllPanel() {
        panelCameraingGO.SetActive(false);
        panelReadyCameraGO.SetActive(false);
    }

    // 点击返回按钮退出
    public void ClickBackBtn() {
        // The callback gets the chosen result, and only a match with the 退出 label passed among the
        // button texts quits the app.
        UIMessage.OpenUI("退出应用?", t => {
            if(t.Equals("退出")) {
                Application.Quit();
            }
        }, "提示", "取消", "退出", TextAnchor.MiddleCenter);
    }

    public void ClickSwitchBtn() {
        showSwitchCameraAnimator();
    }

    // 转换相机功能
    private void SwitchCamra() {
        // Only device 0 is toggled. Default or RearCameraPreferred becomes FrontCameraPreferred,
        // FrontCameraPreferred becomes RearCameraPreferred, and any other type is left as is. The
        // device is closed before its type changes and then reopened.
        CameraDeviceBaseBehaviour easyarCameraDevice = ARBuilder.Instance.CameraDeviceBehaviours[0];
        if(easyarCameraDevice != null) {
            if(easyarCameraDevice.CameraDeviceType == CameraDeviceBaseBehaviour.DeviceType.Default ||
                easyarCameraDevice.CameraDeviceType == CameraDeviceBaseBehaviour.DeviceType.RearCameraPreferred) {
                ARBuilder.Instance.CameraDeviceBehaviours[0].Close();
                ARBuilder.Instance.CameraDeviceBehaviours[0].CameraDeviceType = CameraDeviceBaseBehaviour.DeviceType.FrontCameraPreferred;
                ARBuilder.Instance.CameraDeviceBehaviours[0].OpenAndStart();
            } else if(easyarCameraDevice.CameraDeviceType == CameraDeviceBaseBehaviour.DeviceType.FrontCameraPreferred) {
                ARBuilder.Instance.CameraDeviceBehaviours[0].Close();
                ARBuilder.Instance.CameraDeviceBehaviours[0].CameraDeviceType = CameraDeviceBaseBehaviour.DeviceType.RearCameraPreferred;
                ARBuilder.Instance.CameraDeviceBehaviours[0].OpenAndStart();
            }
        }
    }

    public void InitDropDownList() {
        List<Effect> effectList = EffectManager.Instance.GetEffectList();
        List<string> nameList = new List<string>();
        for(int i = 0; i < effectList.Count; i++) {
            nameList.Add(effectList[i].name);
        }
        // AddOptions appends to any options already present, and AddListener adds another handler,
        // so each call extends both.
        dropdownCom.AddOptions(nameList);
        dropdownCom.onValueChanged.AddListener(SelectedIndex);
    }

    public void InitDropDownListByConfigDataList() {
        List<ConfigData> dataList = GameMain.Instance.listData;
        List<string> nameList = new List<string>();
        for(int i = 0; i < dataList.Count; i++) {
            nameList.Add(dataList[i].prefabName);
        }
        dropdownCom.AddOptions(nameList);
        dropdownCom.onValueChanged.AddListener(SelectedIndexByConfigData);
    }

    public void SelectedIndex(int index) {
        // Option 0 means no effect and removes the current one. Any other index reads the same
        // index of the effect list, so options and list entries must stay aligned.
        if(index == 0) {
            EffectManager.Instance.DestroyCurrentEffect();
            return;
        }
        List<Effect> effectList = EffectManager.Instance.GetEffectList();
        string effectPath = effectList[index].path;
        EffectManager.Instance.LoadEffectGameObject(effectPath, GameObject.Find("PlaneForClick"));
    }

    public void SelectedIndexByConfigData(int index) {
        // Index 0 clears the effect here too. Any other index picks the asset bundle and prefab at
        // that position in listData for asynchronous loading onto PlaneForClick.
        if(index == 0) {
            EffectManager.Instance.DestroyCurrentEffect();
            return;
        }
        List<ConfigData> dataList = GameMain.Instance.listData;
        string assetbundleName = dataList[index].assetbundleName;
        string prefabName = dataList[index].prefabName;
        EffectManager.Instance.LoadFormAssetBundleAsyn(assetbundleName, prefabName, GameObject.Find("PlaneForClick"));
    }

    private void InitGridItem() {
        GameObject prefab = ResourceManager.LoadPrefab("EffectGridItem");
        List<ConfigData> dataList = GameMain.Instance.listData;
        for(int i = 0; i < dataList.Count; i++) {
            // Only the first item, the one for index 0, is flagged bNoUse.
            gridList.Add(AddItem(prefab, dataList[i], i == 0));            
        }
        ClearGridItemSelected();
        // All highlights are cleared and item 0 is selected. With an empty listData, gridList[0]
        // throws ArgumentOutOfRangeException.
        gridList[0].ShowSelected(true);
    }

    private EffectGridItem AddItem(GameObject prefab, ConfigData configdata, bool bNoUse) {
        GameObject item = Instantiate(prefab);
        Utils.RemoveNameClone(item);
        EffectGridItem itemScript = item.GetComponent<EffectGridItem>();
        // worldPositionStays is false, and position and scale are then reset, so the item sits at
        // the grid's local origin at unit scale.
        item.transform.SetParent(gridGO.transform, false);
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
        itemScript.configdata = configdata;
        itemScript.bNoUse = bNoUse;
        // Refresh runs after configdata and bNoUse are assigned, so it sees both.
        itemScript.Refresh();
        return itemScript;
    }

    private void ClearGridItemSelected() {
        foreach(EffectGridItem item in gridList) {
            item.ShowSelected(false);
        }
    }

    private void UIMAIN_CLEAR_SELECTED(IMessage message) {
        // Clears every highlight, including the default item 0, when another part of the app sends
        // UIMAIN_CLEAR_SELECTED.
        ClearGridItemSelected();
    }

    public void ShowEffectList() {
        // The effect panel and the effect button are always shown in opposite states.
        btnPanelGO.SetActive(true);
        btnEffectGO.SetActive(false);
    }

    public void HideEffectList() {
        btnPanelGO.SetActive(false);
        btnEffectGO.SetActive(true);
    }

    #region Camera
    public void BtnClickBackCameraingView() {
        UIMessage.OpenUI("确定放弃这段视频?", result => {
            if(result.Equals("删除")) {
                // On 删除 the recording is stopped, its output file deleted and the ready panel
                // shown again.
                StopRecord();
                File.Delete(ARBuilder.Instance.RecorderBehaviour.OutputFile);
                ShowPanelReadyCamera();
            }
        }, "提示", "取消", "删除", TextAnchor.MiddleCenter);
    }

    public void BtnClickOKCameraingView() {
        // Stops, returns to the ready panel and hands the output file to UIShare. The 已保存 notice
        // is scheduled 2.5 seconds after the saving notice.
        StopRecord();
        ShowPanelReadyCamera();
        UIShare.Open(ARBuilder.Instance.RecorderBehaviour.OutputFile, "UIShowListV2");
        UIMessageTimer.OpenUI("正在保存视频...", 2.0f);
        LeanTween.delayedCall(2.5f, ()=> {
            UIMessageTimer.OpenUI("已保存到本地相册", 2.0f);
        });
    }

    private void ShowCameraingViewBack() {
        btnBackClickGO.SetActive(true);
        btnBackClickNOGO.SetActive(false);
    }

    private void ShowCameraingViewBackNO() {
        btnBackClickGO.SetActive(false);
        btnBackClickNOGO.SetActive(true);
    }

    private void ShowCameraingViewOK() {
        btnOKClickGO.SetActive(true);
        btnOKClickNOGO.SetActive(false);
    }

    private void ShowCameraingViewOKNO() {
        btnOKClickGO.SetActive(false);
        btnOKClickNOGO.SetActive(true);
    }
    #endregion

    public void BtnClickOpenFolder() {
        // The red dot is set by NEW_MOVIE_FINISHED and cleared when the album is opened.
        imageRedDotGO.SetActive(false);
        UIOpenFolder.Open();
    }

    private void NEW_MOVIE_FINISHED(IMessage message) {
        imageRedDotGO.SetActive(true);
    }

    // with animation
    private void showSwitchCameraAnimator() {
        if(descrCamera != null) {
            return;
        }
        // 视频内容的摄像头
        GameObject cameraGO = GameObject.Find("EasyAR_Startup/ARCamera/RenderCamera");
        Camera videoStreamArCamera = cameraGO.GetComponent<Camera>();
        // 当前摄像头截图
        Texture2D textureCapture = CaptureCamera(videoStreamArCamera, new Rect(0, 0, Screen.width, Screen.height));
        Sprite spriteCapture = Sprite.Create(textureCapture, new Rect(0, 0, textureCapture.width, textureCapture.height), new Vector2(0.5f, 0.5f));
        imageScreenCapture.sprite = spriteCapture;
        imageScreenCapture.overrideSprite = spriteCapture;
        imageScreenCapture.color = Color.white;
        imageScreenCapture.gameObject.SetActive(true);
        imageScreenCapturePanel.gameObject.SetActive(true);
        cameraGO.SetActive(false);
        // The device switch is delayed 0.5 seconds, which falls midway through the 1-second,
        // 540-degree flip.
        LeanTween.delayedCall(0.5f, () => {
            SwitchCamra();
        });
        descrCamera = LeanTween.rotateY(imageScreenCapture.gameObject, 540, 1.0f)
        .setOnComplete(()=> {
            // descrCamera now points at the delayed call, so the re-entry guard holds until
            // cleanup finishes. The sprite and texture made above are destroyed there.
            descrCamera = LeanTween.delayedCall(0.5f, ()=> {
                imageScreenCapture.gameObject.transform.localRotation = Quaternion.identity;
                cameraGO.SetActive(true);
                imageScreenCapturePanel.gameObject.SetActive(false);
                Destroy(spriteCapture);
                Destroy(textureCapture);
                descrCamera = null;
            });
            imageScreenCapture.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Renders the camera once into a temporary RenderTexture of rect's size. It then reads rect
    /// from the active render texture into an RGB24 texture without mipmaps and restores the camera
    /// target and the active texture. The caller owns the returned texture.
    /// </summary>
    private Texture2D CaptureCamera(Camera camera, Rect rect) {
        // 创建一个RenderTexture对象  
        RenderTexture rt = new RenderTexture((int)rect.width, (int)rect.height, 0);
        // 临时设置相关相机的targetTexture为rt, 并手动渲染相关相机  
        camera.targetTexture = rt;
        camera.Render();

        // 激活这个rt, 并从中中读取像素。  
        RenderTexture.active = rt;
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(rect, 0, 0);// 注：这个时候，它是从RenderTexture.active中读取像素  
        screenShot.Apply();

        // 重置相关参数，以使用camera继续在屏幕上显示  
        camera.targetTexture = null;
        RenderTexture.active = null;
        GameObject.Destroy(rt);
        return screenShot;
    }
}

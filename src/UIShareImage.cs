using DG.Tweening;
using com.ootii.Messages;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class UIShareImage : UIBase
{
    public static string filefullpath;
    static string s_lastui = string.Empty;
    public GameObject btnSaveToLocal;
    public RawImage rawImage;

    public GameObject PanelBottomGO;


    /// <summary>
    /// The statics must be set before the prefab loads, because Awake reads filefullpath.
    /// </summary>
    public static void Open(string _filefullpath,string lastui = "UIShowListV2")
    {
        filefullpath = _filefullpath;
        s_lastui = lastui;

        GameObject go = ResourceManager.Load("UIShareImage");
        UIManagerForExit.PushUI(go);
    }

    // Use this for initialization
    void Awake ()
    {
        LoadFileFromLocal();
        InitButton();
    }
    void InitButton()
    {
                btnSaveToLocal.SetActive(true);
    }
    void OnDestroy()
    {
        // Lets Unity release assets that are no longer referenced once the screen is gone.
        Resources.UnloadUnusedAssets();
    }

    // Use this for initialization
    void Start ()
    {
       
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void BtnClickFinish()
    {
        DestroyImmediate(this.gameObject);



        // The same routing as in UIShare: nothing is opened for UIOpenFolder, UICameraingSerias is
        // reopened, and any other value opens UIShowListV2.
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
        Debug.Log("UIShare ShareMono filefullpath:" + filefullpath + " imagePath:" + filefullpath);
        NativeShare.ShareFile(filefullpath, string.Empty, string.Empty, string.Empty,
            "image/*");
    }


    public void BtnClickShareBySina()
    {

    }

    public void BtnClickSaveToLocal()
    {
        var dstPath = ConstSettings.ANDROID_SYSTEM_CAMERA_PATH + Path.GetFileName(filefullpath);

        Utils.CopyFile(filefullpath, dstPath);
        UIMessageTimer.OpenUI("保存成功", 1f);
    }

    /// <summary>
    /// Only the one file is deleted. The path is broadcast exactly as it was given to Open.
    /// </summary>
    public void BtnClickDelete()
    {
        UIMessage.OpenUI("确定删除当前相片?", (string t) =>
        {
            if (t.Equals("确定"))
            {
                Utils.DelFile(filefullpath);
                MessageDispatcher.SendMessageData(MessageCode.DEL_FILE_ITEM_FROM_UISHARE, filefullpath);
                BtnClickFinish();
            }
        }, "删除", "确定", "取消", TextAnchor.MiddleCenter);
    }


    /// <summary>
    /// The file is read synchronously into a 1x1 placeholder texture. LoadImage replaces the size
    /// and format with those of the decoded image.
    /// </summary>
    private void LoadFileFromLocal()
    {
        double startTime = Time.time;
        var bytes = File.ReadAllBytes(filefullpath);
        Texture2D tex = new Texture2D(1, 1, TextureFormat.RGB565, false);
        tex.LoadImage(bytes);

        Debug.Log("IO加载用时 len :" + tex.GetRawTextureData().Length);

        rawImage.texture = tex;

        startTime = Time.time - startTime;
        Debug.Log("IO加载用时:" + startTime);
    }


    void LoadByWWW()
    {
        StartCoroutine(Load());
    }


    /// <summary>
    /// Adds PREFIX_FILE when it is missing and waits for the request. The texture is used only when
    /// there was no error.
    /// </summary>
    IEnumerator Load()
    {
        double startTime = Time.time;
        var jpgfilepath = filefullpath;
        WWW www = new WWW(jpgfilepath.StartsWith(ConstSettings.PREFIX_FILE) ? jpgfilepath : ConstSettings.PREFIX_FILE + jpgfilepath);

        yield return www;

        if (www != null && string.IsNullOrEmpty(www.error))
        {
            var tex = www.texture;
            if (tex != null)
            {
                rawImage.texture = tex;
                Resources.UnloadUnusedAssets();
            }
            startTime = Time.time - startTime;
            Debug.Log("WWW加载用时:" + startTime);
        }
    }

    /// <summary>
    /// Keeps the y scale and sets x to y divided by width/height. For example, width 200 and height
    /// 100 give a ratio of 2, and a y of 1 gives an x of 0.5.
    /// </summary>
    void ScaleToFitY_TO_X(Transform trans, float width, float height)
    {

        float ratio = width / height;

        float y = trans.localScale.y;

        trans.localScale = new Vector3(y / ratio, y, y);
    }

    /// <summary>
    /// Keeps the x scale and sets y to x divided by width/height. With width 200, height 100 and x
    /// 1, y becomes 0.5.
    /// </summary>
    void ScaleToFitX_TO_Y(Transform trans, float width, float height)
    {
        float ratio = width / height;

        float x = trans.localScale.x;

        trans.localScale = new Vector3(x, x / ratio, x);
    }
    public override void closeui()
    {
        base.closeui();
        BtnClickFinish();
    }
}

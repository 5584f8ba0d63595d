/*
 * Holds the server base URLs and drives start-up. Instance creates the object and sets the URLs.
 * Init points AssetBundleManager at the versioned URL, creates a persistent GameMain object, adds
 * a ConfigFileLoader, opens the splash video and initializes EasyAR. When the loader calls
 * FinishLoaded, a fresh LoadAssets component is added and the UI bundle load begins. The class
 * also hands out filtered copies of the loaded config list.
 */
using UnityEngine;
using System.Collections.Generic;
using AssetBundles;
using System.IO;
using EasyAR;

public class GameMain
{
    /// <summary>
    /// The field initializers build the derived URLs from the unversioned base. InitUrl rebuilds
    /// them and then appends the version to url only, so the video and resource URLs stay
    /// unversioned.
    /// </summary>
    public static string url = "http://assets.example/u3d/AssetBundles/"; //外部资源URL地址
    public static string videodemourl = url + "Video/Demo/";
    public static string videoeffecturl = url + "Video/Effect/";
    public static string urlResources = url + "Resources/";

    static GameMain instance;

    GameObject gamemainObj;

    public LoadAssets loadAssetComponent;

    public List<ConfigData> listData = new List<ConfigData>();

    public GameMain()
    {
    }

    public static GameMain Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameMain();
                instance.InitUrl();
            }
            return instance;
        }
    }

    void InitUrl()
    {
		if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
			url = "http://assets.example/u3d/AssetBundles/"; //外部资源URL地址
			videodemourl = url + "Video/Demo/";
			videoeffecturl = url + "Video/Effect/";
			urlResources = url + "Resources/";
			url = url + AssetBundles.Utility.GetVersion() + "/";
		}
        else
        {
            url = "http://assets.example/u3d/AssetBundles/"; //外部资源URL地址
            videodemourl = url + "Video/Demo/";
            videoeffecturl = url + "Video/Effect/";
            urlResources = url + "Resources/";
            url = url + AssetBundles.Utility.GetVersion() + "/";
        }
    }

    public void Init()
    {
        // The persistent object is made once. Later Init calls reuse it but still reload the
        // config and reinitialize AR.
        if (gamemainObj == null)
        {
            AssetBundleManager.SetSourceAssetBundleURL(url);
            gamemainObj = new GameObject("GameMain");
            GameObject.DontDestroyOnLoad(gamemainObj);
        }

        LoadConfigFromServer();

        InitARBuilder();
    }

    void LoadConfigFromServer()
    {
        // Any existing loader is removed first, so the object holds a single ConfigFileLoader.
        ConfigFileLoader oldLoader = gamemainObj.GetComponent<ConfigFileLoader>();
        if (oldLoader != null)
        {
            GameObject.DestroyImmediate(oldLoader);
        }

        ConfigFileLoader configFileLoader = gamemainObj.AddComponent<ConfigFileLoader>();

        // FinishLoaded becomes the loader's completion callback.
        configFileLoader.callback = FinishLoaded;

        UISplashVideo.Open();
    }

    public void FinishLoaded()
    {

        LoadAssets oldLoadAssets = gamemainObj.GetComponent<LoadAssets>();
        if (oldLoadAssets != null)
        {
            GameObject.DestroyImmediate(oldLoadAssets);
        }

        // loadAssetComponent must be set before LoadUIBundleAsyn, which starts its coroutine on
        // this component.
        loadAssetComponent = gamemainObj.AddComponent<LoadAssets>();
        EffectManager.Instance.LoadUIBundleAsyn();

    }

    public List<ConfigData> GetDoubleListData()
    {
        List<ConfigData> list = new List<ConfigData>();

        // With an odd count the first item is dropped, so the copy always has an even count: 5
        // items give 4, and 4 give 4.
        if (listData.Count % 2 != 0)
        {
            list.AddRange(listData);
            list.RemoveAt(0);
        }
        else
        {
            list.AddRange(listData);
        }

        return list;
    }

    public List<ConfigData> GetListDataWithOutNoUse()
    {
        List<ConfigData> list = new List<ConfigData>();

        list.AddRange(listData);

        // Only the first item is checked for the name nouse. The list must not be empty, because
        // list[0] is read unconditionally.
        if (list[0].uiName.Equals("nouse"))
        {
            list.RemoveAt(0);
        }

        return list;
    }

    void InitARBuilder()
    {
        // Expects an EasyARBehaviour to be present in the scene.
        EasyARBehaviour ar = Object.FindObjectOfType(typeof(EasyARBehaviour)) as EasyARBehaviour;

        ar.Initialize();

        // On Android, the save directory is created if it does not exist yet.
        if (Application.platform == RuntimePlatform.Android)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(ConstSettings.ANDROID_SAVEING_PATH);

            if (!dirInfo.Exists)
            {
                Directory.CreateDirectory(ConstSettings.ANDROID_SAVEING_PATH);
            }
        }
    }
}

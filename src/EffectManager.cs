/*
 * Keeps one current effect object at a time. It either instantiates a Resources prefab right away
 * or asks ResourceManager to load one from an asset bundle, with FininshedLoadEffect as the
 * callback. The bundle name of the newest async request is remembered, so a callback from an older
 * request is ignored. The previous effect is destroyed immediately before a new one replaces it.
 * The class also loads the UI bundle, sends INIT_SUCCESS when that finishes, and reads sprites
 * from the bundle afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using AssetBundles;
using com.ootii.Messages;

public class EffectManager
{

    /// <summary>
    /// Created lazily by Instance; its constructor fills the effect list once.
    /// </summary>
    static EffectManager instance;

    public GameObject CurEffectGO;

    public GameObject CurPrefab;

    public static readonly string uibundle = "uibundle";

    private List<Effect> effectList = new List<Effect>();

    private string curLoadAssetBundleName = string.Empty;

    public EffectManager()
    {
        InitEffectList();
    }

    public static EffectManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new EffectManager();
            }
            return instance;
        }
    }

    public void InitEffectList()
    {
        // The first entry has an empty path.
        effectList.Add(new Effect("无特效", string.Empty));
        effectList.Add(new Effect("大头儿子", "Effects/Char_Datouerzi_01"));
        effectList.Add(new Effect("Chick", "Effects/SA_Animal_Chick"));
        effectList.Add(new Effect("Chicken_White", "Effects/SA_Animal_Chicken_White"));
        effectList.Add(new Effect("Goat", "Effects/SA_Animal_Goat"));
        effectList.Add(new Effect("Horse_Black", "Effects/SA_Animal_Horse_Black"));
    }

    public List<Effect> GetEffectList()
    {
        return effectList;
    }

    public GameObject GetCurrentEffectGO()
    {
        return CurEffectGO;
    }


    public GameObject LoadEffectGameObject(string path, GameObject parent = null)
    {
        DestroyCurrentEffect();
        CurEffectGO = ResourceManager.Load(path, parent);
        return CurEffectGO;
    }


    public void LoadFormAssetBundleAsyn(string assetBundleName, string assetName, GameObject parent = null, object _params = null)
    {
        UIMessageTimer.OpenUI("开始加载资源...", 1);
        DestroyCurrentEffect();
        // The params array is packed as parent, bundle name and caller data. FininshedLoadEffect
        // reads them back at indexes 0, 1 and 2.
        ResourceManager.LoadFromAssetBundle(assetBundleName, assetName, FininshedLoadEffect, new object[] { parent,assetBundleName, _params});

        curLoadAssetBundleName = assetBundleName;
    }

    public void FininshedLoadEffect(object obj, object[] _params)
    {
        string curResourceBundleName = _params[1] as string;

        // A stale callback is dropped. If bundle A and then bundle B are requested, A's callback
        // finds B stored here and returns without showing anything.
        if(!curLoadAssetBundleName.Equals(curResourceBundleName))
        {
            return;
        }

        GameObject prefab = obj as GameObject;
        if (prefab)
        {
            // The current effect is destroyed again here because LoadEffectGameObject may have set
            // a new effect while this load was pending.
            DestroyCurrentEffect();
            GameObject go = Object.Instantiate(prefab);


            EffectVideoTemplateMono videoTemplateMono = go.GetComponent<EffectVideoTemplateMono>();
            if(videoTemplateMono)
            {
                DataBase dataBase = _params[2] as DataBase;
                // The DataBase is handed to the template only when the caller passed one as the
                // third element. Otherwise only a log line is written.
                if(_params.Length==3 && dataBase!=null)
                {
                    videoTemplateMono.dataBase = dataBase;
                }else
                {
                    Debug.Log("EffectVideoTemplateMono params count error");
                }
            }

            Utils.RemoveNameClone(go);
            GameObject parent = _params[0] as GameObject;
            // With a parent, the effect is attached without keeping its world position, and two
            // messages tell listeners to reset the plane. Without a parent, it stays at the scene
            // root.
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
                MessageDispatcher.SendMessage(MessageCode.RESET_PLANE_CLICK, 0f);
                MessageDispatcher.SendMessage(MessageCode.PLANE_RESET, 0f);
            }
            // Both fields are set only when obj is a GameObject. Otherwise CurEffectGO stays null
            // from the destroy done at request time.
            CurPrefab = prefab;
            CurEffectGO = go;
        }
    }

    public void DestroyCurrentEffect()
    {
        if (CurEffectGO != null)
        {
            // DestroyImmediate removes the object in the same frame, so the old and new effects
            // never exist together.
            GameObject.DestroyImmediate(CurEffectGO);
            CurEffectGO = null;
        }
    }

    public void LoadUIBundleAsyn()
    {
        // The coroutine runs on the LoadAssets component created in GameMain.FinishLoaded, so this
        // must only be called after that.
        GameMain.Instance.loadAssetComponent.StartCoroutine(GameMain.Instance.loadAssetComponent.LoadAssetBundleAsync(uibundle, "test", typeof(Sprite), FininshedLoadUIBundle, null));
    }

    public void FininshedLoadUIBundle(object obj, object[] _params)
    {
        AssetBundleLoadAssetOperationFull fullRequest = obj as AssetBundleLoadAssetOperationFull;
        if (fullRequest != null)
        {
            // INIT_SUCCESS is sent only when the result is a full load operation; any other result
            // sends nothing.
            MessageDispatcher.SendMessage(MessageCode.INIT_SUCCESS, 0f);
        }
    }


    public Sprite LoadSpriteFromUIBundle(string assetName)
    {
        string message = string.Empty;
        // Returns null if the UI bundle is not loaded yet. The out message is not used.
        LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(uibundle, out message);
        if (bundle != null)
        {
            return bundle.m_AssetBundle.LoadAsset<Sprite>(assetName);
        }
        return null;
    }
}

/*
 * Lists the effects returned by GameMain as EffectGridItem2 items, built once when the panel wakes
 * up. Selection arrives through the SELECTED_GRIDITEM2 message. Using the selection opens the
 * camera UI with its config only when its asset bundle is cached, and then closes this panel.
 * Volume buttons store 1 or 0 in SystemSettings, and InitVolume shows the matching icon.
 */
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

public class UIShowListV2 : MonoBehaviour
{

    static GameObject uiShowList;
    public GameObject gridGO;
    List<EffectGridItem2> gridItemList = new List<EffectGridItem2>();
    EffectGridItem2 curSelectedItem;

    public GameObject volumeOpenGO;
    public GameObject volumeCloseGO;

    /// <summary>
    /// Each call loads a new instance and overwrites the static reference.
    /// </summary>
    public static void Open()
    {
        uiShowList = ResourceManager.Load("UIShowListV2", null);
    }


    public static void Close()
    {
        GameObject.Destroy(uiShowList);
        uiShowList = null;
    }


    /// <summary>
    /// The grid is filled here once; it is not rebuilt later.
    /// </summary>
    void Awake()
    {
        MessageDispatcher.AddListener(MessageCode.SELECTED_GRIDITEM2, SELECTED_GRIDITEM2);
        Init();

        InitVolume();
    }

    void SELECTED_GRIDITEM2(IMessage message)
    {
        // A payload that is not an EffectGridItem2 sets the selection to null.
        EffectGridItem2 gridItem = message.Data as EffectGridItem2;

        curSelectedItem = gridItem;
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.SELECTED_GRIDITEM2, SELECTED_GRIDITEM2);
    }

    void Start()
    {
    }

    void Update()
    {

    }


    void OnRecorderUpdate(EasyAR.RecorderBaseBehaviour recorder, EasyAR.RecorderBaseBehaviour.Status status, string msg)
    {

    }

    void Init()
    {

        List<ConfigData> configDatas = GameMain.Instance.GetListDataWithOutNoUse();

        GameObject gridItemPrefab = ResourceManager.LoadPrefab("EffectGridItem2");
        for (int i = 0; i < configDatas.Count; i++)
        {
            gridItemList.Add(AddItem(gridItemPrefab, configDatas[i]));
        }
    }



    EffectGridItem2 AddItem(GameObject prefab, ConfigData configdata)
    {
        GameObject go = GameObject.Instantiate(prefab);

        Utils.RemoveNameClone(go);
        EffectGridItem2 gridItem = go.GetComponent<EffectGridItem2>();
        go.transform.SetParent(gridGO.transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        gridItem.SetConfigData(configdata);
        return gridItem;
    }

    /// <summary>
    /// Close runs after UICameraing.Open, so the panel is destroyed only when the camera UI was
    /// opened.
    /// </summary>
    public void BtnClickUse()
    {
        if (curSelectedItem != null)
        {
            if (!AssetBundles.AssetBundleManager.CheckAssetBundleCached(curSelectedItem.configdata.assetbundleName))
            {
                UIMessageTimer.OpenUI("正在下载中...", 1f);
            }
            else
            {
                UICameraing.Open(curSelectedItem.configdata);
                Close();
            }
        }
        else
        {
            UIMessageTimer.OpenUI("请选择一个特效", 1f);

        }

    }

    /// <summary>
    /// The panel is closed and the folder UI opened before the current effect is destroyed.
    /// </summary>
    public void BtnClickOpenFolder()
    {
        Close();
        UIOpenFolder.Open();

        EffectManager.Instance.DestroyCurrentEffect();

    }

    public void BtnClickVolumeOpen()
    {
        volumeCloseGO.SetActive(false);
        volumeOpenGO.SetActive(true);
        SystemSettings.SetValue(SystemSettings.VOLUME, 1f);
        MessageDispatcher.SendMessage(MessageCode.SET_VOLUME, 0f);
    }
    public void BtnClickVolumeClose()
    {
        volumeCloseGO.SetActive(true);
        volumeOpenGO.SetActive(false);
        SystemSettings.SetValue(SystemSettings.VOLUME, 0f);
        MessageDispatcher.SendMessage(MessageCode.SET_VOLUME, 0f);
    }

    void InitVolume()
    {
        // Only a stored value of exactly 0 shows the muted icon.
        if (SystemSettings.GetValue(SystemSettings.VOLUME, SystemSettings.VOLUME_DEFAULT).Equals(0f))//静音
        {
            volumeOpenGO.SetActive(false);
            volumeCloseGO.SetActive(true);
        }
        else
        {
            volumeOpenGO.SetActive(true);
            volumeCloseGO.SetActive(false);
        }
    }

    public void RreshPlane()
    {
        MessageDispatcher.SendMessage(MessageCode.PLANE_RESET, 0f);
    }


}

/*
 * Shows the user's history of DataBase entries as a grid of GridSeriasDataBase items, followed by
 * one trailing "more" cell, inside a panel that slides up and down. A single instance is kept in a
 * static field: Open loads it the first time and later slides it back up, and Hide slides it down
 * and deactivates it. Selection arrives through the SELECTED_GRIDSERIAS_DATABASE message.
 * ReloadData rebuilds the grid on every enable and after some messages, and re-binds the selection
 * to the rebuilt item whose data is equal. BtnClickUse checks that the bundle is cached and, for
 * paid entries, that the user is VIP before opening the camera UI.
 */
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

public class UIShowListSerias : MonoBehaviour
{

    /// <summary>
    /// The one live panel instance; Open reads it to choose between loading and sliding up, and
    /// Close sets it back to null.
    /// </summary>
    static GameObject uiShowList;
    public GameObject gridGO;

    [HideInInspector]
    List<GridSeriasDataBase> gridItemList = new List<GridSeriasDataBase>();

    /// <summary>
    /// The trailing cell, re-created after the items on each reload so it is the last child under
    /// gridGO.
    /// </summary>
    GridSeriasDataBaseMore gridMore;

    /// <summary>
    /// Set only from the selection message; ReloadData moves it to the rebuilt item whose dataBase
    /// is equal to the previous one.
    /// </summary>
    GridSeriasDataBase curSelectedItem;

    public GameObject volumeOpenGO;
    public GameObject volumeCloseGO;

    public GameObject panelGO;
    public Slider sliderProgress;

    public Scrollbar scrollbar;

    /// <summary>
    /// The first call loads the prefab, which runs Awake and OnEnable; later calls reuse the
    /// deactivated instance and slide it up.
    /// </summary>
    public static void Open()
    {
        if (uiShowList != null)
        {
            uiShowList.GetComponent<UIShowListSerias>().MovePanelUp();
        }
        else
        {
            uiShowList = ResourceManager.Load("UIShowListSerias", null);
        }
    }


    /// <summary>
    /// Destroy is deferred to the end of the frame, but the field is cleared at once so the next
    /// Open loads a fresh instance.
    /// </summary>
    public static void Close()
    {
        GameObject.Destroy(uiShowList);
        uiShowList = null;
    }

    /// <summary>
    /// Does nothing if the panel was never opened or has been closed.
    /// </summary>
    public static void Hide()
    {
        if (uiShowList !=null)
        {
            uiShowList.GetComponent<UIShowListSerias>().MovePanelDown();
        }
    }

    /// <summary>
    /// Each listener added here is removed in OnDestroy with the same code and handler;
    /// deactivating the panel does not remove them.
    /// </summary>
    void Awake()
    {
        MessageDispatcher.AddListener(MessageCode.SELECTED_GRIDSERIAS_DATABASE, SELECTED_GRIDSERIAS_DATABASE);

        MessageDispatcher.AddListener(MessageCode.SELECT_GRIDSERIAS, SELECT_GRIDSERIAS);

        MessageDispatcher.AddListener(MessageCode.PAY_FINISH, PAY_FINISH);

        MessageDispatcher.AddListener(MessageCode.VIDEO_PLAY_DURATION, VIDEO_PLAY_DURATION);


        MessageDispatcher.AddListener(MessageCode.PAY_FINISH_VIP, PAY_FINISH_VIP);

    }

    /// <summary>
    /// With no selection nothing is shown; otherwise the one-second message shows only when the
    /// string payload equals the selected item's iconurl.
    /// </summary>
    void PAY_FINISH(IMessage rMessage)
    {
        string resultStatus = rMessage.Data as string;
        if (curSelectedItem !=null)
        {
            if (curSelectedItem.dataBase.iconurl.Equals(resultStatus))
            {
                UIMessageTimer.OpenUI("购买成功",1f);
            }

        }
    }

    /// <summary>
    /// Acts only when DataAllSerias finds a series for the data: the reload adds it to history, and
    /// half a second later the scrollbar is reset and every rebuilt item with equal data is
    /// clicked.
    /// </summary>
    void SELECT_GRIDSERIAS(IMessage rMessage)
    {
        DataBase data = rMessage.Data as DataBase;

        DataSerias dataSerias = DataAllSerias.Instance.GetDataSeriasByDataBase(data);
        if (dataSerias != null)
        {
            ReloadData(data);
          LeanTween.delayedCall(0.5f, ()=> {
                scrollbar.value = 0;
                foreach (GridSeriasDataBase it in gridItemList)
                {
                    if (it.dataBase.Equals(data))
                    {
                        it.BtnClick();
                    }
                }
            });
        }
    }

    /// <summary>
    /// A payload that is not a GridSeriasDataBase sets the selection to null.
    /// </summary>
    void SELECTED_GRIDSERIAS_DATABASE(IMessage message)
    {
        GridSeriasDataBase gridItem = message.Data as GridSeriasDataBase;

        curSelectedItem = gridItem;
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.SELECTED_GRIDSERIAS_DATABASE, SELECTED_GRIDSERIAS_DATABASE);
        MessageDispatcher.RemoveListener(MessageCode.SELECT_GRIDSERIAS, SELECT_GRIDSERIAS);
        MessageDispatcher.RemoveListener(MessageCode.PAY_FINISH, PAY_FINISH);

        MessageDispatcher.RemoveListener(MessageCode.VIDEO_PLAY_DURATION, VIDEO_PLAY_DURATION);
        MessageDispatcher.RemoveListener(MessageCode.PAY_FINISH_VIP, PAY_FINISH_VIP);

    }

    /// <summary>
    /// Rebuilds without adding to history.
    /// </summary>
    void PAY_FINISH_VIP(IMessage rMessage)
    {
        ReloadData();
    }

    void Start()
    {
        Init();

        InitVolume();
    }

    void Update()
    {

    }


    void OnRecorderUpdate(EasyAR.RecorderBaseBehaviour recorder, EasyAR.RecorderBaseBehaviour.Status status, string msg)
    {

    }

    void Init()
    {
    }

    /// <summary>
    /// E.g. history [A, B] with the selected item holding B: old items are destroyed, two new items
    /// are added, the one for B becomes curSelectedItem and is marked selected, then the "more"
    /// cell is appended.
    /// </summary>
    void ReloadData(DataBase databaseSelected = null)
    {
        //记录当前选中的name;
        DataBase curSelectedDataBase = null;

        if (curSelectedItem != null)
        {
            curSelectedDataBase = curSelectedItem.dataBase;
        }


        //先删除Griditem
        if (gridItemList != null)
        {
            for (int i = 0; i < gridItemList.Count; i++)
            {
                // DestroyImmediate removes the old children at once, so they are not still under
                // gridGO while the new ones are added in the same frame.
                GameObject.DestroyImmediate(gridItemList[i].gameObject);
            }
            gridItemList.Clear();
        }
        //先删除更多Gritem

        if (gridMore != null)
        {
            GameObject.DestroyImmediate(gridMore.gameObject);
            gridMore = null;
        }

        // The entry is added before the history is read, so the rebuilt list already contains it.
        if (databaseSelected !=null)
        {
            UserInfo.AddToMyHistoryList(databaseSelected);

        }


        List<DataBase> dataBaseList = UserInfo.GetMyHistory();


        GameObject gridItemPrefab = ResourceManager.LoadPrefab("GridSeriasDataBase");

        for (int i = 0; i < dataBaseList.Count; i++)
        {
            GridSeriasDataBase gridSeriasDataBase = AddItem(gridItemPrefab, dataBaseList[i]);
            gridItemList.Add(gridSeriasDataBase);

            if ((curSelectedDataBase != null) && curSelectedDataBase.Equals(gridSeriasDataBase.dataBase))
            {
                curSelectedItem = gridSeriasDataBase;
                curSelectedItem.ShowSelected(true);

            }

        }
        AddItemMore();


    }

    /// <summary>
    /// Parenting with worldPositionStays false, then zero position and unit scale, places the
    /// prefab relative to gridGO rather than keeping its world transform.
    /// </summary>
    void AddItemMore()
    {
        GameObject gridMorePrefab = ResourceManager.LoadPrefab("GridSeriasDataBaseMore");
        GameObject go = GameObject.Instantiate(gridMorePrefab);

        Utils.RemoveNameClone(go);
        gridMore = go.GetComponent<GridSeriasDataBaseMore>();
        go.transform.SetParent(gridGO.transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
    }

    GridSeriasDataBase AddItem(GameObject prefab, DataBase database)
    {
        GameObject go = GameObject.Instantiate(prefab);

        Utils.RemoveNameClone(go);
        GridSeriasDataBase gridItem = go.GetComponent<GridSeriasDataBase>();
        go.transform.SetParent(gridGO.transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        // The data is assigned after parenting; callers read dataBase straight back for the
        // selection match.
        gridItem.dataBase = database;

        return gridItem;
    }

    /// <summary>
    /// Checks run in order: an uncached bundle shows a loading message, a paid entry needs VIP, and
    /// any other entry opens the camera UI and hides this panel.
    /// </summary>
    public void BtnClickUse()
    {
        if (curSelectedItem != null)
        {
            if (!AssetBundles.AssetBundleManager.CheckAssetBundleCached(curSelectedItem.dataBase.assetbundleName))
            {
                UIMessageTimer.OpenUI("资源加载中...", 1f);
            }
            else if(curSelectedItem.dataBase.bpay)
            {
                if (UserInfo.IsVip())
                {
                    UICameraingSerias.Open(curSelectedItem.dataBase, 0.5f);
                    Hide();
                }
                else
                {
                    UIMessageTimer.OpenUI("您还不是会员", 1f);
                }
            }
            else
            {
                UICameraingSerias.Open(curSelectedItem.dataBase, 0.5f);
                Hide();
            }
        }
        else
        {
            UIMessageTimer.OpenUI("请选择一个特效", 1f);

        }
    }

    /// <summary>
    /// Runs on the first load and on every reactivation by MovePanelUp, so history changes made
    /// while hidden appear in the grid.
    /// </summary>
    private void OnEnable()
    {
        ReloadData();

        MessageDispatcher.SendMessage(MessageCode.VIDEO_RESUME, 0f);
    }

    public void BtnClickOpenFolder()
    {
        UIOpenFolder.Open();
    }

    public void BtnClickVolumeOpen()
    {
        volumeCloseGO.SetActive(false);
        volumeOpenGO.SetActive(true);
        // Stored as 1, read back by InitVolume.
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

    public void BtnClickShowSerias()
    {
        UIAllSerias.Open(Open);
    }


    /// <summary>
    /// Only a stored value of exactly 0 shows the muted icon; any other value shows the sound-on
    /// icon.
    /// </summary>
    void InitVolume()
    {
        if (SystemSettings.GetValue(SystemSettings.VOLUME, SystemSettings.VOLUME_DEFAULT).Equals(0f)) //静音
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



    /// <summary>
    /// Handle of the latest slide-down tween, kept so MovePanelUp can cancel it.
    /// </summary>
    LTDescr descPanelDown;

    public void MovePanelDown()
    {
        // Slides to local y -800 over 0.5 seconds with an ease-in-back curve, then deactivates the
        // whole panel through the static field.
        descPanelDown = LeanTween.moveLocalY(panelGO, -800f, 0.5f).setOnComplete(()=>
        {
            uiShowList.SetActive(false);
            
        }).setEaseInBack();
    }
    public void MovePanelUp()
    {
        // A slide down still running is cancelled, so it does not deactivate the reopened panel.
        if (descPanelDown != null)
        {
            LeanTween.cancel(descPanelDown.id);
        }
        // Activation comes before the tween and triggers OnEnable, which rebuilds the grid; the
        // panel then slides to local y -490.
        uiShowList.SetActive(true);
        LeanTween.moveLocalY(panelGO, -490f, 0.5f).setEaseOutBack();
    }

    void VIDEO_PLAY_DURATION(IMessage message)
    {
        // The unboxing cast needs a boxed float payload, otherwise it throws InvalidCastException.
        float value = (float) message.Data;
        sliderProgress.value = value;
    }

    public void BtnClickRefreshPosition()
    {
        MessageDispatcher.SendMessage(MessageCode.PLANE_RESET, 0f);
    }

}

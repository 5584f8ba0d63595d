/*
 * Drives a screen that lists every series as a tab and shows the entries of the selected series in
 * a grid; static methods open and close it and keep one live instance. Tabs are built in Awake,
 * and the grid is rebuilt from curSelectedDataSerias on each TAB_TITLE_SELECTED broadcast and
 * after a finished VIP payment. Entries marked bpay appear only for VIP users; outside debug mode,
 * non-VIP users get a VIP tile at the end and a purchase prompt when they drag this screen's
 * scrollbar to the bottom. Choosing an entry closes the screen and then runs the previous screen's
 * action.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using com.ootii.Messages;
using DG.Tweening;

public class UIAllSerias : UIAnimation {

    /// <summary>
    /// Static, so it outlives the destroyed instance; each Open replaces it, and OpenPreUI falls
    /// back to UICameraingSerias.Open when it is null.
    /// </summary>
    private static System.Action preUIOpenAction = null;
    private List<DataBase> listDataBase = new List<DataBase>();
    private List<GridDataBaseForUIAllSerias> listGridItem = new List<GridDataBaseForUIAllSerias>();
    private DataSerias curSelectedDataSerias;
    public GameObject parentGridGO;
    public Scrollbar bar;
    /// <summary>
    /// Holds the single VIP tile so the next reload can destroy it; null while no tile is shown.
    /// </summary>
    private GameObject vipGridGO;

    public GameObject gridTabTitle;
    public GameObject gridTabTitleItem;
    /// <summary>
    /// The loaded screen object: null until the first Open and again after Close. Hide keeps it, so
    /// a later Open just reactivates it.
    /// </summary>
    private static GameObject instance = null;
    public static void Open(Action action = null)
    {
        if (instance == null)
        {
            instance = ResourceManager.Load("UIAllSerias");
            UIAllSerias script = instance.GetComponent<UIAllSerias>();
            script.ShowAnimationBottomToTop(null);
            UIManagerForExit.PushUI(instance);
        }
        else
        {
            // Reactivating reuses the same components, so Awake and Start do not run again and the
            // grid keeps whatever series it last showed.
            instance.SetActive(true);

			UIAllSerias script = instance.GetComponent<UIAllSerias>();
            script.ShowAnimationBottomToTop(null);
            UIManagerForExit.PushUI(instance);
        }

        preUIOpenAction = action;
    }

    public static void Hide()
    {
        if (instance != null)
        {
            UIManagerForExit.PopUI(instance);

            UIAllSerias script = instance.GetComponent<UIAllSerias>();
            script.HideAnimationTopToBottom(()=>{
                instance.SetActive(false);
            });
        }
    }

    public static void Close()
    {
        // Kept in a local because instance is cleared before the animation ends, so the callback
        // destroys this copy and not one loaded by a later Open.
        GameObject closing = instance;
        UIManagerForExit.PopUI(instance);
        UIAllSerias script = instance.GetComponent<UIAllSerias>();
        // instance is cleared now, so an Open during the slide-out loads a new copy, and the
        // previous screen is then not opened as well.
        instance = null;
        script.HideAnimationTopToBottom(()=>{
            GameObject.DestroyImmediate(closing);
            if (instance == null)
            {
                OpenPreUI();
            }
        });
    }

    private static void OpenPreUI()
    {
        if (preUIOpenAction!=null)
        {
            preUIOpenAction();
        }
        else{
            UICameraingSerias.Open();
        }
    }
    void Awake() {
        MessageDispatcher.AddListener(MessageCode.SELECT_GRIDSERIAS, SELECT_GRIDSERIAS);
        MessageDispatcher.AddListener(MessageCode.TAB_TITLE_SELECTED, TAB_TITLE_SELECTED);
        MessageDispatcher.AddListener(MessageCode.SCROLL_BOTTOM, SCROLL_BOTTOM);
        MessageDispatcher.AddListener(MessageCode.PAY_FINISH_VIP, PAY_FINISH_VIP);

        InitTitle();
    }

    void SCROLL_BOTTOM( IMessage rMessage)
    {
        
        if (!DataAllSerias.Instance.IsDebug()){
            if (!UserInfo.IsVip())
            {
                Scrollbar target = rMessage.Data as Scrollbar;
                // ScrollRectValueChange broadcasts to every listener, so only the scrollbar
                // assigned to this screen brings up the purchase prompt.
                if (bar==target)
                {
                    UserInfo.ShowPurchaseVIP();
                }
            }
        }
    }

    void PAY_FINISH_VIP(IMessage rMessage)
    {
        if (UserInfo.IsVip())
        {
            // Rebuilding after the purchase shows the bpay entries and, since the user is now VIP,
            // leaves out the VIP tile.
            ReloadDataSerias();
        }
        
    }

    void TAB_TITLE_SELECTED( IMessage rMessage)
    {
        curSelectedDataSerias = rMessage.Data as DataSerias;
        ReloadDataSerias();
    }

    void SELECT_GRIDSERIAS(IMessage rMessage)
    {
        // Selecting any entry closes the screen, which then opens the previous one once the
        // slide-out ends.
        Close();
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.SELECT_GRIDSERIAS, SELECT_GRIDSERIAS);
        MessageDispatcher.RemoveListener(MessageCode.TAB_TITLE_SELECTED, TAB_TITLE_SELECTED);
        MessageDispatcher.RemoveListener(MessageCode.SCROLL_BOTTOM, SCROLL_BOTTOM);
        MessageDispatcher.RemoveListener(MessageCode.PAY_FINISH_VIP, PAY_FINISH_VIP);
    }


    void Start () {

        // listAllSerias must hold at least one series; the first one is the initial selection.
        curSelectedDataSerias = DataAllSerias.Instance.listAllSerias[0];
        // After 0.5 s the broadcast highlights the matching tab and, through TAB_TITLE_SELECTED
        // here, builds the grid; until then the grid is empty.
        LeanTween.delayedCall(0.5f,()=>{
            MessageDispatcher.SendMessageData(MessageCode.TAB_TITLE_SELECTED, curSelectedDataSerias);
        });

    }

    // Update is called once per frame
    void Update () {
	    
	}


    /// <summary>
    /// 刷新
    /// </summary>
    private void ReloadDataSerias()
    {
        if (listGridItem != null)
        {
            // 删除老的
            for (int i = 0; i < listGridItem.Count; i++)
            {
                GameObject.DestroyImmediate(listGridItem[i].gameObject);
            }
            listGridItem.Clear();
        }

        if (vipGridGO != null)
        {
            GameObject.DestroyImmediate(vipGridGO);
            vipGridGO = null;
        }


        listDataBase = curSelectedDataSerias.listDataBase;

        // 添加新的
        GameObject obj_gridItem = ResourceManager.LoadPrefab("GridDataBaseForUIAllSerias");
        foreach (DataBase data in listDataBase)
        {
            // Example: a series of five entries with two marked bpay gives three items for a
            // non-VIP user and five for a VIP user.
            if (!data.bpay || UserInfo.IsVip())
            {
                GameObject obj = GameObject.Instantiate(obj_gridItem);
                Utils.RemoveNameClone(obj);
                GridDataBaseForUIAllSerias griditem = AddOneGridItem(obj, data);
                listGridItem.Add(griditem);
            }
        }

        if (!DataAllSerias.Instance.IsDebug()){
            if (!UserInfo.IsVip())
            {
                GameObject vip = GameObject.Instantiate(ResourceManager.LoadPrefab("GridDataBaseForUIAllSeriasVip"));
                Utils.RemoveNameClone(vip);
                GridDataBaseForUIAllSeriasVip grid_vip = vip.GetComponent<GridDataBaseForUIAllSeriasVip>();
                // Parented after every entry, so the VIP tile is the last child of the grid.
                vip.transform.SetParent(parentGridGO.transform, false);
                vip.transform.localPosition = Vector3.zero;
                vip.transform.localScale = Vector3.one;

                // Random.Range with int arguments excludes the upper bound, so the file is one of
                // vip1.gif to vip4.gif.
                string vipbg = "vip" + UnityEngine.Random.Range(1,5) + ".gif";
                grid_vip.filename = vipbg;

                vipGridGO = vip;
            }
        }
        
    }

    /// <summary>
    /// 添加一个item
    /// </summary>
    /// <returns>The one file item.</returns>
    /// <param name="o">O.</param>
    private GridDataBaseForUIAllSerias AddOneGridItem(GameObject o, DataBase database)
    {
        GridDataBaseForUIAllSerias grid = o.GetComponent<GridDataBaseForUIAllSerias>();
        grid.dataBase = database;
        // SetParent with worldPositionStays false keeps the prefab's local values, which are then
        // reset to zero position and unit scale.
        o.transform.SetParent(parentGridGO.transform, false);
        o.transform.localPosition = Vector3.zero;
        o.transform.localScale = Vector3.one;
        return grid;
    }

    public void BtnClickBack() {
        Close();
    }

    public void InitTitle()
    {
        List<DataSerias> listSerias = DataAllSerias.Instance.listAllSerias;
        GameObject obj_tabTitle = Resources.Load("TabTitle") as GameObject;
        for (int i = 0; i < listSerias.Count; i++)
        {
            DataSerias dataSerias = listSerias[i];
            // One tab per series, in list order; each tab's own Start shows its title after
            // dataSerias is set here.
            GameObject o = GameObject.Instantiate(obj_tabTitle);
            GridTabTitle grid = o.GetComponent<GridTabTitle>();
            grid.dataSerias = dataSerias;
            o.SetActive(true);
            o.transform.SetParent(gridTabTitle.transform, false);
        }
    }

    public override void closeui()
    {
        base.closeui();
        Close();
    }


}

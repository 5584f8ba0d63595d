/*
 * Shows one series tab title and keeps its highlight in step with the current selection. A click
 * broadcasts TAB_TITLE_SELECTED with this tab's series. Every tab, the sender included, hears that
 * message and turns black if the series equals its own, or gray otherwise. The creating screen
 * sets dataSerias right after instantiating the tab, before Start copies the title into the text.
 */
using UnityEngine;
using com.ootii.Messages;
using UnityEngine.UI;

public class GridTabTitle : MonoBehaviour {

    public Text textTitle;
    [HideInInspector]
    public DataSerias dataSerias;
    void Awake ()
    {
        // Registered in Awake and removed in OnDestroy, so a destroyed tab no longer receives the
        // broadcast.
        MessageDispatcher.AddListener(MessageCode.TAB_TITLE_SELECTED, TAB_TITLE_SELECTED);
    }

    void TAB_TITLE_SELECTED(IMessage rMessage)
    {
        DataSerias data = rMessage.Data as DataSerias;
        if (data.Equals(dataSerias))
        {
            // 当前 系列被选中
            Selected(true);
        }else{
            Selected(false);
        }
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.TAB_TITLE_SELECTED, TAB_TITLE_SELECTED);
    }

    void Start () {
        RefreshUI();
    }
    
    // Update is called once per frame
    void Update () {
	    
	}

    /// <summary>
    /// 点击时
    /// </summary>
    public void Click()
    {
        MessageDispatcher.SendMessageData(MessageCode.TAB_TITLE_SELECTED, dataSerias);
    }

    /// <summary>
    /// 选中状态 刷新UI
    /// </summary>
    /// <param name="bSelected">If set to <c>true</c> b selected.</param>
    public void Selected(bool bSelected)
    {
        if (bSelected)
        {
            textTitle.fontSize = 30;
            textTitle.color = Color.black;
            textTitle.fontStyle = FontStyle.Normal;
        }
        else
        {
            textTitle.fontSize = 30;
            textTitle.color = Color.gray;
            textTitle.fontStyle = FontStyle.Normal;
        }
    }


    /// <summary>
    /// 刷新界面显示
    /// </summary>
    public void RefreshUI()
    {
        textTitle.text = dataSerias.title;
    }
}

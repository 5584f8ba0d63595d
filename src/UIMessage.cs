/*
 * Shows one modal message dialog at a time, tracked in the static curUIMessage. Each of the three
 * Open methods loads its own prefab through ResourceManager, finds the UIMessage component in it
 * and fills in the title, body, both button labels and the callback. While a dialog is open, any
 * further Open call returns at once, so the second message is dropped rather than queued. Clicking
 * either button passes that button's label to the callback and then destroys the dialog, which
 * clears curUIMessage so the next Open can succeed.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIMessage : MonoBehaviour 
{
    /// <summary>
    /// The one open dialog. While it is non-null, every Open method returns early, and only CloseUI
    /// resets it.
    /// </summary>
    public static UIMessage curUIMessage = null;

    public Text title;
    public Text text;
    public Button btnOK;
    public Text btn1Text;
    public Button btnCancel;
    public Text btn2Text;
    public Action<string> callback;

    public Transform panelTrans;
    /// <summary>
    /// Unlike OpenUI, this variant ignores the anchor argument, so the body text keeps the prefab's
    /// alignment.
    /// </summary>
    public static void OpenUIPayRequest(string text, Action<string> action = null, string title = "提示", string btn1Name = "OK", string btn2Name = "CANCEL", TextAnchor anchor = TextAnchor.MiddleCenter)
    {
        if(curUIMessage!=null)
        {
            return;
        }
        GameObject uimessGO = ResourceManager.Load("UIMessagePayRequest" ,null);
        if(uimessGO != null)
        {
            // GetComponentInChildren also checks the loaded root itself, so the component may sit
            // on the root or on any child.
            curUIMessage =  uimessGO.GetComponentInChildren <UIMessage>();
            curUIMessage.SetText(text);
            curUIMessage.title.text = title;
            curUIMessage.btn1Text.text = btn1Name;
            curUIMessage.btn2Text.text = btn2Name;
            curUIMessage.callback = action;
        }
    }

    public static void OpenUIPayFinish(string text, Action<string> action = null, string title = "提示", string btn1Name = "OK", string btn2Name = "CANCEL", TextAnchor anchor = TextAnchor.MiddleCenter)
    {
        if(curUIMessage!=null)
        {
            return;
        }
        GameObject uimessGO = ResourceManager.Load("UIMessagePayFininsh" ,null);
        if(uimessGO != null)
        {
            curUIMessage =  uimessGO.GetComponentInChildren <UIMessage>();
            curUIMessage.SetText(text);
            curUIMessage.title.text = title;
            curUIMessage.btn1Text.text = btn1Name;
            curUIMessage.btn2Text.text = btn2Name;
            curUIMessage.callback = action;
        }
    }

    public static void OpenUI(string text, Action<string> action = null, string title = "提示", string btn1Name = "OK", string btn2Name="CANCEL", TextAnchor anchor = TextAnchor.MiddleCenter)
    {
        if(curUIMessage!=null)
        {
            return;
        }
        GameObject uimessGO = ResourceManager.Load("UIMessage" ,null);
        if(uimessGO != null)
        {
            curUIMessage =  uimessGO.GetComponentInChildren <UIMessage>();
            curUIMessage.SetText(text);
            curUIMessage.title.text = title;
            curUIMessage.btn1Text.text = btn1Name;
            curUIMessage.btn2Text.text = btn2Name;
            curUIMessage.callback = action;
            // Only this variant applies the anchor to the body text.
            curUIMessage.SetAnchor(anchor);

        }
    }

    public static void CloseUI()
    {
        if(curUIMessage==null)
        {
            return;
        }
        // Destroys the GameObject that holds the component. If the component sits below the loaded
        // root, that is a child and not the whole prefab.
        GameObject.DestroyImmediate(curUIMessage.gameObject);
        curUIMessage = null;
    }



    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetText(string str)
    {
        text.text = str;
    }

    public void SetAnchor(TextAnchor anchor)
    {
        text.alignment = anchor;
    }

    /// <summary>
    /// The callback receives the OK button's current label, for example "OK" by default or whatever
    /// btn1Name was. Callers tell the buttons apart by text, so giving both buttons the same name
    /// makes them indistinguishable.
    /// </summary>
    public void clickOK()
    {
        if(callback!=null)
        {
            callback(btn1Text.text);
        }
        // Closing happens after the callback. Any Open call made inside the callback is therefore
        // ignored, because curUIMessage is still set at that point.
        closeUI();
    }

    public void clickCancel()
    {
        if(callback!=null)
        {
            callback(btn2Text.text);
        }
        closeUI();
    }

    private void closeUI()
    {
        CloseUI();
    }

    public void ShowFromBottom()
    {
        // Places the panel below the view at local y -1280, then slides it up to -640 over 0.3
        // seconds. The x position stays at -360.
        panelTrans.localPosition = new Vector3(-360,-1280,0);
        LeanTween.moveLocalY(panelTrans.gameObject, -640, 0.3f);
    }

}

/*
 * Keeps opened UI screens in a static list used as a stack. OpenUI hides the top screen,
 * instantiates the named prefab from Resources and pushes it. CloseUI removes the newest entry
 * with that name and destroys its object.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIManager
{

    static List<UIInfo> uiList = new List<UIInfo>();

    public class UIInfo
    {
        public string name;

        public GameObject uiGO;

        public bool isSingle = true;//是否只能打开一个
    }


    public UIManager()
    {
    }

    public static void OpenUI(string uiname, bool isSingle = true)
    {
        // GetUI finds the first entry with this name. If that entry is single-only, a notice is
        // shown and nothing opens. A non-single screen can be pushed again, so duplicate entries
        // are possible.
        UIInfo uiInfo = GetUI(uiname);
        if (uiInfo != null)
        {
            if (uiInfo.isSingle)
            {
                UIMessageTimer.OpenUI("已经打开:" + uiname, 1);
                //不做任何处理
                return;
            }
        }
        //首先，隐藏当前的顶层ui
        UIInfo topUI = GetTopUI();
        // GetTopUI returns an entry only when the list holds at least two. With a single screen
        // open, that screen is not hidden.
        if(topUI!=null)
        {
            topUI.uiGO.SetActive(false);
        }

        //新建ui打开
        GameObject go = ResourceManager.Load(uiname);

        
        // go is null if the prefab is missing, but the entry is still pushed.
        uiInfo = new UIInfo();
        uiInfo.name = uiname;
        uiInfo.uiGO = go;

        uiInfo.isSingle = isSingle;

        //新ui保存进栈
        uiList.Add(uiInfo);
    }

    //先不考虑显示很多的类型，只是单个简单实现ui流程
    public static void CloseUI(string uiname)
    {
        // Searching from the end closes the newest copy when a name appears more than once.
        UIInfo uiInfo = GetUIReverse(uiname);
        if (uiInfo != null)
        {
            uiList.Remove(uiInfo);
            GameObject.DestroyImmediate(uiInfo.uiGO);
        }
    }


    private static void ShowTopUI()
    {
        if(uiList.Count>1)
        {
            UIInfo uiInfo = uiList[uiList.Count - 1];
            uiInfo.uiGO.SetActive(true);
        }
    }

    public static void PopUI()
    {
    }

    public static UIInfo GetUI(string uiname)
    {
        foreach(UIInfo uiInfo in uiList)
        {
            if (uiInfo.name.Equals(uiname))
            {
                return uiInfo;
            }
        }
        return null;
    }

    public static UIInfo GetUIReverse(string uiname)
    {
        for (int i = uiList.Count-1; i >= 0; i--)
        {
            UIInfo uiInfo = uiList[i];
            if (uiInfo != null && uiInfo.name.Equals(uiname))
            {
                return uiInfo;
            }
        }
        return null;
    }

    public static UIInfo GetTopUI()
    {
        if(uiList.Count>1)
        {
            UIInfo uiInfo = uiList[uiList.Count - 1];
            return uiInfo;
        }
        return null;
    }
}

/*
 * Checks UI and data rules in this process. Each test starts from a reset Player and a fresh
 * temporary persistent data path. Dispose closes any open message box and loading screen, clears
 * the exit stack, resets Player and deletes the folder. The tests cover view timing, message box
 * callbacks, single screen instances, config parsing and list filtering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class RulesTests : IDisposable
{
    readonly string data;

    public RulesTests()
    {
        Player.Reset();
        data = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Application.SetPersistentDataPath(data);
    }

    public void Dispose()
    {
        UIMessage.CloseUI();
        UIManager.CloseUI("UILoading");
        UIManagerForExit.listAllView.Clear();
        Player.Reset();
        Directory.Delete(data, true);
    }

    [Fact]
    public void OpenedViewsStartAfterTheOpenerAndTheBoxReportsTheLabel()
    {
        // The toast's Start reads the time OpenUI set: it must outlive 1 s and be gone after 2 s.
        UIMessageTimer.OpenUI("toast", 2f);
        // At 1 s the 2 s toast is still up; at 2.2 s it is gone.
        Player.Run(1f);
        Assert.True(GameObject.Find("UIMessageTimer"));
        Player.Run(1.2f);
        Assert.False(GameObject.Find("UIMessageTimer"));

        string pressed = null;
        UIMessage.OpenUI("first", t => pressed = t, "提示", "退出", "取消");
        // Opening a second box while the first is up leaves the first box's text shown.
        UIMessage.OpenUI("second", t => pressed = "second");
        Player.Step();
        Assert.Equal("first", GameObject.Find("UIMessage/text").GetComponent<UnityEngine.UI.Text>().text);
        // Cancel passes the cancel label to the callback and clears curUIMessage.
        UIMessage.curUIMessage.clickCancel();
        Assert.Equal("取消", pressed);
        Assert.Null(UIMessage.curUIMessage);
        Assert.False(GameObject.Find("UIMessage"));
        UIMessage.OpenUI("third", t => pressed = t, "提示", "退出", "取消");
        UIMessage.curUIMessage.clickOK();
        Assert.Equal("退出", pressed);
    }

    [Fact]
    public void ScreenStacks()
    {
        UIManager.OpenUI("UILoading");
        // The second open adds no instance and puts up an already-open toast instead.
        UIManager.OpenUI("UILoading");
        Player.Step();
        Assert.Equal("已经打开:UILoading", GameObject.Find("UIMessageTimer/textParent").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<UILoading>());
        var view = new GameObject("view");
        UIManagerForExit.PushUI(view);
        Assert.True(UIManagerForExit.PopUI(view));
        Assert.DoesNotContain(view, UIManagerForExit.listAllView);
    }

    [Fact]
    public void ConfigNeedsAVersion()
    {
        string config = File.ReadAllText(Path.Combine(HostRun.Repo, "stubs", "AssetServer", "www", "u3d", "AssetBundles", "1.0", "config.txt"));
        Assert.True(DataAllSerias.ParseJsonData(config));
        Assert.Equal(new[] { "101", "201", "203" }, DataAllSerias.Instance.GetAllUnlockDataBase().ConvertAll(d => d.id));
        // JSON without a version is rejected and leaves the previously parsed data in place.
        Assert.False(DataAllSerias.ParseJsonData("{\"release\":1,\"listAllSerias\":[]}"));
        Assert.Equal(3, DataAllSerias.Instance.GetAllUnlockDataBase().Count);
    }

    [Fact]
    public void ListDataRules()
    {
        List<ConfigData> list = GameMain.Instance.listData;
        list.Clear();
        foreach (string ui in new[] { "nouse", "a", "b" })
        {
            list.Add(new ConfigData { uiName = ui });
        }
        // A leading nouse entry is dropped from both lists.
        Assert.Equal(new[] { "a", "b" }, GameMain.Instance.GetDoubleListData().ConvertAll(c => c.uiName));
        Assert.Equal(new[] { "a", "b" }, GameMain.Instance.GetListDataWithOutNoUse().ConvertAll(c => c.uiName));
        list.Add(new ConfigData { uiName = "nouse" });
        // With nouse also last, [nouse, a, b, nouse] gives four entries in the doubled list.
        Assert.Equal(4, GameMain.Instance.GetDoubleListData().Count);
        list.RemoveAt(0);
        // Once nouse is no longer first, it is kept.
        Assert.Equal(new[] { "a", "b", "nouse" }, GameMain.Instance.GetListDataWithOutNoUse().ConvertAll(c => c.uiName));
        // listData belongs to the shared GameMain instance, so it is emptied for later tests.
        list.Clear();
    }
}

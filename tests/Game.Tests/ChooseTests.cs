/*
 * Checks how an effect is chosen: tile taps in the list, the download and video cache, the Use
 * button's refusals, the series browser and the camera screen's playback buttons. Most tests run a
 * HostRun command script and read the output through Part, which cuts it at the echoed "> command"
 * lines. The Use test runs in-process instead, against a temporary persistent data path and the
 * asset server's config, and resets Player around it.
 */
using System;
using System.IO;
using com.ootii.Messages;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ChooseTests
{
    /// <summary>The output from command `from` up to the next command `to` (or the end).</summary>
    static string Part(string output, string from, string to = null)
    {
        // If from is absent, start is -1 and Substring throws ArgumentOutOfRangeException.
        // Example: in "> a\nx\n> b\n", Part(o, "a", "b") gives "> a\nx\n".
        int start = output.IndexOf("> " + from);
        // The search starts two characters past start, beyond this match's own "> ", so Part(o,
        // "tree X", "tree") finds the next tree rather than this one.
        int end = to == null ? -1 : output.IndexOf("> " + to, start + 2);
        return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
    }

    [Fact]
    public void TileLoadsItsEffectAndVideoAndUseHandsItToTheCameraScreen()
    {
        using var host = new HostRun();
        // Taps tile 1 and then tile 0 at once, so the first tree shows tile 0 selected. The script
        // then moves the selection away and back, mutes and unmutes the video, and presses Use.
        string output = host.Run("wait 3\nsend GridSeriasDataBase#1 BtnClick\nsend GridSeriasDataBase#0 BtnClick\ntree UIShowListSerias/panelGO/gridGO\n"
            + "wait 3\ntree PlaneForClick\ntree UIShowListSerias/panelGO\n"
            + "send GridSeriasDataBase#1 BtnClick\nwait 3\nsend GridSeriasDataBase#0 BtnClick\nwait 3\ntree PlaneForClick\n"
            + "send UIShowListSerias BtnClickVolumeClose\ntree UIShowListSerias/panelGO/volumeOpenGO\n"
            + "send UIShowListSerias BtnClickVolumeOpen\nsend UIShowListSerias BtnClickUse\nwait 1\ntree UIShowListSerias\ntree UICameraingSerias\n");
        Assert.Contains("downloadedimage\n    selectedimage\n  GridSeriasDataBase\n    image sprite=?\n    undownloadimage\n    downloadedimage\n  GridSeriasDataBase\n",
            Part(output, "tree UIShowListSerias/panelGO/gridGO", "wait"));
        Assert.Contains("videoPlayer open Absolute " + Path.Combine(host.Data, "VideoCache", "effect01.mp4"), output);
        Assert.EndsWith("PlaneForClick\n  effect01\n    videoPlayer\n", Part(output, "tree PlaneForClick", "tree"));
        // Slices from the last tree of PlaneForClick, so the effect is checked again after the
        // selection went to tile 1 and back.
        Assert.EndsWith("PlaneForClick\n  effect01\n    videoPlayer\n", Part(output.Substring(output.LastIndexOf("> tree PlaneForClick")), "tree PlaneForClick", "send"));
        string list = Part(output, "tree UIShowListSerias/panelGO\n", "send");
        Assert.Contains("      image sprite=?\n      selectedimage\n    GridSeriasDataBase\n      image sprite=?\n    GridSeriasDataBase\n", list);
        // The slider value must start with 0. followed by a digit from 1 to 9, so a progress of
        // 0.1 or more and below 1.
        Assert.Matches("sliderProgress slider=0\\.[1-9]", list);
        Assert.Contains("videoPlayer volume 0\n> tree UIShowListSerias/panelGO/volumeOpenGO\nerror: not found", output);
        Assert.Contains("videoPlayer volume 1", Part(output, "send UIShowListSerias BtnClickVolumeOpen", "send"));
        Assert.Contains("error: not found: UIShowListSerias", Part(output, "tree UIShowListSerias\n", "tree"));
        Assert.Contains("UICameraingSerias\n  BtnBackGO", Part(output, "tree UICameraingSerias"));
    }

    [Fact]
    public void MissingVideoIsNotSavedAndIsAskedForAgain()
    {
        // CopyWww gives a copy of the asset server's files that the test may change; deleting the
        // video there leaves the server with no effect01.mp4.
        string www = HostRun.CopyWww();
        File.Delete(Path.Combine(www, "u3d", "AssetBundles", "Resources", "effect01.mp4"));
        using var host = new HostRun(www);
        string output = host.Run("wait 3\nsend GridSeriasDataBase#0 BtnClick\nwait 3\nsend GridSeriasDataBase#1 BtnClick\nwait 3\nsend GridSeriasDataBase#0 BtnClick\nwait 3\n");
        Assert.False(File.Exists(Path.Combine(host.Data, "VideoCache", "effect01.mp4")));
        // Three pieces mean two download lines, one for each tap of tile 0: the missing video was
        // not cached, so the second tap asks for it again.
        Assert.Equal(3, output.Split("start download:http://assets.example/u3d/AssetBundles/Resources/effect01.mp4").Length);
    }

    [Fact]
    public void UseRefusesWithoutSelectionUncachedBundleOrVipForPaidEntries()
    {
        string data = Path.Combine(Path.GetTempPath(), "choose-" + Guid.NewGuid().ToString("N"));
        Player.Reset();
        // The persistent data path points at a new temporary folder, so AssetBundleCache starts
        // empty.
        Application.SetPersistentDataPath(data);
        try
        {
            Assert.True(DataAllSerias.ParseJsonData(File.ReadAllText(Path.Combine(HostRun.Repo, "stubs", "AssetServer", "www", "u3d", "AssetBundles", "1.0", "config.txt"))));
            UIShowListSerias.Open();
            var list = Object.FindObjectOfType<UIShowListSerias>();
            // Presses Use and returns the toast's text, destroying the toast at once so the next
            // call finds only the new one.
            Func<string> use = () =>
            {
                list.BtnClickUse();
                var toast = Object.FindObjectOfType<UIMessageTimer>();
                Object.DestroyImmediate(toast.gameObject);
                return toast.text.text;
            };
            Assert.Equal("请选择一个特效", use());
            GridSeriasDataBase tile = list.GetComponentInChildren<GridSeriasDataBase>();
            // Gives the tile the first series' second entry and sends the selection message for
            // it.
            tile.dataBase = DataAllSerias.Instance.listAllSerias[0].listDataBase[1];
            MessageDispatcher.SendMessageData(MessageCode.SELECTED_GRIDSERIAS_DATABASE, tile, 0);
            Assert.Equal("资源加载中...", use());
            Directory.CreateDirectory(Path.Combine(data, "AssetBundleCache"));
            // An empty file named after the bundle is enough for the bundle to count as cached,
            // which moves the refusal on to the VIP check.
            File.WriteAllText(Path.Combine(data, "AssetBundleCache", "effect02"), string.Empty);
            Assert.Equal("您还不是会员", use());
            // None of the three presses opened the camera screen.
            Assert.False(Object.FindObjectOfType<UICameraingSerias>());
        }
        finally
        {
            Player.Reset();
            Directory.Delete(data, true);
        }
    }

    [Fact]
    public void BrowserListsFreeEntriesOfTheTabAndPutsTheChosenOneFirstInTheHistory()
    {
        using var host = new HostRun();
        // Opens the browser, switches to the second tab and picks an entry. From the list it then
        // opens the browser again through the More tile and backs out.
        string output = host.Run("wait 3\nsend UIShowListSerias BtnClickShowSerias\nwait 1\ntree UIAllSerias\n"
            + "send TabTitle(Clone)#1 Click\nwait 0.5\ntree UIAllSerias/panelRoot/ScrollView/parentGridGO\n"
            + "send GridDataBaseForUIAllSerias ClickGrid\nwait 2\ntree UIAllSerias\ntree UIShowListSerias/panelGO/gridGO\ntree PlaneForClick\n"
            + "send GridSeriasDataBaseMore ClickMore\nwait 1\nsend UIAllSerias BtnClickBack\nwait 1.5\ntree UIAllSerias\ntree UIShowListSerias\n");
        string first = Part(output, "send UIShowListSerias BtnClickShowSerias", "send");
        Assert.Contains("textTitle \"Series A\"\n      TabTitle(Clone)\n        textTitle \"Series B\"", first);
        Assert.Contains("imageBG sprite=?\n          gifPlayer\n          imageTitleBG\n            textTitle \"Effect 01\"\n          textDesc \"Free effect 1\"", first);
        Assert.DoesNotContain("Effect 02", first);
        Assert.Contains("GridDataBaseForUIAllSeriasVip", first);
        // The VIP tile's animation must load one of vip1.gif to vip4.gif.
        Assert.Matches("gifPlayer init .*vip[1-4]\\.gif", first);
        Assert.Contains("gifPlayer play", first);
        string second = Part(output, "tree UIAllSerias/panelRoot", "send");
        Assert.Contains("textTitle \"Effect 03\"", second);
        string chosen = Part(output, "send GridDataBaseForUIAllSerias ClickGrid", "send");
        Assert.Contains("error: not found: UIAllSerias", chosen);
        Assert.Contains("gridGO\n  GridSeriasDataBase\n    image sprite=?\n    selectedimage\n  GridSeriasDataBase\n", chosen);
        Assert.Contains("PlaneForClick\n  effect03\n", chosen);
        Assert.Contains("\"USE_HISTORY\":\"201\"", File.ReadAllText(Path.Combine(host.Data, "PlayerPrefs.json")));
        string back = Part(output, "send UIAllSerias BtnClickBack");
        Assert.Contains("error: not found: UIAllSerias", back);
        Assert.Contains("UIShowListSerias\n  panelGO\n    gridGO", back);
    }

    [Fact]
    public void CameraScreenPlaysPausesMutesAndReturns()
    {
        using var host = new HostRun();
        // Opens the camera screen with nothing chosen and backs out, then picks and uses tile 0.
        // It then tries pause, play, unmute, the market round trip and the back button.
        string output = host.Run("wait 3\nopen UICameraingSerias\nwait 1\n"
            + "send UICameraingSerias ClickBackBtn\nsend GridSeriasDataBase#0 BtnClick\nwait 2\nsend UIShowListSerias BtnClickUse\nwait 1\ntree UICameraingSerias\n"
            + "send UICameraingSerias ClickPauseVideo\nsend UICameraingSerias ClickPlayVideo\nsend UICameraingSerias BtnClickVolumeOpen\ntree UICameraingSerias/BtnVolumeOpenGO\n"
            + "send UICameraingSerias BtnClickOpenMarket\nwait 1\ntree UIAllSerias/panelRoot/BtnBack\nsend UIAllSerias BtnClickBack\nwait 1.5\ntree UICameraingSerias/BtnMarketGO\n"
            + "send UICameraingSerias ClickBackBtn\nwait 1.1\ntree UICameraingSerias\ntree UIShowListSerias/panelGO/gridGO\n");
        string screen = Part(output, "tree UICameraingSerias\n", "send");
        Assert.Contains("BtnBackGO\n  BtnStartRecordGO\n  ImageCircleRecorder\n  BtnSwitchTakePhotoGO\n", screen);
        Assert.Contains("BtnMarketGO\n  BtnVolumeOpenGO\n  BtnPauseGO\n", screen);
        Assert.Contains("videoPlayer pause", Part(output, "send UICameraingSerias ClickPauseVideo", "send"));
        Assert.Contains("videoPlayer play", Part(output, "send UICameraingSerias ClickPlayVideo", "send"));
        // Unmuting sets the volume to 1 and takes the unmute button out of the tree.
        Assert.Contains("videoPlayer volume 1\n> tree UICameraingSerias/BtnVolumeOpenGO\nerror: not found", output);
        // Opening the market pauses the video, and backing out of it plays the video again.
        Assert.Contains("videoPlayer pause\n", Part(output, "send UICameraingSerias BtnClickOpenMarket", "send"));
        Assert.DoesNotContain("error", Part(output, "tree UIAllSerias/panelRoot/BtnBack", "send"));
        Assert.Contains("videoPlayer play", Part(output, "send UIAllSerias BtnClickBack", "tree"));
        Assert.DoesNotContain("error", Part(output, "tree UICameraingSerias/BtnMarketGO", "send"));
        // With no end given, Part runs to the end of the output, so this slice covers the back
        // button and the last two trees.
        string back = Part(output, "wait 1.1");
        Assert.Contains("error: not found: UICameraingSerias", back);
        Assert.Contains("  GridSeriasDataBase\n    image sprite=?\n    selectedimage\n", back);
    }
}

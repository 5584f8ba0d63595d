/*
 * Drives the Host through the effect screens built from EarlierScreens.json, sending one command
 * script per run and reading back the echoed commands and tree dumps it prints. At cuts out the
 * block that one command printed, and Count tallies markers in that block. Assertions use them to
 * check which tile holds the selection image, which effect sits under PlaneForClick and which
 * toasts appeared. Some tests first edit the server data or the list, or keep stdin open so the
 * take folder can be inspected mid-run.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The earlier screens on listdata from EarlierScreens.json (nouse + effect01..04 in the video bundles).</summary>
public class EarlierScreensTests
{
    /// <summary>
    /// Each script begins with a 3 s wait and then listdata with this file, so the screens opened
    /// afterwards use its entries.
    /// </summary>
    static readonly string Start = "wait 3\nlistdata " + Path.Combine(HostRun.Repo, "tests", "Game.Tests", "EarlierScreens.json") + "\n";

    /// <summary>What the n-th run of this command printed.</summary>
    static string At(string output, string command, int n = 0)
    {
        // Starting at -1 with searches from i + 1, the first search covers the whole output and
        // each later one resumes past the last match, so n = 1 returns the second echo; the assert
        // carries the full output as its message when too few runs were echoed.
        int i = -1;
        for (int k = 0; k <= n; k++)
        {
            // The trailing newline keeps "tree UIShowList" from matching the echo of "tree
            // UIShowList/gridGO".
            i = output.IndexOf("> " + command + "\n", i + 1);
            Assert.True(i >= 0, output);
        }
        int end = output.IndexOf("\n> ", i + 1);
        return end < 0 ? output.Substring(i) : output.Substring(i, end - i);
    }

    static int Count(string text, string part)
    {
        // Split gives one more piece than there are non-overlapping matches: "a-b-a" split on "a"
        // has three pieces, so the count is 2.
        return text.Split(part).Length - 1;
    }

    [Fact]
    public void UIMainGridDropdownAndTakes()
    {
        using var host = new HostRun();
        string g = "UIMain/panelReadyCameraGO/btnPanelGO/gridGO", takes = Path.Combine(host.Data, "Movies", "TX");
        // Starts at -1 so the assert below fails if the mid-run step never ran.
        int kept = -1;
        // The first script ends at the tree PlaneSphere echo, after back and cancel dropped the
        // recording; only then is the take folder counted, and the second script records again and
        // confirms.
        string output = host.Run(Start + "open UIMain\nsend " + g + "/EffectGridItem#1 BtnClick\nwait 1\ntree PlaneForClick\ntree " + g
            + "\nsend UIMain InitDropDownList\nsend UIMain SelectedIndex 2\ntree PlaneForClick\nsend UIMain SelectedIndex 0\ntree PlaneForClick"
            + "\nsend UIMain StartRecord\nwait 5.5\ntree UIMain/panelCameraingGO\ntree Root\nsend UIMain BtnClickBackCameraingView\nsend UIMessage clickCancel"
            + "\nwait 0.5\ntree PlaneSphere\n", "> tree PlaneSphere", () => kept = Directory.GetFiles(takes).Length,
            "send UIMain StartRecord\nwait 5.5\nsend UIMain BtnClickOKCameraingView\ntree UIMessageTimer\nwait 2.5\ntree UIMessageTimer\ntree UIShare\ntree UIMain\n");
        Assert.Equal(0, kept);
        Assert.Contains("  effect01\n    videoPlayer", At(output, "tree PlaneForClick"));
        string grid = At(output, "tree " + g);
        Assert.Equal(1, Count(grid, "imageSelected"));
        // Piece 0 precedes the first tile and piece 2 is the second tile, the one sent as #1, so
        // tile indices are zero-based.
        Assert.Contains("imageSelected", grid.Split("EffectGridItem\n")[2]);
        Assert.Contains("SA_Animal_Chick", At(output, "tree PlaneForClick", 1));
        // With dropdown index 0 the plane prints with no children.
        Assert.Equal("> tree PlaneForClick\nPlaneForClick", At(output, "tree PlaneForClick", 2));
        string take = At(output, "tree UIMain/panelCameraingGO");
        Assert.Contains("slider=5.5", take);
        Assert.Contains("btnOKClickGO", take);
        Assert.Contains("  WaterMaskLogo\n  PlaneVideo", At(output, "tree Root"));
        Assert.Contains("正在保存视频...", At(output, "tree UIMessageTimer"));
        Assert.Contains("已保存到本地相册", At(output, "tree UIMessageTimer", 1));
        string main = At(output, "tree UIMain");
        Assert.Contains("imageRedDotGO", main);
        Assert.Contains("dropdown=0[无特效|大头儿子|Chick|", main);
        Assert.Contains("BtnShare", At(output, "tree UIShare"));
        // Only the confirmed second take is kept.
        Assert.Single(Directory.GetFiles(takes, "TX_*.mp4"));
    }

    [Fact]
    public void UIShowListV2GridSelectAndUse()
    {
        // The server serves this copy, so removing videoeffect04 affects this test alone; HostRun
        // deletes the copy on dispose.
        string www = HostRun.CopyWww();
        Directory.Delete(Path.Combine(www, "u3d", "AssetBundles", "1.0", "videoeffect04"), true);
        using var host = new HostRun(www);
        string g = "UIShowListV2/gridGO/EffectGridItem2";
        // "tree UIMessageTimer#1" addresses the second toast, raised after selecting tile #3, and
        // At treats it as a different command from plain "tree UIMessageTimer".
        string output = host.Run(Start + "open UIShowListV2\nsend UIShowListV2 BtnClickUse\ntree UIMessageTimer\nwait 1.1\nsend " + g + "#3 BtnClick"
            + "\nsend UIShowListV2 BtnClickUse\ntree UIMessageTimer#1\nsend " + g + "#0 BtnClick\ntree UIShowListV2/gridGO\nsend UIShowListV2 BtnClickUse\nwait 1"
            + "\ntree PlaneForClick\ntree UIShowListV2\n");
        Assert.Contains("请选择一个特效", At(output, "tree UIMessageTimer"));
        Assert.Contains("正在下载中...", At(output, "tree UIMessageTimer#1"));
        string grid = At(output, "tree UIShowListV2/gridGO");
        Assert.Equal(1, Count(grid, "selectedimage"));
        // After clicking #0, the only selection image is in the first tile.
        Assert.Contains("selectedimage", grid.Split("EffectGridItem2\n")[1]);
        Assert.Contains("  effect01\n    videoPlayer", At(output, "tree PlaneForClick"));
        Assert.Contains("not found: UIShowListV2", At(output, "tree UIShowListV2"));
    }

    [Fact]
    public void UIShowListPagerSnapsToTheNearestPage()
    {
        using var host = new HostRun();
        string c = "UIShowList/centerOnChild";
        // The pointer moves 400 px left from x=600, in two 200 px steps, before release.
        string output = host.Run(Start + "open UIShowList\nwait 0.5\ntree UIShowList\npointer " + c + " begindrag 600 600\npointer " + c + " drag 400 600 -200 0"
            + "\npointer " + c + " drag 200 600 -200 0\npointer " + c + " enddrag 200 600\nwait 0.5\ntree UIShowList\nsend " + c + " ToRight\nwait 0.5\ntree UIShowList"
            + "\nsend UIShowList BtnClickUse\nwait 1\ntree PlaneForClick\n");
        string[] first = At(output, "tree UIShowList").Split("EffectGridItem1\n");
        // Five pieces mean four tiles; the last piece also holds what follows the last tile,
        // including the arrows.
        Assert.Equal(5, first.Length);
        Assert.Contains("bgGO", first[1]);
        Assert.DoesNotContain("leftArrowGO", first[4]);
        string[] snapped = At(output, "tree UIShowList", 1).Split("EffectGridItem1\n");
        // After release one bgGO remains, on the third tile, and both arrows show; ToRight then
        // reaches the fourth tile, which hides the right arrow.
        Assert.Equal(1, Count(string.Join("", snapped), "bgGO"));
        Assert.Contains("bgGO", snapped[3]);
        Assert.Contains("leftArrowGO", snapped[4]);
        Assert.Contains("rightArrowGO", snapped[4]);
        string[] last = At(output, "tree UIShowList", 2).Split("EffectGridItem1\n");
        Assert.Contains("bgGO", last[4]);
        Assert.DoesNotContain("rightArrowGO", last[4]);
        Assert.Contains("  effect04\n    videoPlayer", At(output, "tree PlaneForClick"));
    }

    [Fact]
    public void UITurnRoundSnapsToTheNearestSlot()
    {
        using var host = new HostRun();
        string a = "UITurnRound/canvasRectTrans/AvatarManager";
        // First a 60 px drag from x=360, then a 300 px drag in three 100 px steps.
        string output = host.Run(Start + "open UITurnRound\nwait 0.5\npointer " + a + " begindrag 360 300\npointer " + a + " drag 420 300 60 0\npointer " + a
            + " enddrag 420 300\nwait 0.5\npointer " + a + " begindrag 360 300\npointer " + a + " drag 460 300 100 0\npointer " + a + " drag 560 300 100 0\npointer "
            + a + " drag 660 300 100 0\npointer " + a + " enddrag 660 300\nwait 0.5\ntree " + a + "\nsend UITurnRound/canvasRectTrans ClickUse\nwait 1\ntree PlaneForClick\n");
        // Three Selected: lines are expected: effect01 twice, because the 60 px drag leaves
        // effect01 selected, then effect04 after the 300 px drag.
        string[] selected = output.Split('\n').Where(l => l.StartsWith("Selected:")).ToArray();
        Assert.Equal(new[] { "Selected:effect01", "Selected:effect01", "Selected:effect04" }, selected);
        string tree = At(output, "tree " + a);
        Assert.Equal(1, Count(tree, "bgGO"));
        Assert.Contains("bgGO\n    Text \"4\"", tree);
        Assert.Contains("  effect04\n    videoPlayer", At(output, "tree PlaneForClick"));

        // Eight items 45 degrees apart: a one-step turn selects the new front one, not a neighbour.
        using var eight = new HostRun();
        string list = Path.Combine(eight.Data, "eight.json"), json = File.ReadAllText(Path.Combine(HostRun.Repo, "tests", "Game.Tests", "EarlierScreens.json"));
        // The entries from effect01 to the end are appended after the last entry by replacing the
        // closing "}\n]", which keeps the array valid; this relies on the file ending with exactly
        // that text, line feed included.
        File.WriteAllText(list, json.Replace("}\n]", "},\n" + json.Substring(json.IndexOf("{ \"name\": \"effect01\"")).TrimStart()));
        output = eight.Run("wait 3\nlistdata " + list + "\nopen UITurnRound\nwait 0.5\npointer " + a + " begindrag 360 300\npointer " + a + " drag 501 300 141 0\npointer "
            + a + " enddrag 501 300\nwait 0.5\n");
        // One 141 px drag moves the selection from effect01 to effect04.
        Assert.Equal(new[] { "Selected:effect01", "Selected:effect04" }, output.Split('\n').Where(l => l.StartsWith("Selected:")).ToArray());
    }

    [Fact]
    public void UICameraingDelayedRecordToUIShare()
    {
        using var host = new HostRun();
        // The first StopRecord comes 3.5 s after StartRecordDelay and is too early; the second, 5
        // s later, saves.
        string output = host.Run(Start + "open UIShowList\nsend UIShowList BtnClickUse\nwait 1\nsend UICameraing StartRecordDelay\nwait 1.5\ntree UICameraing"
            + "\nwait 2\nsend UICameraing StopRecord\ntree UIMessageTimer\nwait 5\nsend UICameraing StopRecord\ntree UILoading\nwait 1\ntree UICameraing"
            + "\nsend UICameraing BtnClickOKCameraingView\nwait 0.5\ntree UIShare\ntree UICameraing\n");
        Assert.Contains("BtnDelayHintText \"2\"", At(output, "tree UICameraing"));
        Assert.Contains("拍摄时间太短", At(output, "tree UIMessageTimer"));
        Assert.Contains("正在保存...", At(output, "tree UILoading"));
        string saved = At(output, "tree UICameraing", 1);
        Assert.Contains("btnOKClickGO", saved);
        Assert.Contains("btnBackClickGO", saved);
        Assert.Contains("BtnShare", At(output, "tree UIShare"));
        Assert.Contains("not found: UICameraing", At(output, "tree UICameraing", 2));
        // Sorting the extensions makes the check independent of the order the files are listed in.
        string[] files = Directory.GetFiles(Path.Combine(host.Data, "Movies", "TX")).Select(Path.GetExtension).OrderBy(e => e).ToArray();
        Assert.Equal(new[] { ".jpg", ".mp4" }, files);
    }
}

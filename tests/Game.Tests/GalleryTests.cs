/*
 * Seeds the run's gallery folder with two videos and a photo, each with a .jpg beside it and each
 * with its own image size and write time. It then drives the Host through the folder screen and
 * its viewers, checking the tiles, the deleted files and the saved copies. Tile order and the NxN
 * texture sizes in tree dumps tell the seeded files apart. The last test instead runs a ShareMono
 * in this process, stepping Player by hand and capturing Console output.
 */
using System;
using System.IO;
using cn.sharesdk.unity3d;
using UnityEngine;
using Xunit;

public class GalleryTests
{
    /// <summary>
    /// Callers append the zero-based tile index after the #.
    /// </summary>
    const string Grid = "UIOpenFolder/panelRoot/parentGridGO/FileGridItem#";

    // TX_c.mp4 (oldest, 5x5 thumbnail), TX_a.mp4 (4x4), PHOTO_TX_b.png (newest, 3x3) under the gallery folder.
    static string AddFiles(HostRun host)
    {
        // The trailing separator lets callers append file names directly.
        string dir = Path.Combine(host.Data, "Movies", "TX") + "/";
        Directory.CreateDirectory(dir);
        Add(dir + "TX_c.mp4", 5, new DateTime(2023, 12, 1));
        Add(dir + "TX_a.mp4", 4, new DateTime(2024, 1, 1));
        Add(dir + "PHOTO_TX_b.png", 3, new DateTime(2024, 1, 2));
        return dir;
    }

    static void Add(string file, int size, DateTime time)
    {
        // The media file holds a size x size PNG, and the .jpg beside it, named through
        // ChangeExtension, has the same size, so texture=NxN in a tree dump identifies the file.
        File.WriteAllBytes(file, new Texture2D(size, size).EncodeToPNG());
        File.WriteAllBytes(Path.ChangeExtension(file, ".jpg"), new Texture2D(size, size).EncodeToJPG());
        // Only the media file gets the set write time; newest first, this orders b, a, c.
        File.SetLastWriteTime(file, time);
    }

    static string Part(string output, string from, string to = "\n> ")
    {
        // Only the first echo of from is found, so callers slice the output first to reach a later
        // one.
        int start = output.IndexOf("> " + from);
        Assert.True(start >= 0, from);
        int end = output.IndexOf(to, start + 1);
        return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
    }

    [Fact]
    public void GalleryListsNewestFirstWithThumbnailsAndTogglesDeleteMode()
    {
        using var host = new HostRun();
        AddFiles(host);
        string output = host.Run("wait 3\nsend UIShowListSerias BtnClickOpenFolder\nwait 1\ntree UIOpenFolder\n"
            + "send UIOpenFolder BtnClickDel\ntree UIOpenFolder/panelRoot\nsend UIOpenFolder BtnClickDelDone\ntree UIOpenFolder/panelRoot\n");
        string tree = Part(output, "tree UIOpenFolder\n");
        // Newest first: the 3x3 photo without a play icon, then the 4x4 and 5x5 videos, each with
        // one.
        Assert.Contains("FileGridItem\n        rawImage texture=3x3\n      FileGridItem\n        rawImage texture=4x4\n        imageVideoPlay\n"
            + "      FileGridItem\n        rawImage texture=5x5\n        imageVideoPlay", tree);
        Assert.DoesNotContain("panelNoPhoto", tree);
        Assert.Contains("submit success", output);
        string on = Part(output, "tree UIOpenFolder/panelRoot\n");
        // Delete mode shows btnDelGO three times, once per tile, plus btnDelDoneGO.
        Assert.Equal(3, on.Split("btnDelGO").Length - 1);
        Assert.Contains("btnDelDoneGO", on);
        // Slicing from BtnClickDelDone makes Part find the second panelRoot dump.
        string off = Part(output.Substring(output.IndexOf("BtnClickDelDone")), "tree UIOpenFolder/panelRoot\n");
        Assert.Equal(1, off.Split("btnDelGO").Length - 1);
        Assert.DoesNotContain("btnDelBGGO", off);

        // A run with no seeded files shows panelNoPhoto and no tiles.
        using var empty = new HostRun();
        string none = empty.Run("wait 3\nopen UIOpenFolder\nwait 1\ntree UIOpenFolder\n");
        Assert.Contains("panelNoPhoto", Part(none, "tree UIOpenFolder"));
        Assert.DoesNotContain("FileGridItem", none);
    }

    [Fact]
    public void DeleteFromATileAndFromTheViewersDropsTheTileAndFiles()
    {
        using var host = new HostRun();
        string dir = AddFiles(host);
        // Tile 2, the oldest video, is deleted from its tile; then tile 1, the other video, is
        // deleted from UIShare, and tile 0, the photo, from UIShareImage, each confirmed with
        // clickOK.
        string output = host.Run("wait 3\nopen UIOpenFolder\nwait 1\n"
            + "send " + Grid + "2 BtnClickDelete\nsend UIMessage clickOK\nwait 0.5\ntree UIOpenFolder/panelRoot/parentGridGO\n"
            + "send " + Grid + "1 BtnClick\nwait 0.5\nsend UIShare BtnClickDelete\nsend UIMessage clickOK\nwait 0.5\ntree UIOpenFolder/panelRoot/parentGridGO\n"
            + "send " + Grid + "0 BtnClick\nwait 0.5\nsend UIShareImage BtnClickDelete\nsend UIMessage clickOK\nwait 0.5\ntree\n");
        // Deleting a video removes its .jpg as well.
        Assert.False(File.Exists(dir + "TX_c.mp4") || File.Exists(dir + "TX_c.jpg"));
        Assert.False(File.Exists(dir + "TX_a.mp4") || File.Exists(dir + "TX_a.jpg"));
        Assert.False(File.Exists(dir + "PHOTO_TX_b.png"));
        // Piece 0 precedes the first tree, so pieces 1 to 3 are the three dumps in order.
        string[] trees = output.Split("> tree");
        Assert.Equal(2, trees[1].Split("FileGridItem\n").Length - 1);
        Assert.DoesNotContain("5x5", trees[1]);
        Assert.Equal(1, trees[2].Split("FileGridItem\n").Length - 1);
        Assert.Contains("3x3", trees[2]);
        // The last dump shows UIOpenFolder still open, with no tiles and no viewer.
        Assert.DoesNotContain("FileGridItem", trees[3]);
        Assert.DoesNotContain("UIShare", trees[3]);
        Assert.Contains("UIOpenFolder", trees[3]);
    }

    [Fact]
    public void ViewersPlayShareAndSaveToTheCameraFolder()
    {
        using var host = new HostRun();
        AddFiles(host);
        // Tile 1 is the 4x4 video and tile 0 the 3x3 photo; the 11 s wait lets the video play to
        // its end.
        string output = host.Run("wait 3\nopen UIOpenFolder\nwait 1\nsend " + Grid + "1 BtnClick\nwait 0.5\ntree UIShare\n"
            + "send UIShare BtnClickPauseVideo\ntree UIShare\nsend UIShare BtnClickPlayVideo\nwait 11\ntree UIShare\n"
            + "send UIShare BtnClickShareByWechat\nsend UIShare BtnClickSaveToLocal\ntree UIMessageTimer\nsend UIShare BtnClickFinish\n"
            + "send " + Grid + "0 BtnClick\nwait 0.5\ntree UIShareImage\nsend UIShareImage BtnClickShareByWechat\n"
            + "send UIShareImage BtnClickSaveToLocal\nsend UIShareImage BtnClickFinish\ntree UIOpenFolder/panelRoot/parentGridGO\n");
        string[] trees = output.Split("> tree");
        // While the video plays, the pause button shows and the bottom panel is hidden; pausing or
        // reaching the end shows the play button and the panel.
        Assert.Contains("btnPause", trees[1]);
        Assert.DoesNotContain("PanelBottomGO", trees[1]);
        Assert.Contains("btnPlay\n  PanelBottomGO", trees[2]);
        Assert.Contains("mediaPlayerCtrl end", output);
        Assert.Contains("btnPlay\n  PanelBottomGO", trees[3]);
        Assert.Contains("TX_a.mp4 (video/mp4) -> Success", output);
        Assert.Contains("保存成功", trees[4]);
        Assert.Contains("texture=3x3", trees[5]);
        Assert.Contains("PHOTO_TX_b.png (image/*) -> Success", output);
        // Sharing and saving delete nothing: the grid still has three tiles.
        Assert.Equal(3, trees[6].Split("FileGridItem\n").Length - 1);
        string camera = ConstSettings.ANDROID_SYSTEM_CAMERA_PATH;
        // The saved file's bytes equal the 4x4 PNG that Add wrote.
        Assert.Equal(new Texture2D(4, 4).EncodeToPNG(), File.ReadAllBytes(Path.Combine(camera, "TX_a.mp4")));
        Assert.True(File.Exists(Path.Combine(camera, "PHOTO_TX_b.png")));
        // Dispose only removes the run's data folder, so the copies in the camera folder are
        // deleted here.
        File.Delete(Path.Combine(camera, "TX_a.mp4"));
        File.Delete(Path.Combine(camera, "PHOTO_TX_b.png"));
    }

    [Fact]
    public void ShareResultShowsSuccessFailureAndCancel()
    {
        Player.Reset();
        var log = new StringWriter();
        TextWriter stdout = Console.Out;
        // Console output is captured so the share log lines can be checked after stdout is
        // restored.
        Console.SetOut(log);
        try
        {
            var share = new GameObject("ShareMono").AddComponent<ShareSDK>().gameObject.AddComponent<ShareMono>();
            Player.Step();
            share.Share(PlatformType.WeChat, "text", "title", "http://share.example/");
            Assert.Equal("分享成功.", Notice());
            share.ShareFile(PlatformType.WeChat, "text", "title", "/no/such.mp4", null, null);
            // A missing file gives the failure text followed by the error message.
            Assert.Equal("分享失败:file not found: /no/such.mp4", Notice());
            // NextOutcome sets the result of the next share, here a cancel.
            ShareSDK.NextOutcome = ResponseState.Cancel;
            share.ShareVideo(PlatformType.QQ, "text", "title", "/no/such.mp4");
            Assert.Equal("取消分享.", Notice());
        }
        finally
        {
            Console.SetOut(stdout);
            // The finally restores stdout and resets Player even when an assert fails.
            Player.Reset();
        }
        string output = log.ToString();
        Assert.Contains("share: 分享成功", output);
        Assert.Contains("share: 点击分享", output);
        Assert.Contains("share: 分享失败file not found", output);
        Assert.Contains("share: 取消分享", output);
    }

    // The notice the share's result put up; it is gone after its 2 s.
    static string Notice()
    {
        // Two steps let the notice appear before its text is read; 3 s of play then outlasts it.
        Player.Step();
        Player.Step();
        string text = UnityEngine.Object.FindObjectOfType<UIMessageTimer>().text.text;
        Player.Run(3);
        Assert.Null(UnityEngine.Object.FindObjectOfType<UIMessageTimer>());
        return text;
    }
}

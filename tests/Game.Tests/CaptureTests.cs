/*
 * Drives the recording and photo flows of the camera screen through a HostRun script, then checks
 * the printed output and the files written under Movies/TX in the host's data folder. Each host
 * script starts with ToCamera to reach the camera screen, then sends button methods, waits and
 * prints trees. Assertions slice the output at the echoed "> command" lines, so the order of the
 * commands fixes which slice each check reads. The last test skips the host and drives the same
 * message in-process with Player.Step, resetting Player before and after.
 */
using System.IO;
using System.Linq;
using System.Text;
using com.ootii.Messages;
using UnityEngine;
using Xunit;

public class CaptureTests
{
    /// <summary>
    /// Waits, taps the first tile in the list's grid, waits, then presses Use; every host script in
    /// this class starts with this.
    /// </summary>
    const string ToCamera = "wait 3\nsend UIShowListSerias/panelGO/gridGO/GridSeriasDataBase#0 BtnClick\nwait 3\nsend UIShowListSerias BtnClickUse\nwait 1\n";

    static string Tx(HostRun host)
    {
        return Path.Combine(host.Data, "Movies", "TX");
    }

    /// <summary>
    /// Returns (0, 0) when the file is missing or LoadImage fails, so a missing image fails the
    /// equality asserts instead of throwing here.
    /// </summary>
    static Vector2 Size(string file)
    {
        var t = new Texture2D(2, 2);
        return File.Exists(file) && t.LoadImage(File.ReadAllBytes(file)) ? new Vector2(t.width, t.height) : Vector2.zero;
    }

    /// <summary>
    /// Counts non-overlapping occurrences: "a-b-a" split on "a" gives three pieces, so the count is
    /// 2.
    /// </summary>
    static int Count(string text, string part)
    {
        return text.Split(part).Length - 1;
    }

    [Fact]
    public void RecordRefusesShortTakesSavesVideoAndThumbnailAndAGivenUpTakeIsDeleted()
    {
        using var host = new HostRun();
        string video = null;
        string header = null;
        Vector2 thumb = Vector2.zero;
        // The first script backs out and cancels the dialog, starts a take and stops it at 2 s,
        // stops again 3 s later, and prints the bare tree twice while the take is saved. host.Run
        // is also handed the marker "UIShare filefullpath:", the lambda that reads the video's
        // first line and its thumbnail size, and a trailing script that finishes the share, backs
        // out and cancels the dialog.
        string output = host.Run(ToCamera + "send UICameraingSerias BtnClickBackCameraingView\nsend UIMessage clickCancel\ntree UIMessage\n"
            + "send UICameraingSerias StartRecord\nwait 2\nsend UICameraingSerias StopRecord\nwait 1\n"
            + "tree PlaneForClick\nwait 3\nsend UICameraingSerias StopRecord\nwait 0.5\ntree\nwait 1.5\ntree\n",
            "UIShare filefullpath:", () =>
            {
                // Kept to assert after the run: a throw here would leave the Host waiting on stdin.
                video = Directory.GetFiles(Tx(host), "TX_*.mp4").FirstOrDefault() ?? "";
                header = File.Exists(video) ? File.ReadLines(video, Encoding.ASCII).First() : "";
                thumb = Size(Path.ChangeExtension(video, ".jpg"));
            },
            "send UIShare BtnClickFinish\nwait 1\nsend UICameraingSerias BtnClickBackCameraingView\ntree UIMessage\nsend UIMessage clickCancel\n");

        // The cancel sent right after backing out closed the dialog, so the first tree of
        // UIMessage finds nothing.
        Assert.Contains("> tree UIMessage\nerror: not found", output);
        Assert.Matches(@"TX_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.mp4$", video);
        Assert.StartsWith("EASYAR-RECORDING frames=", header);
        Assert.Equal(new Vector2(720, 1280), thumb);
        // Stopping at 2 s did nothing; the effect restarted in place when recording began.
        Assert.Equal(1, Count(output, "Recorder: stop recording"));
        // The single stop line must come after the last StopRecord, so the first stop, sent at 2
        // s, was refused.
        int stop = output.LastIndexOf("> send UICameraingSerias StopRecord");
        Assert.True(output.IndexOf("Recorder: stop recording") > stop);
        Assert.Contains("PlaneForClick\n  effect01\n    videoPlayer\n", output);
        Assert.True(output.IndexOf("Recorder Status: Stop ") < output.IndexOf("Recorder Status: Saved "));
        // trees[1] is the output between the first and second bare tree, and trees[2] is what
        // follows the second; "tree UIMessage" and "tree PlaneForClick" do not split here, because
        // a name follows the command.
        string[] trees = output.Split("> tree\n");
        Assert.Contains("textCom \"正在保存...\"", trees[1]);
        Assert.Contains("\"保存成功.\"", trees[1]);
        Assert.Contains("\nUIShare\n", trees[1]);
        Assert.DoesNotContain("UICameraingSerias", trees[1]);
        Assert.DoesNotContain("UILoading", trees[2]);
        Assert.Contains("\"确定放弃这段视频?\"", output);
        // The files found by the lambda are gone once the trailing script has run, so the given-up
        // take is deleted together with its thumbnail.
        Assert.False(File.Exists(video));
        Assert.False(File.Exists(Path.ChangeExtension(video, ".jpg")));
    }

    [Fact]
    public void RecordStopsItselfAt30SecondsAndShowsASaveError()
    {
        using var host = new HostRun();
        // When recording starts, the lambda deletes the whole TX folder so the save after the
        // automatic stop fails; "wait 31" runs on with no StopRecord sent.
        string output = host.Run(ToCamera + "send UICameraingSerias StartRecord\n", "start recording to",
            () => Directory.Delete(Tx(host), true), "wait 31\ntree\n");

        Assert.Contains("Recorder: stop recording, 899 frame(s)", output);
        // Only the last tree, printed after the stop, is checked for the save error and for the
        // loading screen being gone.
        string tree = output.Substring(output.LastIndexOf("> tree"));
        Assert.Contains("\"保存失败 code:VideoError", tree);
        Assert.DoesNotContain("UILoading", tree);
    }

    [Fact]
    public void TakePhotoWritesThePngAndASquareThumbnailAndOpensTheImageShare()
    {
        using var host = new HostRun();
        // Switches to photo mode, takes a photo, then reopens the list, picks the second tile,
        // uses it and starts recording; the analytics line is looked for in the tail after the
        // last tree.
        string output = host.Run(ToCamera + "send UICameraingSerias ClickSwitchTakePhotoMode\ntree UICameraingSerias\n"
            + "send UICameraingSerias ClickTakePhoto\nwait 1\ntree\nopen UIShowListSerias\nwait 1\nsend GridSeriasDataBase#1 BtnClick\nwait 3\n"
            + "send UIShowListSerias BtnClickUse\nwait 1\nsend UICameraingSerias StartRecord\n");

        string mode = output.Substring(output.IndexOf("> tree UICameraingSerias"));
        Assert.Contains("BtnTakePhotoGO", mode);
        // Cut at the next send, so only the buttons shown in photo mode are checked.
        Assert.DoesNotContain("BtnStartRecordGO", mode.Substring(0, mode.IndexOf("> send")));
        // Single throws unless exactly one photo was written.
        string png = Directory.GetFiles(Tx(host), "PHOTO_TX_*.png").Single();
        Assert.Equal(new Vector2(720, 1280), Size(png));
        Assert.Equal(new Vector2(200, 200), Size(Path.ChangeExtension(png, ".jpg")));
        string tree = output.Substring(output.LastIndexOf("> tree"));
        Assert.Contains("\nUIShareImage\n", tree);
        // Cut at the open command: the camera screen must already be closed while the image share
        // shows.
        Assert.DoesNotContain("UICameraingSerias", tree.Substring(0, tree.IndexOf("> open")));
        Assert.Contains("[TalkingData] event share: effect03开始拍摄", tree);
    }

    [Fact]
    public void SwitchCameraFlipsToTheOtherDeviceAndIgnoresTapsDuringTheFlip()
    {
        using var host = new HostRun();
        string output = host.Run(ToCamera + "send UICameraingSerias ClickSwitchBtn\nwait 0.3\ntree\nsend UICameraingSerias ClickSwitchBtn\n"
            + "wait 2\ntree EasyAR_Startup\ntree UICameraingSerias\nsend UICameraingSerias ClickSwitchBtn\nwait 2\n");

        // Split on "> tree" with no newline, so every tree command counts: trees[1] is 0.3 s into
        // the first flip, trees[2] is the EasyAR_Startup tree, and trees[3] is the camera screen
        // after the flip.
        string[] trees = output.Split("> tree");
        Assert.Contains("imageScreenCapture sprite=", trees[1]);
        Assert.DoesNotContain("RenderCamera", trees[1]);
        Assert.Contains("RenderCamera", trees[2]);
        Assert.DoesNotContain("imageScreenCapture", trees[3]);
        // One Front and one Back: the tap sent during the flip was ignored, and the third tap
        // flipped back.
        Assert.Equal(1, Count(output, "CameraDevice type set to Front"));
        Assert.Equal(1, Count(output, "CameraDevice type set to Back"));
        // The default device must close before the front one opens; close > 0 also fails when the
        // line is missing, since IndexOf then gives -1.
        int close = output.IndexOf("CameraDevice close: Default");
        Assert.True(close > 0 && close < output.IndexOf("CameraDevice open and start: Front"));
    }

    [Fact]
    public void StartRecordRebuildsAnEffectWithoutVideoInPlaceWhileThePlaneLives()
    {
        // Runs without a host; Player is reset to clear global scene state, and again at the end
        // so later tests start clean.
        Player.Reset();
        var plane = new GameObject("PlaneForClick");
        plane.AddComponent<PlaneForClick>();
        // A one-line view: a root named model01 with no components or children, so the effect has
        // no video player.
        EffectManager.Instance.CurPrefab = View.Parse("model01");
        GameObject old = Object.Instantiate(EffectManager.Instance.CurPrefab);
        old.transform.position = new Vector3(1, 2, 3);
        old.transform.Rotate(Vector3.up, 30);
        EffectManager.Instance.CurEffectGO = old;
        // One Step handles START_RECORD. The asserts then need the old effect destroyed (its
        // Object test is false) and the new one placed under the plane at the old position, with
        // the 30° yaw gone.
        MessageDispatcher.SendMessage(MessageCode.START_RECORD, 0f);
        Player.Step();
        GameObject made = EffectManager.Instance.CurEffectGO;
        Assert.False(old);
        Assert.Equal("model01", made.name);
        Assert.Equal(plane.transform, made.transform.parent);
        Assert.Equal(new Vector3(1, 2, 3), made.transform.position);
        Assert.Equal(0f, made.transform.localEulerAngles.y, 3);
        // Clears the manager's references so the prefab and the effect do not leak into later
        // tests.
        EffectManager.Instance.CurEffectGO = EffectManager.Instance.CurPrefab = null;
        Player.Reset();
    }
}

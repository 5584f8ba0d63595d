/*
 * Drives pointer, drag and multi-touch input through HostRun scripts and checks the transform,
 * Animator and ScaleTouch lines the Host prints. Most tests begin with Model, which waits for
 * startup, taps the second list entry and waits for its model. After cuts the combined output into
 * the section printed by one run of a command, so an assertion only sees what that command
 * produced.
 */
using System.IO;
using Xunit;

public class TouchTests
{
    /// <summary>
    /// The #2 suffix selects the second GridSeriasDataBase entry under the grid.
    /// </summary>
    const string Model = "wait 3\nsend UIShowListSerias/panelGO/gridGO/GridSeriasDataBase#2 BtnClick\nwait 1\n";

    /// <summary>What the Host printed for the n-th run of the command, up to the next command.</summary>
    static string After(string output, string command, int n = 0)
    {
        // Each pass searches from just past the previous match, so the loop ends on the n-th echo;
        // if a run is missing, the assert fails with the command as its message.
        int i = -1;
        for (int k = 0; k <= n; k++)
        {
            i = output.IndexOf("> " + command + "\n", i + 1);
            Assert.True(i >= 0, command);
        }
        // Skips the "> " prefix, the command and its newline, which is the command length plus 3.
        i += command.Length + 3;
        int end = output.IndexOf("\n> ", i);
        // Includes the newline before the next prompt; for "> a\nx\n> b\n" and command "a", i
        // becomes 4, end is 5, and the result is "x\n".
        return end < 0 ? output.Substring(i) : output.Substring(i, end - i + 1);
    }

    [Fact]
    public void TapPlacesTheEffectAtTheHitPointAndDragTurnsIt()
    {
        using var host = new HostRun();
        string output = host.Run(Model + "pointer PlaneForClick click 540 640\ntransform PlaneForClick\ntransform model01\n"
            + "pointer PlaneForClick begindrag 360 640\npointer PlaneForClick drag 380 640\npointer PlaneForClick drag 400 640\n"
            + "pointer PlaneForClick drag 420 640\npointer PlaneForClick click 420 640\npointer PlaneForClick enddrag 420 640\ntransform model01\n"
            + "send UIShowListSerias/panelGO/gridGO/GridSeriasDataBase#1 BtnClick\nwait 2\npointer PlaneForClick click 360 900\nwait 1\n");
        // The tap at 540 640 puts the plane and the effect model at the hit point shown here.
        Assert.Contains("PlaneForClick position=0;-1;4 localEulerAngles=270;0;0", output);
        Assert.Contains("model01 position=0.65;0;3.99 localEulerAngles=0;0;0", output);
        // Two events past the sensitivity turn it twice; the click inside the drag re-creates nothing.
        Assert.Contains("model01 position=0.65;0;3.99 localEulerAngles=0;350;0", After(output, "transform model01", 1));
        string tap = output.Substring(output.IndexOf("> pointer PlaneForClick click 360 900"));
        // After the first entry is chosen, a tap plays its video from the local VideoCache path.
        Assert.Contains("videoPlayer open Absolute " + Path.Combine(host.Data, "VideoCache", "effect03.mp4"), tap);
        Assert.DoesNotContain("Exception", tap);
    }

    [Fact]
    public void PlaneResetMovesThePlaneAndPutsTheEffectAtItsOrigin()
    {
        using var host = new HostRun();
        string output = host.Run("wait 3\ntransform PlaneForClick\nsend UIShowListSerias BtnClickRefreshPosition\ntransform PlaneForClick\n"
            + Model + "pointer PlaneForClick click 360 900\ntransform model01\nsend UIShowListSerias BtnClickRefreshPosition\ntransform model01\n");
        // Before the refresh the plane sits at y=-1; after it, at y=0.
        Assert.Contains("PlaneForClick position=0;-1;4 localEulerAngles=0;0;0", output);
        Assert.Contains("PlaneForClick position=0;0;4 localEulerAngles=270;0;0", output);
        // The first read is after the tap at 360 900; the second is after the refresh, which puts
        // the model at the plane's origin.
        Assert.Contains("model01 position=0;0.94;4", After(output, "transform model01"));
        Assert.Contains("model01 position=0;0;4", After(output, "transform model01", 1));
    }

    [Fact]
    public void ModelAnimatesOnTapMovesWithTheFingerAndPinchScalesAboveItsFloor()
    {
        using var host = new HostRun();
        string output = host.Run(Model + "pointer model01 click 360 640\ntouch began 380 660\ntouch moved 560 660\ntransform model01\ntouch ended 560 660\n"
            + "pointer model01 begindrag 540 640\npointer model01 drag 360 900\npointer model01 enddrag 360 900\ntransform model01\n"
            + "touch began 300 640 420 640\ntouch moved 250 640 470 640\ntouch moved 330 640 390 640\ntouch moved 355 640 365 640\ntransform model01\n");
        // Any one of three animations may play on a tap, so a regex accepts each of them.
        Assert.Matches("Animator animator Play (diantou|yaotou|xiuxiandaiji)\n", After(output, "pointer model01 click 360 640"));
        Assert.Contains("model01 position=0.65;0;3.99", After(output, "transform model01"));
        Assert.Contains("model01 position=0;0.94;3.99", After(output, "transform model01", 1));
        // Spreading the fingers from 120 to 220 px gives scale 2.0, and pinching them in gives
        // 0.4.
        Assert.Contains("ScaleTouch model01 : (2.0, 2.0, 2.0)", output);
        Assert.Contains("ScaleTouch model01 : (0.4, 0.4, 0.4)", output);
        // The last move, 10 px apart, prints no ScaleTouch line, and the scale stays at 0.4.
        Assert.DoesNotContain("ScaleTouch", After(output, "touch moved 355 640 365 640"));
        Assert.Contains("localScale=0.4;0.4;0.4", After(output, "transform model01", 2));
    }

    [Fact]
    public void BackKeyPopsTheTopScreenThenAsksToQuit()
    {
        using var host = new HostRun();
        string output = host.Run(Model + "send UIShowListSerias BtnClickUse\nwait 1\nsend UICameraingSerias BtnClickOpenMyPhoto\nwait 1\n"
            + "key Escape\nwait 1\ntree\nkey Escape\nwait 1\ntree\nkey Escape\ntree UIMessage\nsend UIMessage clickOK\ntree\n");
        // The first Escape closes UIOpenFolder and the second closes UICameraingSerias; only the
        // third asks to quit.
        string first = After(output, "tree");
        Assert.DoesNotContain("\nUIOpenFolder\n", first);
        Assert.Contains("\nUICameraingSerias\n", first);
        Assert.DoesNotContain("UIMessage", first);
        string second = After(output, "tree", 1);
        Assert.DoesNotContain("\nUICameraingSerias\n", second);
        Assert.Contains("\nUIShowListSerias\n", second);
        Assert.DoesNotContain("UIMessage", second);
        Assert.Contains("text \"您将要退出应用?\"", After(output, "tree UIMessage"));
        // Confirming the quit prompt stops the host.
        Assert.Contains("host: quit", After(output, "send UIMessage clickOK"));
    }
}

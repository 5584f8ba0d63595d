/*
 * Runs the Host through HostRun with a script of commands, then checks the printed output and the
 * files under host.Data to see how startup gets its config: from the server, from a saved copy
 * when the server has none, or from neither. Tests that change what is served first take a copy of
 * the www tree from CopyWww and edit it before passing it to HostRun. The last two tests check the
 * image cache after a missing icon and the offline splash screen.
 */
using System.IO;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Relative to the www root, so it can be combined with a CopyWww result.
    /// </summary>
    static readonly string Config = Path.Combine("u3d", "AssetBundles", "1.0", "config.txt");

    static int Count(string text, string part)
    {
        // Splitting on the part gives one more piece than there are matches; for example, "xGyG"
        // split on "G" gives "x", "y" and "" (three pieces), so the count is 2.
        return text.Split(part).Length - 1;
    }

    [Fact]
    public void StartListsTheFreeEntriesAndSavesTheConfig()
    {
        using var host = new HostRun();
        string output = host.Run("wait 3\ntree UIShowListSerias\n");
        Assert.Contains("ConfigFileLoad load from server", output);
        // Starts at the tree command's prompt so the count below only sees the tree printout, not
        // the earlier log lines.
        string tree = output.Substring(output.IndexOf("> tree"));
        // The trailing newline keeps GridSeriasDataBaseMore out of the count; that entry is
        // checked on its own in the next line.
        Assert.Equal(3, tree.Split("GridSeriasDataBase\n").Length - 1);
        Assert.Contains("GridSeriasDataBaseMore", tree);
        Assert.True(File.Exists(Path.Combine(host.Data, "config.txt")));
    }

    [Fact]
    public void ServerWithoutConfigFallsBackToTheSavedOne()
    {
        string www = HostRun.CopyWww();
        string saved = File.ReadAllText(Path.Combine(www, Config));
        File.Delete(Path.Combine(www, Config));
        using var host = new HostRun(www);
        // The saved copy is written after HostRun is built but before Run, so it is in place when
        // startup falls back to a local config.
        File.WriteAllText(Path.Combine(host.Data, "config.txt"), saved);
        string output = host.Run("wait 3\ntree UIShowListSerias\n");
        Assert.Contains("ConfigFileLoad load from local", output);
        Assert.Equal(3, Count(output, "GridSeriasDataBase\n"));
        Assert.DoesNotContain("初始化失败", output);
    }

    [Fact]
    public void ServedConfigWithoutVersionKeepsTheSavedOne()
    {
        string www = HostRun.CopyWww();
        string saved = File.ReadAllText(Path.Combine(www, Config));
        // The served config parses but has no version key; the test expects the failure message
        // and a saved config left byte for byte as it was.
        File.WriteAllText(Path.Combine(www, Config), "{\"release\":1}");
        using var host = new HostRun(www);
        File.WriteAllText(Path.Combine(host.Data, "config.txt"), saved);
        Assert.Contains("初始化失败", host.Run("wait 3\ntree UIMessage\n"));
        Assert.Equal(saved, File.ReadAllText(Path.Combine(host.Data, "config.txt")));
    }

    [Fact]
    public void MissingIconIsNotCached()
    {
        string www = HostRun.CopyWww();
        File.Delete(Path.Combine(www, "u3d", "AssetBundles", "Resources", "icons", "effect01.png"));
        using var host = new HostRun(www);
        host.Run("wait 3\n");
        // Exactly one file must be cached, so the deleted icon must leave no entry behind.
        Assert.Single(Directory.GetFiles(Path.Combine(host.Data, "ImageCache")));
    }

    [Fact]
    public void NoConfigAsksToRetryOrQuit()
    {
        string www = HostRun.CopyWww();
        File.Delete(Path.Combine(www, Config));
        using var host = new HostRun(www);
        string output = host.Run("wait 3\ntree UIMessage\nsend UIMessage clickOK\nwait 1\ntree UIMessage\nsend UIMessage clickCancel\ntree\n");
        // Two load attempts and two messages: one at start and one after clickOK retries.
        Assert.Equal(2, Count(output, "ConfigFileLoad url:"));
        Assert.Equal(2, Count(output, "\"初始化失败,请检查网络您的网络.\""));
        Assert.Contains("btn1Text \"重试\"", output);
        Assert.DoesNotContain("UIShowListSerias", output);
        Assert.Contains("host: quit", output);
        // clickCancel quits the host, so the final bare tree command never echoes its prompt.
        Assert.DoesNotContain("> tree\n", output);
    }

    [Fact]
    public void OfflineSplashWaitsForTheNetwork()
    {
        using var host = new HostRun();
        host.Args = "--offline";
        string output = host.Run("wait 1\nsend UISplash ClickEnter\ntree\nwait 3\noffline off\nsend UISplash ClickEnter\nwait 3\n"
            + "tree UIShowListSerias\n");
        // Only the part before "offline off" is checked for the splash warning and the absence of
        // GameMain.
        string offline = output.Substring(0, output.IndexOf("> offline off"));
        Assert.Contains("UISplash", offline);
        Assert.Contains("text \"网络不太好噢,请检查网络状况.\"", offline);
        Assert.DoesNotContain("GameMain", offline);
        Assert.Equal(3, Count(output, "GridSeriasDataBase\n"));
        // The quit line must be directly followed by the analytics session stop.
        Assert.Contains("host: quit\n[TalkingData] session stopped", output);
    }
}

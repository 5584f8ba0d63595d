using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartListsTheFreeEntriesAndSavesTheConfig()
    {
        using var host = new HostRun();
        string output = host.Run("wait 3\ntree UIShowListSerias\n");
        Assert.Contains("ConfigFileLoad load from server", output);
        string tree = output.Substring(output.IndexOf("> tree"));
        Assert.Equal(2, tree.Split("GridSeriasDataBase\n").Length - 1);
        Assert.Contains("GridSeriasDataBaseMore", tree);
        Assert.True(File.Exists(Path.Combine(host.Data, "config.txt")));
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the built Host as its users do: the asset server stand-in in this process, the Host as a child with a command script.</summary>
public sealed class HostRun : IDisposable
{
    public static readonly string Repo = FindRepo();
    public readonly AssetServer.Server Server;
    public readonly string Data = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
    public string Output = string.Empty;

    public HostRun(string www = null)
    {
        Directory.CreateDirectory(Data);
        Server = AssetServer.Server.Start(www ?? Path.Combine(Repo, "stubs", "AssetServer", "www"));
    }

    static string FindRepo([CallerFilePath] string file = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
    }

    /// <summary>A copy of the server's data, to change for one test.</summary>
    public static string CopyWww()
    {
        string target = Path.Combine(Path.GetTempPath(), "www-" + Guid.NewGuid().ToString("N"));
        string source = Path.Combine(Repo, "stubs", "AssetServer", "www");
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        return target;
    }

    /// <summary>Runs the Host with these commands on stdin and returns what it printed.</summary>
    public string Run(string script)
    {
        var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Host.dll")}\" --server {Server.Url} --data \"{Data}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        info.Environment.Remove("http_proxy");
        using var process = Process.Start(info);
        var stderr = process.StandardError.ReadToEndAsync();
        var stdout = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.Write(script.Replace("\r", ""));
        process.StandardInput.Close();
        if (!process.WaitForExit(180000))
        {
            process.Kill();
        }
        Output = stdout.Result + stderr.Result;
        File.WriteAllText(Data + ".log", Output);
        return Output;
    }

    public void Dispose()
    {
        Server.Stop();
        Directory.Delete(Data, true);
    }
}

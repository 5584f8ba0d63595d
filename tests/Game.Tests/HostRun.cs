using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the built Host as its users do: the asset server stand-in in this process, the Host as a child with a command script.</summary>
public sealed class HostRun : IDisposable
{
    public static readonly string Repo = FindRepo();
    public readonly AssetServer.Server Server;
    readonly string copy;
    public readonly string Data = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
    public string Output = string.Empty;
    /// <summary>More Host arguments (e.g. --offline).</summary>
    public string Args = string.Empty;

    /// <summary>A given <paramref name="www"/> (a CopyWww) is deleted with the run.</summary>
    public HostRun(string www = null)
    {
        copy = www;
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

    /// <summary>Runs the Host with these commands on stdin and returns what it printed. With <paramref name="when"/>,
    /// stdin stays open until a printed line contains it; then <paramref name="step"/> runs and <paramref name="then"/> follows.</summary>
    public string Run(string script, string when = null, Action step = null, string then = "")
    {
        var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Host.dll")}\" --server {Server.Url} --data \"{Data}\" {Args}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        info.Environment.Remove("http_proxy");
        using var process = Process.Start(info);
        var stderr = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(script.Replace("\r", ""));
        if (when == null)
        {
            process.StandardInput.Close();
        }
        var stdout = Task.Run(() =>
        {
            var text = new StringBuilder();
            for (string line; (line = process.StandardOutput.ReadLine()) != null;)
            {
                text.Append(line).Append('\n');
                if (when != null && line.Contains(when))
                {
                    when = null;
                    step();
                    process.StandardInput.Write(then.Replace("\r", ""));
                    process.StandardInput.Close();
                }
            }
            return text.ToString();
        });
        if (!process.WaitForExit(180000))
        {
            process.Kill();
        }
        Output = stdout.Result + stderr.Result;
        return Output;
    }

    public void Dispose()
    {
        Server.Stop();
        Directory.Delete(Data, true);
        if (copy != null)
        {
            Directory.Delete(copy, true);
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): WWW downloads over HTTP (HttpClient, honouring its DefaultProxy) or file://.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine;

/// <summary>A GET started at once and tracked by the player loop; a coroutine yielding it waits until isDone.</summary>
public class WWW : IDisposable
{
    static readonly object gate = new object();
    static HttpClient client;
    static IWebProxy clientProxy;
    volatile bool done;
    byte[] data = new byte[0];

    public WWW(string url)
    {
        this.url = url;
        if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            Start(Task.Run(() => data = File.ReadAllBytes(url.Substring("file://".Length))));
        }
        else if (Application.Offline)
        {
            error = "no network";
            done = true;
        }
        else
        {
            Start(Get());
        }
    }

    public string url { get; }
    public bool isDone => done;
    public float progress => done ? 1f : 0f;
    /// <summary>Null on success; "404 Not Found" and the like, or the network error.</summary>
    public string error { get; private set; }
    public byte[] bytes => data;
    public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
    /// <summary>The response headers, with "STATUS" the status line (e.g. "HTTP/1.1 200 OK").</summary>
    public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public Texture2D texture
    {
        get
        {
            var t = new Texture2D(2, 2);
            t.LoadImage(data);
            return t;
        }
    }

    public void Dispose()
    {
        // The response is read and released when the request ends: nothing is held.
    }

    /// <summary>One shared client, made anew when the host changes HttpClient.DefaultProxy.</summary>
    static HttpClient Client()
    {
        lock (gate)
        {
            if (client == null || clientProxy != HttpClient.DefaultProxy)
            {
                client = new HttpClient();
                clientProxy = HttpClient.DefaultProxy;
            }
            return client;
        }
    }

    void Start(Task work)
    {
        Player.Track(work.ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                error = t.Exception.GetBaseException().Message;
            }
            done = true;
        }));
    }

    async Task Get()
    {
        using (HttpResponseMessage r = await Client().GetAsync(url))
        {
            data = await r.Content.ReadAsByteArrayAsync();
            foreach (KeyValuePair<string, IEnumerable<string>> h in r.Headers.Concat(r.Content.Headers))
            {
                responseHeaders[h.Key] = string.Join(", ", h.Value);
            }
            responseHeaders["STATUS"] = "HTTP/" + r.Version + " " + (int)r.StatusCode + " " + r.ReasonPhrase;
            if (!r.IsSuccessStatusCode)
            {
                error = (int)r.StatusCode + " " + r.ReasonPhrase;
            }
        }
    }
}

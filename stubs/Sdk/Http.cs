// Stand-in for the BestHTTP client (requests over a plain HttpClient, callback on the player loop) and for MiniJSON (decoding through LitJson).
using System;
using System.Collections;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        private readonly byte[] data;

        internal HTTPResponse(byte[] data)
        {
            this.data = data;
        }

        public string DataAsText
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }

    /// <summary>
    /// Send starts the request (tracked by the player, so it is done by the next frame) and the
    /// callback runs on the loop with the response; on a network failure or when
    /// Application.Offline is set the response is null. An HTTP error status
    /// is still a response.
    /// </summary>
    public class HTTPRequest
    {
        private readonly Uri uri;
        private readonly OnRequestFinishedDelegate callback;

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.callback = callback;
        }

        public HTTPRequest Send()
        {
            Task<HTTPResponse> task = Application.Offline ? Task.FromResult<HTTPResponse>(null) : Fetch();
            Player.Track(task);
            SdkLoop.Add(() =>
            {
                if (!task.IsCompleted)
                {
                    return false;
                }
                HTTPResponse response = task.Result;
                if (response == null)
                {
                    Debug.Log("[BestHTTP] request failed: " + uri);
                }
                callback?.Invoke(this, response);
                return true;
            });
            return this;
        }

        private async Task<HTTPResponse> Fetch()
        {
            try
            {
                (int status, byte[] body) = await SdkHttp.Get(uri);
                return new HTTPResponse(body);
            }
            catch (Exception e)
            {
                Debug.Log("[BestHTTP] " + uri + ": " + e.Message);
                return null;
            }
        }
    }
}

/// <summary>Decodes JSON to Hashtable / ArrayList / string / double / bool / null; null on bad JSON.</summary>
public static class MiniJSON
{
    public static object jsonDecode(string json)
    {
        try
        {
            return json == null ? null : Convert(JsonMapper.ToObject(json));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static object Convert(JsonData data)
    {
        if (data == null)
        {
            return null;
        }
        if (data.IsObject)
        {
            Hashtable table = new Hashtable();
            foreach (string key in data.Keys)
            {
                table[key] = Convert(data[key]);
            }
            return table;
        }
        if (data.IsArray)
        {
            ArrayList list = new ArrayList();
            for (int i = 0; i < data.Count; i++)
            {
                list.Add(Convert(data[i]));
            }
            return list;
        }
        if (data.IsString)
        {
            return (string)data;
        }
        if (data.IsBoolean)
        {
            return (bool)data;
        }
        if (data.IsInt)
        {
            return (double)(int)data;
        }
        if (data.IsLong)
        {
            return (double)(long)data;
        }
        return (double)data;
    }
}

/// <summary>
/// The HTTP client shared by the SDK stand-ins: a plain HttpClient, made again when the host
/// changes HttpClient.DefaultProxy.
/// </summary>
internal static class SdkHttp
{
    private static HttpClient client;
    private static IWebProxy proxy;

    public static HttpClient Client
    {
        get
        {
            if (client == null || proxy != HttpClient.DefaultProxy)
            {
                proxy = HttpClient.DefaultProxy;
                client = new HttpClient();
            }
            return client;
        }
    }

    // Status code and body of a GET; throws on a network failure.
    public static async Task<(int, byte[])> Get(Uri uri)
    {
        using (HttpResponseMessage response = await Client.GetAsync(uri))
        {
            return ((int)response.StatusCode, await response.Content.ReadAsByteArrayAsync());
        }
    }
}

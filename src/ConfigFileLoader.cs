/*
 * Fetches the JSON configuration from the asset bundle server at start and polls the request in
 * Update. If the download reports an error, it falls back to the copy saved in persistent data.
 * Text that DataAllSerias accepts is saved locally, and then the callback fires. Empty or rejected
 * text opens a dialog: retry starts a new request, and any other choice quits.
 */
using UnityEngine;

/// <summary>
/// 参数配置文件加载器
/// </summary>
public class ConfigFileLoader : MonoBehaviour {

    public delegate void FinishedLoad();

    public FinishedLoad callback = null;


    public const string CONFIG_FILE_NAME = "config.txt";

    void Start()
    {
        RequestConfig();
    }

    WWW w;

    void RequestConfig()
    {
        // The millisecond of the current time is appended as a query so that caches are less
        // likely to serve a stale copy; this value only ranges from 0 to 999.
        string url = AssetBundles.AssetBundleManager.BaseDownloadingURL + CONFIG_FILE_NAME + "?time=" + System.DateTime.Now.Millisecond;
        w = new WWW(url);
        Debug.Log("ConfigFileLoad url:" + url);
    }

    void Update()
    {
        if (w != null)
        {
            if (w.isDone)
            {
                string text = string.Empty;
                if (string.IsNullOrEmpty(w.error))
                {
                    text = w.text;
                    Debug.Log("ConfigFileLoad load from server");
                }
                else
                {
                    Debug.Log("ConfigFileLoad load from local");
                    text = LoadConfigFromLocal();
                }
                if (!string.IsNullOrEmpty(text))
                {
                    Debug.Log("ConfigFileLoad :" + text);
                    // The callback runs only when DataAllSerias accepts the text. Only accepted text
                    // overwrites the saved copy, which a later failed request falls back to.
                    if (DataAllSerias.ParseJsonData(text))
                    {
                        SaveConfigToLocal(text);
                        callback();
                    }
                    else
                    {
                        ShowNetWorkError();
                    }
                }
                else
                {

                    ShowNetWorkError();

                }
              
                // Disposing and clearing w stops the polling, so each response is handled once; a
                // retry sets a new w.
                w.Dispose();
                w = null;

            }

        }
    }

    /// <summary>
    /// 显示网络不可用的错误
    /// </summary>
    void ShowNetWorkError()
    {
        UIMessage.OpenUI("初始化失败,请检查网络您的网络.", (t) =>
        {
            if (t.Equals("重试"))
            {
                RequestConfig();
            }
            else
            {
                Application.Quit();
            }
        }, "提示", "重试", "取消");

    }

    void ParseJson(string text)
    {

        try
        {
            // The list is cleared first, so an exception part way through leaves it partly filled
            // or empty. A root that is not an array still reaches the callback with nothing added.
            GameMain.Instance.listData.Clear();
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(text);
            if (jsonData.IsArray)
            {
                for (int i = 0; i < jsonData.Count; i++)
                {
                    LitJson.JsonData data = jsonData[i];
                    // Each element is round-tripped to JSON text so it can be mapped onto
                    // ConfigData.
                    ConfigData config = LitJson.JsonMapper.ToObject<ConfigData>(data.ToJson());
                    GameMain.Instance.listData.Add(config);
                }


            }
            if (callback != null)
            {
                callback();
            }

        }
        catch (System.Exception e)
        {
            UIMessage.OpenUI(e.ToString());
        }


    }

    string LoadConfigFromLocal()
    {
        // A missing file yields an empty string, which Update treats as a failure.
        if (!System.IO.File.Exists(Application.persistentDataPath + "/" + CONFIG_FILE_NAME))
        {
            return string.Empty;
        }
        return System.IO.File.ReadAllText(Application.persistentDataPath + "/" + CONFIG_FILE_NAME);

    }

    void SaveConfigToLocal(string text)
    {
        System.IO.File.WriteAllText(Application.persistentDataPath + "/" + CONFIG_FILE_NAME, text);

    }


}

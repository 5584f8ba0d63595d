/*
 * Shows an image from a URL on a UI Image. It puts up a placeholder sprite first and caches each
 * download as a PNG under persistentDataPath/ImageCache, named by the URL's hash code.
 * SetAsyncImage chooses between downloading and reading the cached file. Both paths are coroutines
 * that assign a new sprite when they finish. Components can be attached to a given GameObject
 * through LoadImageAsyn or reached as a shared Instance that survives scene loads.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections;
using System.Collections.Generic;

/// <summary>  
/// 大图集异步下载图片并保存到本地  
/// </summary>  
public class AsyncCircleImageDownload : MonoBehaviour
{

    public Sprite placeholder;
    public Image image;
    public string url = string.Empty;
    public string path
    {
        get
        { return Application.persistentDataPath + "/ImageCache/"; }
    }

    private static AsyncCircleImageDownload _instance = null;
    public static AsyncCircleImageDownload GetInstance() { return Instance; }

    public static AsyncCircleImageDownload Instance
    {
        get
        {
            // Creates the host object on first access and keeps it across scene loads. Init runs
            // here and again in Start, which does no harm because Init only creates what is
            // missing.
            if (_instance == null)
            {
                var obj = new GameObject("AsyncImageLoad");
                _instance = obj.AddComponent<AsyncCircleImageDownload>();
                DontDestroyOnLoad(obj);
                _instance.Init();
            }
            return _instance;
        }
    }
    public static void LoadImageAsyn(GameObject obj, string url, Image image, Sprite placeholder = null)
    {

        if (obj == null)
            return;
        bool isFirst = true;
        var script = obj.GetComponent<AsyncCircleImageDownload>();
        // A newly added component is not started here, because its own Start runs later with the
        // url and image set below. Only an existing component is told to load right away. The
        // placeholder argument is used only for a newly added component.
        if (!script)
        {
            script = obj.AddComponent<AsyncCircleImageDownload>();
            isFirst = false;
            if (placeholder != null)
                script.placeholder = placeholder;
        }
        script.image = image;
        script.url = url;
        if (isFirst)
            script.SetAsyncImage(url, image);
    }
    void Start()
    {
        Init();
        SetAsyncImage(url, image);
    }
    void Update()
    {
    }
    public bool Init()
    {

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        if (placeholder == null)
        {
            placeholder = Resources.Load("placeholder") as Sprite;
        }

        return true;
    }

    public void SetAsyncImage(string url, Image image)
    {
        image.sprite = placeholder;
        // The cache key is url.GetHashCode(), so two URLs with the same hash share one file.
        if (!File.Exists(path + url.GetHashCode()))
        {
            StartCoroutine(DownloadImage(url, image));
        }
        else
        {
            StartCoroutine(LoadLocalImage(url, image));
        }
    }

    IEnumerator DownloadImage(string url, Image image)
    {
        Debug.Log("downloading new image :" + path + url.GetHashCode());
        WWW www = new WWW(url);
        yield return www;
        // If the request fails, the coroutine stops and the placeholder stays on the image.
        if (!string.IsNullOrEmpty(www.error))
        {
            yield break;
        }
        Texture2D tex2D = www.texture;
        byte[] pngData = tex2D.EncodeToPNG();
        File.WriteAllBytes(path + url.GetHashCode(), pngData);
        Sprite mSp = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), new Vector2(0, 0));
        image.sprite = mSp;
    }

    IEnumerator LoadLocalImage(string url, Image image)
    {
        string filePath = ConstSettings.PREFIX_FILE + path + url.GetHashCode();
        Debug.Log("getting local image: " + filePath);
        WWW www = new WWW(filePath);
        yield return www;
        Texture2D texture = www.texture;
        Sprite mSp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        image.sprite = mSp;
    }

}

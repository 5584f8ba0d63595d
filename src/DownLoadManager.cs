/*
 * Runs file downloads, each on its own child GameObject carrying a DownLoadMono, and tracks them
 * in a dictionary keyed by filename. StartDownLoad creates and registers the child. The
 * DOWNLOAD_FILE_SUCC message carries the filename as its data; its handler removes the entry and
 * destroys the child after a delay. The singleton is set by the first Awake, and its object
 * survives scene loads.
 */
using UnityEngine;
using System.Collections.Generic;
using com.ootii.Messages;

public class DownLoadManager : MonoBehaviour
{

    // 静态变量实例
    private static DownLoadManager instance = null;

    //属性
    public static DownLoadManager Instance { get { return instance; } }

    //用於存储下载文件名so backgroundloadmanger知道try和拿到物品的gameobject
    private Dictionary<string, GameObject> dicFileNameToGO = new Dictionary<string, GameObject>();


    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // Only the first instance becomes the singleton. A later instance still subscribes to the
        // success message.
        if (instance == null)
        {
            instance = this;
        }

        MessageDispatcher.AddListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
    }

    public void StartDownLoad(string filename, string url, string savetopath)
    {
        // Downloads are keyed by filename. The entry is removed by the success message; a failed
        // download destroys its object, so a repeated filename is refused only while one runs.
        if (dicFileNameToGO.ContainsKey(filename) && dicFileNameToGO[filename] != null)
        {
            UIMessageTimer.OpenUI("资源正在加载中...", 1);
            return;
        }

        Debug.Log("DownLoadManager StartDownLoad filename:" + filename + " savetopath:" + savetopath + " url:" + url);

        GameObject gameobject = new GameObject();

        // The entry is stored before the download starts, so a repeated call for the same name
        // finds it.
        dicFileNameToGO[filename] = gameobject;

        DownLoadMono downLoadMono = gameobject.AddComponent<DownLoadMono>();


        downLoadMono.SetFileName(filename, url, savetopath);

        gameobject.transform.SetParent(transform);
        gameobject.transform.name = filename;

        downLoadMono.StartDownLoad();
    }


    public void DOWNLOAD_FILE_SUCC(IMessage message)
    {
        string filename = message.Data as string;
        if (dicFileNameToGO.ContainsKey(filename))
        {
            GameObject gameobject = dicFileNameToGO[filename];
            dicFileNameToGO.Remove(filename);
            // The object is destroyed 5 seconds later. The dictionary entry is already gone by
            // then, so a new download with the same filename can start during that delay.
            Destroy(gameobject, 5);//保证销毁gameobject
        }
    }
}

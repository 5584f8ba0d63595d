/*
 * A popup that shows a message with two buttons and plays a GIF it downloads. OpenUIPayVipRequest
 * returns at once while curUIMessage is set; otherwise it loads the prefab, fills the text, title,
 * button labels and callback, and slides the popup up from the bottom. Start asks DownLoadManager
 * for the file named by filename. The DOWNLOAD_FILE_SUCC handler registered in Awake then points
 * gifPlayer at that file, and OnGifLoaded starts playback once the player reports ready.
 */
using DG.Tweening;
using OldMoatGames;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
public class UIMessagePayVipRequest : UIMessage
{
    public AnimatedGifPlayer gifPlayer;

    public string filename;
    string filelocalpath;

    public static void OpenUIPayVipRequest(string text, System.Action<string> action = null, string title = "提示", 
        string btn1Name = "OK", string btn2Name = "CANCEL", TextAnchor anchor = TextAnchor.MiddleCenter)
    {
        if (curUIMessage != null) return;
        GameObject go = ResourceManager.Load("UIMessagePayVipRequest");
        if (go != null)
        {
            curUIMessage = go.GetComponentInChildren<UIMessagePayVipRequest>();
            curUIMessage.SetText(text);
            curUIMessage.title.text = title;
            curUIMessage.btn1Text.text = btn1Name;
            curUIMessage.btn2Text.text = btn2Name;
            curUIMessage.callback = action;
            curUIMessage.ShowFromBottom();
        }
    }

    void Awake()
    {
        // Each subscription made here is undone in OnDestroy, so a download that finishes after
        // the popup closes reaches no destroyed handler.
        gifPlayer.OnReady += OnGifLoaded;
        MessageDispatcher.AddListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
    }
    private void OnDestroy()
    {
        gifPlayer.OnReady -= OnGifLoaded;
        MessageDispatcher.RemoveListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
    }

    /// <summary>
    /// Every finished download is broadcast to all listeners, with the file name in Data and the
    /// DownLoadMono in Sender. Only a name equal to this popup's filename is acted on.
    /// filelocalpath is stored, but gifPlayer is then given filename under the persistent data
    /// path.
    /// </summary>
    void DOWNLOAD_FILE_SUCC(com.ootii.Messages.IMessage message)
    {
        var fname = message.Data as string;
        var go = message.Sender as DownLoadMono;

        if (filename.Equals(fname) && go != null)
        {
            filelocalpath = go.GetFileFullPath();

            //播放本地路径
            if (!string.IsNullOrEmpty(filename))
            {
                gifPlayer.FileName = filename;
                gifPlayer.Path = GifPath.PersistentDataPath;
                gifPlayer.Init();
            }
        }
    }

    void Start ()
    {
        StartDownload();
    }
	
	void Update ()
    {

	}

    /// <summary>
    /// With filename "a.gif", the file is fetched from urlResources + "vip/a.gif" and saved to the
    /// cache path + "a.gif".
    /// </summary>
    void StartDownload()
    {
        string url = GameMain.urlResources + "vip/" + filename;
        DownLoadManager.Instance.StartDownLoad(filename, url, ConstSettings.GetCachePath() + filename);
    }



    void OnGifLoaded()
    {
        gifPlayer.Play();
    }
}

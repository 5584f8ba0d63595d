/*
 * Wraps ShareSDK to share files, links and videos to a chosen platform, and reports each result as
 * an analytics event and a two-second toast. Awake publishes the component as a static Instance
 * and keeps it across scene loads. Every share method re-attaches ShareResultHandler before
 * building its ShareContent. This way results reach the handler even when ssdk was assigned in the
 * Inspector and Start skipped the hookup.
 */
using UnityEngine;
using System.Collections;
using cn.sharesdk.unity3d;

public class ShareMono : MonoBehaviour
{
    public static ShareMono Instance;
    public ShareSDK ssdk;
    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(this.gameObject);
    }
    // Use this for initialization
    void Start()
    {
        // ShareSDK is looked up on this object only when none was assigned.
        if (ssdk == null)
        {
            ssdk = this.gameObject.GetComponent<ShareSDK>();
            ssdk.shareHandler = new ShareSDK.EventHandler(ShareResultHandler);
        }

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ShareFile(PlatformType platformtype, string text, string title, string filepath, string imagepath, string imageurl)
    {
        ssdk.shareHandler = new ShareSDK.EventHandler(ShareResultHandler);
        ShareContent content = new ShareContent();
        content.SetText(text);
        // The image URL and image path are each optional; a null value leaves that field unset on
        // the content.
        if (imageurl != null)
        {
            content.SetImageUrl(imageurl);
        }
        if (imagepath != null)
        {
            content.SetImagePath(imagepath);
        }
        content.SetTitle(title);
        content.SetFilePath(filepath);
        content.SetShareType((int)ContentType.File);
        ssdk.ShareContent(platformtype, content);
        // The share click is logged when the share is requested, before any result comes back.
        TalkingDataPlugin.TrackEventWithLabel(TalkingDataMsg.SHARE,  TalkingDataMsg.SHARE_CLICK);
    }

    //分享链接
    public void Share(PlatformType platformtype, string text, string title, string url)
    {
        ssdk.shareHandler = new ShareSDK.EventHandler(ShareResultHandler);
        ShareContent content = new ShareContent();
        content.SetText(text);
        content.SetTitle(title);
        content.SetUrl(url);
        content.SetShareType((int)ContentType.Webpage);
        ssdk.ShareContent(platformtype, content);
    }

    public void ShareVideo(PlatformType platformtype, string text, string title, string filepath)
    {
        ssdk.shareHandler = new ShareSDK.EventHandler(ShareResultHandler);
        ShareContent content = new ShareContent();
        content.SetText(filepath);

        content.SetImageUrl("https://f1.webshare.mob.com/code/demo/img/1.jpg");
        content.SetTitle(filepath);
        content.SetFilePath(filepath);
        content.SetShareType((int)ContentType.Video);
        ssdk.ShareContent(platformtype, content);
    }

    //回调函数
    void ShareResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        if (state == ResponseState.Success)
        {
            TalkingDataPlugin.TrackEventWithLabel(TalkingDataMsg.SHARE, TalkingDataMsg.SHARE_SUCC);
            UIMessageTimer.OpenUI("分享成功.", 2);
        }
        else if (state == ResponseState.Fail)
        {
            // Failure details come from the msg and stack entries of the result table, and msg is
            // appended to the failure label.
            TalkingDataPlugin.TrackEventWithLabel(TalkingDataMsg.SHARE, TalkingDataMsg.SHARE_FAILED + result["msg"]);
            Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
            UIMessageTimer.OpenUI("分享失败:" + result["msg"], 2);
        }
        else if (state == ResponseState.Cancel)
        {
            TalkingDataPlugin.TrackEventWithLabel(TalkingDataMsg.SHARE, TalkingDataMsg.SHARE_CANCEL);
            UIMessageTimer.OpenUI("取消分享.", 2);
        }
    }
}

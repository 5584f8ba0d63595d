/*
 * Starts an analytics session in Start, choosing a channel label by runtime platform, and ends the
 * session when the object is destroyed. TalkingDataMsg holds the event and label strings that
 * other code reports, such as ShareMono's share events.
 */
using UnityEngine;

public class TalkingDataForRecord : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Debug.Log("start...!!!!!!!!!!");
        TalkingDataPlugin.SetLogEnabled(true);
        string APP_ID = "YOUR_TALKINGDATA_APP_ID";
        // Android, iOS and every other platform each report a different channel name.
        if (Application.platform == RuntimePlatform.Android)
        {
            TalkingDataPlugin.SessionStarted(APP_ID, "YINGYONGBAO");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            TalkingDataPlugin.SessionStarted(APP_ID, "APPSTORE");
        }
        else
        {
            TalkingDataPlugin.SessionStarted(APP_ID, "OTHER");
        }
        // Exception reporting is switched on after the session has started.
        TalkingDataPlugin.SetExceptionReportEnabled(true);
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnDestroy()
    {
        TalkingDataPlugin.SessionStoped();
        Debug.Log("onDestroy");
    }
}


/// <summary>
/// talking data msg
/// </summary>
public class TalkingDataMsg : MonoBehaviour
{
    public static readonly string EFFECT = "特效拍摄";
    public static readonly string EFFECT_START = "开始拍摄";
    public static readonly string EFFECT_STOP = "停止拍摄";
    public static readonly string SHARE = "share";
    public static readonly string SHARE_CLICK = "点击分享";
    public static readonly string SHARE_SUCC = "分享成功";
    public static readonly string SHARE_FAILED = "分享失败";
    public static readonly string SHARE_CANCEL = "取消分享";
}

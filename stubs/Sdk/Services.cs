// Stand-in for the device services ShareSDK (cn.sharesdk.unity3d), NativeShare, TalkingData and AndroidStatusBar: they log what they are asked and report outcomes on a later frame.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType
    {
        SinaWeibo,
        QQ,
        WeChat,
        WeChatMoments,
    }

    public enum ContentType
    {
        Webpage,
        Video,
        File,
    }

    public enum ResponseState
    {
        Success,
        Fail,
        Cancel,
    }

    public class ShareContent
    {
        private string text;
        private string title;
        private string url;
        private string imageUrl;
        private string imagePath;
        private string filePath;
        private int shareType;

        public void SetText(string text)
        {
            this.text = text;
        }

        public void SetTitle(string title)
        {
            this.title = title;
        }

        public void SetUrl(string url)
        {
            this.url = url;
        }

        public void SetImageUrl(string imageUrl)
        {
            this.imageUrl = imageUrl;
        }

        public void SetImagePath(string imagePath)
        {
            this.imagePath = imagePath;
        }

        public void SetFilePath(string filePath)
        {
            this.filePath = filePath;
        }

        public void SetShareType(int shareType)
        {
            this.shareType = shareType;
        }

        // Why the content cannot be shared, or null when it is complete for its type.
        internal string Problem()
        {
            ContentType type = (ContentType)shareType;
            if (type == ContentType.Webpage)
            {
                return string.IsNullOrEmpty(url) ? "no url" : null;
            }
            if (type == ContentType.File || type == ContentType.Video)
            {
                return string.IsNullOrEmpty(filePath) ? "no file" : File.Exists(filePath) ? null : "file not found: " + filePath;
            }
            return "unsupported share type " + shareType;
        }

        public override string ToString()
        {
            return (ContentType)shareType + " title=" + title + " text=" + text + " url=" + url + " file=" + filePath;
        }
    }

    /// <summary>
    /// ShareContent logs the request and, on a later frame, calls shareHandler with Success when
    /// the content is complete for its type (a link with a URL; a file or video with an existing
    /// file), else Fail with {"msg": reason}.
    /// </summary>
    public class ShareSDK : MonoBehaviour
    {
        public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable result);

        /// <summary>Stand-in only: the outcome of the next share (e.g. Cancel), used once.</summary>
        public static ResponseState? NextOutcome;

        private static int lastReqId;

        public EventHandler shareHandler;

        public int ShareContent(PlatformType platform, ShareContent content)
        {
            int reqId = ++lastReqId;
            string problem = content.Problem();
            ResponseState state = NextOutcome ?? (problem == null ? ResponseState.Success : ResponseState.Fail);
            NextOutcome = null;
            Hashtable result = new Hashtable();
            if (state == ResponseState.Fail)
            {
                result["msg"] = problem ?? "share failed";
            }
            Debug.Log("[ShareSDK] share #" + reqId + " to " + platform + ": " + content + " -> " + state);
            SdkLoop.NextFrame(() => shareHandler?.Invoke(reqId, state, platform, result));
            return reqId;
        }
    }
}

/// <summary>
/// Native share sheet: ShareFile logs the request and, on a later frame, raises OnShareCompleted
/// with Success when the file exists, else Fail.
/// </summary>
public static class NativeShare
{
    public enum SharingResult
    {
        Success,
        Fail,
    }

    public static event Action<SharingResult> OnShareCompleted;
    public static event Action<float> OnDownloading;
    public static event Action OnDownloadCompleted;

    public static void ShareFile(string filePath, string subject, string text, string chooserTitle, string mimeType)
    {
        SharingResult result = File.Exists(filePath) ? SharingResult.Success : SharingResult.Fail;
        Debug.Log("[NativeShare] share " + filePath + " (" + mimeType + ") -> " + result);
        SdkLoop.NextFrame(() => OnShareCompleted?.Invoke(result));
    }
}

/// <summary>Analytics: every call is only logged.</summary>
public static class TalkingDataPlugin
{
    public static void SetLogEnabled(bool enable)
    {
        Debug.Log("[TalkingData] log enabled " + enable);
    }

    public static void SessionStarted(string appKey, string channelId)
    {
        Debug.Log("[TalkingData] session started " + appKey + " " + channelId);
    }

    public static void SetExceptionReportEnabled(bool enable)
    {
        Debug.Log("[TalkingData] exception report enabled " + enable);
    }

    public static void SessionStoped()
    {
        Debug.Log("[TalkingData] session stopped");
    }

    public static void TrackEventWithLabel(string eventId, string eventLabel)
    {
        Debug.Log("[TalkingData] event " + eventId + ": " + eventLabel);
    }
}

/// <summary>Android status bar: the values are stored and logged.</summary>
public static class AndroidStatusBar
{
    public enum States
    {
        Visible,
        Hidden,
    }

    private static States state;
    private static bool isDimmed;

    public static States statusBarState
    {
        get { return state; }
        set
        {
            state = value;
            Debug.Log("[AndroidStatusBar] state " + value);
        }
    }

    public static bool dimmed
    {
        get { return isDimmed; }
        set
        {
            isDimmed = value;
            Debug.Log("[AndroidStatusBar] dimmed " + value);
        }
    }
}

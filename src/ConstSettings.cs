/*
 * Holds shared constants for sharing text, file extensions and name prefixes, plus helpers that
 * build storage paths under persistent data. The root and cache paths are computed on the first
 * call and cached in static fields. The video cache path is rebuilt, and its folder checked, on
 * every call.
 */
using UnityEngine;


/// <summary>
///常量值定义
/// </summary>
public class ConstSettings
{

    public static readonly string ANDROID_SAVEING_PATH = Application.persistentDataPath + "/Movies/TX/";

    public static readonly string ANDROID_SYSTEM_CAMERA_PATH = "/sdcard/DCIM/camera/";

    public static readonly string SHARE_CONTENT = "快来跟我一起拍特效视频,请点击<用其他应用打开>,选择<视频播放器>,即可看我拍的特效.";
    public static readonly string SHARE_TITLE = "AR特效：炫酷视频特效合成";
    public static readonly string EXT_PNG = ".png";

    public static readonly string EXT_MP4_NODOT = "mp4";
    public static readonly string EXT_MP4 = ".mp4";
    public static readonly string EXT_JPG = ".jpg";
    public static readonly string EXT_VBIN = ".vbin";
    public static readonly string EXT_VEBIN = ".vebin";
    public static readonly string PREFIX_PHOTO_TX = "PHOTO_TX_";
    public static readonly string PREFIX_VIDEO_FILE = "TX_";

    /// <summary>
    /// Prefix that turns a local path into a file URL.
    /// </summary>
    public static readonly string PREFIX_FILE = "file://";

    public static readonly float RECORD_TOTAL_TIME = 30;

    public static readonly float RECORD_MIN_TIME = 5;


    static string path_root = null;
    static string path_cache = null;



    public static readonly int MIPMAP_SIZE = 200;



    /// <summary>
    /// 用于保存使用记录,在应用程序的缓存目录下。
    ///  
    /// 使用记录的作用是下载记录,还有上次同步assetbundle 使用的时间记录。
    /// </summary>
    public static readonly string USE_HISTORY = "USE_HISTORY";


    public static string GetPathRoot()
    {

        if (path_root == null)
        {
            // The platform is checked only on the first call. On Android the root becomes the
            // Movies/TX folder, created if missing; later calls return the cached string without
            // checking that the folder still exists.
            path_root = Application.persistentDataPath + "/";
            if (Application.platform == RuntimePlatform.Android)
            {
                path_root = ANDROID_SAVEING_PATH;
                System.IO.DirectoryInfo dbDirectoryInfo = new System.IO.DirectoryInfo(ANDROID_SAVEING_PATH);
                if (!dbDirectoryInfo.Exists)
                {
                    System.IO.Directory.CreateDirectory(ANDROID_SAVEING_PATH);
                }
            }
        }
        return path_root;
    }

    public static string GetCachePath()
    {

        if (path_cache == null)
        {
            path_cache = Application.persistentDataPath + "/";
        }

        return path_cache;

    }


    public static string GetVideoCachPath()
    {

        // Unlike the root path, nothing is cached here, so a deleted folder is recreated on the
        // next call.
        if (!System.IO.Directory.Exists(Application.persistentDataPath + "/VideoCache/"))
        {
            System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/VideoCache/");
        }

        return Application.persistentDataPath + "/VideoCache/";

    }

    /// <summary>
    /// 资源取得根目录
    /// </summary>
    /// <returns></returns>
    public static string GetFullUrlResources(string url)
    {

        // Plain concatenation: url must carry any separator that GameMain.urlResources lacks.
        return GameMain.urlResources + url;

    }

}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// File, text, texture and object helpers shared by the screens.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Files of the folder matching the pattern; an empty array when the folder is missing.
    /// </summary>
    public static FileInfo[] GetFiles(string dir, string pattern)
    {
        DirectoryInfo dirInfo = new DirectoryInfo(dir);
        if (!dirInfo.Exists)
        {
            return new FileInfo[0];
        }
        return dirInfo.GetFiles(pattern);
    }

    /// <summary>
    /// Newest first.
    /// </summary>
    public static void SortByLastWriteTime(FileInfo[] files)
    {
        Array.Sort(files, (a, b) => b.LastWriteTime.CompareTo(a.LastWriteTime));
    }

    /// <summary>
    /// True when the file exists and can be opened for reading now.
    /// </summary>
    public static bool FileCanRead(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }
        try
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return fs.CanRead;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static void CopyFile(string src, string dst)
    {
        File.Copy(src, dst, true);
    }

    public static void DelFile(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Deletes the video and the .jpg thumbnail beside it.
    /// </summary>
    public static void DeleteVideoFileFromLocal(string path)
    {
        DelFile(path);
        DelFile(path?.Replace(ConstSettings.EXT_MP4, ConstSettings.EXT_JPG));
    }

    /// <summary>
    /// key=value pairs joined by '&', values escaped.
    /// </summary>
    public static string DictionaryToUrlParams(Dictionary<string, object> dic)
    {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<string, object> pair in dic)
        {
            if (sb.Length > 0)
            {
                sb.Append('&');
            }
            sb.Append(pair.Key).Append('=').Append(Uri.EscapeDataString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture) ?? string.Empty));
        }
        return sb.ToString();
    }

    /// <summary>
    /// MD5 of the UTF-8 text as 32 lowercase hex digits.
    /// </summary>
    public static string UserMd5(string text)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// Milliseconds since 1970-01-01 UTC.
    /// </summary>
    public static string TimeMilliSecondStr()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
    }

    /// <summary>
    /// "#RRGGBB" or "#RRGGBBAA" (the '#' optional); white when it cannot be read.
    /// </summary>
    public static Color HexStringToColor(string hex)
    {
        string s = hex.Trim().TrimStart('#');
        uint v;
        if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
        {
            return Color.white;
        }
        if (s.Length == 6)
        {
            v = (v << 8) | 0xFF;
        }
        return new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
    }

    public static void PrintLogDic(Dictionary<string, string> dic)
    {
        if (dic == null)
        {
            return;
        }
        foreach (KeyValuePair<string, string> pair in dic)
        {
            Debug.Log(pair.Key + ":" + pair.Value);
        }
    }

    public static void GC()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Drops the "(Clone)" that Instantiate adds to the name.
    /// </summary>
    public static void RemoveNameClone(this GameObject go)
    {
        if (go != null)
        {
            go.name = go.name.Replace("(Clone)", string.Empty);
        }
    }

    public static Texture2D RenderTextureToTexture2D(RenderTexture rt)
    {
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = rt;
        Texture2D tex = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        tex.Apply();
        RenderTexture.active = previous;
        return tex;
    }

    /// <summary>
    /// Writes the frame as the .jpg thumbnail beside the video.
    /// </summary>
    public static void SaveFileToLocal(string videoPath, RenderTexture rt)
    {
        SaveTexture2DToFile(videoPath, RenderTextureToTexture2D(rt));
    }

    /// <summary>
    /// Writes the texture as the .jpg thumbnail beside the video; nothing when there is no texture.
    /// </summary>
    public static void SaveTexture2DToFile(string videoPath, Texture2D tex)
    {
        if (tex == null || string.IsNullOrEmpty(videoPath))
        {
            return;
        }
        File.WriteAllBytes(videoPath.Replace(ConstSettings.EXT_MP4, ConstSettings.EXT_JPG), tex.EncodeToJPG());
    }

    /// <summary>
    /// Scales the texture to a size x size copy (a blit into a render texture of that size), saves
    /// it as JPG to savePath and returns it.
    /// </summary>
    public static Texture2D ScaleTextureSquare(Texture2D src, int size, string savePath)
    {
        RenderTexture previous = RenderTexture.active;
        RenderTexture rt = new RenderTexture(size, size, 0);
        Graphics.Blit(src, rt);
        Texture2D tex = RenderTextureToTexture2D(rt);
        RenderTexture.active = previous;
        if (!string.IsNullOrEmpty(savePath))
        {
            File.WriteAllBytes(savePath, tex.EncodeToJPG());
        }
        return tex;
    }
}

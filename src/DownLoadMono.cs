/*
 * Downloads one file to a local path and announces success with DOWNLOAD_FILE_SUCC. The message
 * carries this component as sender and the file name as data, so listeners can match their request
 * and read the saved path. Callers set the name, URL and path through SetFileName before calling
 * StartDownLoad. If the file already exists, the network is skipped and the message is sent after
 * a 0.5 delay.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using com.ootii.Messages;

public class DownLoadMono : MonoBehaviour
{
    private string urlPath;

    private string fileFullPath;

    private string filename = null;

    /// <summary>
    /// Assigned in StartDownLoad before the coroutine starts; CreatFile writes the downloaded bytes
    /// through it.
    /// </summary>
    private FileInfo file;

    void Start()
    {

    }

    public void SetFileName(string _filename, string url, string _savefullpath)
    {
        filename = _filename;
        urlPath = url;
        fileFullPath = _savefullpath;
    }

    public string GetFileFullPath()
    {
        return fileFullPath;
    }

    IEnumerator DownFile(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.isDone)
        {
            byte[] bytes = www.bytes;

            Utils.PrintLogDic(www.responseHeaders);
            // Success needs no error, a non-empty body and a STATUS header without 302, so a
            // redirect response is not saved as the file.
            if (string.IsNullOrEmpty(www.error) && bytes.Length > 0 && !www.responseHeaders["STATUS"].Contains("302"))
            {
                CreatFile(bytes);
                MessageDispatcher.SendMessage(this, MessageCode.DOWNLOAD_FILE_SUCC, filename);
                Debug.Log("下载完成");
            }
            else
            {
                // The body is decoded as text and shown as the message; an empty body falls back
                // to a generic notice with the file name.
                string error = System.Text.Encoding.Default.GetString(bytes);
                if (!string.IsNullOrEmpty(error))
                {
                    UIMessageTimer.OpenUI(error, 1);

                }
                else
                {
                    UIMessageTimer.OpenUI("文件下载失败:" + filename, 1);
                }
                // After a failed download, this downloader's GameObject is removed.
                Destroy(gameObject);

            }
        }
        else
        {
            UIMessageTimer.OpenUI(www.error, 1);
        }
        www.Dispose();
    }

    private void CreatFile(byte[] bytes)
    {
        // FileInfo.Create overwrites any existing file at this path.
        Stream stream = file.Create();
        stream.Write(bytes, 0, bytes.Length);
        stream.Close();
        stream.Dispose();
    }

    public bool FileExist()
    {
        return File.Exists(fileFullPath);
    }

    public void StartDownLoad()
    {
        Debug.Log("ready download:" + urlPath);
        if (!FileExist())
        {
            Debug.Log("start download:" + urlPath + " localfile:" + fileFullPath);

            // The target folder is created on first use, so FileInfo.Create does not fail on a
            // missing directory.
            string fileDirecPath = Path.GetDirectoryName(fileFullPath);
            if (!Directory.Exists(fileDirecPath))
            {
                Directory.CreateDirectory(fileDirecPath);
            }

            file = new FileInfo(fileFullPath);
            Debug.Log(fileFullPath);
            StartCoroutine(DownFile(urlPath));
        }
        else
        {
            MessageDispatcher.SendMessage(this, MessageCode.DOWNLOAD_FILE_SUCC, filename, 0.5f);
        }
    }

}

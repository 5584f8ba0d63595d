/*
 * A gallery screen of the app's saved videos (.mp4 with the video prefix) and photos (.png with
 * the photo prefix) from the root path. Awake gathers both kinds of file into one list sorted by
 * last write time and builds one grid item per path. It shows the empty panel when nothing was
 * found and subscribes to two delete messages. Start sends VIDEO_PAUSE and OnDestroy sends
 * VIDEO_RESUME. listFileGridItem is kept in step with the grid: a delete from an item or from the
 * share screen removes the entry and destroys its object. The delete buttons switch every item's
 * delete control on or off.
 */
using DG.Tweening;
using EasyAR;
using com.ootii.Messages;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIOpenFolder : UIAnimation
{
    //上3个菜单
    public GameObject parentGridGO;
    public GameObject btnDelGO;
    public GameObject btnDelDoneGO;
    public GameObject panelNoPhoto;


    /// <summary>
    /// Full paths in sorted order. The list is filled once in Awake and is not changed later, so it
    /// reflects only what was on disk when the screen opened.
    /// </summary>
    List<string> listFilePath = new List<string>();

    // 文件item
    List<FileGridItem> listFileGridItem = new List<FileGridItem>();


    /// <summary>
    /// Registers the screen with UIManagerForExit. BtnClickBack pops it again.
    /// </summary>
    public static void Open()
    {
        GameObject go = ResourceManager.Load("UIOpenFolder");
        UIManagerForExit.PushUI(go);
    }

    void Awake ()
    {
        // 解析文件路径
        FileInfo[] fileinfos_mp4 = Utils.GetFiles(ConstSettings.GetPathRoot(), ConstSettings.PREFIX_VIDEO_FILE + "*.mp4");
        FileInfo[] fileinfos_png = Utils.GetFiles(ConstSettings.GetPathRoot(), ConstSettings.PREFIX_PHOTO_TX + "*.png");
      
  
        // The videos and photos are merged before sorting, so they interleave by write time
        // instead of being grouped by type.
        List<FileInfo> bothList = new List<FileInfo>();
        bothList.AddRange(fileinfos_mp4); // 视频和照片一并加进来 排序
        bothList.AddRange(fileinfos_png); // 视频和照片一并加进来 排序
        FileInfo[] fileinfos = bothList.ToArray();

        Utils.SortByLastWriteTime(fileinfos);
        foreach (var fileinfo in fileinfos)
        {
            listFilePath.Add(fileinfo.FullName);
        }

        //初始化
        Init();

        // The empty panel is set only from the first scan. Later deletions do not show it again.
        if(listFilePath.Count > 0)
        {
            panelNoPhoto.SetActive(false);
        }
        else
        {
            panelNoPhoto.SetActive(true);
        }


        MessageDispatcher.AddListener(MessageCode.DEL_FILE_ITEM, DEL_FILE_ITEM);
        MessageDispatcher.AddListener(MessageCode.DEL_FILE_ITEM_FROM_UISHARE, DEL_FILE_ITEM_FROM_UISHARE);
    }


    private void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.DEL_FILE_ITEM, DEL_FILE_ITEM);
        MessageDispatcher.RemoveListener(MessageCode.DEL_FILE_ITEM_FROM_UISHARE, DEL_FILE_ITEM_FROM_UISHARE);

        // Paired with the VIDEO_PAUSE sent in Start.
        MessageDispatcher.SendMessage(MessageCode.VIDEO_RESUME);
    }

    // Use this for initialization
    void Start ()
    {
        MessageDispatcher.SendMessage(MessageCode.VIDEO_PAUSE);
        UserInfo.Submit_device_info();

        // 呈现动画 从左滑过来
        ShowAnimationLeftToRight();
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    /// <summary>
    /// One prefab instance is created per path, in listFilePath order, so the grid order matches
    /// the sorted file order.
    /// </summary>
    void Init()
    {
        var filegridPrefab = ResourceManager.LoadPrefab("FileGridItem");

        foreach (var filepath in listFilePath)
        {
            var o = GameObject.Instantiate(filegridPrefab);
            Utils.RemoveNameClone(o);
            listFileGridItem.Add(AddOneFileItem(o, filepath));
        }
    }

    FileGridItem AddOneFileItem(GameObject o,string filepath)
    {
        var fileGridItem = o.GetComponent<FileGridItem>();
        fileGridItem.filepath = filepath;

        // The item is parented without keeping its world position, then its local position and
        // scale are reset, so the parent grid decides where it sits.
        o.transform.SetParent(parentGridGO.transform, false);
        o.transform.localPosition = Vector3.zero;
        o.transform.localScale = Vector3.one;

        return fileGridItem;
    }

    /// <summary>
    /// The screen is popped from the exit stack first. The object is destroyed only in the callback
    /// that runs when the slide-out animation finishes.
    /// </summary>
    public void BtnClickBack()
    {
        UIManagerForExit.PopUI(this.gameObject);
        HideAnimationRightToLeft(()=> {
            DestroyImmediate(this.gameObject);
        });

    }

    /// <summary>
    /// Data is the FileGridItem itself. Taking it out of the list keeps the delete-mode loops from
    /// touching a destroyed item.
    /// </summary>
    public void DEL_FILE_ITEM(com.ootii.Messages.IMessage rMessage)
    { 
        var item = rMessage.Data as FileGridItem;
        if (item != null) listFileGridItem.Remove(item);
        DestroyImmediate(item.gameObject);
    }

    /// <summary>
    /// An item matches only when its path string equals the broadcast path exactly. Only the first
    /// match is removed. The break after Remove is required, because going on with a foreach over a
    /// List that has just been changed throws.
    /// </summary>
    public void DEL_FILE_ITEM_FROM_UISHARE(com.ootii.Messages.IMessage rMessage)
    {
        var filepath = rMessage.Data as string;
        if (!string.IsNullOrEmpty(filepath))
        {
            foreach (var item in listFileGridItem)
            {
                if (item.filepath.Equals(filepath))
                {
                    listFileGridItem.Remove(item);
                    DestroyImmediate(item.gameObject);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Enters delete mode: swaps the header buttons and shows the delete control on every listed
    /// item. BtnClickDelDone reverses both steps.
    /// </summary>
    public void BtnClickDel()
    {
        btnDelGO.SetActive(false);
        btnDelDoneGO.SetActive(true);

        foreach (var item in listFileGridItem)
        {
            item.ShowDelBtn(true);
        }
    }
    public void BtnClickDelDone()
    {
        btnDelGO.SetActive(true);
        btnDelDoneGO.SetActive(false);

        foreach (var item in listFileGridItem)
        {
            item.ShowDelBtn(false);
        }
    }
    /// <summary>
    /// Closing through the base class also runs the back-button path: pop, animate, destroy.
    /// </summary>
    public override void closeui()
    {
        base.closeui();
        BtnClickBack();
    }
}

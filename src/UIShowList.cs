/*
 * Shows a swipeable list of effect items built from GameMain's config data. On Start, one
 * EffectGridItem1 is created per entry, the first item's video plays and the arrows are set.
 * Dispatcher messages then drive the selection: an index message plays that item and selects it,
 * while a begin-drag message stops every video and clears the selection. Listeners are added in
 * Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;

public class UIShowList : MonoBehaviour 
{
    /// <summary>
    /// The root loaded by Open. Close destroys it and is also called after Use.
    /// </summary>
    private static GameObject uiShowList;
    public GameObject gridGO;
    List<EffectGridItem1> gridItemList = new List<EffectGridItem1>();
    public UUICenterOnChild centerOnChild;				//拨片事件绑定
    public GameObject leftArrowGO;
    public GameObject rightArrowGO;
    EffectGridItem1 curSelectedItem;

    public static void Open()
    {
        uiShowList = ResourceManager.Load("UIShowList" ,null);
    }

    public static void Close()
    {
        GameObject.Destroy(uiShowList);
        uiShowList = null;
    }

    void Awake()
    {
        MessageDispatcher.AddListener(MessageCode.SLIDERCONTROL_INDEX, SLIDERCONTROL_INDEX);
        MessageDispatcher.AddListener(MessageCode.SLIDERCONTROL_BEGIN_DRAG, SLIDERCONTROL_BEGIN_DRAG);
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.SLIDERCONTROL_INDEX, SLIDERCONTROL_INDEX);
        MessageDispatcher.RemoveListener(MessageCode.SLIDERCONTROL_BEGIN_DRAG, SLIDERCONTROL_BEGIN_DRAG);
    }

	// Use this for initialization
	void Start () 
    {
        Init();
	}
	
	// Update is called once per frame
	void Update () 
    {
		
	}

    void Init()
    {
        // If this list is empty, reading gridItemList[0] below throws an
        // ArgumentOutOfRangeException.
        List<ConfigData> listData = GameMain.Instance.GetListDataWithOutNoUse();

        GameObject prefab = ResourceManager.LoadPrefab("EffectGridItem1");
        for (int i = 0; i < listData.Count; i++)
        {
            gridItemList.Add(AddItem(prefab, listData[i], i == 0));
        }

        // 拨片组件初始化
        centerOnChild.InitPageArray();


        // 播放第一个视频
        int curIndex = 0;
        EffectGridItem1 effect = gridItemList[curIndex];
        effect.PlayVideo();
        curSelectedItem = effect;

        CheckArrowShow(0);
    }

    EffectGridItem1 AddItem(GameObject prefab, ConfigData configdata, bool bNoUse)
    {
        GameObject clone = GameObject.Instantiate(prefab);
        Utils.RemoveNameClone(clone);
        EffectGridItem1 gridItem = clone.GetComponent<EffectGridItem1>();
        // Assigning transform.parent keeps the world position, which is why local position and
        // scale are reset right after.
        clone.transform.parent = gridGO.transform;
        clone.transform.localPosition = Vector3.zero;
        clone.transform.localScale = Vector3.one;

        gridItem.SetConfigData(configdata);
        return gridItem;
    }

    // 拨片事件
    void SLIDERCONTROL_INDEX(IMessage message)
    {
        // The payload is cast to int and used directly as an index into gridItemList, so it must
        // lie in range.
        int playIndex = (int)message.Data;

        EffectGridItem1 effect = gridItemList[playIndex];
        effect.PlayVideo();
        curSelectedItem = effect;

         CheckArrowShow(playIndex);
    }

    // 拨片事件
    void SLIDERCONTROL_BEGIN_DRAG(IMessage message)
    {
        // Clearing the selection makes BtnClickUse do nothing until the next index message
        // arrives.
        curSelectedItem = null;
        foreach (EffectGridItem1 eff in gridItemList)
        {
            eff.StopVideo();
        }
    }

    // 按钮事件
    public void BtnClickUse()
    {
        if(curSelectedItem!=null)
        {
            UICameraing.Open( curSelectedItem.configdata );
            Close();
        }
    }

    /// <summary>
    /// With 3 items, index 0 hides the left arrow and index 2 hides the right one. With a single
    /// item both arrows are hidden, since 0 equals length-1.
    /// </summary>
    void CheckArrowShow(int curIndex)
    {
        int length = gridItemList.Count;
            leftArrowGO.SetActive(true);
        rightArrowGO.SetActive(true);
        if(curIndex == 0)
        {
            leftArrowGO.SetActive(false);
        }
        if(curIndex == length-1)
        {
            rightArrowGO.SetActive(false);
        }
    }
}

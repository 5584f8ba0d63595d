/*
 * Lays out one avatar per config entry around a turntable that rotates under horizontal drags.
 * Hidden location markers sit on a circle under the rotating turntable, and avatars in a separate
 * container that does not rotate copy the markers' canvas positions and scale with how close they
 * are to the reference direction. When a drag is released, the turntable snaps to a whole slot
 * with a DOTween rotation. The avatar nearest the reference direction is then selected, starts its
 * video download and becomes clickable. Start runs InitParam before CreateAvater because placement
 * needs the radius, and scaling needs the origin and reference direction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

using System.Collections.Generic;
using System;
using com.ootii.Messages;

public class UITurnRound : MonoBehaviour
{

    private RectTransform transTurnTable;
    private Transform transLocation;
    private Transform transLocationItem;
    private Transform transAvatarManager;
    private Transform transAvatarItem;
    /// <summary>
    /// Key is a placed location marker and value is the avatar that follows it; it is filled once
    /// in CreateAvater.
    /// </summary>
    private Dictionary<GameObject, GameObject> dictAvater = new Dictionary<GameObject, GameObject>();
    public RectTransform canvasRectTrans;

    private Vector2 originPos;//旋转中心
    /// <summary>
    /// Unit vector from the turntable centre to the template location item; avatars pointing this
    /// way get full scale and are candidates for selection.
    /// </summary>
    private Vector2 refDir;
    private float radius;

    /// <summary>
    /// Used as both an offset and the lower clamp in UpdateAvaterTransform, so the avatar opposite
    /// refDir is drawn at exactly this scale.
    /// </summary>
    public float minScale = 0.5f;

    private float beginPointerX;
    /// <summary>
    /// Holds the turntable's last snapped z angle, so each release snaps relative to the previous
    /// slot rather than to the live rotation.
    /// </summary>
    private float beginEulerZ;

    private List<ConfigData> listData;
    /// <summary>
    /// With more entries than this, the radius grows in proportion so spacing along the circle
    /// stays as it was for this many slots.
    /// </summary>
    private int defaultCount = 4;
    private Vector3 m_vTuntableOriginAngel = Vector3.zero;

    private GameObject curSelectGO = null;

    public static void Open()
    {
        ResourceManager.Load("UITurnRound", null);
    }
    void Awake()
    {
        listData = GameMain.Instance.GetDoubleListData();



        InitUI();

    }
    void InitUI()
    {
        transTurnTable = transform.Find("Turntable").GetComponent<RectTransform>();
        transLocation = transform.Find("Turntable/Location");
        transLocationItem = transform.Find("Turntable/Location/LocationItem");
        transAvatarManager = transform.Find("AvatarManager");
        transAvatarItem = transform.Find("AvatarManager/AvatarItem");

    }
    void InitParam()
    {
        // Cached so the snapping tweens change only z and keep the original x and y angles.
        m_vTuntableOriginAngel = transTurnTable.localEulerAngles;
        originPos = GetPositionInCanvas(transTurnTable.gameObject);

        Vector2 firstPos = GetPositionInCanvas(transLocationItem.gameObject);
        refDir = (firstPos - originPos).normalized;
        radius = CalculateRadius();
    }
    float CalculateRadius()
    {
        if (listData.Count > defaultCount)
        {
            // For example, a template y of 200 with 6 entries gives 200 / 4 * 6 = 300.
            return transLocationItem.localPosition.y / defaultCount * listData.Count;
        }
        return transLocationItem.localPosition.y;
    }

    public void InitEvent()
    {
        UGUIDragHandler.Get(transAvatarManager.gameObject).onDrag += OnTurntableDrag;
        UGUIDragHandler.Get(transAvatarManager.gameObject).onBeginDrag += OnTurntableBeginDrag;
        UGUIDragHandler.Get(transAvatarManager.gameObject).onEndDrag += OnTurntableEndDrag;

    }

    // Use this for initialization
    void Start()
    {

        InitParam();
        InitEvent();
        CreateAvater();
        CheckCurrentSelect();
    }

    public void CreateAvater()
    {

        // Entry i-1 goes to angle 2π(i-1)/n, measured from +y with x negated; for n = 4 and i = 2
        // that is π/2, giving x = -r and y = 0.
        for (int i = 1; i <= listData.Count; i++)
        {
            ConfigData data = listData[i - 1];
            GameObject child = GameObject.Instantiate<GameObject>(transLocationItem.gameObject);
            child.RemoveNameClone();
            child.SetActive(true);
            child.transform.SetParent(transLocation);
            child.transform.localScale = Vector3.one;
            child.transform.rotation = Quaternion.identity;
            float z = 2 * Mathf.PI / listData.Count * (i - 1);
            float x = -radius * Mathf.Sin(z);
            float y = +radius * Mathf.Cos(z);
            child.transform.localPosition = new Vector3(x, y, -10);

            GameObject avater = GameObject.Instantiate<GameObject>(transAvatarItem.gameObject);
            avater.RemoveNameClone();
            UITurnRoundItem item = avater.GetComponent<UITurnRoundItem>();
            item.SetConfigData(data);
            avater.SetActive(true);
            avater.transform.SetParent(transAvatarManager);
            // This is only a placeholder, because UpdateAvaterTransform overwrites the anchored
            // position after the loop.
            avater.transform.localPosition = Vector3.one;
            avater.transform.localScale = Vector3.one;
            // Each avatar also gets the drag handlers, so a drag that starts on an avatar still
            // turns the table.
            UGUIDragHandler.Get(avater).onDrag += OnTurntableDrag;
            UGUIDragHandler.Get(avater).onBeginDrag += OnTurntableBeginDrag;
            UGUIDragHandler.Get(avater).onEndDrag += OnTurntableEndDrag;

            Text text = avater.transform.Find("Text").GetComponent<Text>();
            text.text = i.ToString();
            dictAvater.Add(child, avater);
        }

        // Positions must be updated before AdjustShowOrder, because the sort reads the avatars'
        // new local positions.
        UpdateAvaterTransform();
        AdjustShowOrder();
    }

    public void UpdateAvaterTransform()
    {
        foreach (KeyValuePair<GameObject, GameObject> pair in dictAvater)
        {
            Vector2 pos = GetPositionInCanvas(pair.Key);
            RectTransform avater = pair.Value.GetComponent<RectTransform>();
            avater.anchoredPosition = pos;
            Vector2 dir = (pos - originPos).normalized;
            float dot = dir.x * refDir.x + dir.y * refDir.y;
            // The dot product is the cosine of the angle to refDir; with minScale 0.5, dot 1 gives
            // 1.25, clamped to 1; dot 0 gives 0.75; dot -1 gives 0.25, clamped to 0.5.
            float value = (dot + 1 + minScale) / 2;
            value = Mathf.Clamp(value, minScale, 1);
            avater.transform.localScale = new Vector3(value, value, value);
        }
    }

    /// <summary>
    /// 得到目标的UI坐标
    /// </summary>
    public Vector2 GetPositionInCanvas(GameObject obj)
    {
        Vector2 pos;
        // The world position is passed as the screen point with a null camera; if the conversion
        // fails, the result is zero.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTrans, obj.transform.position, null, out pos))
            return pos;
        else
            return Vector2.zero;
    }
    public void AdjustShowOrder()
    {
        List<GameObject> allObjs = new List<GameObject>(dictAvater.Values);
        // Sorted by descending y and each moved to last sibling in turn, so the lowest avatar ends
        // up last and is drawn on top.
        allObjs.Sort((a, b) =>
        {
            if (a.transform.localPosition.y > b.transform.localPosition.y) return -1;
            else if (a.transform.localPosition.y < b.transform.localPosition.y) return 1;
            else return 0;
        });

        allObjs.ForEach(p =>
        {
            p.transform.SetAsLastSibling();
        });
    }

    void OnTurntableEndDrag(GameObject target, PointerEventData eventData)
    {
        float endPointerX = eventData.position.x;
        // Total horizontal travel since the drag began, on the same scale as OnTurntableDrag:
        // pixels divided by about π give degrees.
        Vector3 deltaEuler = (Vector3.forward * (endPointerX - beginPointerX)) / 3.1415f;

        // This counts whole slots moved; for example, with 4 entries a slot is 90°, and 200 px
        // gives about 63.7°, so 0.71 rounds to 1 step.
        float indexAffect = (deltaEuler.z / (360f / listData.Count));
        indexAffect = Mathf.RoundToInt(indexAffect);
        // Travel of half a slot or less falls back to beginEulerZ; for 4 entries that is 45°, so
        // the 63.7° example snaps to beginEulerZ + 90.
        if (Mathf.Abs(deltaEuler.z) > 180f / listData.Count)
        {
            float endEulerZ = beginEulerZ + 360f / listData.Count * indexAffect;
            // Subtracting or adding one full turn brings the target back inside (-360, 360).
            if (Mathf.Abs(endEulerZ) >= 360)
            {
                if (endEulerZ > 0)
                {
                    endEulerZ = endEulerZ - 360;
                }
                else
                {
                    endEulerZ = endEulerZ + 360;
                }
            }
            beginEulerZ = endEulerZ;
            // OnUpdate keeps the avatars following their markers during the 0.2 s tween, but
            // AdjustShowOrder is not called until the next drag; selection waits for OnComplete.
            transTurnTable.DORotate(new Vector3(m_vTuntableOriginAngel.x, m_vTuntableOriginAngel.y, endEulerZ), 0.2f, RotateMode.Fast).OnUpdate(() =>
            {
                UpdateAvaterTransform();
            }).SetId("OnTurntableEndDrag DORotate").OnComplete(() =>
            {
                CheckCurrentSelect();
                Debug.Log("DORotate end");
            });
        }
        else
        {
            transTurnTable.DORotate(new Vector3(m_vTuntableOriginAngel.x, m_vTuntableOriginAngel.y, beginEulerZ), 0.2f, RotateMode.Fast).OnUpdate(() =>
            {
                UpdateAvaterTransform();
            }).SetId("OnTurntableEndDrag DORotate").OnComplete(() =>
            {
                CheckCurrentSelect();
                Debug.Log("DORotate end111");
            });
        }
    }


    void OnTurntableBeginDrag(GameObject target, PointerEventData eventData)
    {
        // Drops the selection at drag start so no avatar stays clickable or keeps playing while
        // the table moves.
        curSelectGO = null;
        ClearClickEvent();

        beginPointerX = eventData.position.x;
    }

    void OnTurntableDrag(GameObject target, PointerEventData eventData)
    {
        // Only horizontal movement turns the table; for example, 100 px becomes about 31.8° about
        // z.
        Vector3 deltaEuler = (Vector3.forward * eventData.delta.x) / 3.1415f;
        transTurnTable.Rotate(deltaEuler);
        UpdateAvaterTransform();
        AdjustShowOrder();
    }

    void OnTurntableClick(GameObject target, PointerEventData eventData)
    {
        // The clicked target is only logged; ClickUse acts on curSelectGO.
        string str = target.ToString();
        Text text = target.GetComponentInChildren<Text>();
        if (text != null)
        {
            str += text.text;
        }
        Debug.Log("click target:" + str);
        ClickUse();
    }

    /// <summary>
    /// The threshold is cos(π/n); for n = 4 that is about 0.707, or within 45°. The first match in
    /// dictionary order gets the click handler and the selected flag, starts its download and is
    /// stored in curSelectGO.
    /// </summary>
    GameObject CheckCurrentSelect()
    {
        foreach (GameObject value in dictAvater.Values)
        {
            // Only the avatar within half a step of refDir is selected; several may share the
            // full-scale cone.
            Vector2 dir = (value.GetComponent<RectTransform>().anchoredPosition - originPos).normalized;
            if (dir.x * refDir.x + dir.y * refDir.y > Mathf.Cos(Mathf.PI / listData.Count))
            {
                UGUIDragHandler.Get(value).onClick += OnTurntableClick;
                UITurnRoundItem item = value.GetComponent<UITurnRoundItem>();
                item.isCurSelected = true;
                item.PlayVideo();
                curSelectGO = value;
                Debug.Log("Selected:" + item.configdata.uiName);
                return value;
            }
        }
        return null;
    }
    /// <summary>
    /// Runs over every avatar rather than only the selected one; removing a handler that was never
    /// added leaves the delegate unchanged.
    /// </summary>
    void ClearClickEvent()
    {
        foreach (GameObject value in dictAvater.Values)
        {
            UGUIDragHandler.Get(value).onClick -= OnTurntableClick;
            UITurnRoundItem item = value.GetComponent<UITurnRoundItem>();
            item.isCurSelected = false;
            item.StopVideo();
        }
    }
    public void ClickUse()
    {
        // A click with no current selection, such as after a drag began, is ignored.
        if (curSelectGO == null)
        {
            return;
        }
        UITurnRoundItem item = curSelectGO.GetComponent<UITurnRoundItem>();
        // The config is read first, because the item is a descendant of this object and is
        // destroyed on the next line.
        ConfigData _configdata = item.configdata;
        DestroyImmediate(gameObject.transform.parent.gameObject);
        UICameraing.Open(_configdata);
    }
}

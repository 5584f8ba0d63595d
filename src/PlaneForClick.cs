/*
 * Acts as the ground plane under the current effect. A tap that is not part of a drag re-creates
 * the effect at the tapped point, a horizontal drag rotates the effect, and a START_RECORD message
 * either restarts its video or re-creates it in place. To re-create an effect, the code destroys
 * EffectManager's current object, instantiates the current prefab as a child of this plane, and
 * stores the new object back as the current effect. orginalPosition, taken in Start, is the rest
 * position that taps and RESET_PLANE_CLICK restore. hasDrag is set from OnBeginDrag until
 * OnEndDrag, so releasing a drag is not counted as a tap.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using com.ootii.Messages;

public class PlaneForClick : MonoBehaviour
{
    private Vector3 orginalPosition;
    private bool hasDrag = false;

    //手指动作
    //fingerBeginX,也就是fingerPrevX,在这个版本其实没什么用
    //fingerCurrentX,当前帧的手指位置
    //fingerSegmentX,当前帧和前一帧之间的移动量
    private float fingerBeginX = 0.0f;
    private float fingerBeginY = 0.0f;
    private float fingerCurrentX = 0.0f;
    private float fingerCurrentY = 0.0f;
    private float fingerSegmentX = 0.0f;
    private float fingerSegmentY = 0.0f;

    //撩动屏么的敏感度
    private float fingerActionSensitivity;
    /// <summary>
    /// Direction of the latest drag step: true when the pointer did not move right since the
    /// previous OnDrag call.
    /// </summary>
    bool bLeft = false;
    // Use this for initialization
    void Awake()
    {
        fingerActionSensitivity = Screen.width * 0.05f;
        MessageDispatcher.AddListener(MessageCode.RESET_PLANE_CLICK, RESET_PLANE_CLICK);
        MessageDispatcher.AddListener(MessageCode.START_RECORD, START_RECORD);
    }

    void Start()
    {
        orginalPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {

    }


    public void OnPointerClick(PointerEventData data)
    {

        if (hasDrag)
        {
            return;
        }
        // Resetting first stops the prefab lift from adding up over repeated taps.
        transform.position = orginalPosition;
        LiftByPrefabOffset();
        Ray ray = Camera.main.ScreenPointToRay(data.position);//相当于Roy.Roy(Camera.main.transform.position,data.position)
        RaycastHit hit;//RaycastHit是追踪返回的是一个struct结构体,只能存储值,不能和GO一样可以被销毁

        //TouchPlaneMask
        if (Physics.Raycast(ray, out hit, Camera.main.farClipPlane, LayerInfo.TouchPlaneMask))
        {
            if (EffectManager.Instance.CurEffectGO != null)
            {
                EffectVideoTemplateMono template = EffectManager.Instance.CurEffectGO.GetComponent<EffectVideoTemplateMono>();
                // The template's data is read before the old object is destroyed, so the new copy
                // keeps it.
                DataBase dataBase = template != null ? template.dataBase : null;
                // DestroyImmediate removes the old object at once, so it does not coexist with the
                // new copy.
                GameObject.DestroyImmediate(EffectManager.Instance.CurEffectGO);
                var prefab = EffectManager.Instance.CurPrefab;
                if(prefab)
                {
                    GameObject obj = GameObject.Instantiate(prefab);
                    if (dataBase != null)
                    {
                        obj.GetComponent<EffectVideoTemplateMono>().dataBase = dataBase;
                    }
                    Utils.RemoveNameClone(obj);
                    GameObject parent = this.gameObject;
                    if (parent != null)
                    {
                        obj.transform.SetParent(parent.transform, false);
                    }
                    EffectManager.Instance.CurEffectGO = obj;
                    // Set in world space after parenting, so the effect sits exactly at the ray's
                    // hit point.
                    EffectManager.Instance.CurEffectGO.transform.position = hit.point;
                }
               
            }
            
        }
       
    }


    /// <summary>
    /// 测试特效位置
    /// </summary>
    void LiftByPrefabOffset()
    {
        // A prefab placed at a nonzero position raises the plane by its y times the plane's y
        // scale: prefab y 0.2 with scale 5 lifts the plane by 1. A prefab at the origin, or no
        // prefab, leaves the plane at its rest position.
        var prefab = EffectManager.Instance.CurPrefab;
        if(prefab)
        {
            if (!prefab.transform.position.Equals(Vector3.zero))
            {
                transform.position = new Vector3(transform.position.x, transform.position.y + prefab.transform.position.y * transform.localScale.y, transform.position.z);
            }
            else
            {
                transform.position = orginalPosition;
            }
        }
        else
        {
            transform.position = orginalPosition;
        }
    }


    #region drag function 旋转特效
    public void OnDrag(PointerEventData eventData)
    {
        if(EffectManager.Instance.CurEffectGO == null)
        {
            return;
        }
        if (!CheckEffectCanDrag())
        {
            return;
        }
        // Compared before fingerCurrentX is updated, so this uses the previous event's x. No
        // movement at all counts as left.
        if (eventData.position.x - fingerCurrentX > 0)
        {
            bLeft = false;
        }
        else
        {
            bLeft = true;
        }
        fingerCurrentX = eventData.position.x;
        fingerCurrentY = eventData.position.y;
        // Measured from where the drag began, not from the last event, so once the threshold is
        // passed every further OnDrag call rotates the effect again.
        fingerSegmentX = fingerCurrentX - fingerBeginX;
        fingerSegmentY = fingerCurrentY - fingerBeginY;
        float sqlLenth = fingerSegmentX * fingerSegmentX + fingerSegmentY * fingerSegmentY;
        if (sqlLenth > fingerActionSensitivity * fingerActionSensitivity)
        {
            toAddFingerAction();
        }
    }
    #endregion
    public void OnBeginDrag(PointerEventData eventData)
    {
        fingerBeginX = eventData.position.x;
        fingerBeginY = eventData.position.y;
        fingerCurrentX = eventData.position.x;
        fingerCurrentY = eventData.position.y;
        hasDrag = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        fingerBeginX = 0;
        fingerBeginY = 0;
        // Clearing hasDrag here lets the next tap through.
        hasDrag = false;
    }

    #region drag function 旋转特效
    private void toAddFingerAction()
    {
        // Only the dominant axis is kept; a tie zeroes X, so the move is treated as vertical.
        if (Mathf.Abs(fingerSegmentX) > Mathf.Abs(fingerSegmentY))
        {
            fingerSegmentY = 0;
        }
        else
        {
            fingerSegmentX = 0;
        }

        //U-D是否是撩向上下哪个方法
        //L-R是否是左右滑动的
        if (fingerSegmentX == 0)
        {//丨
            // Vertical swipes are only logged and do not move the effect.
            if (fingerSegmentY > 0)
            {
                Debug.Log("up");
            }
            else
            {
                Debug.Log("down");
            }
        }
        else if (fingerSegmentY == 0)
        {//ー
            // Each qualifying event turns the effect 5 degrees about its own up axis: -5 for a
            // rightward step and +5 for a leftward one.
            if (!bLeft)
            {
                Debug.Log("right");
                    EffectManager.Instance.CurEffectGO.transform.Rotate(Vector3.up, -5);
            }
            else
                {
                    Debug.Log("left");
                    EffectManager.Instance.CurEffectGO.transform.Rotate(Vector3.up, 5);
                }
        }
    }
    #endregion

    public void RESET_PLANE_CLICK(IMessage message)
    {
        transform.position = orginalPosition;
    }

    private void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.RESET_PLANE_CLICK, RESET_PLANE_CLICK);
        MessageDispatcher.RemoveListener(MessageCode.START_RECORD, START_RECORD);
    }

    public void START_RECORD(IMessage message)
    {
        if (EffectManager.Instance.CurEffectGO != null)
        {
            // A video effect or video template is replayed in place. Any other effect is destroyed
            // and re-instantiated at its old world position, which restarts it from its prefab
            // state.
            EffectVideoMono mono = EffectManager.Instance.CurEffectGO.GetComponent<EffectVideoMono>();
            EffectVideoTemplateMono template = EffectManager.Instance.CurEffectGO.GetComponent<EffectVideoTemplateMono>();
            if (mono != null)
            {
                mono.RePlayOrPlayVideo();
            }
            else if (template != null)
            {
                template.RePlayOrPlayVideo();
            }
            else
            {
                var position = EffectManager.Instance.CurEffectGO.transform.position;
                GameObject.DestroyImmediate(EffectManager.Instance.CurEffectGO);
                var prefab = EffectManager.Instance.CurPrefab;
                if (prefab)
                {
                    GameObject obj = GameObject.Instantiate(prefab);
                    Utils.RemoveNameClone(obj);
                    GameObject parent = this.gameObject;
                    if (parent != null)
                    {
                        obj.transform.SetParent(parent.transform, false);
                    }
                    EffectManager.Instance.CurEffectGO = obj;
                    EffectManager.Instance.CurEffectGO.transform.position = position;
                }
            }
        }
    }

    public bool CheckEffectCanDrag()
    {
        // Effects that carry EffectVideoMono stay fixed; all others, including video templates,
        // can be rotated.
        if(EffectManager.Instance.CurEffectGO != null && EffectManager.Instance.CurEffectGO.GetComponent<EffectVideoMono>() != null)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
}

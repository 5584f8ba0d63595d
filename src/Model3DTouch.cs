/*
 * Lets a 3D model be dragged across a surface by touch and react to taps. A single touch that
 * starts on this object, found by raycasting the Touch3D layer, stores the offset between the
 * finger and the object's screen position. While the finger moves, a ray from the finger plus that
 * offset is cast at the touch-plane layer, and the object is placed at the hit point. The
 * pointer-event methods repeat this drag flow. A click that is not part of a drag plays a random
 * animation and a random sound.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// 3d 模型添加动作
/// </summary>
public class Model3DTouch : MonoBehaviour
{
    public string[] aniNameArr = { "diantou", "yaotou", "xiuxiandaiji" };

    public Animator animator;

    private float fingerBeginX;
    private float fingerBeginY;
    private float fingerCurrentX;
    private float fingerCurrentY;
    private float fingerSegmentX;
    private float fingerSegmentY;
    private bool bLeft;

    private float fingerActionSensitivity;


    private bool bDrag = false;
    private Vector2 offset;

    void Start()
    {
        // The threshold is 5% of screen width; for example, 54 pixels on a 1080-wide screen.
        fingerActionSensitivity = Screen.width * .05f;
    }

    void Update()
    {
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                bDrag = false;
                Ray ray = Camera.main.ScreenPointToRay(touch.position);
                RaycastHit hitInfo;
                // The hit must be this transform itself, so touching another model on the same
                // layer does not start a drag here.
                if (Physics.Raycast(ray, out hitInfo, Camera.main.farClipPlane, LayerInfo.Touch3DLayerMask) && hitInfo.transform == transform)//3dobject 层，角色
                {
                    Vector3 screenPoint = Camera.main.WorldToScreenPoint(hitInfo.transform.position);
                    // Keeping this offset stops the object from snapping its centre under the
                    // finger when the drag starts.
                    offset = new Vector2(screenPoint.x, screenPoint.y) - touch.position;

                    fingerBeginX = touch.position.x;
                    fingerBeginY = touch.position.y;
                    fingerCurrentX = touch.position.x;
                    fingerCurrentY = touch.position.y;
                    bDrag = true;
                }
            }
            else if (touch.phase == TouchPhase.Moved)
            {
                if (bDrag)
                {
                    Ray ray = Camera.main.ScreenPointToRay(touch.position + offset);
                    RaycastHit hitInfo;

                    if (Physics.Raycast(ray, out hitInfo, Camera.main.farClipPlane, LayerInfo.TouchPlaneMask))//水平面
                    {
                        transform.position = hitInfo.point;
                    }
                }
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                fingerBeginX = 0;
                fingerBeginY = 0;
                bDrag = false;
            }
        }
    }


    //点击人物
    public void OnPointerClick(PointerEventData data)
    {
        // A click that ends a drag is ignored, so moving the model does not also trigger an
        // animation.
        if (bDrag)
        {
            return;
        }

        if (animator != null)
        {
            // Random.Range with int bounds excludes the upper bound, so any name in aniNameArr can
            // be picked and the index never runs past the end.
            string name = aniNameArr[Random.Range(0, aniNameArr.Length)];
            animator.Play(name);

            animator.SetBool("toDaiJiZhaYan", true);


            //播放声音
            PlayAudio();
        }
    }


    public void OnDrag(PointerEventData eventData)
    {
        Ray ray = Camera.main.ScreenPointToRay(eventData.position + offset);
        RaycastHit hitInfo;

        if (Physics.Raycast(ray, out hitInfo, Camera.main.farClipPlane, LayerInfo.TouchPlaneMask))//水平面，3d模型移动碰撞
        {
            transform.position = hitInfo.point;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        offset = new Vector2(screenPoint.x, screenPoint.y) - eventData.position;

        fingerBeginX = eventData.position.x;
        fingerBeginY = eventData.position.y;
        fingerCurrentX = eventData.position.x;
        fingerCurrentY = eventData.position.y;
        bDrag = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        fingerBeginX = 0;
        fingerBeginY = 0;
        bDrag = false;
    }


    void toAddFingerAction()
    {
        // Keeps only the dominant axis of the swipe; on a tie the X part is zeroed, so the swipe
        // counts as vertical. For example, (30, -10) becomes (30, 0) and rotates the model 5
        // degrees in one direction or the other, depending on bLeft.
        if (Mathf.Abs(fingerSegmentX) > Mathf.Abs(fingerSegmentY))
        {
            fingerSegmentY = 0;
        }
        else
        {
            fingerSegmentX = 0;
        }
        if (fingerSegmentX == 0)
        {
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
        {
            if (!bLeft)
            {
                Debug.Log("right");
                transform.Rotate(Vector3.up, -5);
            }
            else
            {
                Debug.Log("left");
                transform.Rotate(Vector3.up, 5);
            }
        }
    }


    private void PlayAudio()
    {
        //播放声音
        AudiosPlay audio = GetComponent<AudiosPlay>();
        if (audio != null)
        {
            audio.RandomPlay();
        }
    }
}

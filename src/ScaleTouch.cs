/*
 * Pinch-to-scale for the object. With exactly two touches, the change in finger distance since the
 * last frame is divided by scaleRate and added equally to all three scale axes.
 */
using UnityEngine;

public class ScaleTouch : MonoBehaviour
{
    //定义两个变量，存储旧的两个手指的触屏位置
    private Touch oldTouch1;
    private Touch oldTouch2;

    public float scaleRate = 100f; //缩放的速率
    public float minScale = .3f;

    // Use this for initialization
    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {
        //没有触摸，就返回
        if (Input.touchCount <= 0)
        {
            return;
        }
        //两指缩放
        if (Input.touchCount == 2)
        {
            //计算模型大小，一定要前两根手指按下就開始计算
            Touch newTouch1 = Input.GetTouch(0);
            Touch newTouch2 = Input.GetTouch(1);


            //第2个点刚开始接触屏幕。仅仅记录，不做不论什么操作
            if (newTouch2.phase == TouchPhase.Began)
            {
                // When the second finger lands, only the baseline is stored, so the first frame of
                // a pinch does not compare against stale positions from an earlier pinch.
                oldTouch2 = newTouch2;
                oldTouch1 = newTouch1;
                return;
            }

            //计算旧的两点的距离
            float oldDistance = Vector2.Distance(oldTouch1.position, oldTouch2.position);
            //计算新的两点之间的距离
            float newDistance = Vector2.Distance(newTouch1.position, newTouch2.position);

            float scale = newDistance - oldDistance;
            //计算模型缩放的比例
            float changeValue = scale / scaleRate;

            Vector3 localScale = transform.localScale;

            Vector3 newScale = new Vector3(localScale.x + changeValue, localScale.y + changeValue, localScale.z + changeValue);
            // The whole step is dropped if any axis would reach minScale or below. For example,
            // fingers spreading 50 pixels at rate 100 add 0.5 to each axis.
            if (newScale.x > minScale && newScale.y > minScale && newScale.z > minScale)
            {
                //赋值給物体
                transform.localScale = newScale;
                Debug.Log("ScaleTouch " + gameObject.name + " : " + newScale.ToString());

            }

            //记录 出入上一次的 触摸点（两点）位置。用于下次计算
            oldTouch1 = newTouch1;
            oldTouch2 = newTouch2;
        }


    }
}

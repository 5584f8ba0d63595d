using UnityEngine;

public class CallBackGO : MonoBehaviour
{
    /// <summary>
    /// Starts at 0, so the first clean-up comes about 60 seconds after start.
    /// </summary>
    private float lastTime;//上一次调用freeMemroy的时间

    // Use this for initialization
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {
        //60秒清除一次内存
        if (Time.time - lastTime > 60)
        {
            lastTime = Time.time;
            Utils.GC();
        }
    }

    /// <summary>
    /// Failure and success show their message the same way, with the same argument 1.
    /// </summary>
    public void RecordingFail(string result)
    {
        UIMessageTimer.OpenUI(result, 1);
    }

    public void RecordingSuccess(string result)
    {
        UIMessageTimer.OpenUI(result, 1);
    }
}

/*
 * On Escape, first tries to close the top UI through UIManagerForExit. Only when nothing was
 * closed and no message box is open does it ask for confirmation, and it quits only if the chosen
 * button is the exit label.
 */
using UnityEngine;

public class QuitMono : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (UIManagerForExit.PopCurrentUI() == false)
            {
                if (UIMessage.curUIMessage == null&&Input.GetKeyDown(KeyCode.Escape))
                {
                    UIMessage.OpenUI("您将要退出应用?", (t) =>
                    {
                        if (t.Equals("退出"))
                        { Application.Quit(); }
                        return;
                    }, "提示", "退出", "取消", TextAnchor.MiddleCenter);
                }
            }
        }
    }
}

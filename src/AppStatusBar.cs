/*
 * On Android only, applies the inspector settings to AndroidStatusBar once in Awake: the bar is
 * dimmed when statusBar is false, and its state is taken from states.
 */
using UnityEngine;

/// <summary>
/// 自定义显示全屏和状态栏
/// 设置标准为：项目设置播放器->竖屏朝向打开状态栏样式为SOLID颜色覆盖底部
/// </summary>
public class AppStatusBar : MonoBehaviour {
    [Tooltip("状态栏是否显示状态及通知")]
    public bool statusBar;
    [Tooltip("状态栏样式")]
    public AndroidStatusBar.States states = AndroidStatusBar.States.Visible;

    void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidStatusBar.dimmed = !statusBar;
            AndroidStatusBar.statusBarState = states;
        }
    }
}

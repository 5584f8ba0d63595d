/*
 * Slides panelRoot along one local axis from start to target with LeanTween over anitime, 0.2
 * seconds, and calls the optional action when the tween ends. Every method first activates
 * panelRoot, the hide methods too, so deactivating the object is left to the action, as
 * UIAllSerias.Hide does. When panelRoot is unset, nothing moves and action is never called.
 */
using UnityEngine;
using System;

public class UIAnimation : UIBase {
	public GameObject panelRoot;

    /// <summary>
    /// Shared duration in seconds for all four slides; it is private, so callers can change the
    /// offsets but not the speed.
    /// </summary>
    float anitime = 0.2f;
    /// <summary>
    /// 打开动画
    /// </summary>
	public virtual void ShowAnimationLeftToRight(Action action = null, float start = -720, float target = 0)
	{
        
		if (panelRoot != null){
			panelRoot.SetActive (true);
			Vector3 pos = panelRoot.transform.localPosition;
			panelRoot.transform.localPosition = new Vector3(start,pos.y,pos.z);
            // Only x is tweened; y and z keep their current values.
            LeanTween.moveLocalX(panelRoot,target,anitime).setOnComplete(()=>{
                if (action != null){
					action();
				}
			});
		}
	}
	/// <summary>
	/// 关闭动画
	/// </summary>
	public virtual void HideAnimationRightToLeft(Action action = null, float start = 0, float target = -720)
	{
		if (panelRoot != null){
			panelRoot.SetActive (true);
			Vector3 pos = panelRoot.transform.localPosition;
			panelRoot.transform.localPosition = new Vector3(start,pos.y,pos.z);
            LeanTween.moveLocalX(panelRoot, target, anitime).setOnComplete(()=>{
                if (action != null){
					action();
				}
			});
		}
	}
	/// <summary>
	/// 底部弹出动画
	/// </summary>
	public virtual void ShowAnimationBottomToTop(Action action = null, float start = -1280, float target = 0)
	{
		if (panelRoot != null){
			panelRoot.SetActive (true);
			Vector3 pos = panelRoot.transform.localPosition;
			// With the defaults the panel jumps to y = -1280 and rises to y = 0 in 0.2 s; x and z
			// are left as they were.
			panelRoot.transform.localPosition = new Vector3(pos.x,start,pos.z);
            LeanTween.moveLocalY(panelRoot,target,anitime).setOnComplete(()=>{
                if (action != null){
					action();
				}
			});
		}
	}
    /// <summary>
    /// 顶部隐藏动画
    /// </summary>
    /// <param name="action">Action.</param>
    /// <param name="start">Start.</param>
    /// <param name="target">Target.</param>
	public virtual void HideAnimationTopToBottom(Action action = null, float start = 0, float target = -1280)
	{
		if (panelRoot != null){
			panelRoot.SetActive (true);
			Vector3 pos = panelRoot.transform.localPosition;
			panelRoot.transform.localPosition = new Vector3(pos.x,start,pos.z);
            LeanTween.moveLocalY(panelRoot, target, anitime).setOnComplete(()=>{
                if (action != null){
					action();
				}
			});
		}
	}
}

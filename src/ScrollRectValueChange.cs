/*
 * When a drag on this scroll view ends with the assigned scrollbar at or below 0, sends
 * SCROLL_BOTTOM carrying that scrollbar, so listeners can tell which one it was.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using com.ootii.Messages;

public class ScrollRectValueChange : MonoBehaviour, IEndDragHandler  {
	
    public Scrollbar bar;

	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {

	}

    public void OnEndDrag(PointerEventData eventData)
    {
        if (bar.value<=0){
			Debug.Log("value:" + bar.value);
            MessageDispatcher.SendMessageData(MessageCode.SCROLL_BOTTOM, bar);
		}
		Debug.Log(string.Empty + bar.value);
    }
}

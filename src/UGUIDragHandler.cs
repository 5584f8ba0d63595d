/*
 * Forwards EventSystem drag, drop and click callbacks on a UI object to plain C# events, so other
 * code can subscribe to pointer input without writing its own handler component. Each handler
 * raises its event only when something is subscribed, and passes this component's gameObject along
 * with the event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

class UGUIDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IPointerClickHandler
{
    public delegate void PointerEvetCallBackFunc(GameObject target, PointerEventData eventData);

    public event PointerEvetCallBackFunc onBeginDrag;
    public event PointerEvetCallBackFunc onDrag;
    public event PointerEvetCallBackFunc onEndDrag;
    public event PointerEvetCallBackFunc onDrop;
    public event PointerEvetCallBackFunc onClick;

    /// <summary>
    /// OnBeginDrag.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (onBeginDrag != null)
            onBeginDrag(gameObject, eventData);
    }
    /// <summary>
    /// OnDrag.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnDrag(PointerEventData eventData)
    {
        if (onDrag != null)
            onDrag(gameObject, eventData);
    }

    /// <summary>
    /// OnEndDrag.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (onEndDrag != null)
            onEndDrag(gameObject, eventData);
    }

    /// <summary>
    /// OnDrop.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnDrop(PointerEventData eventData)
    {
        // Unity raises OnDrop on the object under the pointer when a drag is released, so target
        // here is the drop receiver; the dragged object is in eventData.pointerDrag.
        if (onDrop != null)
            onDrop(gameObject, eventData);
    }

    /// <summary>
    /// OnPointerClick.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (onClick != null)
            onClick(gameObject, eventData);
    }

    /// <summary>
    /// Returns the handler already on the object or adds one, so repeated Get calls share one
    /// component and their subscriptions add up rather than replace each other.
    /// </summary>
    static public UGUIDragHandler Get(GameObject go)
    {
        UGUIDragHandler listener = go.GetComponent<UGUIDragHandler>();
        if (listener == null) listener = go.AddComponent<UGUIDragHandler>();
        return listener;
    }
    static public UGUIDragHandler Get(Transform tran)
    {
        return Get(tran.gameObject);
    }
}

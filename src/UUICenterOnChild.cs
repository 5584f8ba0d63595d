using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
//Switch based on the screen location of the currently selected page.


public class UUICenterOnChild : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public Transform uUIGrid;//grid Transform
    public float scrollSpeed = 8;// list scrolling speed
    private ScrollRect scrollRect; //list ScrollRect
    private float[] pageArray; //list page position value array
    private float targetPagePosition;
    private bool isDrag;

    private int pageCount;
    private int currentPage; //page index
    private System.Collections.Generic.List<Transform> items = new System.Collections.Generic.List<Transform>();


    /// <summary>
    ///  Get ScrollRect component
    /// </summary>
    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();

    }


    void OnEnable()
    {

    }

    // Use this for initialization
    void Start()
    {

    }



    //The user calculates the page position and inputs the position value into the pageArray array
    public void InitPageArray()
    {
        // Call this before any drag or page call. pageArray is null until then.
        int i = 0;
        foreach (Transform trans in uUIGrid)
        {
            i = i + 1;
            items.Add(trans);
        }

        // Pages are counted from the grid's direct children.
        pageCount = uUIGrid.childCount;
        pageArray = new float[pageCount]; //The number of array elements is equal to the number of pages
        for (int i2 = 0; i2 < pageCount; i2++)
        {
            // A single page gets position 0, which avoids dividing by zero.
            pageArray[i2] = pageCount > 1 ? 1.0f / (pageCount - 1) * i2 : 0f;//For example, there are 3 pages, pageArray = {0, 0.5f, 1}
        }
    }

    void Update()
    {

        if (!isDrag) //If not dragging, go to the target location
        {
            // This is an exponential ease toward the target. At speed 8 and 60 fps, the gap closes
            // by about 13% per frame, so the target is approached but never exactly reached.
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition
                , targetPagePosition, scrollSpeed * Time.deltaTime);
        }



    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDrag = true;

        // Other listeners are told that a drag started, with no delay.
        com.ootii.Messages.MessageDispatcher.SendMessage(MessageCode.SLIDERCONTROL_BEGIN_DRAG, 0.0f);

    }
    public void OnEndDrag(PointerEventData eventData)
    {
        isDrag = false;
        float page = scrollRect.horizontalNormalizedPosition;
        int index = 0;
        // This assumes at least one page. An empty grid makes pageArray[0] throw.
        float offset = System.Math.Abs(pageArray[index] - page); //Get the absolute value of the position of the current position and the target position

        for (int i = 1; i < pageArray.Length; i++) //for loop, looking for the lowest position of the absolute value of the page
        {

            float offset_temp = System.Math.Abs(pageArray[i] - page);

            if (offset_temp < offset)
            {
                index = i;
                offset = offset_temp;

            }
        }

        // Ties keep the lower index, because only a strictly smaller offset replaces the current
        // one.
        targetPagePosition = pageArray[index];//Jump to the page with the smallest absolute value

        currentPage = index;
        // The new page index is broadcast whenever a drag settles.
        com.ootii.Messages.MessageDispatcher.SendMessageData(MessageCode.SLIDERCONTROL_INDEX, currentPage, 0.0f);

    }


    //The front page to jump to the left, the user clicks the left button to call
    public void ToLeft()
    {
        if (currentPage > 0) //If you have not reached the first one
        {

            currentPage -= 1;
            // No nearest-page search is needed, because the index is already known.
            targetPagePosition = pageArray[currentPage];//The target value directly locates the next page and does not need to be as complicated as the dragging process.
            com.ootii.Messages.MessageDispatcher.SendMessageData(MessageCode.SLIDERCONTROL_INDEX, currentPage, 0.0f);
        }
    }

    //Go to the next page to the right
    public void ToRight()
    {
        if (currentPage < pageCount - 1) //If you have not reached the last one
        {
            currentPage += 1;
            targetPagePosition = pageArray[currentPage];
            com.ootii.Messages.MessageDispatcher.SendMessageData(MessageCode.SLIDERCONTROL_INDEX, currentPage, 0.0f);
        }
    }
    public int GetCurrentPageIndex()
    {
        return currentPage;
    }

    public void SetCurrentPageIndex(int index)
    {
        currentPage = index;
        // There is no bounds check here. The index must be between 0 and pageCount-1.
        targetPagePosition = pageArray[currentPage];
    }

    public int GetTotalPages()
    {
        return pageCount;
    }

}

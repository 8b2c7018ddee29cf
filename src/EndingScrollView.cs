/*
 * Drives an endlessly looping vertical scroll of ending content. The content drifts downward on
 * its own, freezes while the pointer hovers over it, and follows held directional input. It starts
 * drifting again after a pause once that input ends. Every scrollbar change triggers recycling,
 * which moves the child that has left the view to the opposite end so the list never runs out.
 * Pointer dragging is switched off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class EndingScrollView : ScrollRect, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Transform upperAnchcor;

    [SerializeField]
    private Transform bottomAnchor;

    [SerializeField]
    private float autoScrollSpeed = 0.1f;

    [SerializeField]
    private float ScrollSpeed = 1f;
    
    [SerializeField]
    private float stopTime = 2f;
    private RectTransform firstChild;

    private RectTransform lastChild;

    float lastValue = 0f;

    private bool isPlayerScrolling = false;

    private bool pointerEnter = false;

    private bool controllerScrolling = false;

    private float controllerScrollingDir = 0f;

    private float curStopTime = 0f;

    float mouseYCache = 0f;

    bool dragging = false;

    private void Update()
    {
        // Unscaled time keeps the scrolling going even when the game's time scale is zero.
        float deltaTime = Time.unscaledDeltaTime;
        if (controllerScrolling)
        {
            if (controllerScrollingDir < 0f)
            {
                verticalScrollbar.value -= ScrollSpeed * deltaTime;
            }
            else if (controllerScrollingDir > 0f)
            {
                verticalScrollbar.value += ScrollSpeed * deltaTime;
            }
        }
        else if (pointerEnter)
        {
            // While the pointer hovers, the value is only clamped back into the range 0 to 1, so
            // the drift stops.
            if (verticalScrollbar.value < 0f)
            {
                verticalScrollbar.value = 0f;
            }
            if (verticalScrollbar.value > 1f)
            {
                verticalScrollbar.value = 1f;
            }
        }
        else if (!isPlayerScrolling)
        {
            verticalScrollbar.value -= autoScrollSpeed * deltaTime;
        }
        else
        {
            // The pause counts down by a fixed step each frame. With stopTime 2, drifting resumes
            // after 118 frames.
            curStopTime -= 0.017f;
            if (curStopTime <= 0f)
            {
                isPlayerScrolling = false;
            }
        }
    }
    void Start()
    {
        // Because of this listener, every scrollbar change, whether it comes from Update or from
        // ScrollRect, runs the recycling check.
        verticalScrollbar.onValueChanged.AddListener(scrollbarCallback);
    }

    /// <summary>
    /// These empty overrides replace ScrollRect's drag handling, so the pointer cannot drag the
    /// content.
    /// </summary>
    public override void OnBeginDrag(PointerEventData data)
    {
        
    }
    public override void OnDrag(PointerEventData data)
    {
        
    }

    public override void OnEndDrag(PointerEventData data)
    {
        
    }

    void scrollbarCallback(float value)
    {
        // The end children are looked up again on each call because recycling reorders them.
        firstChild = content.GetChild(0)
            .GetComponent<RectTransform>();
        lastChild = content.GetChild(content.childCount - 1).GetComponent<RectTransform>();
        
        
        // A falling value means scrolling down. The first child is recycled only once its y
        // position minus its height is above the upper anchor.
        if (lastValue > value)//Down
        {
            if(firstChild.position.y - firstChild.rect.height > upperAnchcor.position.y)
            {
                firstChild.SetAsLastSibling();
                // Shifting the content by the moved child's height makes up for removing that item
                // from the top.
                content.GetComponent<RectTransform>().anchoredPosition = new Vector2(content.GetComponent<RectTransform>().anchoredPosition.x, content.GetComponent<RectTransform>().anchoredPosition.y - firstChild.rect.height);
            }
        }
        else//Up
        {
            // When scrolling up, the last child is moved to the front once it falls below the
            // bottom anchor.
            if (lastChild.position.y < bottomAnchor.position.y)
            {
                lastChild.SetAsFirstSibling();
                content.GetComponent<RectTransform>().anchoredPosition = new Vector2(content.GetComponent<RectTransform>().anchoredPosition.x, content.GetComponent<RectTransform>().anchoredPosition.y + lastChild.rect.height);
            }
        }
        // lastValue starts at 0, so the first change to any positive value is treated as upward.
        lastValue = value;
    }
    
    public void OnArrowButton(InputAction.CallbackContext context)
    {
        controllerScrolling = true;
        // Only the vertical component is used. A zero y, which arrives when the input returns to
        // rest, is treated like a release and starts the pause.
        var dir = context.ReadValue<Vector2>();
        controllerScrollingDir = dir.y;
        if (controllerScrollingDir == 0f)
        {
            controllerScrolling = false;
            isPlayerScrolling = true;
            curStopTime = stopTime;
        }
    }

    public void OnArrowButtonRelease(InputAction.CallbackContext context)
    {
        controllerScrolling = false;
        // Starting the stop timer means drifting resumes only after stopTime.
        isPlayerScrolling = true;
        curStopTime = stopTime;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerEnter = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerEnter = false;
    }
}

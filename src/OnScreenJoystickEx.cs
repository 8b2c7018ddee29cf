/*
 * Implements a floating on-screen stick that feeds a Vector2 control. Awake records the head's
 * starting position as the resting spot and derives the travel radius. Pressing moves the base and
 * head to the touch point, and dragging moves the head and sends the offset scaled to the radius.
 * Releasing returns everything to rest and sends zero. m_BasePos is the shared center that OnDrag
 * measures from and may shift.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.OnScreen;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// 屏幕摇杆，可以根据摇杆方向输入x,y两个方向的值
/// </summary>
[AddComponentMenu("Input/On-Screen Joystick Ex")]
public class OnScreenJoystickEx : OnScreenControl,IPointerDownHandler,IPointerUpHandler,IDragHandler
{
    [Header("摇杆触发范围")]
    [SerializeField] private RectTransform m_JoystickArea;
    [Header("摇杆底座")]
    [SerializeField] private RectTransform m_JoystickBase;
    [Header("摇杆头")]
    [SerializeField] private RectTransform m_JoystickHead;
    [Header("激活时的摇杆头颜色")]
    [SerializeField] private Color m_ActiveHeadColor = Color.white;
    [Header("激活时的底座颜色")]
    [SerializeField] private Color m_ActiveBaseColor = Color.white;
    [InputControl(layout = "Vector2")]
    [SerializeField]
    private string m_ControlPath;

    private Vector2 m_DefaultPos;
    private Vector2 m_BasePos;
    private float m_MovementRange = 100;
    private Image m_headImg;
    private Image m_baseImg;
    private Color m_defaultHeadColor;
    private Color m_defaultBaseColor;

    public float movementRange
    {
        get => m_MovementRange;
        set => m_MovementRange = value;
    }

    [SerializeField]
    private UnityEvent m_onPointDown;
    [SerializeField]
    private UnityEvent m_onPointUp;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData == null)
            throw new System.ArgumentNullException(nameof(eventData));
        // The touch point is taken in m_JoystickArea's local space and written directly to the
        // base and head localPosition.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_JoystickArea, eventData.position, eventData.pressEventCamera, out m_BasePos);
        m_JoystickBase.localPosition = m_BasePos;
        m_JoystickHead.localPosition = m_BasePos;
        m_headImg.color = m_ActiveHeadColor;
        m_baseImg.color = m_ActiveBaseColor;
        m_onPointDown?.Invoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData == null)
            throw new ArgumentNullException(nameof(eventData));

        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_JoystickArea, eventData.position, eventData.pressEventCamera, out var position);
        var offset = position - m_BasePos;
        
        var len = offset.magnitude;
        // When the finger goes past the radius, the base slides after it by the excess. With range
        // 100 and offset (150, 0), the base moves 50 right, the offset is clamped to (100, 0), and
        // the sent value is (1, 0).
        if (len > m_MovementRange)
        {
            m_BasePos += offset.normalized * (len - m_MovementRange);
            m_JoystickBase.localPosition = m_BasePos;
        }

        offset = Vector2.ClampMagnitude(offset, movementRange);

        m_JoystickHead.localPosition = m_BasePos + offset;

        // Each axis lies in [-1, 1], and the clamp keeps the vector's length from exceeding 1.
        var newPos = new Vector2(offset.x / movementRange, offset.y / movementRange);
        SendValueToControl(newPos);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_onPointUp?.Invoke();
        // Reset also sends Vector2.zero, so the control does not stay at its last drag value.
        Reset();
    }

    public void Reset()
    {
        m_JoystickHead.localPosition = m_DefaultPos;
        m_JoystickBase.localPosition = m_DefaultPos;
        m_BasePos = m_DefaultPos;
        SendValueToControl(Vector2.zero);
        m_headImg.color = m_defaultHeadColor;
        m_baseImg.color = m_defaultBaseColor;
    }

    private void Awake()
    {
        m_DefaultPos = m_JoystickHead.localPosition;
        m_JoystickBase.localPosition = m_DefaultPos;
        // Half the base width becomes the radius and replaces the field's initial 100, so a base
        // 200 wide gives 100.
        m_MovementRange = m_JoystickBase.rect.width * 0.5f;
        m_headImg = m_JoystickHead.GetComponent<Image>();
        m_defaultHeadColor = m_headImg.color;
        m_baseImg = m_JoystickBase.GetComponent<Image>();
        m_defaultBaseColor = m_baseImg.color;
    }


    protected override string controlPathInternal
    {
        get => m_ControlPath;
        set => m_ControlPath = value;
    }
}

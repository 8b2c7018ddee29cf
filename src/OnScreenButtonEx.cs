/*
 * Turns pointer presses on a UI element into button input: pointer down writes 1 and pointer up
 * writes 0 to whatever control m_ControlPath names.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.OnScreen;
using UnityEngine.Serialization;

[AddComponentMenu("Input/On-Screen Button Ex")]
public class OnScreenButtonEx : OnScreenControl,IPointerDownHandler,IPointerUpHandler
{
    [InputControl(layout = "Button")]
    [SerializeField]
    private string m_ControlPath;
    public void OnPointerUp(PointerEventData eventData) => SendValueToControl(0.0f);
    public void OnPointerDown(PointerEventData eventData) => SendValueToControl(1f);

    /// <summary>
    /// OnScreenControl reads the bound control path through this override.
    /// </summary>
    protected override string controlPathInternal
    {
        get => m_ControlPath;
        set => m_ControlPath = value;
    }
}

/*
 * Declares a pointer-driven button with a read-only IsHolding flag, UnityEvents for hold begin,
 * ongoing hold, hold end and click, handlers for pointer down, up and exit, and a Reset method.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Undying
{
public class HoldingButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public bool IsHolding { get; private set; }
    public UnityEvent onHoldingBegin;
    public UnityEvent onHolding;
    public UnityEvent onHoldingEnd;
    public UnityEvent onClicked;

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void Reset()
    {
    }
}
}

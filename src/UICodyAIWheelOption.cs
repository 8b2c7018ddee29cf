/*
 * Serves as one pointer-driven option that exposes a serialized description term, toggles its
 * highlight object, and raises a parameterless event when the pointer enters it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UICodyAIWheelOption : MonoBehaviour, IPointerEnterHandler
{
    [SerializeField]
    private GameObject highLight;

    [SerializeField]
    private string descriptionTerm;

    public string DescriptionTerm { get { return descriptionTerm; } }

    public event Action OnPointerEnterEvent;

    public void SetHighLight(bool active)
    {
        // Calls SetActive only when the requested state differs from the current one.
        if (this.highLight.activeSelf != active)
        {
            this.highLight.SetActive(active);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Does nothing when no one has subscribed; the pointer data is not passed on.
        this.OnPointerEnterEvent?.Invoke();
    }
}

/*
 * Sends a pointer click on this slot to the shared HUD_Equipment instance as an equip at its
 * index, and toggles the slot's arrow tip object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class QuickEquipmentSlot : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private int index;

    [SerializeField]
    private GameObject arrow;

    public void OnPointerClick(PointerEventData data)
    {
        if (HUD_Equipment.instance != null)
        {
            HUD_Equipment.instance.EquipItemWithIndex(index);
        }
    }

    public void ShowArrowtip(bool value)
    {
        arrow.SetActive(value);
    }
}

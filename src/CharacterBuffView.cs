using UnityEngine;
using UnityEngine.UI;
using Undying.Inventory;
using Undying.Service;

/// <summary>
/// A small icon on the role HUD for a piece of equipment that protects the character (mask,
/// raincoat, back item): it shows the item's icon, and hides when nothing is equipped there.
/// </summary>
public class CharacterBuffView : MonoBehaviour
{
    [SerializeField]
    private Image icon;

    public void SetIcon(ItemReference itemRef)
    {
        if (!itemRef.IsValid())
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        if (icon != null)
        {
            icon.sprite = ItemService.GetItemIcon(itemRef.ItemId);
        }
    }
}

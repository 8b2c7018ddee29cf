/*
 * Shows the item currently picked up, with its icon and stack count; an item with an empty id
 * shows no count text.
 */
using Undying.Inventory;
using Undying.Item;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    public class UIPickedItem : MonoBehaviour
    {
         [Header("引用")]
         [SerializeField] private Image icon;
         [SerializeField] private Text count;

         public void Refresh(ItemInfo data)
         {
             icon.sprite = ItemService.GetItemIcon(data.itemId);
             count.text = data.itemId == "" ? "" : data.count.ToString();
         }

    }
}

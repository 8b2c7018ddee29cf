/*
 * Fills one equipment slot from an item reference. The slot hides itself for the null reference;
 * otherwise it shows the translated name, the icon and one main info line.
 */
using UnityEngine.UI;
using UnityEngine;
using Undying.Service;
using Undying.Inventory;

namespace Undying
{
    public class UIEquipSlot : MonoBehaviour
    {
        [SerializeField] private Image image_icon;
        [SerializeField] private Text text_equipName;
        [SerializeField] Text text_equipInfoMain, text_equipInfoSub;

        public void Refresh(ItemReference itemRef)
        {
            // Both info texts are cleared first, so a hidden slot or a counted item never keeps
            // text from an earlier item. The sub line is not written again here.
            text_equipInfoMain.text = text_equipInfoSub.text = null;

            if (itemRef.Equals(ItemReference.Null))
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            string itemId = itemRef.ItemId;
            text_equipName.text = Language.GetTheTranslation("Item/" + itemId);

            Sprite sprite = ItemService.GetItemIcon(itemId);
            image_icon.sprite = sprite;

            // Items with a positive max endurance show durability, e.g. endurance 20 of 50 gives
            // "20/50". Any other item shows its stack count instead.
            int maxEndurance = itemRef.GetMaxEndurance();
            if (maxEndurance > 0)
            {
                int endurance = itemRef.Endurance;
                text_equipInfoMain.text = string.Format("{0}/{1}", endurance, maxEndurance);
            }
            else
            {
                text_equipInfoMain.text = itemRef.Count.ToString();
            }
        }
    }
}

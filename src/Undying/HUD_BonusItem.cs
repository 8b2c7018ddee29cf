/*
 * Displays a found bonus item: Awake installs a handler on UIService.ShowBonusItemImpl that shows
 * an inform message, then sets this HUD's icon and count and restarts its show animation.
 */
using System;
using Undying.GameData;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// ONLY FOR BONUS ITEM
    /// </summary>
    public class HUD_BonusItem : HUDBase
    {
                [SerializeField] 
        private GameObject item;
        
        [SerializeField]
        private Image iconImg;
        [SerializeField]
        private Text countText;
        
        private Animator animator;

        void Awake()
        {
            animator = GetComponent<Animator>();
            item.SetActive(false);
            // The assignment replaces any earlier handler, so the most recently awakened instance
            // receives all calls; only the first item in the list is shown.
            UIService.ShowBonusItemImpl = (items, count) =>
            {
                var itemInfo = items[0];
                UIService.ShowInform("CodyFindExtra");
                BonusItemShow(itemInfo, count);
            };
        }

        public void BonusItemShow(ItemInfo itemInfo,int count)
        {
            // ItemInfo.Null leaves the previous icon and count untouched.
            if(itemInfo.Equals(ItemInfo.Null))
            {
                return;
            }
            iconImg.sprite = ItemService.GetItemIcon(itemInfo.itemId);
            // The displayed amount is the item's count times the multiplier, so 2 and 3 give "6".
            countText.text = (itemInfo.count * count).ToString();
            animator.Play("HUDBonusItemShowAnim", 0, 0);

        }
    }
}

/*
 * Draws one craft entry for CraftItemScrollView. UpdateContent shows the product item and a mark
 * chosen from the entry's three CanCraft flags. UpdatePosition scrubs an animator state by the
 * scroll position. CraftItemScrollView can also preset currentPosition from outside.
 */
using FancyScrollView;
using UnityEngine;
using UnityEngine.UI;
using Animator = UnityEngine.Animator;

namespace Undying
{
    public class CraftItemScrollViewCell : FancyScrollViewCell<CraftScrollItemData,ItemScrollContext>
    {
        /// <summary>
        /// The hash is computed once and shared by every cell, so Play does not hash the state name
        /// again on each scroll frame.
        /// </summary>
        public static readonly int Scroll = Animator.StringToHash("scroll");

        [SerializeField] private  Animator animator = default;
        [SerializeField] private  UIItemSlot itemSlot;
        [SerializeField] private  Sprite noMaterialSprite;
        [SerializeField] private Sprite lockSprite;
        
        private  float targetPosition;
        
        public override void UpdateContent(CraftScrollItemData itemData)
        {
            var itemId = itemData.ItemId;
            var count = itemData.productCount;
            
            // show output item icon
            var outputContainer = new Undying.TempSlotContainer();
            var outputItemSlot = new Undying.ItemSlot();
            outputItemSlot.SetItem(Undying.Service.ItemService.CreateItemInfo(itemId, count));
            outputContainer.AddSlot(outputItemSlot);
            var outputItemSlotRef = new Undying.Inventory.ItemSlotReference(outputContainer, 0);
            itemSlot.Refresh(outputItemSlotRef);
            
            // Missing ability or platform support takes priority and shows the lock. Only when
            // both allow crafting does the material flag choose between the no-material mark and
            // no mark.
            if (itemData.abilityCanCraft && itemData.platformCanCraft)
            {
                if (!itemData.materialCanCraft)
                {
                    itemSlot.SetMarkIcon(noMaterialSprite);
                    itemSlot.SetMarkIonText("No Material");
                }
                else
                {
                    itemSlot.SetMarkIcon(null);
                    itemSlot.SetMarkIonText("");
                }

            }
            else
            {
                itemSlot.SetMarkIcon(lockSprite);
                itemSlot.SetMarkIonText("");
            }
            
        }

        public override void UpdatePosition(float position)
        {
            currentPosition = position;
            // The position is used as the animation's normalized time on the "scroll" state, with
            // layer -1 meaning the first layer that has that state, so each point along the list
            // maps to one frame.
            animator.Play(Scroll, -1, currentPosition);
        }

        /// <summary>
        /// The 0.2 default holds until UpdatePosition or CraftItemScrollView.SetCellInitPosition
        /// overwrites it.
        /// </summary>
        public  float currentPosition = 0.2f;
        
        public override void Flash(float position)
        {
        }

        public void OnClick()
        {
       
            Debug.Log($"Click Item,name:{name},position:{targetPosition}");
        }
    }
}

/*
 * Shows one buff slot for an inventory item. The slot hides itself for ItemReference.Null.
 * Otherwise it shows the front and back images, with the front filled by the item's endurance
 * percentage, or it shows only the red image once endurance is zero or below. Each enabled or
 * active flag is changed only when it differs from the wanted value.
 */
using Undying.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class CharacterBuffView : MonoBehaviour
    {
        [SerializeField]
        private Image frontImage;
        [SerializeField]
        private Image backImage;
        [SerializeField]
        private Image redImage;

        public void SetIcon(ItemReference item)
        {
            if(item == ItemReference.Null)
            {
                if(gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                }

                return;
            }

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                // A slot that has just become visible moves to the end of its parent's children,
                // so newly shown buffs appear last.
                transform.SetAsLastSibling();
            }

            if (item.Endurance > 0)
            {
                if (!backImage.enabled)
                {
                    backImage.enabled = true;
                }

                if (!frontImage.enabled)
                {
                    frontImage.enabled = true;
                }

                if (redImage.gameObject.activeSelf)
                { 
                    redImage.gameObject.SetActive(false);
                }
            }
            else
            {
                if (backImage.enabled)
                {
                    backImage.enabled = false;
                }

                if (frontImage.enabled)
                {
                    frontImage.enabled = false;
                }

                if (!redImage.gameObject.activeSelf)
                {
                    redImage.gameObject.SetActive(true);
                }
            }

            frontImage.fillAmount = item.GetEndurancePercent();
        }


    }
}

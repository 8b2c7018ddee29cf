/*
 * Displays one attribute row: an icon sprite, a preformatted value string and a bonus marker whose
 * visibility follows the isBonus flag.
 */
using static Undying.SingletonData;
using Undying.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Undying.UI
{
    public class AttributeItem : MonoBehaviour
    {
        [SerializeField] 
        private Image icon;
        [SerializeField] 
        private Text valueText;
        [SerializeField] 
        private GameObject bonusMark;

        public void Show(Sprite sprite, string valueStr, bool native = true, bool isBonus = false)
        {
            icon.sprite = sprite;
            // The icon is resized to the sprite's own pixel size only when native is true;
            // otherwise the layout's size is kept.
            if (native)
            {
                icon.SetNativeSize();
            }
            valueText.text = valueStr;
            bonusMark.SetActive(isBonus);
        }

        public void SetIconSize(float scaleX, float scaleY)
        {
        }
    }
}

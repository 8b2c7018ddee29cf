/*
 * Switches a cooking title between normal and selected looks. OnSelect applies the selected
 * sprites and fixed white text, and OnDiselect restores the normal sprites and the configured
 * normal text color.
 */
using Undying.Actor;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UICookTitle : MonoBehaviour
    {
        [SerializeField]
        private Sprite iconSpriteNormal;

        [SerializeField]
        private Sprite iconSpriteSelect;

        [SerializeField]
        private Sprite smallTagSpriteNormal;

        [SerializeField]
        private Sprite smallTagSPriteSelect;

        /// <summary>
        /// Only the normal text color is configurable; the selected color is always white.
        /// </summary>
        [SerializeField]
        private Color textNormalColor;

        [SerializeField]
        private Image iconImg;

        [SerializeField]
        private Image smallTag;

        [SerializeField]
        private Text text;

        public void OnSelect()
        {
            iconImg.sprite = iconSpriteSelect;
            smallTag.sprite = smallTagSPriteSelect;
            text.color = Color.white;
        }

        public void OnDiselect()
        {
            iconImg.sprite = iconSpriteNormal;
            smallTag.sprite = smallTagSpriteNormal;
            text.color = textNormalColor;
        }
    }
}

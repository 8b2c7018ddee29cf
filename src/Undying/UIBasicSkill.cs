/*
 * Draws a basic skill slot. A null icon hides the icon and switches to the empty background.
 * Learned skills show the learn mark and full color, while unlearned ones are tinted gray.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UIBasicSkill : MonoBehaviour
    {
        [SerializeField] private Image iconImg;
        [SerializeField] private GameObject learnMark;
        [SerializeField] private Image backgroundImg;
        [SerializeField] private Sprite normalBackgroundSprite;
        [SerializeField] private Sprite emptyBackgroundSprite;

        public void Refresh(Sprite icon, bool learned)
        {
            if (icon == null)
            {
                iconImg.gameObject.SetActive(false);
                backgroundImg.sprite = emptyBackgroundSprite;
            }
            else
            {
                iconImg.gameObject.SetActive(true);
                backgroundImg.sprite = normalBackgroundSprite;
                iconImg.sprite = icon;
            }
            // Only toggles the mark when its state differs.
            if (learnMark.activeSelf != learned)
            {
                learnMark.SetActive(learned);
            }

            iconImg.color = learned ? Color.white : Color.gray;
            backgroundImg.color = learned ? Color.white : Color.gray;
        }
    }
}

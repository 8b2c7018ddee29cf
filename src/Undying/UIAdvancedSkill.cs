/*
 * Shows an advanced skill icon, falling back to a preset sprite when none is given, and toggles
 * the max-level mark.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UIAdvancedSkill : MonoBehaviour
    {
        [SerializeField] private Image iconImg;
        [SerializeField] private Sprite fallbackSprite;
        [SerializeField] private GameObject maxLevelMark;

        public void Refresh(Sprite icon, bool isMaxLevel)
        {
            iconImg.sprite = icon != null ? icon : fallbackSprite;
            maxLevelMark.SetActive(isMaxLevel);
        }
    }
}

/*
 * Fills a skill's name, description, group, icon and level label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class SkillDescriptionPanel : MonoBehaviour
    {
        [SerializeField] private Text skillNameText;
        [SerializeField] private Text skillDescriptionText;
        [SerializeField] private Text skillGroupNameText;
        [SerializeField] private Image iconImg;
        [SerializeField] private Text levelText;

        public void Refresh(string skillName, string description, string groupName, Sprite icon, int level, int maxLevel)
        {
            skillNameText.text = skillName;
            skillDescriptionText.text = description;
            skillGroupNameText.text = groupName;
            iconImg.sprite = icon;
            iconImg.gameObject.SetActive(true);
            // Level text is only written when level is above zero and a label is assigned;
            // otherwise it keeps its old text. Level 3 of 5 gives "LV. 3/5", a maxLevel of 999
            // shows infinity, and level at or above max shows "LV.MAX".
            if (level > 0 && levelText != null)
            {
                if (level < maxLevel)
                {
                    levelText.text = maxLevel == 999 ? $"LV. {level}/∞" : $"LV. {level}/{maxLevel}";
                }
                else
                {
                    levelText.text = "LV.MAX";
                }
            }
        }
    }
}

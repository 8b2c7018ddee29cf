/*
 * Skill option that highlights itself. Selecting it also makes it the EventSystem's current
 * selection. Deselecting only hides the highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undying
{
    public class UIAdvancedSkillOption : MonoBehaviour
    {
        [SerializeField] private GameObject highLight;
        [SerializeField] private Image iconImg;

        public void SetSelectState(bool selected)
        {
            highLight.SetActive(selected);
            if (selected)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public void Refresh(Sprite icon)
        {
            iconImg.sprite = icon;
        }
    }
}

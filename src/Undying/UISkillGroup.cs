/*
 * Shows a skill icon and switches the attached Toggle on; passing true sets isOn so its listeners
 * run, while false turns it on without notifying them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UISkillGroup : MonoBehaviour
    {
        [SerializeField]
        private Image iconImg;
        
        public void Refresh(Sprite icon)
        {
            iconImg.sprite = icon;
        }
        
        public void SetIsOn(bool notify)
        {
            Toggle toggle = GetComponent<Toggle>();
            if (notify)
            {
                toggle.isOn = true;
            }
            else
            {
                toggle.SetIsOnWithoutNotify(true);
            }
        }
    }
}

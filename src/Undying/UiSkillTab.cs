/*
 * Styles a tab from its toggle value: on gives a black, 48-point bold title, black exp text and a
 * white background; off gives white 36-point normal text and a fully transparent background.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UiSkillTab : MonoBehaviour
    {
        [SerializeField]
        private Text titleText;
        
        [SerializeField]
        private Text expText;
        
        [SerializeField]
        private Image backgroundImg;
        
        public void OnToggleChanged(bool value)
        {
            titleText.color = value ? Color.black : Color.white;
            titleText.fontSize = value ? 48 : 36;
            titleText.fontStyle = value ? FontStyle.Bold : FontStyle.Normal;
            
            expText.color = value ? Color.black : Color.white;
            
            backgroundImg.color = value ? Color.white : new Color(1, 1, 1, 0);
        }
    }
}

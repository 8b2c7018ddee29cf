/*
 * Draws one attribute bar for a party member. It reads the current value and the range maximum
 * from that member's service, then writes the translated name, a "current / max" text and the
 * slider fill. When hidden, it shows "?" as the current value, empties the slider and shows the
 * question-mark object. Member types other than Anling and Cody read 0 for both values.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;
using Undying.GameCharacter;

namespace Undying
{
    public class UIStatusBar : MonoBehaviour
    {
        
        static string color_green = "#94c793";
        static string color_red = "#d54343";
        static string color_gray = "#d8d8d8";

        [SerializeField] Color _defaultBarColor;
        [SerializeField] Slider _slider;
        [SerializeField] private Image image_status;
        [SerializeField] Text text_statusName, text_statusValue;
        [SerializeField] Image image_bar;
        [SerializeField]GameObject textObj_question;
        public void RefreshValue(MemberType memberType, string attributeId, bool _hide = false)
        {
            // Current
            float value = GetAttributeValue(memberType, attributeId);
            float maxValue = GetAttributeMaxValue(memberType, attributeId);

            text_statusName.text = Language.GetTheTranslation("UI/Attribute/" + attributeId);
            // The text color is reset on every call, so values from an earlier refresh never keep
            // another color.
            text_statusValue.color = _defaultBarColor;

            if (_hide == false)
            {
                // The maximum is judged against 100: 120 is green, 80 is red, and exactly 100 is
                // gray.
                string maxColor = maxValue > 100 ? color_green : maxValue < 100 ? color_red : color_gray;
                string maxText = string.Format("<color={0}>{1}</color>", maxColor, maxValue); //上色碼, 最大值
                string currentColor = color_gray; //色碼淺灰色
                // The current value is rounded up only for display. So 37.2 shows as 38, while the
                // slider still uses 37.2, e.g. 37.2 of 100 fills 0.372.
                string currentText = string.Format("<color={0}>{1}</color>", currentColor, Mathf.Ceil(value)); //上色碼, 當前值 (rounded up)
                text_statusValue.text = currentText + " / " + maxText;

                // Slider
                _slider.value = value / maxValue;

                // Bar
                Color newCol;
                if (ColorUtility.TryParseHtmlString(currentColor, out newCol))
                {
                    image_bar.color = newCol;
                }
            }
            else
            {
                text_statusValue.text = string.Format("{0} / {1}", "?", maxValue);

                _slider.value = 0;
                image_bar.color = Color.gray;
            }
            // This is set on both paths, so the marker turns off again when a later refresh is not
            // hidden.
            textObj_question.SetActive(_hide);
        }

        private float GetAttributeValue(MemberType memberType, string attributeId)
        {
            switch (memberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetAttributeValue(attributeId);
                case MemberType.Cody:
                    return CodyService.GetAttributeValue(attributeId);
                default:
                    return 0;
            }
        }

        private float GetAttributeMaxValue(MemberType memberType, string attributeId)
        {
            switch (memberType)
            {
                case MemberType.Anling:
                    // The maximum is the y component of the attribute's range vector.
                    return AnlingService.GetAttributeRange(attributeId).y;
                case MemberType.Cody:
                    return CodyService.GetAttributeRange(attributeId).y;
                default:
                    return 0;
            }
        }
    }
}

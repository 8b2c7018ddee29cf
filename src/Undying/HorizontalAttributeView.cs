/*
 * Defines the shared base for attribute bars, which callers drive with a value and its upper
 * limit. Also defines a horizontal bar that resizes a mask against the width it had at Awake and
 * prints the integer part of the value.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public abstract class AttributeViewBase : MonoBehaviour
    {
        public MemberType memberType;

        public abstract void SetValue(float value, float upperLimit, bool direct, string type);
    }

    public class HorizontalAttributeView : AttributeViewBase
    {
        public RectTransform mask;

        public Text valueText;
        /// <summary>
        /// Full bar width read in Awake; the mask width is a fraction of it.
        /// </summary>
        private float maxWidth;
        private RectTransform rectTransform;

        readonly StringBuilder valueStringBuilder = new StringBuilder();

        private int valueCache = 0;
        
        private float _upperLimit;
        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            maxWidth = rectTransform.sizeDelta.x;
        }

        public override void SetValue(float value, float upperLimit, bool direct, string type)
        {
            _upperLimit = upperLimit;
            var valueInt = (int) value;
            // Redraws only when the integer part changes, and always when it is zero. E.g. width
            // 200, value 30, limit 120 gives ratio 0.25, a mask 50 wide and the text 30. The ratio
            // is not clamped, and a limit of 0 or less gives an empty bar.
            if (valueInt != valueCache || valueInt == 0)
            {
                float fillRatio = 0f;
                if (_upperLimit > 0)
                {
                    fillRatio = value / _upperLimit;
                }
                
                mask.sizeDelta = new Vector2(maxWidth * (fillRatio), mask.sizeDelta.y);

                valueStringBuilder.Clear();
                valueStringBuilder.Append(valueInt);
                valueText.text = valueStringBuilder.ToString();
                valueCache = valueInt;
            }
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// A cell showing one material or output: icon, name, description and count, greyed out when
    /// the team lacks it.
    /// </summary>
    public class MaterialCell : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Text nameText;
        [SerializeField] private Text descText;
        [SerializeField] private Text countText;
        [SerializeField] private GameObject grayMask;
        [SerializeField] private GameObject disassembleMark;

        /// <summary>
        /// Shows data; with no data the cell empties, and hides unless keepVisibleWhenEmpty.
        /// disassembleStyle marks the cell as a disassembly preview.
        /// </summary>
        public void UpdateContent(MaterialCellData data, bool disassembleStyle = false, bool keepVisibleWhenEmpty = false)
        {
            if (disassembleMark != null)
            {
                disassembleMark.SetActive(disassembleStyle);
            }

            if (data == null)
            {
                SetTexts(null, string.Empty, string.Empty, string.Empty);
                SetGray(false);
                gameObject.SetActive(keepVisibleWhenEmpty);
                return;
            }

            gameObject.SetActive(true);
            SetTexts(data.icon, data.name, data.desc, data.count);
            SetGray(data.isGray);
        }

        public void SetGray(bool gray)
        {
            if (grayMask != null)
            {
                grayMask.SetActive(gray);
            }
        }

        private void SetTexts(Sprite sprite, string itemName, string desc, string count)
        {
            if (icon != null)
            {
                icon.sprite = sprite;
                icon.enabled = sprite != null;
            }

            if (nameText != null)
            {
                nameText.text = itemName;
            }

            if (descText != null)
            {
                descText.text = desc;
            }

            if (countText != null)
            {
                countText.text = count;
            }
        }
    }
}

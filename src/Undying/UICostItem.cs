/*
 * Shows one cost row as a title and a number. A null or empty title hides the row and leaves the
 * number text unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UICostItem : MonoBehaviour
    {
        [SerializeField]
        private Text titleText;

        [SerializeField]
        private Text numText;

        public void SetupData(string title, string num)
        {
            if (string.IsNullOrEmpty(title))
            {
                base.gameObject.SetActive(false);
                return;
            }
            base.gameObject.SetActive(true);
            titleText.text = title;
            numText.text = num;
        }
    }
}

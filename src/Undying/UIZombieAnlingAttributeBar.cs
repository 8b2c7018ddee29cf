/*
 * Shows a count as the main text and an optional detail line; a null detail clears that line.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class UIZombieAnlingAttributeBar : MonoBehaviour
    {
        [SerializeField] Text text_mainCount;
        [SerializeField] Text text_detail;
        public void SetInfo(int count, string detail = null)
        {
            text_mainCount.text = count.ToString();
            text_detail.text = detail;
        }
    }
}

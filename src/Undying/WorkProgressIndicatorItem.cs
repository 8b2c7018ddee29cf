/*
 * Shows one item's icon, looked up by id through ItemService, and its count prefixed with X, such
 * as X3.
 */
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class WorkProgressIndicatorItem : MonoBehaviour
    {
        public void SetItemInfo(string itemId, int count)
        {
            icon.sprite = ItemService.GetItemIcon(itemId);
            countText.text = "X" + count;
        }

        [SerializeField] private Image icon;
        [SerializeField] private Text countText;
    }
}

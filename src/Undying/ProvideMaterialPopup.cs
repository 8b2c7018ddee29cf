/*
 * Confirm popup that lists up to four required materials. SetMaterials stores the data, and when
 * the attached UIPopup shows, each of the four slots either displays an item's icon, name and
 * owned/needed count or is hidden. SetOKButtonInteractable toggles the OK button through its
 * ButtonController.
 */
using System.Collections.Generic;
using Undying;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    public class ProvideMaterialPopup : ConfirmPopup
    {
        [SerializeField] private List<ConsumeItem> items; // 目前最大数为4
        private ConsumeItemData[] _dataArray;
        private UIPopup _view;

        protected override void Awake()
        {
            // Replaces ConfirmPopup.Awake without calling base; only the show callback is hooked
            // up here.
            _view = GetComponent<UIPopup>();
            _view.OnShowCallback.AddListener(OnShow);
        }

        private void OnShow()
        {
            // The loop always covers four slots, so items needs at least four entries, and data
            // beyond four is not shown. SetMaterials has to run before the popup shows.
            for (var i = 0; i < 4; i++)
            {
                if (i < _dataArray.Length)
                {
                    ConsumeItemData data = _dataArray[i];
                    items[i].gameObject.SetActive(true);
                    items[i].SetIcon(ItemService.GetItemIcon(data.itemId));
                    items[i].SetName(ItemService.GetItemName(data.itemId));
                    // The count is red when owned is below needed, as in 2/5, and white otherwise,
                    // as in 5/5 or 7/5.
                    if (data.totalCount < data.consumeCount)
                    {
                        items[i].SetCountText(string.Format("<color=red>{0}/{1}</color>", data.totalCount, data.consumeCount));
                    }
                    else
                    {
                        items[i].SetCountText(string.Format("<color=white>{0}/{1}</color>", data.totalCount, data.consumeCount));
                    }
                }
                else
                {
                    items[i].gameObject.SetActive(false);
                }
            }
        }

        public void SetMaterials(ConsumeItemData[] consumeItemDataArray)
        {
            _dataArray = consumeItemDataArray;
        }

        public void SetOKButtonInteractable(bool interactable)
        {
            okButton.GetComponent<ButtonController>().interactable = interactable;
        }
    }
}

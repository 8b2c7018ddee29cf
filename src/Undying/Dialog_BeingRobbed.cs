/*
 * Shows the outcome of a home theft event in a dialog: a description chosen by the event type, a
 * row of slots with the icon and count of each lost item, and an open or closed box. Data arrives
 * through the BaseUI receive handler registered in Awake, and submit or cancel closes the dialog
 * once input is being listened for.
 */
using UnityEngine;
using UnityEngine.UI;

using Undying.Actor;

using UnityAtoms.BaseAtoms;
using Undying.Service;
using Undying.UI;
using System.Threading.Tasks;


namespace Undying
{
    public class Dialog_BeingRobbed : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Text titleText;
        [SerializeField] private UnityEngine.UI.Text descriptionText;

        [SerializeField]private UnityEngine.UI.Image   image;
        [SerializeField]private UnityEngine.Sprite     backdoorSprite;
        [SerializeField]private UnityEngine.Sprite     windowSprite;

        /// <summary>
        /// Fixed slots for lost items; each needs children named "image" and "text", and there must
        /// be at least as many slots as lost items.
        /// </summary>
        [SerializeField]private GameObject[]          lostItems;
        [SerializeField]private StringReference       stolenButNotLostTerm;
        [SerializeField]private UnityEngine.UI.Text    stolenButNotLostText;

        [SerializeField] private UnityEngine.UI.Image img_Box;
        [SerializeField] private UnityEngine.Sprite sp_BoxOpen;
        [SerializeField] private UnityEngine.Sprite sp_BoxClose;

        private ItemDescription[] _robInfos;

        private void Awake()
        {
            GetComponent<SF.BaseUI>().AddReciveDataHandler(OnReceiveData);
        }

        /// <summary>
        /// Submit and cancel are hooked only after at least 0.2 s of unscaled time, so input in
        /// that window does not close the dialog.
        /// </summary>
        private async void RegistryInput()
        {
            float timer = 0;
            while (timer < 0.2f)
            {
                timer += Time.unscaledDeltaTime;
                await Task.Yield();
            }
            UISystem.SubmitEvent += OnSubmit;
            UISystem.CancelEvent += OnCancel;
        }

        void OnSubmit()
        {
            Close();
        }

        void OnCancel()
        {
            Close();
        }

        /// <summary>
        /// Input is hooked before the data is checked, so a call without a TheftInfo still closes
        /// on submit or cancel but keeps the previous text.
        /// </summary>
        private void OnReceiveData(object[] args)
        {
            RegistryInput();
            TheftInfo robInfo = args[0] as TheftInfo;
            if (robInfo == null)
            {
                return;
            }

            _robInfos = robInfo.LostItems;

            titleText.text = Language.GetTheTranslation("UI/BeingRobbed_Title");
            switch (robInfo.EventType)
            {
                case TheftEventType.DefendSuccessAndBreakDefense:
                    descriptionText.text = LanguageService.GetTranslation("UI_RestEvent_Home_DefendSuccessBreak");
                    break;
                case TheftEventType.DefendSuccess:
                    descriptionText.text = LanguageService.GetTranslation("UI_RestEvent_Home_DefendSuccess");
                    break;
                case TheftEventType.DefendFailEventCodyStayHome:
                case TheftEventType.DefendFail:
                    descriptionText.text = Language.GetTheTranslation("UI_RestEvent_Home_Stolen");
                    break;
                case TheftEventType.PeaceDay:
                    descriptionText.text = Language.GetTheTranslation("UI_RestEvent_Home_PeaceDay");
                    break;
                default:
                    // Any event type without a case throws.
                    throw new System.ArgumentOutOfRangeException();
            }

            // An empty or missing LostItems list counts as not stolen: slots are hidden, the
            // configured term is shown and the box stays closed.
            bool isStolen = _robInfos != null && _robInfos.Length > 0;
            if (isStolen)
            {
                stolenButNotLostText.text = string.Empty;
                foreach (var item in lostItems)
                {
                    if (!item.activeSelf)
                    {
                        item.SetActive(true);
                    }
                }
                RefreshLostItems();
            }
            else
            {
                stolenButNotLostText.text = Language.GetTheTranslation(stolenButNotLostTerm);
                foreach (var item in lostItems)
                {
                    if (item.activeSelf)
                    {
                        item.SetActive(false);
                    }
                }
            }

            img_Box.sprite = isStolen ? sp_BoxOpen : sp_BoxClose;
        }

        /// <summary>
        /// Fills the first N slots with the item icon and a count such as "-3", then hides the
        /// rest; relies on the caller having activated the slots.
        /// </summary>
        void RefreshLostItems()
        {
            int index = 0;
            foreach (var item in _robInfos)
            {
                GameObject lostItem = lostItems[index++];
                lostItem.transform.Find("image").GetComponent<UnityEngine.UI.Image>().sprite = ItemService.GetItemIcon(item.ItemId);
                UnityEngine.UI.Text text = lostItem.transform.Find("text").GetComponent<UnityEngine.UI.Text>();
                text.text = "-" + item.Count;
            }

            for (; index < lostItems.Length; index++)
            {
                lostItems[index].SetActive(false);
            }
        }

        /// <summary>
        /// Replaces the description with the generic one and redraws every slot as the stolen
        /// branch of OnReceiveData does; _robInfos must be non-null.
        /// </summary>
        void ShowAll()
        {
            descriptionText.text = Language.GetTheTranslation("UI/BeingRobbed_Des");
            if (_robInfos.Length > 0)
            {
                stolenButNotLostText.text = string.Empty;
            }
            else
            {
                stolenButNotLostText.text = Language.GetTheTranslation(stolenButNotLostTerm);
            }
            
            foreach (var item in lostItems)
            {
                if (!item.activeSelf)
                {
                    item.SetActive(true);
                }
            }

            int index = 0;
            foreach (var item in _robInfos)
            {
                GameObject lostItem = lostItems[index++];
                lostItem.transform.Find("image").GetComponent<UnityEngine.UI.Image>().sprite = ItemService.GetItemIcon(item.ItemId);
                UnityEngine.UI.Text text = lostItem.transform.Find("text").GetComponent<UnityEngine.UI.Text>();
                text.text = "-" + item.Count;
            }

            for (; index < lostItems.Length; index++)
            {
                lostItems[index].SetActive(false);
            }
        }

        /// <summary>
        /// Unhooks input before hiding, so the next opening starts with a single subscription.
        /// </summary>
        void Close()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.CancelEvent -= OnCancel;
            GameUI.Instance.Dialog.Hide("Dialog_BeingRobbed");
        }
    }
}

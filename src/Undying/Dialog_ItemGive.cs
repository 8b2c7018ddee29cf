/*
 * Shows a dialog that hands one item to the player, with an optional translated chat line, and on
 * confirm puts the item into the inventory and drops whatever does not fit next to the main
 * player. GiveItemToPlayer builds the payload and opens the dialog. The BaseUI receive handler
 * registered in Awake stores the payload in _data and fills the item slot and text. The confirm
 * button, or the UI system's submit event while the dialog is enabled and the button is
 * interactable, runs OnPlayerReceiveItem. That method reads _data and then hides the dialog.
 */
using SF;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class Dialog_ItemGive : MonoBehaviour, IInputDeviceChangeListener
    {
        /// <summary>
        /// Payload carried as the single element of the args array sent to the dialog.
        /// </summary>
        public class DataGiveItem
        {
            public ItemInfo itemInfo;
            public string chatId;
            public DataGiveItem (ItemInfo _item, string _id)
            {
                this.itemInfo = _item;
                this.chatId = _id;
            }
        }
        [SerializeField] private Button confirmBtn;
        [SerializeField] private Text text_Chat;
        [SerializeField] private ConsumeItem items;
        private DataGiveItem _data = null;

        private void Awake ()
        {
            // OnReciveData casts args[0] to DataGiveItem, so any other first argument throws
            // before the slot is filled.
            GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);
            confirmBtn.onClick.AddListener(OnPlayerReceiveItem);
        }

        private void Start ()
        {
            OnInitInputDeviceListen();
        }
    
        private void OnInitInputDeviceListen ()
        {
            // Applies the current device once before registering, so the panel starts matching the
            // active device; the handler body is empty.
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener (this);
        }

        private void OnDestroy ()
        {
            InputService.UnregisterInputDeviceChangeListener (this);
        }

        private void OnEnable ()
        {
            // Submit is only subscribed while the object is enabled, so a hidden dialog does not
            // react to the submit input.
            UI.UISystem.SubmitEvent += OnSubmit;
        }
        
        private void OnDisable ()
        {
            UI.UISystem.SubmitEvent -= OnSubmit;
        }

        private void OnSubmit ()
        {
            if (confirmBtn.interactable)
            {
                confirmBtn.onClick.Invoke();
            }
        }
    
        private void OnReciveData (object[] args)
        {
            _data = (DataGiveItem)args [0];
            items.gameObject.SetActive(true);
            items.SetIcon(ItemService.GetItemIcon(_data.itemInfo.itemId));
            items.SetName(ItemService.GetItemName(_data.itemInfo.itemId));
            // Count is shown as white rich text, for example "<color=white>5</color>" for five
            // items.
            items.SetCountText(string.Format("<color=white>{0}</color>", _data.itemInfo.count));
            if (!string.IsNullOrEmpty(_data.chatId))
            {
                text_Chat.text = Language.GetTheTranslation(_data.chatId);
            }
            else
            {
                // Clears the line so chat text from an earlier item does not remain when this item
                // has no chatId.
                text_Chat.text = null;
            }
        }
        
        private void OnPlayerReceiveItem ()
        {
            Undying.Service.InventoryService.ReceiveInventoryItemAsMuchAsPossible(_data.itemInfo, out var leftItemInfo);
            // Example: giving 10 when the bag takes 6 leaves 4, so only that remainder is dropped
            // without the bubble; taking all 10 leaves ItemInfo.Null and nothing is dropped.
            if (leftItemInfo.Equals(_data.itemInfo)) //背包塞满了？
            {
                DialogueService.ShowBagFullBubble (CharacterService.GetMainPlayer ().GetMemberType ());
                ItemService.DropItemAtCircleRandom (leftItemInfo, CharacterService.GetMainPlayer ().Position);
            }
            else if (!leftItemInfo.Equals(ItemInfo.Null)) //背包过半？
            {
                ItemService.DropItemAtCircleRandom (leftItemInfo, CharacterService.GetMainPlayer ().Position);
            }
            // The dialog closes whether the item was stored, split or fully dropped.
            OnClose ();
        }
    
        private void OnClose ()
        {
            SoundsManager.PlayMenuHighLightSound();
            GameUI.Instance.Dialog.Hide ("Dialog_ItemGive");
        }

        #region LISTENER
        public void OnSwitchInputDevice (InputDeviceModel deviceModel)
        {

        }
        #endregion

        public static void GiveItemToPlayer (ItemInfo item, string chatId)
        {
            // Passes a new ItemInfo created from the item's id, count and endurance rather than
            // the caller's item itself.
            var data = new DataGiveItem(ItemService.CreateItemInfo(item.itemId, item.count, item.endurance), chatId);
            GameUI.Instance.Dialog.Show ("Dialog_ItemGive").SendData (new object[] { data });
        }
    }
}

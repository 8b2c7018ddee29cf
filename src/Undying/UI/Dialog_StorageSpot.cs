/*
 * Lists the items held by an IStorageSpot in a scroll view and lets the main player take the
 * selected one. Opening the dialog stores the storage spot, rebuilds the list with staggered
 * positions, selects the first row and ignores input for about 0.2 seconds of unscaled time. A
 * take hands the item's reference and the spot's GameObject to the player, sets a dirty flag so
 * LateUpdate rebuilds the list once, and closes the dialog when the spot is empty. Cancel always
 * closes the dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System.Threading.Tasks;
using SF;
using Undying.Actor;
using Undying.Inventory;
using UnityEngine.Serialization;

namespace Undying.UI
{
    public class Dialog_StorageSpot : MonoBehaviour
    {
        [SerializeField] private Text mainPlayerBtnText;
        [SerializeField] private Text partnerPlayerBtnText;
        [SerializeField] private GameObject mainPlayerBtn;
        [SerializeField] private GameObject partnerBtn;
        [SerializeField] private ItemScrollView scrollView;
        [SerializeField] private Text description;
        [SerializeField] private GameObject mainPlayerBag;
        [SerializeField] private GameObject partnerBag;
        [SerializeField] private Text mainPlayerBagText;
        [SerializeField] private Text partnerBagText;
        [SerializeField] private GameObject totalBag;
        [SerializeField] private Text totalBagtext;

        [SerializeField] private ButtonController btn_pick;
        [SerializeField] private ButtonController btn_cancel;

        // 储物箱
        private IStorageSpot _storageSpot;

        /// <summary>
        /// Set after a take; LateUpdate clears it and rebuilds without resetting cell positions.
        /// </summary>
        private bool dirty = false;

        // 玩家1
        private Undying.GameCharacter.Player.IPlayer mainPlayer;

        // 玩家2
        private Undying.GameCharacter.Player.IPlayer partner;

        /// <summary>
        /// False during the opening delay; submit, cancel and navigate return early while it is
        /// false.
        /// </summary>
        private bool canInput;

        private void Awake()
        {
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
            scrollView.OnSelectionChanged(OnSelectionChanged);
            
            btn_pick.AddListener(OnSubmit);
            btn_cancel.AddListener(OnCancel);
        }

        private void OnEnable()
        {
            // Global input events are subscribed only while enabled, so a hidden dialog ignores
            // them.
            UISystem.SubmitEvent += OnSubmit;
            UISystem.CancelEvent += OnCancel;
            UISystem.NavigateBtnEvent += OnNavigate;
        }

        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.CancelEvent -= OnCancel;
            UISystem.NavigateBtnEvent -= OnNavigate;
        }
        
        private void LateUpdate()
        {
            if (dirty)
            {
                dirty = false;
                Refresh(_storageSpot, false);
            }
        }

        private async void OnReceiveData(object[] args)
        {
            _storageSpot = args[0] as IStorageSpot;
            mainPlayer = Service.CharacterService.GetMainPlayer();
            partner = Service.CharacterService.GetPartnerPlayer();
            dirty = false;
            
            Service.CharacterService.GetMainPlayer().GetMemberType();
            
            // The main button is shown only with a main player; the partner button and per-player
            // bag panels are hidden here.
            mainPlayerBtn.SetActive(mainPlayer != null);
            partnerBtn.SetActive(false);
            mainPlayerBag.SetActive(false);
            partnerBag.SetActive(false);

            Refresh(_storageSpot, true);
            scrollView.SelectCell(0);
            
            canInput = false;
            // Unscaled time keeps the delay running when Time.timeScale is zero.
            float timer = 0;
            while (timer < 0.2f)
            {
                timer += Time.unscaledDeltaTime;
                await Task.Yield();
            }
            canInput = true;
        }
        
        public void OnSubmit()
        {
            if (!canInput) return;
            if (!mainPlayerBtn.activeSelf) return;
            PlayerTakeItem(mainPlayer);
        }
        
        public void OnSubmit2()
        {
            if (!canInput) return;
            if (!partnerBtn.activeSelf) return;
            // The partner path requires the partner button to be active and refuses a partner of
            // member type Anling with a HUD tip instead of taking anything.
            if (partner.GetMemberType() == MemberType.Anling)
            {
                Service.UIService.ShowHudTip("僵尸安玲无法接收物品");
                return;
            }
            PlayerTakeItem(partner);
        }
        
        void PlayerTakeItem(Undying.GameCharacter.Player.IPlayer player)
        {
            // The selection index is applied to GetAllItemReference while Refresh builds rows from
            // GetAllItem, so both must list the items in the same order.
            ItemReference[] itemRefs = _storageSpot.GetAllItemReference().ToArray();
            int itemIndex = scrollView.GetCurrentSelectionIndex();
            // A cursor past the end moves to the last item, for example index 4 with 4 items
            // becomes 3; an empty spot logs an error and takes nothing.
            if (itemIndex >= itemRefs.Length)
            {
                if (itemRefs.Length != 0)
                {
                    itemIndex = itemRefs.Length - 1;
                    scrollView.SelectCell(itemIndex);
                }
                else
                {
                    Debug.LogError("加入物品失败");
                    return;
                }
               
            }
            ItemReference currentRef = itemRefs[itemIndex];
            player.TakeItemFromStorageSpot(_storageSpot.GetTransform().gameObject, currentRef);

            dirty = true;

            // The spot is checked after the take, so taking its last item closes the dialog.
            if (_storageSpot.IsEmpty())
            {
                GameUI.Instance.Dialog.Hide(nameof(Dialog_StorageSpot));
            }
        }

        private void Refresh(IStorageSpot storageSpot, bool updatePos)
        {
            Debug.Log("Refresh");

            Item.ItemInfo[] storeditems = storageSpot.GetAllItem();
            
            List<ScrollItemData> scrollItemDatas = new List<ScrollItemData>();

            // Each row uses the translated name under Item/ plus the item id, the item's icon and
            // its count as text.
            for (int i = 0; i < storeditems.Length; i++)
            {
                var itemId = storeditems[i].itemId;
                var sampleItem = Service.ItemService.GetItemPrototypeByItemId(itemId);
                scrollItemDatas.Add(new ScrollItemData()
                {
                    name =Language.GetTheTranslation($"Item/{itemId}"),
                    icon = Service.ItemService.GetItemIcon(itemId),
                    count = storeditems[i].count.ToString()
                });
            }

            scrollView.UpdateData(scrollItemDatas);

            if (updatePos)
            {
                // Called once per item with 0.1 times the index, for example 0, 0.1 and 0.2 for
                // three items.
                for (int i = 0; i < storeditems.Length; i++)
                {
                    scrollView.SetAllCellInitPosition(Mathf.Clamp(0.1f * i, 0, storeditems.Length));
                }
            }

            OnSelectionChanged(scrollView.GetCurrentSelectionIndex());
        }
        
        private void OnSelectionChanged(int index)
        {
            if (_storageSpot == null) return;
            Item.ItemInfo[] storeditems = _storageSpot.GetAllItem();
            // An index outside the current items returns before the description or the bag text
            // changes.
            if(index < 0 || index >= storeditems.Length) return;

            // The description key is the item's name key with _des appended.
            description.text = Language.GetTheTranslation($"Item/{storeditems[index].itemId}_des");
            
            int totalBagFreeSlotCount = 0;
            int totalBagAllFreeSlotCount = 0;
        
            // 每个玩家背包的剩余格子数
            {
                var bag = Service.InventoryService.CommonInventory;
                int nonEmptySlotCount = bag.GetBagNonEmptySlotCount();
                int nonLockedSlotCount = bag.GetBagNonLockedSlotCount();
                totalBagAllFreeSlotCount += nonLockedSlotCount;
                totalBagFreeSlotCount += nonEmptySlotCount;
                // Shows non-empty over non-locked slots of the common inventory, for example
                // 12/20; equal counts show the red bag-full tip. The total uses the same single
                // bag and the same rule.
                if (nonLockedSlotCount > nonEmptySlotCount)
                {
                    mainPlayerBagText.text = $"{nonEmptySlotCount}/{nonLockedSlotCount}";
                }
                else
                {
                    mainPlayerBagText.text = $"<color=#FF4343>{LanguageService.GetTranslation("BagFull_ShortTip")}</color>";
                }
            }

            if(totalBagAllFreeSlotCount > totalBagFreeSlotCount)
            {   
                totalBagtext.text = $"{totalBagFreeSlotCount}/{totalBagAllFreeSlotCount}";
            }
            else
            {
                totalBagtext.text = $"<color=#FF4343>{LanguageService.GetTranslation("BagFull_ShortTip")}</color>";
            }
            
        }

        public void OnCancel()
        {
            if (!canInput) return;
            GameUI.Instance.Dialog.Hide(nameof(Dialog_StorageSpot));
        }

        private void OnNavigate(Vector2 value)
        {
            if (!canInput) return;
            
            // Only the horizontal axis moves the selection; zero is ignored.
            if (value.x < 0)
            {
                scrollView.SelectPrevCell();
            }
            else if (value.x > 0)
            {
                scrollView.SelectNextCell();
            }
        }
    }
}

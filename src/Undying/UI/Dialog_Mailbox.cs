/*
 * Runs a two-level mailbox dialog over the saved reward mails in
 * PublicSave.Instance.twitchDropRewards: first a list of mails, then the item list of the mail the
 * player opened. Confirm input, from the pick button or the global UISystem submit event, opens
 * the selected mail, or inside a mail hands the selected item to the main player through a
 * temporary slot container and item reference. Cancel goes back from items to mails, or closes the
 * dialog from the mail list. Taking an item only sets a dirty flag, and LateUpdate then rebuilds
 * the current list once. After opening and after each state switch, input is ignored for about 0.2
 * seconds of unscaled time.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System.Threading.Tasks;
using SF;
using Undying.Item;
using Undying.Service;
using UnityEngine.Serialization;
using Undying.Inventory;

namespace Undying.UI
{
    public class Dialog_Mailbox : MonoBehaviour
    {
        [SerializeField] private GameObject mainPlayerBtn;
        [SerializeField] private GameObject partnerBtn;
        [SerializeField] private ItemScrollView scrollView;
        [SerializeField] private Text description;
        [SerializeField] private Text subDescription;
        [SerializeField] private GameObject mainPlayerBag;
        [SerializeField] private GameObject partnerBag;
        [SerializeField] private Text mainPlayerBagText;
        [SerializeField] private Text partnerBagText;
        [SerializeField] private GameObject totalBag;
        [SerializeField] private Text totalBagtext;

        [SerializeField] private ButtonController btn_pick;
        [SerializeField] private ButtonController btn_cancel;

        // 状态
        enum MailboxState
        {
            Mail,
            Item
        }

        /// <summary>
        /// Follows the cursor while in Mail state; OnSelectionChanged stops updating it in Item
        /// state, so it stays the opened mail until cancel returns to the list.
        /// </summary>
        private PublicSave.TwitchDropData _currentSelectTwitchDropData;
        /// <summary>
        /// Set after an item is taken; LateUpdate clears it and rebuilds the list for the current
        /// state.
        /// </summary>
        private bool dirty = false;

        // 玩家1
        private Undying.GameCharacter.Player.IPlayer mainPlayer;

        // 玩家2
        private Undying.GameCharacter.Player.IPlayer partner;

        // 数据
        private MailBoxBehaviour _mailBoxBehaviour;

        /// <summary>
        /// False during the 0.2 second delay after opening or switching state; submit, cancel and
        /// navigate all return early while it is false.
        /// </summary>
        private bool canInput;

        private MailboxState _mailboxState;

        /// <summary>
        /// Zero-based scroll index of the opened mail, shown one-based in the item view's subtitle
        /// so it matches the numbering from RefreshMail.
        /// </summary>
        private int CurrentSelectedMailIndex;

        private void Awake()
        {
            // Both the buttons and the global input events lead to the same OnSubmit and OnCancel.
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
            scrollView.OnSelectionChanged(OnSelectionChanged);
            
            btn_pick.AddListener(OnSubmit);
            btn_cancel.AddListener(OnCancel);
        }

        private void OnEnable()
        {
            // Static events are subscribed only while enabled, so a hidden dialog does not react
            // to global submit, cancel or navigation.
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
                // However many takes set the flag in a frame, the list is rebuilt once, and cell
                // positions are kept because updatePos is false.
                switch (_mailboxState)
                {
                    case MailboxState.Mail:
                        RefreshMail(false);
                        break;
                    case MailboxState.Item:
                        RefreshItem(false);
                        break;
                }
            }
        }

        private async void OnReceiveData(object[] args)
        {
            _mailBoxBehaviour = args[0] as MailBoxBehaviour;
            mainPlayer = CharacterService.GetMainPlayer();
            partner = CharacterService.GetPartnerPlayer();
            dirty = false;
            
            // Each open starts again from the mail list; the main button is shown only if a main
            // player exists, while the partner button and both per-player bag panels stay hidden.
            mainPlayerBtn.SetActive(mainPlayer != null);
            partnerBtn.SetActive(false);
            mainPlayerBag.SetActive(false);
            partnerBag.SetActive(false);

            _mailboxState = MailboxState.Mail;
            
            RefreshMail(true);
            scrollView.SelectCell(0);
            
            canInput = false;
            // Counting unscaled time keeps the delay running when Time.timeScale is zero;
            // Task.Yield lets frames continue between checks.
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
            // With no main player the button stays inactive, so confirm does nothing.
            if (!mainPlayerBtn.activeSelf) return;
            PlayerTakeItem(mainPlayer);
        }

        private async void PlayerTakeItem(Undying.GameCharacter.Player.IPlayer player)
        {
            switch (_mailboxState)
            {
                case MailboxState.Mail:
                    _mailboxState = MailboxState.Item;

                    // Remembers which mail was opened before the list is replaced by its items.
                    CurrentSelectedMailIndex = scrollView.GetCurrentSelectionIndex();
                    
                    RefreshItem(true);
                    scrollView.SelectCell(0);

                    canInput = false;
                    float timer = 0;
                    while (timer < 0.2f)
                    {
                        timer += Time.unscaledDeltaTime;
                        await Task.Yield();
                    }
                    canInput = true;
                    break;
                case MailboxState.Item:
                    var index = scrollView.GetCurrentSelectionIndex();
                    // A cursor past the end, for example index 3 after the list shrank to 3 items,
                    // moves to the last item, index 2; an empty item list logs an error and takes
                    // nothing.
                    if (index >= _currentSelectTwitchDropData.items.Count)
                    {
                        if (_currentSelectTwitchDropData.items.Count > 0)
                        {
                            index = _currentSelectTwitchDropData.items.Count - 1;
                            scrollView.SelectCell(index);
                        }
                        else
                        {
                            Debug.LogError("加入物品失败");
                            return;
                        }
                       
                    }
                    
                    ItemInfo item = _currentSelectTwitchDropData.items[index];

                    // The item is wrapped in a new one-slot temporary container so an
                    // ItemReference can be created from its serializable GUID for
                    // TakeItemFromMailbox.
                    TempSlotContainer container = new TempSlotContainer();
                    ItemSlot slot = new ItemSlot();
                    slot.SetItem(item);
                    container.AddSlot(slot);
                    var currentRef = Inventory.ItemReference.CreateItemReference(container, item.serializableGuid);
                  
                    player.TakeItemFromMailbox(_currentSelectTwitchDropData, currentRef);

                    dirty = true;
                    // When the mail has no items left after the take, the dialog is hidden.
                    if (_currentSelectTwitchDropData.items.Count == 0)
                    {
                        GameUI.Instance.Dialog.Hide(nameof(Dialog_Mailbox));
                    }
                    
                    break;
            }
        }

        private void RefreshMail(bool updatePos)
        {
            var mails = PublicSave.Instance.twitchDropRewards;
            
            List<ScrollItemData> scrollItemDatas = new List<ScrollItemData>();

            string texturePath = $"Assets/_GameAssets/arts/Atlas/Dialog_MailBox/Mail.png";
            // WaitForCompletion blocks until the shared mail sprite is loaded, so the rows are
            // built in the same call.
            var sprite = PureSingleton<SAssetsManager>.Instance.LoadAsset<Sprite>(texturePath).WaitForCompletion();
            int count = 1;
            foreach (var mailData in mails)
            {
                var mailItem = new ScrollItemData();
                // Letter names are numbered from 1 in list order, so the first mail formats the
                // translated name with 1.
                mailItem.name = $"{string.Format(Language.GetTheTranslation("UI/Reward/LetterName"), count)}";
                mailItem.icon = sprite;
                mailItem.count = "";
                mailItem.twitchDropBenefitId = mailData.benefitId;
                scrollItemDatas.Add(mailItem);
                count++;
            }

            scrollView.UpdateData(scrollItemDatas);

            if (updatePos)
            {
                // Called once per entry with 0.1 times the index; for three entries the values are
                // 0, 0.1 and 0.2.
                for (int i = 0; i < mails.Count; i++)
                {
                    scrollView.SetAllCellInitPosition(Mathf.Clamp(0.1f * i, 0, mails.Count));
                }
            }

            // Updates the description and bag text for the selected row directly after the
            // rebuild.
            OnSelectionChanged(scrollView.GetCurrentSelectionIndex());
        }
        
        private void RefreshItem(bool updatePos)
        {

            // If the opened mail is no longer among the saved rewards, including when none was
            // selected, the dialog closes instead of showing stale items; a null item list closes
            // it too.
            if (!PublicSave.Instance.twitchDropRewards.Contains(_currentSelectTwitchDropData))
            {
                GameUI.Instance.Dialog.Hide("Dialog_MailBox");
                return;
            }
            // 检查数据
            List<ItemInfo> items = _currentSelectTwitchDropData.items;

            if (items==null)
            {
                GameUI.Instance.Dialog.Hide("Dialog_MailBox");
                return;
            }
            
            List<ScrollItemData> scrollItemDatas = new List<ScrollItemData>();

            for (int i = 0; i < items.Count; i++)
            {
                var itemId = items[i].itemId;

                scrollItemDatas.Add(new ScrollItemData()
                {
                    name = Language.GetTheTranslation($"Item/{itemId}"),
                    icon = ItemService.GetItemIcon(itemId),
                    count = items[i].count.ToString()
                });
            }

            scrollView.UpdateData(scrollItemDatas);

            if (updatePos)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    scrollView.SetAllCellInitPosition(Mathf.Clamp(0.1f * i, 0, items.Count));
                }
            }

            OnSelectionChanged(scrollView.GetCurrentSelectionIndex());
        }

        private void OnSelectionChanged(int index)
        {
            switch (_mailboxState)
            {
                case MailboxState.Mail:
                    description.text = LanguageService.GetTranslation("UI/Reward/LetterDes");
                    subDescription.text = LanguageService.GetTranslation("UI/Reward/LetterSubDes");
                    
                    // The selected mail is stored only when the scroll view has data at that
                    // index.
                    if (scrollView.GetData(index) != null)
                    {
                        _currentSelectTwitchDropData = PublicSave.Instance.twitchDropRewards[index];
                    }
                    break;
                
                case MailboxState.Item:
                    if (_currentSelectTwitchDropData.items == null) return;
                    // An index outside the item list returns before any text, including the bag
                    // text, is updated.
                    if (index < 0 || index >= _currentSelectTwitchDropData.items.Count) return;
                    
                    description.text = ItemService.GetItemDescription(_currentSelectTwitchDropData.items[index].itemId);
                    
                    // The subtitle embeds the opened mail's letter name, for example index 0 gives
                    // letter 1.
                    string letterName = string.Format(Language.GetTheTranslation("UI/Reward/LetterName"), CurrentSelectedMailIndex + 1);
                    subDescription.text = string.Format(LanguageService.GetTranslation("UI/Reward/RewardSubDes"), letterName);
                    break;
            }
            
            int totalBagFreeSlotCount = 0;
            int totalBagAllFreeSlotCount = 0;
        
            // 每个玩家背包的剩余格子数
             {
                // Bag counts come only from the shared CommonInventory, so the total text follows
                // that single bag's numbers.
                var bag = InventoryService.CommonInventory;
                int nonEmptySlotCount = bag.GetBagNonEmptySlotCount();
                int nonLockedSlotCount = bag.GetBagNonLockedSlotCount();
                totalBagAllFreeSlotCount += nonLockedSlotCount;
                totalBagFreeSlotCount += nonEmptySlotCount;
                // Shows non-empty over non-locked slots, for example 12/20; when the counts are
                // equal or the first is larger, a red bag-full tip replaces the numbers.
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

        public async void OnCancel()
        {
            if (!canInput) return;
            switch (_mailboxState)
            {
                case MailboxState.Mail:
                    GameUI.Instance.Dialog.Hide("Dialog_MailBox"); 
                    break;
                case MailboxState.Item:
                    // Clearing dirty drops any pending item refresh, so LateUpdate does not redraw
                    // the item list over the mail list.
                    dirty = false;
                    _mailboxState = MailboxState.Mail;
                    
                    RefreshMail(true);
                    scrollView.SelectCell(0);

                    canInput = false;
                    float timer = 0;
                    while (timer < 0.2f)
                    {
                        timer += Time.unscaledDeltaTime;
                        await Task.Yield();
                    }
                    canInput = true;
                    break;
            }
        }

        private void OnNavigate(Vector2 value)
        {
            if (!canInput) return;
            Debug.Log(value);
            // Only the horizontal axis is read: negative selects the previous cell, positive the
            // next, zero does nothing.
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

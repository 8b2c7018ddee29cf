/*
 * Runs the two-sided trade dialog: the main player and an NPC each have a bag grid and a five-slot
 * trade area, and a completed trade swaps the contents of the two areas. OnReceiveData opens a
 * session: it picks the NPC bag, builds the UI slot grids, snapshots the real bags with
 * ChangeBegin and adds input handlers after a short delay. Single moves (OnSlotSubmit,
 * OnDropEvent) shift items between a real bag and its trade container, and LateUpdate redraws any
 * container that reports dirty. GetTradeInfo compares the worth of both trade areas to decide
 * which message appears and whether the confirm button is shown. Trade hands each side's items to
 * the other, while a cancel or a failed step restores both real bags through Recover. The static
 * success flag is reset on enable and set only by a completed trade, so a caller can wait on
 * WaitResultCoroutine and then read it.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FMODUnity;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using Undying.Reactive;
using Undying.Service;
using Undying.World;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// 交易系统 - 背包物品两面交换系统
    /// </summary>
    public class Dialog_Trade : MonoBehaviour, IInputDeviceChangeListener
    {
        /// <summary>
        /// Tells bag-grid slots from trade-area slots; GetSlotType returns TradeSlot for a slot in
        /// either trade-area list and BagSlot for any other slot.
        /// </summary>
        public enum SlotType
        {
            BagSlot,
            TradeSlot
        }

        #region Prefab


        /// <summary>
        /// Source of the slot GameObjects that EnsureSlotCount fetches under the pool key "Slot"
        /// when a grid needs more UI slots.
        /// </summary>
        [HeaderAttribute("引用")]
        [SerializeField]
        private GameObjectPooler slotPooler;

        /// <summary>
        /// Computes worth for GetTradeInfo from a list of items and the NPC's demanded item type.
        /// </summary>
        [SerializeField]
        private TradeSystem TradeSystem;
        /// <summary>
        /// Raised when something is dropped on a slot; OnReceiveData subscribes OnDropEvent to it
        /// and OnDisable disposes the subscription.
        /// </summary>
        [SerializeField]
        private GameObjectEvent dropEvent;

        /// <summary>
        /// Raised with the slot object that gained selection; drives OnSlotSelectEvent, which
        /// updates the info panel and scrolls the player bag.
        /// </summary>
        [SerializeField]
        private GameObjectEvent slotSelectEvent;
        /// <summary>
        /// Holds the object being dragged, or null; a drop is handled only while it is set, and
        /// OnCancel does nothing while it is set.
        /// </summary>
        [SerializeField]
        private GameObjectVariable draggingObject;
        [SerializeField]
        private ToggleGroup selectGroup;

        /// <summary>
        /// Supplies the attribute list that RefreshInfo shows for an item id.
        /// </summary>
        [SerializeField]
        private ItemAttributeHandleCenter attributeHandleCenter;

        /// <summary>
        /// Filled in OnReceiveData with the translated member type of the main player.
        /// </summary>
        [SerializeField] private Text text_playerTitle;

        /// <summary>
        /// Filled in OnReceiveData from the NPC's name terms, joining prefix and base name when the
        /// NPC has a random name.
        /// </summary>
        [SerializeField] private Text text_npcTitle;

        /// <summary>
        /// Receives the selected slot in OnSlotSelectEvent to show its base info.
        /// </summary>
        [HeaderAttribute("物品信息")]
        [SerializeField]
        private UI_ItemInfoPanel itemInfoPanel;


        /// <summary>
        /// Name, description, endurance value and endurance label texts are written by RefreshInfo,
        /// and all four are emptied when it gets an empty item id.
        /// </summary>
        [SerializeField]
        Text text_itemName;
        [SerializeField]
        Text text_itemDes;

        [SerializeField]
        Text endurance;
        [SerializeField]
        Text enduranceText;

        /// <summary>
        /// Shows the attributes RefreshInfo finds for the item, or none when it is passed null.
        /// </summary>
        [SerializeField]
        UI.ItemAttributeList itemAttributeList;

        #endregion

        #region Reference
        /// <summary>
        /// 双方交易槽
        /// </summary>
        [HeaderAttribute("交换槽")]
        [SerializeField]
        private List<UIItemSlot> playerTradeAreaSlots = new List<UIItemSlot>(); 

        /// <summary>
        /// 对方交易槽
        /// </summary>
        [SerializeField]
        private List<UIItemSlot> npcTradeAreaSlots = new List<UIItemSlot>();

        /// <summary>
        /// 玩家背包的显示格子
        /// </summary>
        private List<UIItemSlot> playerSlots = new List<UIItemSlot>();

        /// <summary>
        /// NPC背包的显示格子
        /// </summary>
        private List<UIItemSlot> npcSlots = new List<UIItemSlot>();

        /// <summary>
        /// 玩家物品格子
        /// </summary>
        [SerializeField]
        private GridLayoutGroup playerTradeAreaRoot;
        /// <summary>
        /// NPC 物品格子
        /// </summary>
        [SerializeField]
        private GridLayoutGroup npcTradeAreaRoot;
        /// <summary>
        /// 切换左边的按钮
        /// </summary>
        [HeaderAttribute("按钮图标")]
        [SerializeField]
        private Image img_Left;
        /// <summary>
        /// 切换右边的按钮
        /// </summary>
        [SerializeField]
        private Image img_Right;

        //================
        //======背包=======
        [SerializeField] private GameObject img_Anling;

        /// <summary>
        /// Exactly one of this and img_Anling is active after OnReceiveData: img_Anling when the
        /// main player is Cody, this one otherwise.
        /// </summary>
        [SerializeField] private GameObject img_Cody;
        [HeaderAttribute("背包信息")]
        /// <summary>
        /// 玩家背包格子
        /// </summary>
        public GridLayoutGroup playerSlotRoot;
        /// <summary>
        /// NPC背包格子
        /// </summary>
        public GridLayoutGroup npcSlotRoot;
        
        /// <summary>
        /// 玩家背包根物体
        /// </summary>
        public ScrollRect playerBagScrollRect;

        /// <summary>
        /// NPC背包根物体
        /// </summary>
        public ScrollRect npcBagScroolRect;
        //=================
        /// <summary>
        /// 背包滚动条
        /// </summary>
        [SerializeField]
        private Scrollbar scrollBar_PlayerBag;

        /// <summary>
        /// Running scroll tween for the player bag; OnSlotSelectEvent kills it before starting a
        /// new one so two tweens never drive the scrollbar at once.
        /// </summary>
        private Tween tween_scrollPlayerBag;

        [HeaderAttribute("显示")]
        /// <summary>
        /// 物品描述
        /// </summary>
        public Text itemDesc;

        /// <summary>
        /// 交易提示
        /// </summary>
        public Text tradeMessage;

        /// <summary>
        /// 调试显示
        /// </summary>
        public Text text_debugValue;

        /// <summary>
        /// 头部交易类型
        /// </summary>
        public Text text_tradeType;

        /// <summary>
        /// Translation keys for the header text; SetText uses key_Trade for Trade and TradeDelicacy
        /// and key_Raid for TradeMurder.
        /// </summary>
        [SerializeField]
        private string key_Trade;
        [SerializeField]
        private string key_Raid;


        #endregion

        #region Button
        /// <summary>
        /// Wired in Awake to OnSubmit, which moves one unit of the selected slot's item.
        /// </summary>
        [SerializeField] private Button btn_submit; //确定，转移物品，左侧格子物品直接转移

        /// <summary>
        /// Wired to OnSubmit2; RefreshOpBtns shows it only while GetTradeInfo reports a valid
        /// trade.
        /// </summary>
        [SerializeField] private Button btn_confirm; //将交易区的物品进行交易

        [SerializeField] private Button btn_cancel; //取消交易，物品回到格子

        #endregion

        #region Private
        /// <summary>
        /// NPC储存的真实数据
        /// </summary>
        [HeaderAttribute("Private")]
        private Inventory.Bag npcRealBag;

        /// <summary>
        /// NPC临时数据
        /// </summary>
        private Inventory.Bag npcTempSaveBag;

        /// <summary>
        /// 玩家的真实数据
        /// </summary>
        private Inventory.CommonInventory playerRealBag;

        /// <summary>
        /// 当前交易的NPC信息
        /// </summary>
        private NPCController _npc;

        /// <summary>
        /// 交易按取消时的处理完成回调
        /// </summary>
        private Action tradeCancel;

        /// <summary>
        /// Backing field for CurrentSelectedSlot; OnReceiveData sets it to null directly so the
        /// setter treats the first bag slot as a new selection.
        /// </summary>
        private UIItemSlot _currentSelectedSlot;

        /// <summary>
        /// Setting null or the slot already selected does nothing; otherwise the old slot is
        /// unmarked, the new one marked, and its Selectable given UI focus so navigation starts
        /// from it.
        /// </summary>
        private UIItemSlot CurrentSelectedSlot
        {
            get => _currentSelectedSlot;
            set
            {
                if (value != null && value != _currentSelectedSlot)
                {
                    if (_currentSelectedSlot)
                    {
                        _currentSelectedSlot.SetSelect(false);
                    }

                    _currentSelectedSlot = value;
                    _currentSelectedSlot.SetSelect(true);
                    _currentSelectedSlot.GetComponent<Selectable>().Select();
                }
            }
        }

        /// <summary>
        /// Main player's member type, read in OnReceiveData to choose which portrait image is
        /// shown.
        /// </summary>
        private MemberType currentPlayerMember;

        /// <summary>
        /// Subscriptions made in OnReceiveData for each session and disposed in OnDisable.
        /// </summary>
        private IDisposable dropEventDisposable;
        private IDisposable slotSelectEventDisposable;

        /// <summary>
        /// Version stamp checked by RegistryInput after its delay; bumped in OnDisable and at the
        /// start of every RegistryInput call.
        /// </summary>
        private int registryInputVersion;

        #endregion

        #region Life Cycle

        /// <summary>
        /// 玩家暂时换出的区域
        /// </summary>
        private Inventory.Bag playerTradeAreaContainer;

        /// <summary>
        /// NPC暂时换出的区域
        /// </summary>
        private Inventory.Bag npcTradeAreaContainer;

        /// <summary>
        /// Result of the latest session: false from OnEnable until Trade completes, then true;
        /// static, so every instance of the dialog shares it.
        /// </summary>
        public static bool IsLastTradeSuccess => isLastTradeSuccess;

        /// <summary>
        /// Fallback message keys for RefreshOpBtns when the NPC has no trade-message talk group;
        /// the eight entries match the message indexes 0 to 7 that GetTradeInfo produces.
        /// </summary>
        private static List<string> TradeCompareKeys = new List<string>(8)
        {
            "Common_TradeMessage0",
"Common_TradeMessage1",
"Common_TradeMessage2",
"Common_TradeMessage3",
"Common_TradeMessage4",
"Common_TradeMessage5",
"Common_TradeMessage6",
"Common_TradeMessage7"
        };

        /// <summary>
        /// Set from the first argument in OnReceiveData; decides the NPC bag, the header text, the
        /// NPC worth formula, where given items go and which end-of-talk events fire.
        /// </summary>
        private TradeType tradeType;

        private static bool isLastTradeSuccess = false;


        /// <summary>
        /// Registers the handler that opens a session and builds both trade containers with exactly
        /// five slots, matching the five UI slots EnsureSlotCount keeps in each trade area;
        /// removing all slots first drops whatever a new Bag starts with.
        /// </summary>
        private void Awake()
        {
            var baseUi = this.GetComponent<SF.BaseUI>();
            baseUi.AddReciveDataHandler(OnReceiveData);

            playerTradeAreaContainer = new Inventory.Bag();
            npcTradeAreaContainer = new Inventory.Bag();
            playerTradeAreaContainer.RemoveAllSlots();
            npcTradeAreaContainer.RemoveAllSlots();

            playerTradeAreaContainer.AddSlot(5);
            npcTradeAreaContainer.AddSlot(5);
            // The submit button moves a single unit, while the confirm button runs the full trade.
            btn_submit.onClick.AddListener(OnSubmit);
            btn_confirm.onClick.AddListener(OnSubmit2);
            btn_cancel.onClick.AddListener(OnCancel);
        }

        private void Start()
        {
            // Applies the icons for the current device before registering, so they are right
            // without waiting for a device change.
            OnInitInputDeviceListen();
        }



        private void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDestroy()
        {
            // Removes the listener added in Start.
            InputService.UnregisterInputDeviceChangeListener(this);
        }
        void OnEnable()
        {
            // Every showing of the dialog starts as not successful, until Trade sets the flag.
            isLastTradeSuccess = false;
            
        }
        
        /// <summary>
        /// Adds the UISystem submit, sort-submit and cancel handlers about 0.2 seconds after being
        /// called.
        /// </summary>
        async void RegistryInput()
        {
            // Unscaled time is summed so the delay passes even while the time scale is zero;
            // Task.Yield hands control back between passes.
            var timer = 0f;
            var version = ++registryInputVersion;

            // If the dialog is disabled or input is registered again before the delay ends, this
            // call does not add the handlers.
            while (timer < 0.2f)
            {
                timer += Time.unscaledDeltaTime;
                await System.Threading.Tasks.Task.Yield();
            }

            if (version != registryInputVersion)
            {
                return;
            }

            UI.UISystem.Submit_Sort += OnSubmit2;
            UI.UISystem.SubmitEvent += OnSubmit;
            UI.UISystem.CancelEvent += OnCancel;
        }

        void OnDisable()
        {
            // Bumping the version first stops a RegistryInput that is still waiting from adding
            // handlers after this removes them; removing a handler that was never added leaves a
            // C# event unchanged.
            registryInputVersion++;
            UI.UISystem.Submit_Sort -= OnSubmit2;
            UI.UISystem.SubmitEvent -= OnSubmit;
            UI.UISystem.CancelEvent -= OnCancel;
            // Ends the drop and selection subscriptions so a hidden dialog no longer reacts;
            // OnReceiveData makes new ones for the next session.
            dropEventDisposable?.Dispose();
            slotSelectEventDisposable?.Dispose();

        }
        /// <summary>
        /// Redraws each container that changed; this reads npcRealBag, which OnReceiveData assigns,
        /// so a session must be open while the dialog is enabled.
        /// </summary>
        private void LateUpdate()
        {
            if (InventoryService.CommonInventory.IsDirty)
            {
                RefreshPlayerBag();
            }
            if (npcRealBag.IsDirty)
            {
                RefreshNPCBag();
                npcRealBag.ClearDirtyFlag();
            }

            // Changes to the trade containers, such as single-unit moves, are drawn here rather
            // than where they were made.
            if (playerTradeAreaContainer.IsDirty)
            {
                RefreshPlayerTradeArea();
                playerTradeAreaContainer.ClearDirtyFlag();
            }

            if (npcTradeAreaContainer.IsDirty)
            {
                RefreshNPCTradeArea();
                npcTradeAreaContainer.ClearDirtyFlag();
            }
        }

        void OnArrow(Vector2 value)
        {
            // An upward input runs the trade when GetTradeInfo accepts the offer.
            if (value.y > 0 && GetTradeInfo(out var playerWorth, out var npcWorth, out var msgIndex))
            {
                Trade(msgIndex);

            }
        }
        #region SubmitEvent
        public void OnSubmit2()
        {
            //确认交易->物品转移
            if (GetTradeInfo(out var playerWorth, out var npcWorth, out var msgIndex))
            {
                Trade(msgIndex);
            }
        }

        void OnSubmit()
        {
            //格子间的单次物品移动
            OnSlotSubmit();
        }
        #endregion



        /// <summary>
        /// 退出交易
        /// </summary>
        public void OnCancel()
        {
            // Cancelling is ignored while an item is being dragged.
            if (draggingObject.Value != null)
            {
                return;
            }

            // Restores both real bags to their state when the session opened, before the dialog is
            // hidden.
            AllBagRecover();
            GameUI.Instance.Dialog.Hide(nameof(Dialog_Trade));
            // Invokes the cancel callback when one is set; only the plain Trade type also sends
            // the NPC's TradeCancel event.
            tradeCancel?.Invoke();
            switch (tradeType)
            {
                case TradeType.Trade:
                    EndTradeTalk(false);
                    break;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="args"></param>
        void OnReceiveData(object[] args)
        {
            //0: 交易类型，1: NPC
            tradeType = (TradeType)args[0];
            SetText();
            //数据储存

            _npc = (NPCController)args[1];
            // Expects args[0] to be a TradeType and args[1] the NPCController; by default the
            // NPC's own bag is the one traded with.
            npcRealBag = _npc.Bag;
            text_playerTitle.text = Language.GetTheTranslation(CharacterService.GetMainPlayer().GetMemberType().ToString());
            if (_npc.IsRandomName)
            {
                text_npcTitle.text = Language.GetTheTranslation(_npc.PreNameTerm) + Language.GetTheTranslation(_npc.BaseNameTerm);
            }
            else
            {
                text_npcTitle.text = Language.GetTheTranslation(_npc.NameTerm);
            }

            switch (tradeType)
            {
                
                // A raid does not use the NPC's own bag: it uses a new bag sized to the NPC's bag
                // cell count, and whatever the player gives ends up in that bag.
                case TradeType.TradeMurder:

                    npcRealBag = new Inventory.Bag();
                    npcRealBag.SetBagSlotCount(_npc.MaxBagCellCount);
                    break;
                case TradeType.Trade:
                case TradeType.TradeDelicacy:
                    break;
            }

           
                // The player side is the shared common inventory, which the player bag grid
                // mirrors slot for slot.
                playerRealBag = InventoryService.CommonInventory;
                var playerBagSlots = playerRealBag.GetAllSlotReference();

                // After this line npcTempSaveBag and npcRealBag name the same bag object for every
                // trade type.
                npcTempSaveBag = npcRealBag;

                //预生成格子
                EnsureSlotCount(playerSlots, playerSlotRoot.transform, playerBagSlots.Count(), npcSlots, npcSlotRoot.transform, npcRealBag.GetBagSlotCount());
                // Subscriptions are made here for each session and disposed in OnDisable, so every
                // opening must pass through this method to react to drops and selection.
                dropEventDisposable = dropEvent.AsObservable().Subscribe(OnDropEvent);
                slotSelectEventDisposable = slotSelectEvent.AsObservable().Subscribe(OnSlotSelectEvent);
                // RefreshAllSlots also empties both trade containers, so a session starts with
                // empty trade areas, which the next two calls draw.
                RefreshAllSlots();
                RefreshPlayerTradeArea();
                RefreshNPCTradeArea();

                // The snapshots taken here are what Recover returns to on cancel or a failed
                // trade, so they come after all setup of the bags.
                playerRealBag.ChangeBegin();
                npcTempSaveBag.ChangeBegin();
                npcRealBag.ChangeBegin();

                // Clearing the field directly lets the setter treat the first player slot as new
                // even if it was selected last time, so it is marked and focused again; this needs
                // the player bag to have at least one slot.
                if (_currentSelectedSlot != null)
                {
                    _currentSelectedSlot.SetSelect(false);
                    _currentSelectedSlot = null;
                }
                CurrentSelectedSlot = playerSlots[0];
                currentPlayerMember = CharacterService.GetMainPlayer().GetMemberType();

                if (currentPlayerMember == MemberType.Cody)
                {
                    img_Anling.SetActive(true);
                    img_Cody.SetActive(false);
                }
                else
                {
                    img_Anling.SetActive(false);
                    img_Cody.SetActive(true);
                }
                //刷新下方按钮
                RefreshOpBtns();
            
            // Input handlers are added last and only after the delay in RegistryInput.
            RegistryInput();
        }

        /// <summary>
        /// 拖拽事件
        /// </summary>
        /// <param name="dropTarget"></param>
        void OnDropEvent(UnityEngine.GameObject dropTarget)
        {
            // Only a drop of one UI item slot onto another is handled; anything else returns
            // before any change.
            if (draggingObject.Value == null)
            {
                return;
            }

            var draggingSlot = draggingObject.Value.GetComponent<UIItemSlot>();
            if (draggingSlot == null)
            {
                return;
            }

            var targetSlot = dropTarget.GetComponent<UIItemSlot>();
            if (targetSlot == null)
            {
                return;
            }
            // Items that ItemService marks as unique cannot be dragged; the player gets a tip
            // instead.
            if (ItemService.IsUniqItem(draggingSlot.SlotReference.ItemId))
            {
                UIService.ShowHudTip(Language.GetTheTranslation("UI/Item_CantTrade"));
                return;
            }
            //穿戴了装备的就不允许跨容器交换了

            if (CheckSlotEquipped(draggingSlot, out MemberType type) || CheckSlotEquipped(targetSlot, out type))
            {
                // An equipped item may move only within its own container, so if either slot holds
                // one, a drop onto a slot of another container changes nothing.
                if (!draggingSlot.SlotReference.slotContainer.Equals(targetSlot.SlotReference.slotContainer))
                {
                    return;
                }
            }

            // Items change only when both slots are on the same side (a bag grid plus its trade
            // area); cross-side drops still refresh the buttons and move selection to the target.
            if (SlotsIsSameSide(draggingSlot, targetSlot))
            {
                //如果是在背包格之间交换 两格物品类型一致的情况就算是格子不为空也强制交换，可以把部分交换物放到一起 需求修改
                if (!targetSlot.IsEmpty && draggingSlot.SlotReference.ItemId == targetSlot.SlotReference.ItemId)
                {
                    // With the same item id on both slots the stacks are combined by
                    // InventoryService.TwoSlotMerge instead of swapped.
                    InventoryService.TwoSlotMerge(draggingSlot.SlotReference, targetSlot.SlotReference);
                }

                else
                {
                    //置换两个格子的物品
                    var tempItem = draggingSlot.SlotReference.GetItemSlot().GetItem();
                    // Otherwise the two slots' items are exchanged through a temporary.
                    draggingSlot.SlotReference.SetItem(targetSlot.SlotReference.GetItemSlot().GetItem());
                    targetSlot.SlotReference.SetItem(tempItem);
                }
            }

            // Buttons and message are refreshed after every handled drop, since moving items
            // between a bag and its trade area changes the worth.
            RefreshOpBtns();
            CurrentSelectedSlot = targetSlot;
        }

        private bool CheckSlotEquipped(UIItemSlot uiItemSlot, out MemberType type)
        {
            // Asks which member has the slot's item equipped; any result other than
            // (MemberType)(-1) counts as equipped and is passed out in type.
            type = InventoryService.GetCharacterEquippedWithThisItem(uiItemSlot.SlotReference.GetItemReference());
            return type != (MemberType)(-1);
        }

        void OnSlotSelectEvent(GameObject slotObj)
        {
            // Non-slot objects are ignored; for a player bag slot the bag is also scrolled toward
            // the selected row.
            var slot = slotObj.GetComponent<UIItemSlot>();
            if (slot != null)
            {
                CurrentSelectedSlot = slot;
                itemInfoPanel.Refresh_BaseInfo(slot);
                if (playerSlots.Contains(slot))
                {
                    // Example: 40 slots in 5 columns give height 7 and 8 rows, so selecting index
                    // 17 (row 3) aims the scrollbar at 1 - 3/7, about 0.57.
                    var height = playerSlots.Count / playerSlotRoot.constraintCount - 1;
                    // A player bag of five rows or fewer is not scrolled by row; the scrollbar is
                    // set to 1 at once.
                    if ((float)playerSlots.Count / playerSlotRoot.constraintCount > 5)
                    {
                        int curIndex = slot.SlotReference.SlotIndex / playerSlotRoot.constraintCount;
                        var value = 1 - (float)curIndex / height;

                        if (tween_scrollPlayerBag != null)
                        {
                            tween_scrollPlayerBag.Kill();
                            tween_scrollPlayerBag = null;
                        }

                        // SetUpdate(true) makes the 0.1-second tween ignore the time scale, so it
                        // still moves while the game is paused.
                        tween_scrollPlayerBag = DOTween.To(() => scrollBar_PlayerBag.value, x => scrollBar_PlayerBag.value = x, value, 0.1f).SetUpdate(true).Play();
                    }
                    else
                    {
                        scrollBar_PlayerBag.value = 1;
                    }
                }
            }
        }

        /// <summary>
        /// 在 格子之间单次物品转移
        /// </summary>
        void OnSlotSubmit()
        {
            // Empty and equipped slots cannot be moved by submit.
            if (CurrentSelectedSlot.IsEmpty || CheckSlotEquipped(CurrentSelectedSlot, out MemberType type))
            {
                return;
            }

            //最简单的转移方式 直接检查物品会去哪 只要调用接收物品的Method就行了
            if (playerSlots.Contains(CurrentSelectedSlot))
            {
                // From the player bag one unit goes to the player trade area, only when that area
                // has room for this item id and the slot gives up the unit.
                var slotReference = CurrentSelectedSlot.SlotReference;
                if (ItemService.IsUniqItem(slotReference.ItemId))
                {
                    UIService.ShowHudTip(Language.GetTheTranslation("UI/Item_CantTrade"));
                    return;
                }

                if (playerTradeAreaContainer.GetCanReceiveCount(slotReference.ItemId) > 0)
                {
                    if (slotReference.slotContainer.TryProvideItemAtSlot(slotReference, 1,
                            out var item))
                    {
                        playerTradeAreaContainer.TryReceiveItem(item, out Inventory.ItemReference[] _);
                    }
                }
                    

            }

            if (npcSlots.Contains(CurrentSelectedSlot))
            {
                // From the NPC bag one unit moves to the NPC trade area by the same room check.
                var slotReference = CurrentSelectedSlot.SlotReference;
                if (npcTradeAreaContainer.GetCanReceiveCount(slotReference.ItemId) > 0)
                {
                    if (slotReference.slotContainer.TryProvideItemAtSlot(slotReference, 1, out var item))
                    {
                       
                        npcTradeAreaContainer.TryReceiveItem(item, out Inventory.ItemReference[] _);
                    }
                }
                   
            }

            //当物品处于交易区，优先退回背包
            //玩家背包
            if (playerTradeAreaSlots.Contains(CurrentSelectedSlot))
            {
                // A unit in a trade area goes back to the real bag of the same side, one per
                // submit, again only if that bag can take it.
                var slotReference = CurrentSelectedSlot.SlotReference;
                if (playerRealBag.GetCanReceiveCount(slotReference.ItemId) > 0)
                {
                    if (slotReference.slotContainer.TryProvideItemAtSlot(slotReference, 1,
                            out var item))
                    {
                        playerRealBag.TryReceiveItem(item, out Inventory.ItemReference[] _);
                    }
                }
            }

            //NPC背包
            if (npcTradeAreaSlots.Contains(CurrentSelectedSlot))
            {
                var slotReference = CurrentSelectedSlot.SlotReference;
                if (npcRealBag.GetCanReceiveCount(slotReference.ItemId) > 0)
                {
                    if ((slotReference.slotContainer as Inventory.Bag).TryProvideItemAtSlot(slotReference, 1, out ItemInfo item))
                    {
                        npcRealBag.TryReceiveItem(item, out Inventory.ItemReference[] _);
                    }
                }
            }

            // Refreshing after the move keeps the confirm button and message in step with the new
            // worths.
            RefreshOpBtns();
        }

        /// <summary>
        /// 刷新详细信息
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="enduranceValue"></param>
        void RefreshInfo(string itemId, float enduranceValue, bool broken)
        {
            // An empty id clears every info field and the attribute list, and nothing else is
            // looked up.
            if (itemId == "")
            {
                text_itemName.text = string.Empty;
                text_itemDes.text = string.Empty;
                endurance.text = "";
                enduranceText.text = "";
                itemAttributeList.ShowAttributes(null);
                return;
            }

            text_itemName.text = Language.GetTheTranslation("Item/" + itemId);
            text_itemDes.text = Language.GetTheTranslation("Item/" + itemId + "_des");

            var item = ItemService.GetItemPrototypeByItemId(itemId);
            // Items without endurance hide the value; for the rest the label defaults to endurance
            // and may switch to freshness or power below.
            if (item.CheckWithEndurance())
            {
                EnduranceType enduranceType = EnduranceType.Endurance;
                if (item.CheckExtType(ExtType.Endurance))
                {
                    enduranceType = EnduranceType.Freshness;
                }

                // These two item ids show power regardless of the ext type check above.
                if (itemId == "item_flashlight" || itemId == "item_Intercom")
                {
                    enduranceType = EnduranceType.Power;
                }

                switch (enduranceType)
                {
                    case EnduranceType.Freshness:
                        //保鲜度 Fresh
                        enduranceText.text = Language.GetTheTranslation("UI/Inventory/Fresh");
                        // Freshness and power are shown with a percent sign, endurance as a bare
                        // number.
                        endurance.text = enduranceValue.ToString() + "%";
                        break;
                    case EnduranceType.Power:
                        //电量 Power
                        enduranceText.text = Language.GetTheTranslation("UI/Inventory/Power");
                        endurance.text = enduranceValue.ToString() + "%";
                        break;

                    case EnduranceType.Endurance:
                        //耐久 Endurance
                        enduranceText.text = Language.GetTheTranslation("UI/Inventory/Endurance");
                        endurance.text = enduranceValue.ToString();
                        break;
                }

                // A broken item keeps its label but hides the value.
                endurance.gameObject.SetActive(!broken);
            }
            else
            {
                //没有耐久度或者. 就不显示耐久度文字
                endurance.gameObject.SetActive(false);
            }

            //刷新属性
            var attributes = attributeHandleCenter.GetAttributes(item.GetItemId());
            itemAttributeList.ShowAttributes(attributes);
        }
        /// <summary>
        /// 获取交易双方的交易情况，并返回交易区域是否满足交易信息
        /// </summary>
        /// <param name="playerWorth"></param>
        /// <param name="npcWorth"></param>
        /// <param name="messageIndex"></param>
        /// <returns></returns>
        bool GetTradeInfo(out float playerWorth, out float npcWorth, out int messageIndex)
        {
            // Only non-empty trade slots count, and the player's worth is scaled by the NPC's own
            // multiplier for what it receives.
            playerWorth = TradeSystem.CalculateWorth(playerTradeAreaSlots.Where(x => !x.SlotReference.GetItemSlot().IsEmpty()).Select(x => x.SlotReference.GetItemSlot().GetItem()).ToList(),_npc.DemandItemType);
            playerWorth = playerWorth * _npc.PlayerTradeWorthDelta;
            switch (this.tradeType)
            {
                // A raid ignores the NPC trade area and compares the player's offer with a fixed
                // raid value from the NPC config.
                case TradeType.TradeMurder:

                    var npcConfig = SingletonData.NpcConfig;
                    npcWorth = npcConfig._raidValue;
                    break;
                default:
                    npcWorth = TradeSystem.CalculateWorth(npcTradeAreaSlots.Where(x => !x.SlotReference.GetItemSlot().IsEmpty()).Select(x => x.SlotReference.GetItemSlot().GetItem()).ToList(), _npc.DemandItemType);
                    // The NPC side's worth is scaled by the current day's merchant price and then
                    // cut by the summed rates of every TradingDiscountBuff on Cody; worth 100,
                    // price 1.2 and rates 0.1 and 0.15 give 100 × 1.2 × 0.75 = 90.
                    npcWorth *= SingletonData.ZombieCombatDatabase.GetData(TimeService.GetCurrentDay()).MerchantPrice;
                    float discount = 0;
                    // Discounts are read only when Cody exists; otherwise the rate stays 0.
                    if (CharacterService.GetCody() != null)
                    {
                        foreach (var buff in GameWorldBase.Instance.cody.Buffs)
                        {
                            if (buff is TradingDiscountBuff tdb)
                            {
                                discount += tdb.DiscountRate;
                            }
                        }
                    }
                    npcWorth *= (1 - discount);
                    break;
            }


            // A negative delta means the player offers more than the NPC gives; player worth 50
            // against NPC worth 35 gives -15, which lands in the -20 to -10 band, so messageIndex
            // is 3 and the trade is valid.
            float worthDelta = npcWorth - playerWorth;

            bool isValid = false;
            messageIndex = 0;
            // Bands: below -30 is 1, -30 up to below -20 is 2, -20 to -10 inclusive is 3, above
            // -10 up to 0 is 4, all valid; above 0 up to below 10 is 5, 10 up to below 20 is 6, 20
            // or more is 7, all invalid.
            if (worthDelta < -30f)
            {
                isValid = true;
                messageIndex = 1;
            }
            else if (worthDelta < -20f)
            {
                isValid = true;
                messageIndex = 2;
            }
            else if (worthDelta <= -10f)
            {
                isValid = true;
                messageIndex = 3;
            }
            else if (worthDelta <= 0)
            {
                isValid = true;
                messageIndex = 4;
            }
            else if (worthDelta < 10)
            {
                isValid = false;
                messageIndex = 5;
            }
            else if (worthDelta < 20f)
            {
                isValid = false;
                messageIndex = 6;
            }
            else
            {
                isValid = false;
                messageIndex = 7;
            }

            // A zero worth on either side overrides the bands with message 0 and no trade, so a
            // trade needs worth on both sides.
            if (playerWorth == 0 || npcWorth == 0)
            {
                messageIndex = 0;
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// 刷新下方按钮提示
        /// </summary>
        void RefreshOpBtns()
        {
            // Worths are recalculated on every call; the UI uses the validity, the message index
            // and the integer worths in the debug text.
            var isValid = GetTradeInfo(out var playerWorth, out var npcWorth, out var msgIndex);

            // NPC-specific messages come from talk group 0's TradeMessage terms, indexed by
            // messageIndex, so that term list needs an entry for each index from 0 to 7.
            var tg = _npc.NpcTalkDef?.GetTalkGroup(0, NPCTalkGroup.TradeMessage);
            if (tg != null)
            {
                tradeMessage.text = Language.GetTheTranslation(tg._terms[msgIndex]);
            }
            else
            {
                // Without a talk group the shared fallback keys are used and a warning is logged.
                tradeMessage.text = Language.GetTheTranslation(TradeCompareKeys[msgIndex]);
                Debug.LogWarning("TG === null");
            }

            // Debug text shows both worths cut to integers, player first, such as 50<------->35.
            text_debugValue.text = ((int)playerWorth).ToString() + "<------->" + ((int)npcWorth).ToString();
            btn_confirm.gameObject.SetActive(isValid);
        }

        void Trade(int msgIndex)
        {
            // Any exception in the steps below reaches the catch, which restores the bags as the
            // failure branches do and logs the exception.
            try
            {
                //交易就是将两个格子的东西全部交给对面并接收
                //so 检查两个交易区的格子里的物品放不放得下

                bool success = true;

                //玩家交换槽的物品
                List<ItemInfo> itemsInPlayerSlots = new List<ItemInfo>();


                // Step one empties the player trade area into a list, taking each non-empty slot's
                // whole count.
                for (int i = 0; i < playerTradeAreaSlots.Count; i++)
                {
                    if (!playerTradeAreaSlots[i].SlotReference.GetItemSlot().IsEmpty())
                    {
                        if (playerTradeAreaContainer.TryProvideItemAtSlot(playerTradeAreaSlots[i].SlotReference,
                                playerTradeAreaSlots[i].SlotReference.Count, out var item))
                        {
                            itemsInPlayerSlots.Add(item);
                        }
                        else
                        {
                            success = false;
                            break;
                        }
                    }
                }

                //失败就回退
                if (!success)
                {
                    // Recover restores the real bags to the ChangeBegin snapshot and
                    // RefreshAllSlots empties both trade containers, so units already taken out of
                    // the trade slots return to their bags.
                    AllBagRecover();
                    RefreshAllSlots();
                    HUD_Tip.Instance.Show(Language.GetTheTranslation("BagFull"));
                    return;
                }

                // Step two empties the NPC trade area the same way.
                List<ItemInfo> itemsInCodySlots = new List<ItemInfo>();
                //NPC交换槽的物品
                for (int i = 0; i < npcTradeAreaSlots.Count; i++)
                {
                    if (!npcTradeAreaSlots[i].SlotReference.GetItemSlot().IsEmpty())
                    {
                        if (npcTradeAreaContainer.TryProvideItemAtSlot(npcTradeAreaSlots[i].SlotReference,
                                npcTradeAreaSlots[i].SlotReference.Count, out var item))
                        {
                            itemsInCodySlots.Add(item);
                        }
                        else
                        {
                            success = false;
                            break;
                        }
                    }
                }

                //失败就回退
                if (!success)
                {
                    AllBagRecover();
                    RefreshAllSlots();
                    HUD_Tip.Instance.Show(Language.GetTheTranslation("BagFull"));
                    return;
                }

                // Step three gives the NPC's items to the player bag; if any item does not fit,
                // the whole trade is undone.
                for (var index = 0; index < itemsInCodySlots.Count; index++)
                {

                    if (!playerRealBag.TryReceiveItem(itemsInCodySlots[index], out _))
                    {
                        success = false;
                        break;
                    }
                }

                //失败就回退
                if (!success)
                {
                    AllBagRecover();
                    RefreshAllSlots();
                    HUD_Tip.Instance.Show(Language.GetTheTranslation("BagFull"));

                    return;
                }
                // Step four gives the player's items to the NPC side: npcTempSaveBag for a raid
                // and npcRealBag otherwise, which after OnReceiveData name the same bag.
                if (tradeType == TradeType.TradeMurder)
                {
                    for (var index = 0; index < itemsInPlayerSlots.Count; index++)
                    {
                        if (!npcTempSaveBag.TryReceiveItem(itemsInPlayerSlots[index], out _))
                        {
                            success = false;
                            break;
                        }
                    }
                }
                else
                {
                    for (int index = 0; index < itemsInPlayerSlots.Count; index++)
                    {
                        if (!npcRealBag.TryReceiveItem(itemsInPlayerSlots[index], out _))
                        {
                            success = false;
                            break;
                        }
                    }
                }

                //失败就回退
                if (!success)
                {
                    // This failure reports that the NPC side has no space, naming the NPC by its
                    // translated id, instead of the bag-full tip.
                    AllBagRecover();
                    if (tradeType == TradeType.TradeMurder)
                    {
                        npcTempSaveBag.Recover();
                    }
                    RefreshAllSlots();

                    HUD_Tip.Instance.Show(string.Format(Language.GetTheTranslation("UI/Trade_Npc_NoSpace"), Language.GetTheTranslation(_npc.NpcId)));
                    return;
                }

                // All items are in place; the dialog closes before the follow-up events.
                GameUI.Instance.Dialog.Hide(nameof(Dialog_Trade));
                switch (this.tradeType)
                {
                    case TradeType.Trade:
                        EndTradeTalk(true);
                        var npcConfig = SingletonData.NpcConfig;


                        // A trade gets here only after GetTradeInfo accepted it, so msgIndex is 1
                        // to 4 and picks entry 0 to 3 of the friendship table, the largest player
                        // surplus taking entry 0.
                        NPCService.NpcFriendshipChange(_npc.NpcId, (int)npcConfig._friendship_trade[msgIndex - 1], true);
                        break;

                    case TradeType.TradeDelicacy:
                        break;
                }

                if (_npc != null)
                {
                    // The trade event fires for every trade type once the items have moved.
                    EventService.TriggerTradeEvent(_npc.NpcId);
                }

                // Set last, so an exception thrown above leaves the flag false.
                isLastTradeSuccess = true;
            }
            catch (Exception e)
            {
                AllBagRecover();
                RefreshAllSlots();
                HUD_Tip.Instance.Show(Language.GetTheTranslation("BagFull"));
                Debug.LogException(e);
            }
        }

        void EndTradeTalk(bool success)
        {
            // Looks the controller up by id in NPCSystem and triggers TradeEnd after a completed
            // trade or TradeCancel after a cancel.
            NPCSystem.instance.GetNPCController(_npc.NpcId).TriggerEvent(success ? "TradeEnd" : "TradeCancel");
        }
        /// <summary>
        /// 所有背包回退操作
        /// </summary>
        void AllBagRecover()
        {
            playerRealBag.Recover(); //交易之前的数据 回退到交易之前的数据
            // Trade containers are not touched here; callers that keep the dialog open follow with
            // RefreshAllSlots to empty them.
            npcRealBag.Recover();
        }

        #region 格子生成

        /// <summary>
        /// 确保格子数量正确
        /// </summary>
        /// <param name="slotList1"></param>
        /// <param name="slot1Root"></param>
        /// <param name="count1"></param>
        /// <param name="slotList2"></param>
        /// <param name="slot2Root"></param>
        /// <param name="count2"></param>
        void EnsureSlotCount(List<UIItemSlot> slotList1, Transform slot1Root, int count1, List<UIItemSlot> slotList2, Transform slot2Root, int count2)
        {
            // Grows a list with pooled "Slot" objects parented under the grid, or shrinks it by
            // destroying slots from the end, until it holds targetCount.
            void Check(List<UIItemSlot> slotList, Transform slotRoot, int targetCount)
            {
                if (slotList.Count < targetCount)
                {
                    var deltaCount = targetCount - slotList.Count;
                    for (int i = 0; i < deltaCount; i++)
                    {
                        var g = slotPooler.GetPooledObject("Slot");
                        g.transform.SetParent(slotRoot);
                        g.SetActive(true);
                        var slot = g.GetComponent<UIItemSlot>();
                        slotList.Add(slot);
                    }
                }
                else
                {
                    var deltaCount = slotList.Count - targetCount;
                    for (int i = 0; i < deltaCount; i++)
                    {
                        // Removing from the end keeps the remaining UI slots at the same indexes
                        // as the bag slots they show.
                        var slot = slotList[slotList.Count - 1];
                        Destroy(slot.gameObject);
                        slotList.Remove(slot);
                    }
                }
            }

            Check(slotList1, slot1Root, count1);
            Check(slotList2, slot2Root, count2);

            // Both trade areas are kept at five UI slots, the count given to their containers in
            // Awake.
            Check(playerTradeAreaSlots, playerTradeAreaRoot.transform, 5);
            Check(npcTradeAreaSlots, npcTradeAreaRoot.transform, 5);
        }
        #endregion

        #region 刷新处理

        /// <summary>
        /// 刷新所有格子的显示
        /// </summary>
        void RefreshAllSlots()
        {
            // Used after Recover and when a session opens; the trade containers are emptied
            // instead of redrawn.
            RefreshPlayerBag();
            RefreshNPCBag();
            ClearTradeSlots();
        }

        /// <summary>
        /// 刷新玩家的背包显示
        /// </summary>
        void RefreshPlayerBag()
        {
            var bagSlots = playerRealBag.GetAllSlotReference();
            // The grid's constraintCount is used as the column count for navigation, so the layout
            // must be constrained by column count.
            RefreshBag(bagSlots, playerSlots, playerSlotRoot.constraintCount);
        }

        /// <summary>
        /// 刷新NPC的背包显示
        /// </summary>
        void RefreshNPCBag()
        {
            var bagSlots = npcRealBag.GetAllSlotReference();
            RefreshBag(bagSlots, npcSlots, npcSlotRoot.constraintCount);
        }

        /// <summary>
        /// 刷新双方交易区的显示
        /// </summary>
        void RefreshPlayerTradeArea()
        {
            var bagSlots = playerTradeAreaContainer.GetAllSlotReference();
            RefreshBag(bagSlots, playerTradeAreaSlots, playerTradeAreaRoot.constraintCount);
        }

        /// <summary>
        /// 刷新储存交易物的NPC交易区的显示
        /// </summary>
        void RefreshNPCTradeArea()
        {
            var bagSlots = npcTradeAreaContainer.GetAllSlotReference();
            RefreshBag(bagSlots, npcTradeAreaSlots, npcTradeAreaRoot.constraintCount);
        }

        /// <summary>
        /// 刷新单个背包的显示
        /// </summary>
        /// <param name="bagSlots"></param>
        /// <param name="slots"></param>
        /// <param name="columnLength"></param>
        void RefreshBag(IEnumerable<Inventory.ItemSlotReference> bagSlots, List<UIItemSlot> slots, int columnLength)
        {
            // The sequence is turned into an array once, unless it already is one, so it is not
            // enumerated again.
            var _bagSlots = bagSlots as Inventory.ItemSlotReference[] ?? bagSlots.ToArray();

            for (int i = 0; i < _bagSlots.Count(); i++)
            {
                // Only as many slots as both lists have are drawn; any extra UI slots keep their
                // last state.
                if (i < slots.Count)
                {
                    var slotReference = _bagSlots[i];
                    var item = slotReference.GetItemReference();

                    var uiSlot = slots[i];

                    var marked = InventoryService.GetCharacterEquippedWithThisItem(item);
                    // The second argument marks the slot as equipped when any member has its item
                    // equipped.
                    uiSlot.Refresh(slotReference, marked != (MemberType)(-1), false); //是否被装备
                }
            }

            //格子间的导航关联
            if (slots.Count > 0)
            {
                // Links inside the grid are built first, then the links across grids are added on
                // top.
                RebuildOneBagSlotNavigation(slots, _bagSlots.Length, columnLength);
                ReBuildTwoBagNavigation();
            }
        }

        /// <summary>
        /// 清空双方交易区
        /// </summary>
        void ClearTradeSlots()
        {
            playerTradeAreaContainer.ClearAllSlot();
            npcTradeAreaContainer.ClearAllSlot();
        }

        #region 重建导航
        /// <summary>
        /// 重建单背包内格子的导航
        /// </summary>
        void RebuildOneBagSlotNavigation(List<UIItemSlot> slots, int count, int columnLength)
        {
            // Each slot gets links to its four grid neighbours; a missing neighbour leaves that
            // direction as it was.
            for (int i = 0; i < slots.Count; i++)
            {
                var slot = slots[i];
                // With 5 columns, index 7 sits at (2, 1), so left is index 6, up is 2, right is 8
                // and down is 12 when the list has it.
                var curCoordinate = GetCoordinateByIndex(i, count, columnLength);
                var leftCoordinate = new Vector2Int(curCoordinate.x - 1, curCoordinate.y);
                var leftSlot = GetSlotByCoordinate(slots, leftCoordinate, columnLength);

                var topCoordinate = new Vector2Int(curCoordinate.x, curCoordinate.y - 1);
                var topSlot = GetSlotByCoordinate(slots, topCoordinate, columnLength);

                var rightCoordinate = new Vector2Int(curCoordinate.x + 1, curCoordinate.y);
                var rightSlot = GetSlotByCoordinate(slots, rightCoordinate, columnLength);

                var bottomCoordinate = new Vector2Int(curCoordinate.x, curCoordinate.y + 1);
                var bottomSlot = GetSlotByCoordinate(slots, bottomCoordinate, columnLength);

                if (leftSlot)
                {
                    slot.SetNavigation(UIItemSlot.NavigationDirection.Left, leftSlot.GetSelectable());
                }

                if (topSlot)
                {
                    slot.SetNavigation(UIItemSlot.NavigationDirection.Up, topSlot.GetSelectable());
                }

                if (rightSlot)
                {
                    slot.SetNavigation(UIItemSlot.NavigationDirection.Right, rightSlot.GetSelectable());
                }

                if (bottomSlot)
                {
                    slot.SetNavigation(UIItemSlot.NavigationDirection.Down, bottomSlot.GetSelectable());
                }
            }
        }

        /// <summary>
        /// 重建双背包之间的导航
        /// </summary>
        void ReBuildTwoBagNavigation()
        {
            // Column counts are capped at the slot count, so a bag with 3 slots in a 5-column grid
            // counts as 3 columns wide.
            var sourceColumnLength = playerSlotRoot.constraintCount > playerSlots.Count
                ? playerSlots.Count
                : playerSlotRoot.constraintCount;

            var targetColumnLength = npcSlotRoot.constraintCount > npcSlots.Count
                ? npcSlots.Count
                : npcSlotRoot.constraintCount;

            // Number of full rows; 12 slots in 5 columns give 2, with 2 more slots on a partial
            // third row.
            var sourceRowHeight = playerSlots.Count / sourceColumnLength;
            var targetRowHeight = npcSlots.Count / targetColumnLength;

            //玩家背包格间的相邻导航

            for (var i = 0; i < playerSlots.Count; i++)
            {
                var playerSlot = playerSlots[i];
                var coordinate = GetCoordinateByIndex(i, playerSlots.Count, playerSlotRoot.constraintCount);

                // Slots in the player's rightmost column link right to the NPC bag's first column
                // on the same row, when that row exists there.
                if (coordinate.x == sourceColumnLength - 1)
                {
                    var rightCoordinate = new Vector2Int(0, coordinate.y);
                    var rightSlot = GetSlotByCoordinate(npcSlots, rightCoordinate, npcSlotRoot.constraintCount);
                    if (rightSlot != null)
                    {
                        playerSlot.SetNavigation(UIItemSlot.NavigationDirection.Right, rightSlot.GetSelectable());
                    }
                }

                var belowCoordinate = new Vector2Int(coordinate.x, coordinate.y + 1);
                var belowSlot = GetSlotByCoordinate(playerSlots, belowCoordinate, sourceColumnLength);
                // A slot with nothing below it in its column links down to the player trade area's
                // top row in the same column.
                if (belowSlot == null)
                {
                    var downCoordinate = new Vector2Int(coordinate.x, 0);
                    var downSlot = GetSlotByCoordinate(playerTradeAreaSlots, downCoordinate, playerTradeAreaRoot.constraintCount);
                    if (downSlot != null)
                    {
                        playerSlot.SetNavigation(UIItemSlot.NavigationDirection.Down, downSlot.GetSelectable());
                    }
                }
            }

            //NPC背包格间的相邻导航

            for (var i = 0; i < npcSlots.Count; i++)
            {
                var npcSlot = npcSlots[i];
                var coordinate = GetCoordinateByIndex(i, npcSlots.Count, npcSlotRoot.constraintCount);
                // The NPC bag's first column links left to the player's rightmost column on the
                // same row.
                if (coordinate.x == 0)
                {
                    var leftCoordinate = new Vector2Int(sourceColumnLength - 1, coordinate.y);
                    var leftSlot = GetSlotByCoordinate(playerSlots, leftCoordinate, playerSlotRoot.constraintCount);
                    if (leftSlot != null)
                    {
                        npcSlot.SetNavigation(UIItemSlot.NavigationDirection.Left, leftSlot.GetSelectable());
                    }
                }

                var belowCoordinate = new Vector2Int(coordinate.x, coordinate.y + 1);
                var belowSLot = GetSlotByCoordinate(npcSlots, belowCoordinate, targetColumnLength);
                // The same bottom-edge rule for the NPC bag, leading down into the NPC trade area.
                if (belowSLot == null)
                {
                    var downCoordinate = new Vector2Int(coordinate.x, 0);
                    var downSlot = GetSlotByCoordinate(npcTradeAreaSlots, downCoordinate, npcTradeAreaRoot.constraintCount);
                    if (downSlot != null)
                    {
                        npcSlot.SetNavigation(UIItemSlot.NavigationDirection.Down, downSlot.GetSelectable());
                    }
                }
            }

            //交易区的导航

            for (int i = 0; i < playerTradeAreaSlots.Count; i++)
            {
                var playerSlot = playerTradeAreaSlots[i];
                var coordinate = GetCoordinateByIndex(i, playerTradeAreaSlots.Count, playerTradeAreaRoot.constraintCount);

                // The player trade area's rightmost column links right into the NPC trade area's
                // first column.
                if (coordinate.x == playerTradeAreaRoot.constraintCount - 1)
                {
                    var rightCoordinate = new Vector2Int(0, coordinate.y);
                    var rightSlot = GetSlotByCoordinate(npcTradeAreaSlots, rightCoordinate, npcTradeAreaRoot.constraintCount);
                    if (rightSlot != null)
                    {
                        playerSlot.SetNavigation(UIItemSlot.NavigationDirection.Right, rightSlot.GetSelectable());
                    }
                }
                //到达玩家交易区中上对齐的背包格
                if (coordinate.y == 0)
                {
                    // Trade slots in columns past the bag's width are clamped to its last column.
                    var column = coordinate.x >= sourceColumnLength - 1
                        ? sourceColumnLength - 1
                        : coordinate.x;


                    // With 12 player slots in 5 columns, sourceRowHeight is 2 and mod is 2, so
                    // trade columns 0 and 1 link up to row 2 (indexes 10 and 11) and columns 2 to
                    // 4 to row 1 (indexes 7, 8 and 9).
                    var mod = playerSlots.Count % sourceColumnLength;
                    //偏移量
                    var deltaIndex = sourceRowHeight - 1;

                    //计算行对齐偏差
                    if (mod != 0 && coordinate.x < mod)
                    {
                        deltaIndex = sourceRowHeight;
                    }

                    var topCoordinate = new Vector2Int(column, deltaIndex);
                    var topSlot = GetSlotByCoordinate(playerSlots, topCoordinate,
                        playerSlotRoot.constraintCount);
                    if (topSlot != null)
                    {
                        playerSlot.SetNavigation(UIItemSlot.NavigationDirection.Up, topSlot.GetSelectable());
                    }
                }
            }

            for (int i = 0; i < npcTradeAreaSlots.Count; i++)
            {
                var npcSlot = npcTradeAreaSlots[i];
                var coordinate = GetCoordinateByIndex(i, npcTradeAreaSlots.Count, npcTradeAreaRoot.constraintCount);

                // The NPC trade area's first column links left into the player trade area's last
                // column.
                if (coordinate.x == 0)
                {
                    var leftCoordinate = new Vector2Int(playerTradeAreaRoot.constraintCount - 1, coordinate.y);
                    var leftSlot = GetSlotByCoordinate(playerTradeAreaSlots, leftCoordinate, playerTradeAreaRoot.constraintCount);
                    if (leftSlot != null)
                    {
                        npcSlot.SetNavigation(UIItemSlot.NavigationDirection.Left, leftSlot.GetSelectable());
                    }
                }

                //到达NPC交易区中上对齐的背包格
                if (coordinate.y == 0)
                {
                    // Same upward alignment as the player side, using the NPC bag's column count
                    // and row count.
                    var column = coordinate.x >= targetColumnLength - 1
                        ? targetColumnLength - 1
                        : coordinate.x;

                    var mod = npcSlots.Count % targetColumnLength;
                    //偏移量
                    var deltaIndex = targetRowHeight - 1;

                    //计算行对齐偏差
                    if (mod != 0 && coordinate.x < mod)
                    {
                        deltaIndex = targetRowHeight;
                    }

                    var topCoordinate = new Vector2Int(column, deltaIndex);
                    var topSlot = GetSlotByCoordinate(npcSlots, topCoordinate, npcSlotRoot.constraintCount);
                    if (topSlot != null)
                    {
                        npcSlot.SetNavigation(UIItemSlot.NavigationDirection.Up, topSlot.GetSelectable());
                    }
                }
            }
        }

        /// <summary>
        ///  获取单个格子的坐标
        /// </summary>
        /// <param name="index">格子索引</param>
        /// <param name="count">格子数量</param>
        /// <param name="columnLength">每行格子数量</param>
        /// <returns></returns>
        Vector2Int GetCoordinateByIndex(int index, int count, int columnLength)
        {
            // Negative indexes map to the origin; otherwise x is the column and y the row, so
            // index 7 with 5 columns gives (2, 1).
            if (index < 0)
            {
                return new Vector2Int(0, 0);
            }

            int mod = columnLength;
            var column = index % mod;
            var row = index / mod;
            return new Vector2Int(column, row);
        }
        /// <summary>
        /// 通过坐标获取对应的格子
        /// </summary>
        /// <param name="slots"></param>
        /// <param name="coordinate"></param>
        /// <param name="columnLength">每行格子数量</param>
        /// <returns></returns>
        private UIItemSlot GetSlotByCoordinate(List<UIItemSlot> slots, Vector2Int coordinate, int columnLength)
        {
            var row = coordinate.y;
            var column = coordinate.x;

            // Returns null for any coordinate outside the grid, which callers take as no link;
            // with 12 slots in 5 columns, (1, 2) gives index 11, (2, 2) gives 12, past the end,
            // and rows above 2 are rejected earlier.
            if (row < 0 || column < 0)
            {
                return null;
            }

            var columnXLength = columnLength;
            if (column >= columnXLength)
            {
                return null;
            }

            var mod = slots.Count / columnXLength;
            if (row > mod)
            {
                return null;
            }

            var index = row * columnXLength + column;
            if (index >= slots.Count)
            {
                return null;
            }

            return slots[index];
        }

        #endregion

        /// <summary>
        /// 获取格子隶属容器的类型
        /// </summary>
        /// <param name="slot"></param>
        /// <returns></returns>
        private SlotType GetSlotType(UIItemSlot slot)
        {
            var slotType = SlotType.BagSlot;
            if (playerTradeAreaSlots.Contains(slot) || npcTradeAreaSlots.Contains(slot))
            {
                slotType = SlotType.TradeSlot;
            }

            return slotType;
        }

        /// <summary>
        /// 检查物品栏格子是否是在同一侧的格子
        /// </summary>
        /// <param name="slotA"></param>
        /// <param name="slotB"></param>
        /// <returns></returns>
        bool SlotsIsSameSide(UIItemSlot slotA, UIItemSlot slotB)
        {
            // Each side spans its bag grid and its trade area, so a move between a bag and its own
            // trade area counts as same side.
            return (PlayerAllSlotsContain(slotA) && PlayerAllSlotsContain(slotB))
                   || (NPCAllSlotsContain(slotA) && NPCAllSlotsContain(slotB));
        }

        /// <summary>
        /// 检查对象是否是左侧玩家的所有物品交换槽里的物品
        /// </summary>
        /// <param name="slot"></param>
        /// <returns></returns>
        bool PlayerAllSlotsContain(UIItemSlot slot)
        {
            return playerSlots.Contains(slot) || playerTradeAreaSlots.Contains(slot);
        }


        /// <summary>
        /// 检查对象是否是右侧NPC的所有物品交换槽里的物品
        /// </summary>
        /// <param name="slot"></param>
        /// <returns></returns>
        bool NPCAllSlotsContain(UIItemSlot slot)
        {
            return npcSlots.Contains(slot) || npcTradeAreaSlots.Contains(slot);
        }

        #endregion


        #region ButtonInterface
        public void OnSwitchInputDevice(InputDeviceModel InputDevice)
        {
            // Sets the left and right button icons for the active input device; called in Start
            // and again through the listener registered there.
            img_Left.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.Left, false);

            img_Right.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.Right, false);
        }
        #endregion


        #region 交易类型设置

        void SetText()
        {

            // Trade and TradeDelicacy share the trade header and TradeMurder shows the raid
            // header; any other value leaves the text as it was.
            switch (tradeType)
            {
                case TradeType.Trade:
                {
                    text_tradeType.text = Language.GetTheTranslation(key_Trade);
                }

                    break;
                case TradeType.TradeDelicacy:
                {
                    text_tradeType.text = Language.GetTheTranslation(key_Trade);
                }
                    break;
                case TradeType.TradeMurder:
                {
                    text_tradeType.text = Language.GetTheTranslation(key_Raid);
                }
                    break;
            }
        }

        #endregion

        #region 交互过程中锁进行，不可随意打开界面

        /// <summary>
        /// Yields once per frame while the dialog's object is active, so a caller's coroutine
        /// resumes after the dialog is hidden and can then read IsLastTradeSuccess.
        /// </summary>
        public IEnumerator WaitResultCoroutine()
        {
            while (gameObject.activeSelf)
            {
                yield return null;
            }
        }
        #endregion

        #endregion
    }
}

/*
 * Runs a gift dialog: the player moves tradable items from the common inventory into a small set
 * of bowl slots, and on confirm those items are taken from the inventory and credited to an NPC.
 * OnReceiveData fills two maps keyed by item id: itemCountData holds what stays on the player side
 * and giftItemCountData holds what sits in the bowl. Each submit key press or drag-and-drop moves
 * counts between the two maps and redraws the affected slots. After each move, RefreshInfoText
 * rates the total value against HelpData thresholds, and RefreshConfirmButtonState enables
 * confirming while any bowl slot holds an item. OnCancel and OnConfirm set Result, which
 * WaitResultCoroutine polls; the submit, cancel and confirm handlers do nothing until loading has
 * set inited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using SF;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Undying.Reactive;
using Undying.Inventory;

namespace Undying
{
    /// <summary>
    /// Implements IInputDeviceChangeListener, so InputService calls OnSwitchInputDevice when the
    /// input device changes; the listener is registered in Start.
    /// </summary>
    public class Dialog_Help : MonoBehaviour, IInputDeviceChangeListener
    {
        /// <summary>
        /// Supplies player-side slot objects, requested by the key "Slot".
        /// </summary>
        [SerializeField] private GameObjectPooler slotPooler;
        [SerializeField] private GameObjectEvent slotSelectEvent;
        [SerializeField] private GameObjectEvent dropEvent;
        /// <summary>
        /// Holds the object being dragged at the moment a drop event arrives; OnDropEvent reads the
        /// source slot from it.
        /// </summary>
        [SerializeField] private GameObjectVariable draggingObject;

        /// <summary>
        /// Both subscriptions are made in OnEnable and disposed in OnDisable, so events reach this
        /// dialog only while it is active.
        /// </summary>
        private IDisposable dropEventDisposable;
        private IDisposable slotSelectEventDisposable;

        /// <summary>
        /// Null and the slot that is already current are ignored. Otherwise the old slot's
        /// highlight is turned off before the new one is highlighted and given Unity UI selection.
        /// </summary>
        private UIItemSlot CurrentSelectedSlot
        {
            get { return currentSelectedSlot; }
            set
            {
                if (value != null && value != currentSelectedSlot)
                {
                    if (currentSelectedSlot != null)
                    {
                        currentSelectedSlot.SetSelect(false);
                    }
                    currentSelectedSlot = value;
                    currentSelectedSlot.SetSelect(true);
                    currentSelectedSlot.GetComponent<Selectable>().Select();
                }
            }
        }

        [SerializeField] private Transform root_player;
        [SerializeField] private ScrollRect sRect_player;
        [SerializeField] private Scrollbar bar_player;

        /// <summary>
        /// Fixed bowl slots. OnSubmit reads indexes 0, 1 and 2 directly, so this array needs at
        /// least three entries.
        /// </summary>
        [SerializeField] private UIItemSlot[] slot_catBow;

        [SerializeField] private Text text_feedBack;
        [SerializeField] private Text text_noFood;

        [SerializeField] private ButtonController btn_submit;
        [SerializeField] private ButtonController btn_cancel;
        [SerializeField] private ButtonController btn_confirm;

        /// <summary>
        /// Item ids used by the "food" tag branch in OnReceiveData.
        /// </summary>
        [SerializeField] private ItemList freshFoodList;

        private Bag bag_player;
        private NPCController _npcController;

        private HelpData helpData;

        /// <summary>
        /// Starts as the NPC's stored helped value and grows in TryProvideItem by the trade value
        /// of each item handed over.
        /// </summary>
        private int wealthValue;

        private UIItemSlot currentSelectedSlot;

        /// <summary>
        /// Set on every enable and cleared by the first RefreshInfoText, so only the first text
        /// shown after opening can use the default term.
        /// </summary>
        private bool isNewHelp;

        private int index;
        private float height;
        private int contentPaddingTop;
        private float contentSpacing;
        private float basicContentY;

        private List<UIItemSlot> slots_player = new List<UIItemSlot>();

        /// <summary>
        /// Item id to the count still on the player side; a key stays in the map even when its
        /// count drops to zero.
        /// </summary>
        private Dictionary<string, int> itemCountData = new Dictionary<string, int>();

        /// <summary>
        /// Item id to the count placed in the bowl. It has the same keys as itemCountData, and
        /// every value starts at 0.
        /// </summary>
        private Dictionary<string, int> giftItemCountData = new Dictionary<string, int>();
        /// <summary>
        /// Keeps the first ItemInfo seen for each id; it is only used to detect repeated ids while
        /// loading.
        /// </summary>
        private List<ItemInfo> correctTagItems = new List<ItemInfo>();
        private bool inited;
        private CatBowlBehaviour _catBowl;
        /// <summary>
        /// Null while the dialog waits, false after cancel and true after confirm.
        /// </summary>
        public bool? Result;

        /// <summary>
        /// Classifies a drop by whether the dragged slot and the target slot belong to the player
        /// list or to the bowl array.
        /// </summary>
        enum DraggingState
        {
            FromCatToPlayer,
            FromPlayerToPlayer,
            FromCatToCat,
            FromPlayerToCat
        }

        /// <summary>
        /// Kept so a running scroll tween can be killed before a new one starts.
        /// </summary>
        private Tween tempTween_player;

        private void Awake()
        {
            // OnReceiveData runs when BaseUI passes data to this dialog, which is how the maps and
            // slots get filled.
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
            btn_submit.AddListener(OnSubmit);
            btn_cancel.AddListener(OnCancel);
            btn_confirm.AddListener(OnConfirm);
        }

        private void Start()
        {
            OnInitInputDeviceListen();
        }
        
        private void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// Submit_Sort is not subscribed here; RefreshConfirmButtonState adds it once the bowl
        /// holds something.
        /// </summary>
        private void OnEnable()
        {
            isNewHelp = true;
            dropEventDisposable = dropEvent.AsObservable().Subscribe(OnDropEvent);
            slotSelectEventDisposable = slotSelectEvent.AsObservable().Subscribe(OnSlotSelect);

            UISystem.SubmitEvent += OnSubmit;
            UISystem.CancelEvent += OnCancel;
        }

        private void OnDisable()
        {
            slotSelectEventDisposable?.Dispose();
            dropEventDisposable?.Dispose();
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.CancelEvent -= OnCancel;
            UISystem.Submit_Sort -= OnConfirm;

            // Clears the per-opening state. OnReceiveData fills the maps with Add, which throws on
            // a key that already exists, so the maps must be empty before the next load.
            inited = false;

            CurrentSelectedSlot = null;
            EventSystem.current.SetSelectedGameObject(null);
            itemCountData.Clear();
            giftItemCountData.Clear();
            correctTagItems.Clear();
        }

        /// <summary>
        /// Yields one frame at a time until Result has a value, so a caller's coroutine can wait
        /// for the dialog's outcome.
        /// </summary>
        public IEnumerator WaitResultCoroutine()
        {
            while (!Result.HasValue) yield return null;
        }

        /// <summary>
        /// The args are [0] an NPCController (may be null), [1] the HelpData and [2] a tag string.
        /// "All" or "all" takes every tradable item; any other tag takes the items whose Booktag
        /// contains it.
        /// </summary>
        private async void OnReceiveData(object[] args)
        {
            // Cleared first so that WaitResultCoroutine blocks until this new session ends.
            Result = null;

            _npcController = args[0] as NPCController;
            helpData = args[1] as HelpData;
            var data = args[2] as string;

            ItemInfo[] allItems = InventoryService.CommonInventory.GetAllItem();
            // Without an NPC the running total starts at 0.
            wealthValue = _npcController != null ? _npcController.Actor._helpedWealthValue : 0;

            foreach (var item in allItems)
            {
                // Items whose Tradevalue is -1 are left out entirely.
                if (ItemService.GetItemPrototypeByItemId(item.itemId).Tradevalue != -1)
                {
                    // Stacks of one id are merged. For example, two stacks of the same id with
                    // counts 3 and 2 give itemCountData 5 and giftItemCountData 0.
                    if (data == "All" || data == "all")
                    {
                        if (!CheckItemAlreadyExist(correctTagItems, item.itemId))
                        {
                            correctTagItems.Add(item);
                            itemCountData.Add(item.itemId, item.count);
                            giftItemCountData.Add(item.itemId, 0);
                        }
                        else
                        {
                            itemCountData[item.itemId] += item.count;
                        }
                    }
                    else if (ItemService.GetItemPrototypeByItemId(item.itemId).Booktag.Contains(data))//是否符合集合条件
                    {
                        // Each branch merges repeated ids into one count, the same way as the
                        // "All" case.
                        if (data == "food" && freshFoodList.List.Contains(item.itemId))
                        {
                            if (!CheckItemAlreadyExist(correctTagItems, item.itemId))
                            {
                                correctTagItems.Add(item);
                                itemCountData.Add(item.itemId, item.count);
                                giftItemCountData.Add(item.itemId, 0);
                            }
                            else
                            {
                                itemCountData[item.itemId] += item.count;
                            }
                        }
                        else
                        {
                            if (ItemService.GetItemPrototypeByItemId(item.itemId).Tradevalue != -1)
                            {
                                if (!CheckItemAlreadyExist(correctTagItems, item.itemId))
                                {
                                    correctTagItems.Add(item);
                                    itemCountData.Add(item.itemId, item.count);
                                    giftItemCountData.Add(item.itemId, 0);
                                }
                                else
                                {
                                    itemCountData[item.itemId] += item.count;
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.Log(item.itemId + "+     +" + ItemService.GetItemPrototypeByItemId(item.itemId).Booktag);
                    }

                    // The grid's top padding, vertical spacing and starting y are read here,
                    // inside the loop, so they are only set when at least one tradable item
                    // exists.
                    var contentLayoutGroup = root_player.GetComponent<GridLayoutGroup>();
                    contentPaddingTop = contentLayoutGroup.padding.top;
                    contentSpacing = contentLayoutGroup.spacing.y;
                    basicContentY = root_player.localPosition.y;
                }
            }

            // Creates or destroys player slots so there is exactly one slot for each distinct id.
            EnsureSlotCount(itemCountData.Count);

            // Builds one merged ItemInfo per id, in the map's enumeration order; slot i then shows
            // item i.
            List<ItemInfo> shuffledItems = new List<ItemInfo>();

            foreach (var pair in itemCountData)
            {
                ItemInfo item = ItemService.CreateItemInfo(pair.Key, pair.Value);
                shuffledItems.Add(item);
            }
            
            for (int i = 0; i < shuffledItems.Count; i++)
            {
                slots_player[i].RefreshWithItemInfo(shuffledItems[i]);
            }

            // Every bowl slot starts empty for this session.
            for (int i = 0; i < slot_catBow.Length; i++)
            {
                slot_catBow[i].RefreshWithItemInfo(ItemInfo.Null);
            }

            // Confirm stays disabled until an item is placed in the bowl.
            btn_confirm.interactable = false;

            //very very very important
            await Task.Yield();

            // Shows the no-items text only when there are no player slots.
            var hasFoodItem = slots_player.Count > 0;
            if (hasFoodItem)
            {
                EventSystem.current.SetSelectedGameObject(slots_player[0].gameObject);
            }
            text_noFood.gameObject.SetActive(!hasFoodItem);

            // Set only after loading, so submit, cancel and confirm input received during loading
            // is ignored.
            inited = true;

            RefreshInfoText();
        }

        /// <summary>
        /// Does a linear scan comparing item ids; an empty list gives false.
        /// </summary>
        private bool CheckItemAlreadyExist(List<ItemInfo> list, string id)
        {
            foreach (var v in list)
            {
                if (v.itemId == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works on the player list only. For example, 5 slots and a count of 3 destroy the last 2
        /// slots, while 2 slots and a count of 4 take 2 more from the pooler and parent them under
        /// root_player. Removed slots are destroyed, not returned to the pool.
        /// </summary>
        private void EnsureSlotCount(int count)
        {
            void Check(List<UIItemSlot> slotList, Transform slotRoot, int targetCount)
            {
                if (slotList.Count < targetCount)
                {
                    int needCount = targetCount - slotList.Count;

                    for (int i = 0; i < needCount; i++)
                    {
                        GameObject slotObject = slotPooler.GetPooledObject("Slot");
                        slotObject.transform.SetParent(slotRoot);
                        slotObject.SetActive(true);

                        UIItemSlot tempSlot = slotObject.GetComponent<UIItemSlot>();
                        slotList.Add(tempSlot);
                    }
                }
                else
                {
                    int needClearCount = slotList.Count - targetCount;
                    for (int i = 0; i < needClearCount; i++)
                    {
                        UIItemSlot temp = slotList[slotList.Count - 1];
                        Destroy(temp.gameObject);

                        slotList.Remove(temp);
                    }
                }
            }

            Check(slots_player, root_player, count);
        }


        /// <summary>
        /// Computes the value as the stored total plus, for each filled bowl slot, its Tradevalue
        /// times the bowl count for its id. For example, a stored 10 plus 3 bowl items worth 5 each
        /// gives 25.
        /// </summary>
        private void RefreshInfoText()
        {
            float helpedValue = wealthValue;
            for (int i = 0; i < slot_catBow.Length; i++)
            {
                if (!slot_catBow[i].itemInfo.Equals(ItemInfo.Null))
                {
                    ItemInfo temp = slot_catBow[i].itemInfo;
                    Debug.Log(temp.itemId);
                    // The count comes from the per-id bowl map, not from the slot's own count.
                    int tempCount = giftItemCountData[temp.itemId];
                    helpedValue += ItemService.GetItemPrototypeByItemId(temp.itemId).Tradevalue * tempCount;
                }
            }

            // On the first refresh after opening, a nonzero value shows the default term.
            // Otherwise the thresholds are tested in ascending order with <=. With thresholds of
            // 10, 30 and 60, a value of 25 shows the normal term and 70 shows the very-much term.
            if (isNewHelp && helpedValue != 0)
            {
                text_feedBack.text = Language.GetTheTranslation(helpData._defaultWhenNotFirstTextTerm);
            }
            else
            {
                if (helpedValue <= helpData._lessWealthValue)
                {
                    text_feedBack.text = Language.GetTheTranslation(helpData._lessTextTerm);
                }
                else if (helpedValue <= helpData._normalWealthValue)
                {
                    text_feedBack.text = Language.GetTheTranslation(helpData._normalTextTerm);
                }
                else if (helpedValue <= helpData._muchWealthValue)
                {
                    text_feedBack.text = Language.GetTheTranslation(helpData._muchTextTerm);
                }
                else
                {
                    text_feedBack.text = Language.GetTheTranslation(helpData._verymuchTextTerm);
                }
            }

            // Later refreshes always use the thresholds.
            isNewHelp = false;
            Debug.Log(helpedValue);
        }

        /// <summary>
        /// Handles a completed drag. It returns early when nothing is being dragged or when the
        /// dragged object or the drop target has no UIItemSlot.
        /// </summary>
        private void OnDropEvent(GameObject dropTarget)
        {
            if (draggingObject.Value == null)
            {
                return;
            }

            UIItemSlot draggingSlot = draggingObject.Value.GetComponent<UIItemSlot>();
            if (draggingSlot == null)
            {
                return;
            }

            UIItemSlot dropSlot = dropTarget.GetComponent<UIItemSlot>();

            // A source in the player list gives FromPlayerToCat if the target is a bowl slot, and
            // FromPlayerToPlayer otherwise. A source in the bowl gives FromCatToPlayer or
            // FromCatToCat in the same way. Any other source falls through to FromPlayerToCat.
            DraggingState CheckDraggingState()
            {
                for (int i = 0; i < slots_player.Count; i++)
                {
                    if (slots_player[i].Equals(draggingSlot))
                    {
                        for (int n = 0; n < slot_catBow.Length; n++)
                        {
                            if (slot_catBow[n].Equals(dropSlot))
                            {
                                return DraggingState.FromPlayerToCat;
                            }
                        }
                        return DraggingState.FromPlayerToPlayer;
                    }
                }

                for (int i = 0; i < slot_catBow.Length; i++)
                {
                    if (slot_catBow[i].Equals(draggingSlot))
                    {
                        for (int n = 0; n < slots_player.Count; n++)
                        {
                            if (slots_player[n].Equals(dropSlot))
                            {
                                return DraggingState.FromCatToPlayer;
                            }
                        }
                        return DraggingState.FromCatToCat;
                    }
                }

                return DraggingState.FromPlayerToCat;
            }

            if (dropSlot == null)
            {
                return;
            }

            // FromPlayerToPlayer has no case, so such a drop only changes the selection and
            // refreshes the text.
            switch (CheckDraggingState())
            {
                case DraggingState.FromPlayerToCat:
                    PutItemFromPlayerSlotToCatBow(draggingSlot, dropSlot);
                    break;

                case DraggingState.FromCatToPlayer:
                    GetAllItemFromCatBow(draggingSlot);
                    break;

                case DraggingState.FromCatToCat:
                    PutItemFromCatBowToCatBow(draggingSlot, dropSlot);
                    break;
            }

            CurrentSelectedSlot = dropSlot;

            RefreshInfoText();
        }

        //=================================================
        public void OnSlotSelect(GameObject slotObj)
        {
            CurrentSelectedSlot = slotObj.GetComponent<UIItemSlot>();
            //非玩家背包格子
            if (CurrentSelectedSlot.transform.parent != root_player)
            {
                return;
            }

            RectTransform rect = currentSelectedSlot.transform.GetComponent<RectTransform>();
            // Only a non-negative result starts a tween. The tween moves the scrollbar over 0.2
            // seconds, and SetUpdate(true) lets it run regardless of Time.timeScale.
            float value = UIService.GetScrollBarValue_Vertical(sRect_player, rect, 1.3f);
            if (value >= 0)
            {
                tempTween_player?.Kill();
                tempTween_player = DOTween.To(() => bar_player.value, x => bar_player.value = x, value, 0.2f)
                    .SetUpdate(true).Play();
            }
        }

        /// <summary>
        /// Moves a single unit: on a bowl slot it returns one item to the player side, and on any
        /// other slot it puts one item into the bowl.
        /// </summary>
        private void OnSubmit()
        {
            if (!inited)
            {
                return;
            }

            if (CurrentSelectedSlot != null)
            {
                if (CurrentSelectedSlot.Equals(slot_catBow[0]) || CurrentSelectedSlot.Equals(slot_catBow[1]) || CurrentSelectedSlot.Equals(slot_catBow[2]))
                {
                    GetItemFromCatBowl(CurrentSelectedSlot);
                }
                else
                {
                    PutItemToCatBowl(CurrentSelectedSlot);
                }
            }

            RefreshInfoText();
        }

        /// <summary>
        /// Moves one unit into the bowl. It prefers a bowl slot that already holds the id, and
        /// otherwise uses the first empty bowl slot. For example, 3 on the player side and 1 in the
        /// bowl become 2 and 2, and the player slot is cleared once its count reaches 0.
        /// </summary>
        private void PutItemToCatBowl(UIItemSlot tempSlot)
        {
            ItemInfo temp = tempSlot.itemInfo;
            if (temp.Equals(ItemInfo.Null))
            {
                return;
            }

            int itemCount = itemCountData[temp.itemId];

            bool isAlreadyInCatBow = false;
            if (itemCount > 0)
            {
                for (int i = 0; i < slot_catBow.Length; i++)
                {
                    if (slot_catBow[i].itemInfo.itemId == temp.itemId)
                    {
                        isAlreadyInCatBow = true;
                        itemCountData[temp.itemId] -= 1;
                        giftItemCountData[temp.itemId] += 1;

                        slot_catBow[i].RefreshWithItemInfo(ItemService.CreateItemInfo(temp.itemId,
                            giftItemCountData[temp.itemId]));
                        if (itemCountData[temp.itemId] == 0)
                        {
                            tempSlot.RefreshWithItemInfo(ItemInfo.Null);
                        }
                        else
                        {
                            tempSlot.RefreshWithItemInfo(ItemService.CreateItemInfo(temp.itemId,
                                (itemCountData[temp.itemId])));
                        }

                        break;
                    }
                }

                // Reached only when no bowl slot already holds this id.
                if (!isAlreadyInCatBow)
                {
                    // Stays true only when no empty bowl slot was found, which leads to the log
                    // below.
                    bool isEmptySlot = true;
                    for (int i = 0; i < slot_catBow.Length; i++)
                    {
                        if (slot_catBow[i].itemInfo.Equals(ItemInfo.Null))
                        {
                            isEmptySlot = false;

                            itemCountData[temp.itemId] -= 1;
                            giftItemCountData[temp.itemId] += 1;

                            slot_catBow[i]
                                .RefreshWithItemInfo(ItemService.CreateItemInfo(temp.itemId,
                                    giftItemCountData[temp.itemId]));
                            if (itemCountData[temp.itemId] == 0)
                            {
                                tempSlot.RefreshWithItemInfo(ItemInfo.Null);
                            }
                            else
                            {
                                tempSlot.RefreshWithItemInfo(ItemService.CreateItemInfo(temp.itemId,
                                    (itemCountData[temp.itemId])));
                            }

                            break;
                        }
                    }

                    if (isEmptySlot)
                    {
                        Debug.Log("格子满了");
                    }
                }
            }

            RefreshConfirmButtonState();
        }

        /// <summary>
        /// Removing OnConfirm before adding it keeps at most one subscription to Submit_Sort,
        /// however often this runs.
        /// </summary>
        private void RefreshConfirmButtonState()
        {
            for (int i = 0; i < slot_catBow.Length; i++)
            {
                if (!slot_catBow[i].itemInfo.Equals(ItemInfo.Null))
                {
                    btn_confirm.interactable = true;
                    UISystem.Submit_Sort -= OnConfirm;
                    UISystem.Submit_Sort += OnConfirm;
                    return;
                }
            }

            btn_confirm.interactable = false;
            UISystem.Submit_Sort -= OnConfirm;
        }

        /// <summary>
        /// Moves a bowl stack to another bowl slot without changing either map. The target shows
        /// the per-id bowl total, and a target holding a different id leaves everything as it is.
        /// </summary>
        private void PutItemFromCatBowToCatBow(UIItemSlot tempSlot, UIItemSlot targetSlot)
        {
            if (tempSlot.IsEmpty)
            {
                return;
            }

            ItemInfo temp = tempSlot.itemInfo;
            int tempCount = giftItemCountData[temp.itemId];

            if (!targetSlot.IsEmpty)
            {
                if (targetSlot.itemInfo.itemId == tempSlot.itemInfo.itemId)
                {
                    int newCount = giftItemCountData[tempSlot.itemInfo.itemId];
                    targetSlot.RefreshWithItemInfo(ItemService.CreateItemInfo(tempSlot.itemInfo.itemId, newCount));

                    tempSlot.RefreshWithItemInfo(ItemInfo.Null);
                }
                else
                {
                    return;
                }
            }
            else
            {
                int newCount = giftItemCountData[tempSlot.itemInfo.itemId];
                targetSlot.RefreshWithItemInfo(ItemService.CreateItemInfo(tempSlot.itemInfo.itemId, newCount));

                tempSlot.RefreshWithItemInfo(ItemInfo.Null);
            }

            RefreshConfirmButtonState();
        }

        /// <summary>
        /// Moves the whole stack from a player slot into the bowl, and both maps shift by the stack
        /// count.
        /// </summary>
        private void PutItemFromPlayerSlotToCatBow(UIItemSlot tempSlot, UIItemSlot targetSlot)
        {
            if (tempSlot.IsEmpty)
            {
                return;
            }

            int tempCount = tempSlot.itemInfo.count;
            int giftcount = giftItemCountData[tempSlot.itemInfo.itemId];

            if (!targetSlot.IsEmpty)
            {
                if (targetSlot.itemInfo.itemId == tempSlot.itemInfo.itemId)
                {
                    // When the target already holds the same id, its shown count grows by the
                    // moved stack.
                    int newCount = targetSlot.itemInfo.count + tempCount;

                    itemCountData[tempSlot.itemInfo.itemId] -= tempCount;
                    giftItemCountData[tempSlot.itemInfo.itemId] += tempCount;

                    targetSlot.RefreshWithItemInfo(ItemService.CreateItemInfo(tempSlot.itemInfo.itemId, newCount));

                    tempSlot.RefreshWithItemInfo(ItemInfo.Null);
                }
                else
                {
                    return;
                }
            }
            else
            {
                UIItemSlot thisSlot = null;
                // If another bowl slot already holds the id, the stack joins that slot and the
                // empty target stays empty. For example, 4 on the player side and 1 in the bowl
                // give itemCount 0 and a bowl slot showing 5.
                if (CheckSameItemAlreadyPut(out thisSlot))
                {
                    itemCountData[tempSlot.itemInfo.itemId] -= tempCount;
                    giftItemCountData[tempSlot.itemInfo.itemId] += tempCount;
                    thisSlot.RefreshWithItemInfo(ItemService.CreateItemInfo(tempSlot.itemInfo.itemId,giftItemCountData[tempSlot.itemInfo.itemId]));

                    tempSlot.RefreshWithItemInfo(ItemInfo.Null);
                }
                else
                {
                    itemCountData[tempSlot.itemInfo.itemId] -= tempCount;
                    giftItemCountData[tempSlot.itemInfo.itemId] += tempCount;

                    targetSlot.RefreshWithItemInfo(ItemService.CreateItemInfo(tempSlot.itemInfo.itemId, tempCount));

                    tempSlot.RefreshWithItemInfo(ItemInfo.Null);
                }

                // Finds the first bowl slot whose item id matches the dragged one.
                bool CheckSameItemAlreadyPut(out UIItemSlot slot)
                {
                    for (int i = 0; i < slot_catBow.Length; i++)
                    {
                        if (slot_catBow[i].itemInfo.itemId == tempSlot.itemInfo.itemId)
                        {
                            slot = slot_catBow[i];
                            return true;
                        }
                    }

                    slot = null;
                    return false;
                }
            }

            RefreshConfirmButtonState();
        }

        /// <summary>
        /// Returns one unit from a bowl slot to the player side. It uses the player slot holding
        /// the same id, or the first empty player slot if none does. For example, 2 in the bowl and
        /// 0 on the player side become 1 and 1.
        /// </summary>
        private void GetItemFromCatBowl(UIItemSlot tempSlot)
        {
            ItemInfo temp = tempSlot.itemInfo;

            if (temp.Equals(ItemInfo.Null))
            {
                return;
            }

            bool isItemAlreadyInPlayerBag = false;
            foreach (var slot in slots_player)
            {
                ItemInfo playerItemInfo = slot.itemInfo;
                if (playerItemInfo.itemId == temp.itemId)
                {
                    itemCountData[playerItemInfo.itemId] += 1;
                    giftItemCountData[temp.itemId] -= 1;

                    slot.RefreshWithItemInfo(ItemService.CreateItemInfo(playerItemInfo.itemId,
                        itemCountData[playerItemInfo.itemId]));
                    // The bowl slot is cleared once its per-id bowl count reaches 0.
                    if (giftItemCountData[temp.itemId] == 0)
                    {
                        tempSlot.RefreshWithItemInfo(ItemInfo.Null);
                    }
                    else
                    {
                        tempSlot.RefreshWithItemInfo(ItemService.CreateItemInfo(temp.itemId,
                            giftItemCountData[temp.itemId]));
                    }

                    isItemAlreadyInPlayerBag = true;
                    break;
                }
            }

            if (!isItemAlreadyInPlayerBag)
            {
                foreach (var slot in slots_player)
                {
                    if (slot.itemInfo.Equals(ItemInfo.Null))
                    {
                        itemCountData[temp.itemId] += 1;
                        giftItemCountData[temp.itemId] -= 1;

                        slot.RefreshWithItemInfo(ItemService.CreateItemInfo(temp.itemId,
                            itemCountData[temp.itemId]));
                        tempSlot.RefreshWithItemInfo(giftItemCountData[temp.itemId] == 0 ? ItemInfo.Null : ItemService.CreateItemInfo(temp.itemId,
                            giftItemCountData[temp.itemId]));
                        break;
                    }
                }
            }

            RefreshConfirmButtonState();
        }

        /// <summary>
        /// Moves the bowl slot's whole shown count back to the player side in one step, and the
        /// bowl slot is always cleared.
        /// </summary>
        private void GetAllItemFromCatBow(UIItemSlot tempSlot)
        {
            ItemInfo temp = tempSlot.itemInfo;
            if (temp.Equals(ItemInfo.Null))
            {
                return;
            }


            bool isItemAlreadyInPlayerBag = false;
            foreach (var slot in slots_player)
            {
                ItemInfo playerItemInfo = slot.itemInfo;
                if (playerItemInfo.itemId == temp.itemId)
                {
                    int needGetALLCount = temp.count;
                    itemCountData[playerItemInfo.itemId] += needGetALLCount;
                    giftItemCountData[temp.itemId] -= needGetALLCount;

                    slot.RefreshWithItemInfo(ItemService.CreateItemInfo(playerItemInfo.itemId,
                        itemCountData[playerItemInfo.itemId]));
                    tempSlot.RefreshWithItemInfo(ItemInfo.Null);

                    isItemAlreadyInPlayerBag = true;
                    break;
                }
            }

            if (!isItemAlreadyInPlayerBag)
            {
                foreach (var slot in slots_player)
                {
                    if (slot.itemInfo.Equals(ItemInfo.Null))
                    {
                        int needGetALLCount = temp.count;

                        itemCountData[temp.itemId] += needGetALLCount;
                        giftItemCountData[temp.itemId] -= needGetALLCount;

                        slot.RefreshWithItemInfo(
                            ItemService.CreateItemInfo(temp.itemId, itemCountData[temp.itemId]));
                        tempSlot.RefreshWithItemInfo(ItemInfo.Null);
                        break;
                    }
                }
            }

            RefreshConfirmButtonState();
        }

        private void OnCancel()
        {
            if (!inited)
            {
                return;
            }

            // The dialog is hidden before Result is set to false.
            GameUI.Instance.Dialog.Hide("Dialog_Help");
            Result = false;
        }

        private void OnConfirm()
        {
            if (!inited)
            {
                return;
            }

            // OnConfirm is reached through both the button and Submit_Sort, so the interactable
            // state is checked here as well.
            if (!btn_confirm.IsInteractable)
            {
                return;
            }

            TryProvideItem();

            Result = true;
            GameUI.Instance.Dialog.Hide("Dialog_Help");
        }

        /// <summary>
        /// Required by IInputDeviceChangeListener; no per-device change is made here.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel InputDevice)
        {
            
        }

        /// <summary>
        /// For each filled bowl slot, this asks the inventory to provide the per-id bowl count. On
        /// success it records the slot's ItemInfo and adds Tradevalue times count to wealthValue.
        /// For example, 4 items worth 5 each add 20.
        /// </summary>
        private void TryProvideItem()
        {
            // Without an NPC the given items go to a local list; an empty list is created the
            // first time this NPC is given items.
            if (_npcController != null && _npcController.Actor._helpedItems == null)
            {
                _npcController.Actor._helpedItems = new List<ItemInfo>();
            }

            List<ItemInfo> temp = _npcController != null ? _npcController.Actor._helpedItems : new List<ItemInfo>();

            for (int i = 0; i < slot_catBow.Length; i++)
            {
                if (!slot_catBow[i].itemInfo.Equals(ItemInfo.Null))
                {
                    ItemInfo catItem = slot_catBow[i].itemInfo;
                    int tempCount = giftItemCountData[catItem.itemId];
                    if (InventoryService.TryProvideInventoryItem(catItem.itemId, tempCount, null, out ItemInfo fromItem))
                    {
                        temp.Add(catItem);
                        wealthValue += (int)ItemService.GetItemPrototypeByItemId(fromItem.itemId).Tradevalue * tempCount;
                    }
                }
            }

            // Missions are checked in order, and the loop stops at the first mission not yet
            // passed, whether or not the value reaches it. At most one mission is passed per
            // confirm. For example, a mission needing 50 passes when wealthValue is 60.
            if (helpData._mission.Length != 0)
            {
                for (int i = 0; i < helpData._mission.Length; i++)
                {
                    if (!StorylineService.CheckTaskPassed(helpData._mission[i].missionId))
                    {
                        if (wealthValue >= helpData._mission[i].passedValue)
                        {
                            Debug.Log("missionComplete");
                            Debug.Log(helpData._mission[i].missionId);

                            StorylineService.SetTaskState(helpData._mission[i].questGraph.questId, helpData._mission[i].missionId, QuestState.Passed);
                            if (_npcController != null)
                            {
                                _npcController.Actor._helpedWealthValue = 0;
                            }
                            break;
                        }

                        break;
                    }
                }
            }

            // Stores the updated total on the NPC, so the next opening for this NPC starts from
            // it.
            if (_npcController != null)
            {
                _npcController.Actor._helpedWealthValue = wealthValue;
            }
        }

        /// <summary>
        /// Resets the stored helped value on the NPCController of the given object; an object
        /// without that component is left unchanged.
        /// </summary>
        public static void ClearNpcHelpedWealthValue(GameObject npc)
        {
            NPCController _controller = npc.GetComponent<NPCController>();

            if (_controller != null)
            {
                _controller.Actor._helpedWealthValue = 0;
            }
        }

    /// <summary>
    /// Merges the common inventory and the storage boxes by item id, summing counts. For example, 2
    /// of an id in the inventory and 3 in a box give one ItemInfo with count 5.
    /// </summary>
    private static IEnumerable<ItemInfo> GetAllItemsInInventory()
    {
        var itemDic = new Dictionary<string, int>();

        Handle(itemDic, InventoryService.CommonInventory.GetAllItem());
        Handle(itemDic, InventoryService.GetAllStorageBoxItems());

        return itemDic.Select(pair => ItemService.CreateItemInfo(pair.Key, pair.Value))
            .ToArray();
        
        void Handle(IDictionary<string, int> dic, IEnumerable<ItemInfo> items)
        {
            foreach (var item in items)
            {
                if (dic.ContainsKey(item.itemId))
                {
                    dic[item.itemId] += item.count;
                }
                else
                {
                    dic[item.itemId] = item.count;
                }
            }

        }
    }
    
    /// <summary>
    /// Returns the existing slot at the index, or takes one from the pooler, parents it under
    /// root_player and appends it. Any index past the end gets a single new slot added at the end,
    /// whatever the index.
    /// </summary>
    UIItemSlot GetOrCreateSlot(int index)
        {
            if (index < slots_player.Count)
            {
                return slots_player[index];
            }

            var slotObject = slotPooler.GetPooledObject("Slot");
            slotObject.transform.SetParent(root_player);
            slotObject.SetActive(true);

            var tempSlot = slotObject.GetComponent<UIItemSlot>();
            slots_player.Add(tempSlot);
            
            return tempSlot;
        }
    }

    /// <summary>
    /// Dialog settings. The text fields are terms passed to Language.GetTheTranslation, the three
    /// wealth values are thresholds tested in ascending order, and _mission lists the quest steps
    /// checked on confirm.
    /// </summary>
    [Serializable]
    public class HelpData
    {
        public string _defaultWhenNotFirstTextTerm;
        public string _lessTextTerm;
        public float _lessWealthValue;
        public string _normalTextTerm;
        public float _normalWealthValue;
        public string _muchTextTerm;
        public float _muchWealthValue;
        public string _verymuchTextTerm;
        public MissionData[] _mission;
    }
}

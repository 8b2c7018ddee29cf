/*
 * Runs a feeding dialog where the player moves one unit of cat food from a list of their slots
 * into a single bowl slot, by drag and drop or by submit, and then confirms. OnReceiveData fills
 * the list from a filtered inventory view, and EnsureSlotCount sizes the pooled slot list to
 * match. PutItemToCatBowl and GetItemFromCatBowl move single units between the list and the bowl
 * by changing only slot contents. Only OnConfirm reaches the inventory, through TryProvideItem,
 * and then hides the dialog. The inited flag blocks submit, cancel and confirm until the list has
 * been built.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Undying.Inventory;
using Undying.Item;
using Undying.Reactive;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityAtomsCustom;

namespace Undying
{
    public class Dialog_FeedCat: MonoBehaviour, IInputDeviceChangeListener
    {
        [SerializeField] GameObjectPooler slotPooler;
        /// <summary>
        /// Raised with a slot's GameObject when that slot gains selection, and routed to
        /// OnSlotSelect while the dialog is enabled.
        /// </summary>
        [SerializeField] GameObjectEvent slotSelectEvent;
        [SerializeField] GameObjectEvent dropEvent;
        /// <summary>
        /// Holds the GameObject being dragged when a drop event arrives; OnDropEvent reads the
        /// dragged UIItemSlot from it.
        /// </summary>
        [SerializeField] GameObjectVariable draggingObject;
        [SerializeField] Transform root_player;
        [SerializeField] ScrollRect sRect_player;
        [SerializeField] Scrollbar bar_player;
        [SerializeField] UIItemSlot slot_catBowl;
        [SerializeField] Text text_feedBack;
        [SerializeField] Text text_noFood;
        [SerializeField] ButtonController btn_submit;
        [SerializeField] ButtonController btn_cancel;
        [SerializeField] ButtonController btn_confirm;
        private IDisposable dropEventDisposable;
        private IDisposable slotSelectEventDisposable;
        private Bag bag_player;
        /// <summary>
        /// Slots under root_player, in display order; after OnReceiveData, index i shows items[i].
        /// </summary>
        List<UIItemSlot> slots_player = new List<UIItemSlot>();
        UIItemSlot currentSelectedSlot;
        /// <summary>
        /// Setting null or the slot that is already selected does nothing. Otherwise the previous
        /// slot is unhighlighted, the new one is highlighted, and its Selectable takes EventSystem
        /// focus.
        /// </summary>
        UIItemSlot CurrentSelectedSlot
        {
            get => currentSelectedSlot;
            set
            {
                if (value != null && value != currentSelectedSlot)
                {
                    if (currentSelectedSlot != null) { currentSelectedSlot.SetSelect(false); }
                    currentSelectedSlot = value;
                    currentSelectedSlot.SetSelect(true);
                    currentSelectedSlot.GetComponent<Selectable>().Select();
                }
            }
        }
        /// <summary>
        /// Stays false until the deferred part of OnReceiveData finishes, and is reset in
        /// OnDisable, so input handlers ignore submit, cancel and confirm while the list is stale.
        /// </summary>
        bool inited;
        CatBowlBehaviour _catBowl;
        Tween tempTween_player;
        void Awake()
        {
            GetComponent<SF.BaseUI>().AddReciveDataHandler(OnReceiveData);
            btn_submit.AddListener(OnSubmit);
            btn_cancel.AddListener(OnCancel);
            btn_confirm.AddListener(OnConfirm);
        }

        void Start()
        {
            OnInitInputDeviceListen();
        }
        private void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }
        void OnEnable()
        {
            // Subscriptions are made here and disposed in OnDisable, so the dialog reacts to drops
            // and selections only while it is enabled.
            dropEventDisposable = dropEvent.AsObservable().Subscribe(OnDropEvent);
            slotSelectEventDisposable = slotSelectEvent.AsObservable().Subscribe(OnSlotSelect);
            UISystem.SubmitEvent += OnSubmit;
            UISystem.CancelEvent += OnCancel;
            UISystem.Submit_Sort += OnConfirm;
        }
        void OnDisable()
        {
            slotSelectEventDisposable?.Dispose();
            dropEventDisposable?.Dispose();

            UISystem.SubmitEvent -= OnSubmit;
            UISystem.CancelEvent -= OnCancel;
            UISystem.Submit_Sort -= OnConfirm;
            inited = false;
            CurrentSelectedSlot = null;
            EventSystem.current.SetSelectedGameObject(null);
        }
        /// <summary>
        /// Expects args[0] to be the CatBowlBehaviour that TryProvideItem later feeds. At home the
        /// list merges the player's inventory with the storage boxes; elsewhere it uses only the
        /// common inventory. Both are filtered by the ids from CatService.GetCatFoodFilter.
        /// </summary>
        async void OnReceiveData(params object[] args)
        {
            _catBowl = args[0] as CatBowlBehaviour;
            var filter = CatService.GetCatFoodFilter();
            ItemInfo[] items;
            if (LevelService.CheckInHome())
            {
                items = GetAllItemsInInventory().Where(x => filter.Contains(x.itemId)).ToArray();
            }
            else
            {
                items = InventoryService.CommonInventory.GetAllItem().Where(x => filter.Contains(x.itemId)).ToArray();
            }
            // The slot count follows the filtered item count exactly, so no empty list slots are
            // left over.
            EnsureSlotCount(items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                ItemInfo item = items[i];
                slots_player[i].RefreshWithItemInfo(item, false, false, false);
            }

            // The bowl starts empty each time the dialog opens, which also keeps confirm disabled.
            slot_catBowl.RefreshWithItemInfo(ItemInfo.Null);
            btn_confirm.interactable = false;
            // Continues after control returns to Unity, so selecting the first slot and setting
            // inited happen after this call. Until then inited is still false and input is
            // ignored.
            await Task.Yield();
            // Because the slot count equals the item count, this is true only when at least one
            // food item was found; otherwise the no-food text is shown.
            var find = slots_player.Count > 0;
            if (find)
            {
                EventSystem.current.SetSelectedGameObject(slots_player[0].gameObject);
            }
            text_noFood.gameObject.SetActive(!find);
            inited = true;
            RefreshInfoText();
        }

        /// <summary>
        /// Grows the list with pooled "Slot" objects parented under root_player, or shrinks it by
        /// destroying slots from the end. For example, 3 slots with count 5 create 2, 5 slots with
        /// count 2 destroy the last 3, and equal counts change nothing.
        /// </summary>
        void EnsureSlotCount(int count)
        {
            void Check(List<UIItemSlot> slotList, Transform slotRoot, int targetCount)
            {
                if (slotList.Count < targetCount)
                {
                    int createCount = targetCount - slotList.Count;
                    for (int i = 0; i < createCount; i++)
                    {
                        var slotGo = slotPooler.GetPooledObject("Slot");
                        slotGo.transform.SetParent(slotRoot);
                        slotGo.SetActive(true);
                        var slot = slotGo.GetComponent<UIItemSlot>();
                        slotList.Add(slot);
                    }
                }
                else
                {
                    int removeCount = slotList.Count - targetCount;
                    for (int i = 0; i < removeCount; i++)
                    {
                        var removeSlot = slotList[^1];
                        Destroy(removeSlot.gameObject);
                        slotList.Remove(removeSlot);
                    }
                }
            }
            Check(slots_player, root_player, count);
        }
        /// <summary>
        /// Confirm is enabled exactly when the bowl holds an item, and the feedback text names that
        /// item.
        /// </summary>
        void RefreshInfoText()
        {
            var item = slot_catBowl.itemInfo;
            if (item.Equals(ItemInfo.Null))
            {
                text_feedBack.text = "";
                btn_confirm.interactable = false;
                return;
            }
            text_feedBack.text = string.Format(Language.GetTheTranslation("UI/CatBowl_Food_Amount"), ItemService.GetItemName(item.itemId));
            btn_confirm.interactable = true;
        }
        /// <summary>
        /// Acts only on drops between a list slot and the bowl. Dragging a list slot onto the bowl
        /// puts one unit in. Dragging the bowl onto a slot that holds another item puts that slot's
        /// item into the bowl, which first returns the bowl's unit. Drops between two list slots
        /// move nothing but still select the target.
        /// </summary>
        void OnDropEvent(GameObject dropTarget)
        {
            if (draggingObject.Value == null) { return; }
            UIItemSlot dragItem = draggingObject.Value.GetComponent<UIItemSlot>();
            if (dragItem == null) { return; }
            UIItemSlot targetItem = dropTarget.GetComponent<UIItemSlot>();
            if (targetItem == null) { return; }
            bool shouldPut = targetItem.Equals(slot_catBowl) && !dragItem.Equals(slot_catBowl);
            bool shouldGet = !targetItem.Equals(slot_catBowl) && dragItem.Equals(slot_catBowl);
            if (shouldPut)
            {
                PutItemToCatBowl(dragItem);
            }
            else if (shouldGet)
            {
                // The unit goes back through GetItemFromCatBowl, so it lands in the first slot
                // with that id or the first empty slot, which is not necessarily the target.
                bool canPutBack = targetItem.IsEmpty || targetItem.itemInfo.itemId == dragItem.itemInfo.itemId;
                if (canPutBack)
                {
                    GetItemFromCatBowl();
                }
                else
                {
                    PutItemToCatBowl(targetItem);
                }
            }
            CurrentSelectedSlot = targetItem;
            RefreshInfoText();
        }
        public void OnSlotSelect(GameObject slotObj)
        {
            CurrentSelectedSlot = slotObj.GetComponent<UIItemSlot>();
            // The bowl is not under root_player, so selecting it never scrolls the list.
            if (CurrentSelectedSlot.transform.parent != root_player) { return; }
            var rect = currentSelectedSlot.transform.GetComponent<RectTransform>();
            // A negative value means there is no scroll target, and the scrollbar is left as it
            // is.
            float targetValue = UIService.GetScrollBarValue_Vertical(sRect_player, rect, 1.3f);
            if (targetValue >= 0)
            {
                // Kills a running scroll tween so that two tweens never drive the scrollbar at
                // once.
                if (tempTween_player != null)
                {
                    tempTween_player.Kill();
                    tempTween_player = null;
                }
                // SetUpdate(true) lets the 0.2 second scroll run independently of Time.timeScale.
                tempTween_player = DOTween.To(() => bar_player.value, x => bar_player.value = x, targetValue, 0.2f).SetUpdate(true).Play();
            }
        }
        /// <summary>
        /// Submit toggles the selected slot: on the bowl it returns the unit, and on a list slot it
        /// moves one unit into the bowl.
        /// </summary>
        private void OnSubmit()
        {
            if (!inited) { return; }
            if (CurrentSelectedSlot != null)
            {
                if (CurrentSelectedSlot.Equals(slot_catBowl))
                {
                    GetItemFromCatBowl();
                }
                else
                {
                    PutItemToCatBowl(CurrentSelectedSlot);
                }
            }
            RefreshInfoText();
        }
        /// <summary>
        /// The bowl holds at most one unit, so any unit already in it is returned first. For
        /// example, a slot of 3 drops to 2 and the bowl gets a new 1-count ItemInfo of the same id,
        /// while a slot of 1 is cleared to ItemInfo.Null. A slot whose count is 0 or less leaves
        /// the bowl empty.
        /// </summary>
        void PutItemToCatBowl(UIItemSlot tempSlot)
        {
            var bowlItemInfo = slot_catBowl.itemInfo;
            if (!bowlItemInfo.Equals(ItemInfo.Null))
            {
                GetItemFromCatBowl();
            }
            var item = tempSlot.itemInfo;
            if (item.Equals(ItemInfo.Null)) { return; }
            if (item.count > 0)
            {
                item.count--;
                slot_catBowl.RefreshWithItemInfo(ItemService.CreateItemInfo(item.itemId, 1));
                if (item.count == 0)
                {
                    tempSlot.RefreshWithItemInfo(ItemInfo.Null);
                }
                else
                {
                    tempSlot.RefreshWithItemInfo(item);
                }
            }
        }
        /// <summary>
        /// Returns the bowl's unit to the first list slot with the same id and adds one to its
        /// count. If no slot matches, it fills the first empty slot. The bowl is cleared at the end
        /// in either case.
        /// </summary>
        void GetItemFromCatBowl()
        {
            var bowlItemInfo = slot_catBowl.itemInfo;
            if (bowlItemInfo.Equals(ItemInfo.Null)) { return; }
            bool get = false;
            foreach (var slot in slots_player)
            {
                var info = slot.itemInfo;
                if (info.itemId == bowlItemInfo.itemId)
                {
                    info.count++;
                    slot.RefreshWithItemInfo(info);
                    get = true;
                    break;
                }
            }
            if (!get)
            {
                foreach (var slot in slots_player)
                {
                    if (slot.itemInfo.Equals(ItemInfo.Null))
                    {
                        slot.RefreshWithItemInfo(bowlItemInfo);
                        break;
                    }
                }
            }
            slot_catBowl.RefreshWithItemInfo(ItemInfo.Null);
        }
        void OnCancel()
        {
            if (!inited) { return; }
            GameUI.Instance.Dialog.Hide(nameof(Dialog_FeedCat));
        }
        /// <summary>
        /// Ignored while confirm is not interactable, which is whenever the bowl is empty.
        /// </summary>
        void OnConfirm()
        {
            if (!inited) { return; }
            if (!btn_confirm.IsInteractable) { return; }
            TryProvideItem();
            GameUI.Instance.Dialog.Hide(nameof(Dialog_FeedCat));
            //无论是否真的喂了猫，只要是自动关闭UI，就会调用此处
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.YarnEvent, "FeedCat");
        }
        public void OnSwitchInputDevice(InputDeviceModel InputDevice) { }

        /// <summary>
        /// Asks InventoryService for one unit of the bowl's item from the current level's
        /// container. The result is handed to the cat bowl with SetCatFood only when that request
        /// succeeds.
        /// </summary>
        private void TryProvideItem()
        {
            var bowlItemInfo = slot_catBowl.itemInfo;
            if (!bowlItemInfo.Equals(ItemInfo.Null))
            {
                var sourceContainerIds = new string[] { LevelService.GetCurrentLevelId() };

                if (InventoryService.TryProvideInventoryItem(bowlItemInfo.itemId, 1, sourceContainerIds, out var result))
                {
                    _catBowl.SetCatFood(result);
                }
            }
        }

        /// <summary>
        /// Sums counts per item id across the player's inventory and the storage boxes. For
        /// example, 2 of an id carried and 3 of it in a box give one ItemInfo with count 5.
        /// </summary>
        IEnumerable<ItemInfo> GetAllItemsInInventory()
        {
            Dictionary<string, int> itemDic = new Dictionary<string, int>();
            var playerItems = InventoryService.CommonInventory.GetAllItem();
            Handle(itemDic, playerItems);
            var boxItems = InventoryService.GetAllStorageBoxItems();
            Handle(itemDic, boxItems);
            return itemDic.Select(pair => ItemService.CreateItemInfo(pair.Key, pair.Value)).ToArray();

            static void Handle(IDictionary<string, int> dic, IEnumerable<ItemInfo> items)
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
        /// Returns the slot at index, or appends one pooled slot under root_player when the index
        /// is past the end.
        /// </summary>
        UIItemSlot GetOrCreateSlot(int index)
        {
            if (index < slots_player.Count)
            {
                return slots_player[index];
            }

            var slotGo = slotPooler.GetPooledObject("Slot");
            slotGo.transform.SetParent(root_player);
            slotGo.SetActive(true);
            var slot = slotGo.GetComponent<UIItemSlot>();
            slots_player.Add(slot);
            return slot;
        }
    }
}

/*
 * Drives the storage dialog that shows the shared player inventory beside an opened storage
 * container and moves items between the two. OnReceiveData is the entry point: it stores the
 * container, rebuilds both slot grids, subscribes to the slot click, select, drag and drop events,
 * and selects the first player slot. After that, LateUpdate rebuilds either grid whenever its
 * container reports itself dirty. Items move through the option menu (one item or a whole stack,
 * via GiveSomeItemOfCurrentSelectSlot), by drag and drop, or by a pick mode that lifts a stack and
 * drops it into another slot. The single InventoryState field decides which input is honoured, and
 * on home boxes a tab filter hides slots whose items lack the chosen tag.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using SF;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Reactive;
using Undying.Service;
using Undying.UI;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Undying
{
    /// <summary>
    /// Implements IInputDeviceChangeListener so that OnSwitchInputDevice can swap the button
    /// prompts. It is called once from Start with the current device, then on every device change
    /// until OnDestroy unregisters it.
    /// </summary>
    public class Dialog_Storage : MonoBehaviour, IInputDeviceChangeListener
    {
        #region iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能

        public enum DragMode
        {
            Drag,
            Pick
        }

        #endregion iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能_iOS_实验性功能

        #region 引用

        /// <summary>
        /// Shared variable that holds the slot object currently being dragged or picked. A non-null
        /// value is what Picked reports, and OnDropEvent and ExitPickMode both reset it to null.
        /// </summary>
        [Header("数据")]
        [SerializeField] private GameObjectVariable draggingObject;

        /// <summary>
        /// Supplies the attribute list for an item id. RefreshInfo shows that list under the item
        /// description.
        /// </summary>
        [SerializeField] private Undying.Item.ItemAttributeHandleCenter attributeHandleCenter;

        /// <summary>
        /// Slot-level events raised by the UIItemSlot objects. OnReceiveData subscribes to each of
        /// them, and UnRegistryInput disposes those subscriptions.
        /// </summary>
        [Header("事件")]
        [SerializeField] private GameObjectEvent leftClickEvent;

        [SerializeField] private GameObjectEvent rightClickEvent;
        [SerializeField] private GameObjectEvent slotSelectEvent;

        [SerializeField] private GameObjectEvent dragEventV2;
        /// <summary>
        /// Raised with the slot that received a drop. OnDropEvent pairs it with draggingObject to
        /// decide whether to merge, swap or move the items.
        /// </summary>
        [SerializeField] private GameObjectEvent dropEvent;

        [Header("Item Info 引用")]
        [SerializeField] private Text titleText;

        /// <summary>
        /// GetOrCreateSlot instantiates this prefab whenever a slot root has too few children for
        /// the index being filled.
        /// </summary>
        [SerializeField] private GameObject slotPrefab;
        [SerializeField] private Text itemName;
        [SerializeField] private Text description;

        [SerializeField] private Text enduranceText;

        [Header("Player Bag 引用")]
        [SerializeField] private Transform mainPlayerBagSlotRoot;

        [SerializeField] private Image mainPlayerHead;
        [SerializeField] private Image partnerHead;
        [SerializeField] private Text mainPlayerBagText;
        [SerializeField] private Text partnerBagText;
        [SerializeField] private Text mainPlayerCountText;
        /// <summary>
        /// Head sprites chosen by member type: Anling gets anlingHead, and any other member type
        /// gets codyHead.
        /// </summary>
        [SerializeField] private Sprite anlingHead;
        [SerializeField] private Sprite codyHead;
        [SerializeField] private Scrollbar bar_player;
        [SerializeField] private ScrollRect sRect_player;

        [Header("Storage Bag 引用")]
        [SerializeField] private Transform storageBoxBagSlotRoot;

        /// <summary>
        /// Shows a used/total count for the container; RefreshStorageItemCounter decides which
        /// total applies.
        /// </summary>
        [SerializeField] private Text storageItemCounter;
        [SerializeField] private Text brokenTip;
        /// <summary>
        /// LateUpdate hides this arrow only once the storage scrollbar value drops below 0.001, and
        /// shows it for any larger value.
        /// </summary>
        [SerializeField] private GameObject downArrow;
        [SerializeField] private ScrollRect sRect_storage;

        [Header("其他引用")]
        [SerializeField] private UIPickedItem uiPickedItem;

        /// <summary>
        /// Context menu for a slot. Its OnPopUp and OnClosed callbacks, hooked in Awake, move state
        /// into and out of InventoryState.OptionMenu.
        /// </summary>
        [SerializeField] private OptionMenu optionMenu;
        [SerializeField] private ItemAttributeList itemAttributeList;

        /// <summary>
        /// Marks drawn on storage slots that hold an ExtType.Storage item: the cold icon for a
        /// powered cold slot and the hot icon for an unpowered one.
        /// </summary>
        [SerializeField] private Sprite coldSlotMarkIcon;
        [SerializeField] private Sprite hotSlotMarkIcon;

        [SerializeField] private Scrollbar bar_StorageBox;

        /// <summary>
        /// Button prompt sprites, swapped by OnSwitchInputDevice for the active input device.
        /// </summary>
        [SerializeField] private Image img_combo;
        [SerializeField] private Image img_comboSubmit;

        #endregion

        #region 配置

        /// <summary>
        /// Offset added to the selected slot's world position to place the picked preview. With the
        /// default (-10, 10, 0), a slot at (100, 200, 0) puts the preview at (90, 210, 0).
        /// </summary>
        [Header("配置")]
        [SerializeField] private Vector3 pickedItemOffset = new Vector3(-10, 10, 0);

        #endregion

        #region 成员

        /// <summary>
        /// True while any slot object is stored in draggingObject. OnCancel reads it so the dialog
        /// is not closed mid-drag.
        /// </summary>
        private bool Picked => draggingObject.Value != null;

        /// <summary>
        /// The setter ignores null and ignores the slot that is already selected. Otherwise it
        /// unmarks the old slot, marks and focuses the new one, refreshes the info panel and
        /// scrolls that slot's list, in that order.
        /// </summary>
        private UIItemSlot CurrentSelectedSlot
        {
            get => currentSelectedSlot;
            set
            {
                // Because null is ignored here, assigning a null target in SelectTargetHelper
                // keeps the previous selection.
                if (value != null && value != currentSelectedSlot)
                {
                    if (currentSelectedSlot)
                    {
                        currentSelectedSlot.SetSelect(false);
                    }

                    currentSelectedSlot = value;
                    currentSelectedSlot.SetSelect(true);
                    currentSelectedSlot.GetComponent<Selectable>().Select();
                    RefreshInfo(currentSelectedSlot);
                    // Runs last because it picks which scrollbar to move from the container of the
                    // slot that was just stored.
                    SetStorageSelectionCenter();
                }
            }
        }

        /// <summary>
        /// UI slot lists that follow the order of the container slots. GetOrCreateSlot appends to
        /// them as prefabs are instantiated; entries are never removed, and surplus ones are only
        /// deactivated.
        /// </summary>
        private List<UIItemSlot> mainPlayerBagSlots = new List<UIItemSlot>();

        private List<UIItemSlot> partnerBagSlots = new List<UIItemSlot>();

        private List<UIItemSlot> storageBoxSlots = new List<UIItemSlot>();

        /// <summary>
        /// Stack taken out of its slot during pick mode. It exists only in this field until
        /// DropPickedItem writes it back into some slot.
        /// </summary>
        [Header("Pick")] private Undying.Item.ItemInfo pickedItem;
        /// <summary>
        /// Slot the picked stack came from. OnCancel and OnDropEvent drop the stack back here when
        /// a pick is abandoned.
        /// </summary>
        private ItemSlotReference bePickedSlotRef;

        private IPlayer mainPlayer;

        private IPlayer partner;

        /// <summary>
        /// Container passed in through OnReceiveData. Every storage-side refresh, counter and tint
        /// reads from it.
        /// </summary>
        private IStorageBox storageBox;

        /// <summary>
        /// Current interaction mode: Normal, Pick, OptionMenu or PlatformUpgradePanel. Submit,
        /// upgrade, sorting and the option menu each check it before acting.
        /// </summary>
        private InventoryState state;

        private UIItemSlot currentSelectedSlot;

        /// <summary>
        /// Subscriptions to the five slot events, created in OnReceiveData and disposed in
        /// UnRegistryInput.
        /// </summary>
        private IDisposable slotSelectDisposable;
        private IDisposable dragDisposable;
        private IDisposable dropDisposable;
        private IDisposable leftClickDisposable;
        private IDisposable rightClickDisposable;

        /// <summary>
        /// Cached in Awake. SetInteractable toggles it while the upgrade panel is open.
        /// </summary>
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Shared player inventory, assigned in OnReceiveData. While it is still null, LateUpdate
        /// skips all refreshing.
        /// </summary>
        private CommonInventory _playerInventory;

        #endregion

        #region 冷柜力量显示

        [Header("Cold Storage")]
        [SerializeField] private GameObject root_coldStoragePwrHint;

        [SerializeField] private Image img_coldStoragePwrHint;
        /// <summary>
        /// Index 0 is shown when the fridge has power and index 1 when it does not, so the array
        /// needs at least two entries.
        /// </summary>
        [SerializeField] private Sprite[] sprite_coldStoragePwrHint;

        [SerializeField] private Text text_coldStoragePwrHint;

        /// <summary>
        /// Slot background tints: _coldColor for a cold slot with power, _hotColor for a cold slot
        /// without power. Every other slot is white.
        /// </summary>
        [SerializeField] private Color _coldColor;
        [SerializeField] private Color _hotColor;

        [SerializeField]private GameObject textObject_ColdStorage;
        [SerializeField] private Text text_coldStorage;
        /// <summary>
        /// Text colours for the cold or hot line in the info panel, matching the same cold and hot
        /// cases as the slot tints.
        /// </summary>
        [SerializeField] private Color col_coldStorage;
        [SerializeField] private Color col_hotStorage;

        #endregion

        #region 过滤器

        /// <summary>
        /// Filter tab row, shown only for HomeStorageBox containers. btn_l1 and btn_r1 page through
        /// the tabs.
        /// </summary>
        [SerializeField] private GameObject root_searcherRoot;
        [SerializeField] private UI_TagOption[] _searcherOpotions;
        [SerializeField] private ButtonController btn_l1;
        [SerializeField] private ButtonController btn_r1;
        /// <summary>
        /// Index of the selected filter tab. StorageSlotActivator also casts it to StorageItemType,
        /// so the tab order must match the enum order, with 0 meaning all.
        /// </summary>
        private int _currentFilterIndex;

        /// <summary>
        /// Filter categories matched by name. StorageSlotActivator tests whether an item's Booktag
        /// contains ToString() of the value, for example "food" for the food tab.
        /// </summary>
        private enum StorageItemType
        {
            all,
            weapon,
            tool,
            food,
            medicine,
            res,
            misc
        }

        #endregion

        #region 容器清理的时候做一个临时记录

        /// <summary>
        /// Item references received into the storage box since the last storage grid rebuild.
        /// StorageSlotActivator keeps their slots visible whatever filter is active, and RefreshBag
        /// then empties the set.
        /// </summary>
        private HashSet<ItemReference> tempOperates = new HashSet<ItemReference>();

        #endregion
        
        #region 事件

        /// <summary>
        /// Registers the data handler through which the dialog is opened and hooks the option menu
        /// callbacks. These stay attached for the object's whole lifetime, unlike the input
        /// handlers bound in OnEnable.
        /// </summary>
        private void Awake()
        {
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
            
            optionMenu.OnPopUp += OnOptionMenuPopUp;
            optionMenu.OnClosed += OnOptionMenuClosed;
            
            canvasGroup = GetComponent<CanvasGroup>();


            #region 带过滤的寻找

            for (int i = 0; i < _searcherOpotions.Length; i++)
            {
                var option = _searcherOpotions[i];
                // Copies i on each pass so every lambda captures its own tab index rather than the
                // loop variable's final value.
                var id = i;
                option.SetClickAction(() => { SetCurrentSearcherIcon(id); FindTargetTypeItem(id); });
            }

            #endregion

        }

        /// <summary>
        /// Input handlers are added only when PlayerInput exists. UnRegistryInput removes the same
        /// set under the same check.
        /// </summary>
        private void OnEnable()
        {
            if (InputService.PlayerInput != null)
            {
                UISystem.UpgradeEvent += OnUpgradeBtn;
                UISystem.CancelEvent += OnCancel;
                UISystem.SubmitEvent += OnSubmit;
                UISystem.Submit_Sort += OnSortStorage;
                InputService.PlayerInput.BagUI.DropSlot.performed += OnDropSlot;
                UISystem.PageLeft2Event += OnPageLeft;
                UISystem.PageRight2Event += OnPageRight;
            }
            // Recorded so that OnOpenOptionMenu can ignore submits during the first five frames
            // after enabling.
            enableFrameCount = Time.frameCount;
        }

        /// <summary>
        /// Removes the input handlers and disposes the slot-event subscriptions made in
        /// OnReceiveData, so no slot or button handler fires while the dialog is hidden. Both Close
        /// and OnDisable call it.
        /// </summary>
        private void UnRegistryInput()
        {
            if (InputService.PlayerInput != null)
            {
                UISystem.UpgradeEvent -= OnUpgradeBtn;
                UISystem.CancelEvent -= OnCancel;
                UISystem.SubmitEvent -= OnSubmit;
                UISystem.Submit_Sort -= OnSortStorage;
                InputService.PlayerInput.BagUI.DropSlot.performed -= OnDropSlot;
                UISystem.PageLeft2Event -= OnPageLeft;
                UISystem.PageRight2Event -= OnPageRight;
            }

            rightClickDisposable?.Dispose();
            leftClickDisposable?.Dispose();
            slotSelectDisposable?.Dispose();
            dragDisposable?.Dispose();
            dropDisposable?.Dispose();
        }

        private void OnDisable()
        {
            UnRegistryInput();
            PublicButtonController.Instance().ClearPublicButtons();
        }

        /// <summary>
        /// Polls the dirty flags once per frame rather than reacting to each change. Each refresh
        /// clears its flag, so any number of changes within one frame cause a single rebuild.
        /// </summary>
        private void LateUpdate()
        {
            if (_playerInventory == null)
            {
                return;
            }
            if (_playerInventory.IsDirty)
            {
                // RefreshPlayerBag clears the inventory's dirty flag itself, whereas the storage
                // box flag is cleared just below.
                RefreshPlayerBag();
            }

            #region 刷新Storage

            if (storageBox != null && storageBox.IsDirty)
            {
                RefreshStorageBoxBag();
                storageBox.ClearDirtyFlag();
            }

            #endregion 刷新Storage

            // A scrollbar value of 0.0005 counts as top and hides the arrow, while 0.01 shows it.
            var isTop = bar_StorageBox.value < 0.001f;
            downArrow.SetActive(!isTop);
        }

        /// <summary>
        /// Expects args[0] to be the IStorageBox. Anything else leaves storageBox null, and the
        /// method returns after enabling the canvas, registering the public buttons and resetting
        /// state, without building the grids or subscribing.
        /// </summary>
        private void OnReceiveData(object[] args)
        {
            SetInteractable(true);
            
            PublicButtonController.Instance().AddCancelListener(OnCancel);
            PublicButtonController.Instance().AddUpgradeListener(OnUpgradeBtn);
            PublicButtonController.Instance().AddSortListener(OnSortStorage);
            PublicButtonController.Instance().AddSubmit1Listener(OnSubmit);

            // 获取数据
            storageBox = args[0] as IStorageBox;
            state = InventoryState.Normal;

            if (storageBox == null) return;

            #region 过滤器状态

            // Only home storage boxes get the filter row. Every opening resets the filter to tab
            // 0, which is the all filter.
            root_searcherRoot.gameObject.SetActive(storageBox.StorageType == StorageType.HomeStorageBox);
            SetCurrentSearcherIcon(0);

            #endregion

            // 其他数据
            mainPlayer = CharacterService.GetMainPlayer();
            // Must be set before the refreshes below, because GetAnotherBag, GetSelectedBag and
            // RefreshPlayerBag all read it.
            _playerInventory = InventoryService.CommonInventory;

            // 刷新界面
            RefreshPlayerBag();
            RefreshStorageBoxBag();
            // Runs after the rebuild. It activates and tints every UI slot below the container's
            // slot count and hides any slots beyond it, left over from a larger container.
            InitStorageSlotsStatus();

            // 刷新订阅
            leftClickDisposable = leftClickEvent.AsObservable().Subscribe(OnSlotLeftClickEvent);
            // Each subscription is disposed in UnRegistryInput when the dialog closes or is
            // disabled.
            rightClickDisposable =  rightClickEvent.AsObservable().Subscribe(OnSlotRightClickEvent);
            slotSelectDisposable = slotSelectEvent.AsObservable().Subscribe(OnSlotSelectEvent);
            dragDisposable = dragEventV2.AsObservable().Subscribe(OnDragEvent);
            dropDisposable =  dropEvent.AsObservable().Subscribe(OnDropEvent);

            #region 基本状态

            string titleTerm = null;

            // Sets the title and the power hint for each container type. Only ExtraFood shows the
            // power hint and plays the open sound, and a type not listed here leaves the title
            // null.
            switch (storageBox.StorageType)
            {
                case StorageType.HomeStorageBox:
                    titleTerm = Language.GetTheTranslation("Interact_Storagebox_HouseL1");
                    root_coldStoragePwrHint.gameObject.SetActive(false);
                    break;

                case StorageType.ExtraFood:
                    titleTerm = Language.GetTheTranslation("Interact_Storagebox_Refrigerator");
                    root_coldStoragePwrHint.gameObject.SetActive(true);
                    SoundService.PlaySFX2D("event:/SFXV2/Environment/Home/FridgeOpen");
                    
                    // Power comes from Cooling on StorageBoxBehaviour, so any other IStorageBox
                    // implementation is shown as having no power.
                    var hasElePwr = false;
                    if (storageBox is StorageBoxBehaviour storageBoxBehaviour)
                    {
                        hasElePwr = storageBoxBehaviour.Cooling;
                    }
                    text_coldStoragePwrHint.text = hasElePwr
                        ? Language.GetTheTranslation("Electric/HasPower")
                        : Language.GetTheTranslation("Electric/NoPower");
                    img_coldStoragePwrHint.sprite = hasElePwr ? sprite_coldStoragePwrHint[0] : sprite_coldStoragePwrHint[1];
                    break;

                case StorageType.RailCart:
                    titleTerm = Language.GetTheTranslation("UI/Inventory/Storage_RailCart");

                    root_coldStoragePwrHint.gameObject.SetActive(false);
                    break;

                case StorageType.CarStorage:
                    titleTerm = Language.GetTheTranslation("UI/InteractName/PlayerCar_Storage");
                    root_coldStoragePwrHint.gameObject.SetActive(false);
                    break;
            }
            titleText.text = titleTerm;
            // The member type's enum name is used as the translation key, so each MemberType needs
            // a matching entry.
            mainPlayerBagText.text = LanguageService.GetTranslation($"{mainPlayer.GetMemberType()}");
            mainPlayerHead.sprite = mainPlayer.GetMemberType() == MemberType.Anling ? anlingHead : codyHead;

            if (partner != null)
            {
                partnerBagText.text = LanguageService.GetTranslation($"{partner.GetMemberType()}");
                partnerHead.sprite = partner.GetMemberType() == MemberType.Anling ? anlingHead : codyHead;
            }

            #endregion
            
            // 按钮
            if (storageBox is IUpgradable upgradable && upgradable.GetCurrentLevel() < upgradable.GetMaxLevel() )
            {
                // The upgrade button appears only for IUpgradable containers below their maximum
                // level. OnUpgradeBtn checks the same button state before opening the panel.
                PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.upgrade);
            }
            else
            {
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.upgrade);
            }

            // Selection always starts on the first player slot, so the player inventory must yield
            // at least one slot here.
            EventSystem.current.SetSelectedGameObject(mainPlayerBagSlots[0].gameObject);
            CurrentSelectedSlot = mainPlayerBagSlots[0];
            
            // 滑条
            bar_StorageBox.value = 1;

            // Kills a player-list scroll tween left over from the previous opening, so it cannot
            // overwrite the scrollbar value reset just below.
            if (tempTween_player != null)
            {
                tempTween_player.Kill();
                tempTween_player = null;
            }
            bar_player.value = 1;
        }

        /// <summary>
        /// Rebuilds the player grid from every slot reference of the shared inventory, then clears
        /// the dirty flag so LateUpdate does not rebuild it again.
        /// </summary>
        private void RefreshPlayerBag()
        {
            // 角色背包
            IEnumerable<ItemSlotReference> mainPlayerBagSlotReferences =
                _playerInventory.GetAllSlotReference();
            RefreshBag(mainPlayerBagSlotReferences, mainPlayerBagSlots, mainPlayerBagSlotRoot, false);

            _playerInventory.ClearDirtyFlag();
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

        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// Ignored while the public upgrade button is hidden, which happens for containers that are
        /// not upgradable or already at max level, and also while a stack is picked.
        /// </summary>
        public void OnUpgradeBtn()
        {
            if (!PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.upgrade))
            {
                return;
            }

            if (state == InventoryState.Pick)
            {
                return;
            }

            UpgradePanelOpen();
        }

        /// <summary>
        /// Cancel backs out one level. In Normal it closes the dialog unless something is still
        /// dragged, in Pick it returns the stack to its source slot, and in OptionMenu it closes
        /// the menu. PlatformUpgradePanel is not handled here.
        /// </summary>
        public void OnCancel()
        {
            switch (state)
            {
                case InventoryState.Normal:
                    if (!Picked)
                    {
                        Close();
                    }

                    break;

                case InventoryState.Pick:
                    // Drops the picked stack back into the slot it came from before the pick state
                    // is cleared.
                    DropPickedItem(bePickedSlotRef);
                    ExitPickMode();
                    break;

                case InventoryState.OptionMenu:
                    optionMenu.Close();
                    break;
            }
        }

        /// <summary>
        /// Async void: the wait below runs across frames while other handlers keep running. The
        /// state check happens only before that wait.
        /// </summary>
        private async void OnSubmit()
        {
            if (state != InventoryState.Normal) return;

            #region 一键拿取

            // With the combo input held, the whole selected stack is transferred at once, skipping
            // both the delay and the menu.
            if (UISystem.ComboInput_01)
            {
                GiveAllItem();
                return;
            }

            #endregion

            // ignore Input when pressed too fast
            var timer = 0f;
            // Accumulates unscaled time, so the wait still ends while the game is paused. At 60
            // frames per second it lasts about 12 frames.
            while (timer < 0.2f)
            {
                timer += Time.unscaledDeltaTime;
                await Task.Yield();
            }

            // A locked slot shows the reason as a HUD tip instead of opening the menu.
            if (CheckIsSubmitLockedSlot(out var showInfo))
            {
                // 显示原因
                UIService.ShowHudTip(showInfo);
            }
            else
            {
                // Passes a default context because OnOpenOptionMenu never reads it.
                OnOpenOptionMenu(default);
            }
        }

        /// <summary>
        /// Returns false for available slots. An unavailable slot in a StorageBoxBehaviour returns
        /// true with the required storage level. Any unavailable slot outside the storage box
        /// returns true with the skill hint, and an unavailable slot in another storage box type
        /// returns false.
        /// </summary>
        private bool CheckIsSubmitLockedSlot(out string showInfo)
        {
            showInfo = string.Empty;

            // 当前SLOT状态可用
            if (currentSelectedSlot.SlotReference.GetItemSlot().IsAvailable()) return false;

            if (GetSelectedBag().Equals(storageBox))
            {
                if (storageBox is StorageBoxBehaviour homeStorageBoxBehaviour)
                {
                    var requireLevel = homeStorageBoxBehaviour.GetSlotRequiredStorageLevel(CurrentSelectedSlot.SlotReference.SlotIndex);
                    // The level is placed into the translated format string, so a slot that needs
                    // level 3 gets 3 in place of {0}.
                    showInfo = string.Format(Language.GetTheTranslation("UI_StorageBox_LevelRequire"), requireLevel);
                    return true;
                }
            }
            else
            {
                showInfo = LanguageService.GetTranslation("craft_tip_need_Skill");
                return true;
            }

            return false;
        }

        /// <summary>
        /// One running scroll tween per list. A new scroll kills the old tween so two tweens never
        /// fight over the same scrollbar.
        /// </summary>
        private Tween tempTween_player;
        private Tween tempTween_storage;

        /// <summary>
        /// 滚动条自动移动
        /// </summary>
        private void SetStorageSelectionCenter()
        {
            // Chooses the list from the selected slot's container, then asks UIService for the
            // scrollbar value that brings the slot into view with a 1.3 factor, and tweens to it
            // over 0.2 s. A negative result leaves the scrollbar as it is.
            if (!GetSelectedBag().Equals(storageBox))
            {
                RectTransform rectTransform = currentSelectedSlot.transform.GetComponent<RectTransform>();

                var value = UIService.GetScrollBarValue_Vertical(sRect_player, rectTransform, 1.3f);
                if (value >= 0)
                {
                    if (tempTween_player != null)
                    {
                        tempTween_player.Kill();
                        tempTween_player = null;
                    }

                    // SetUpdate(true) makes the DOTween tween independent of Time.timeScale, so
                    // scrolling still animates while the game is paused.
                    tempTween_player = DOTween.To(() => bar_player.value, x => bar_player.value = x, value, 0.2f).SetUpdate(true).Play();
                }
            }
            else
            {
                RectTransform rectTransform2 = currentSelectedSlot.transform.GetComponent<RectTransform>();

                var value2 = UIService.GetScrollBarValue_Vertical(sRect_storage, rectTransform2, 1.3f);
                if (value2 >= 0)
                {
                    if (tempTween_storage != null)
                    {
                        tempTween_storage.Kill();
                        tempTween_storage = null;
                    }

                    tempTween_storage = DOTween.To(() => bar_StorageBox.value, x => bar_StorageBox.value = x, value2, 0.2f).SetUpdate(true).Play();
                }
            }
        }

        /// <summary>
        /// Selecting any slot closes an open menu. In pick mode the floating preview follows the
        /// new selection.
        /// </summary>
        private void OnSlotSelectEvent(GameObject slotObj)
        {
            optionMenu.Close();

            // set current select
            UIItemSlot curSelectedSlot = slotObj.GetComponent<UIItemSlot>();
            CurrentSelectedSlot = curSelectedSlot;

            if (state == InventoryState.Pick)
            {
                UpdatePickedItemPosition(CurrentSelectedSlot);
            }
        }

        /// <summary>
        /// A click on a different slot selects it and closes the menu. With the combo input held,
        /// the click transfers the whole stack.
        /// </summary>
        private void OnSlotLeftClickEvent(GameObject slotObj)
        {
            if (CurrentSelectedSlot.gameObject != slotObj)
            {
                optionMenu.Close();
                CurrentSelectedSlot = slotObj.GetComponent<UIItemSlot>();
            }
            
            // 一键拿取
            if (UISystem.ComboInput_01)
            {
                GiveAllItem();
                return;
            }
        }

        /// <summary>
        /// Opens the menu directly through TryOpenOptionMenu, so the five-frame guard in
        /// OnOpenOptionMenu does not apply to right clicks.
        /// </summary>
        private void OnSlotRightClickEvent(GameObject slotObj)
        {
            if (CurrentSelectedSlot.gameObject != slotObj)
            {
                optionMenu.Close();
                CurrentSelectedSlot = slotObj.GetComponent<UIItemSlot>();
            }

            TryOpenOptionMenu(slotObj);
        }

        private void OnDragEvent(GameObject dragTarget)
        {
        }

        private void OnDropEvent(GameObject dropTarget)
        {
            #region 检查是否有拖拽对象

            // A drop with nothing being dragged is ignored.
            if (draggingObject.Value == null)
            {
                return;
            }

            #endregion

            #region 获取拖拽对象，目标对象引用以及容器引用

            UIItemSlot targetSlot = dropTarget.GetComponent<UIItemSlot>();
            UIItemSlot draggingSlot = draggingObject.Value.GetComponent<UIItemSlot>();

            var fromStorageBox = draggingSlot.SlotReference.slotContainer.Equals(storageBox);
            var sameContainer = draggingSlot.SlotReference.slotContainer.Equals(targetSlot.SlotReference.slotContainer);

            #endregion

            // Moving between containers unequips the items on both sides first, so no character
            // keeps an item that has changed container.
            if (!sameContainer)
            {
                if (CheckSlotEquipped(targetSlot, out _))
                {
                    UnEquipItem(targetSlot);
                }

                if (CheckSlotEquipped(draggingSlot, out _))
                {
                    UnEquipItem(draggingSlot);
                }
            }

            // If a pick was in progress, the picked stack goes back to its source before the
            // dragged slots are handled.
            if (state == InventoryState.Pick)
            {
                DropPickedItem(bePickedSlotRef);
                ExitPickMode();
            }

            if (targetSlot != null)
            {
                IItemSlot dropInSlot = targetSlot.SlotReference.GetItemSlot();

                // 目标为空或者拖拽对象和目标对象相同则重置拖拽对象
                if (targetSlot == draggingSlot || !dropInSlot.IsAvailable())
                {
                    // Dropping onto itself or onto an unavailable slot only clears the drag, then
                    // falls through to the reset below.
                    draggingObject.Value = null;
                }
                else
                {
                    // 获取拖拽引用和目标引用
                    IItemSlot draggingInSlot = draggingSlot.SlotReference.GetItemSlot();

                    // CLR: 堆叠合并
                    if (!targetSlot.IsEmpty && draggingInSlot.GetItemId() == dropInSlot.GetItemId())
                    {
                        // Items with a stack size of 1 and the same id are swapped rather than
                        // merged. This path returns at once, so Bag_Change is not raised and
                        // state, selection and pick mode are left unchanged.
                        if (ItemService.GetItemPrototypeByItemId(draggingInSlot.GetItemId()).GetStackCount() == 1)
                        {
                            var itemInfo = draggingInSlot.GetItem();
                            draggingSlot.SlotReference.SetItem(targetSlot.SlotReference.GetItemSlot().GetItem());
                            targetSlot.SlotReference.SetItem(itemInfo);
                            return;
                        }
                        else
                        {
                            // Stackable items with the same id are combined by InventoryService
                            // from the dragged slot into the target slot.
                            InventoryService.TwoSlotMerge(draggingSlot.SlotReference, targetSlot.SlotReference);
                        }
                    }
                    // CLR: 移动物品 / 交换物品
                    else
                    {
                        // An empty dragged slot returns without moving anything or resetting the
                        // drag state.
                        if (draggingInSlot.IsEmpty())
                        {
                            return;
                        }
                        else
                        {
                            // Reads the dragged item first, because the next line overwrites that
                            // slot with the target's contents; together the two lines swap the
                            // slots, or move the item when the target is empty.
                            var itemInfo = draggingInSlot.GetItem();

                            draggingSlot.SlotReference.SetItem(targetSlot.SlotReference.GetItemSlot().GetItem());
                            targetSlot.SlotReference.SetItem(itemInfo);
                        }
                    }
                }

                // Raised only after an actual merge, move or swap. Dropping on the same slot or on
                // a locked slot also reaches here, since only the inner branch was skipped.
                EventService.Trigger(EventService.Bag_Change);
            }

            // Every path that reaches this point returns to Normal, clears the drag, selects the
            // drop target and resets all pick fields.
            state = InventoryState.Normal;
            draggingObject.Value = null;
            CurrentSelectedSlot = targetSlot;
            ExitPickMode();
        }

        /// <summary>
        /// Only the sign of the wheel's y value matters: any upward scroll adds 0.1 and any
        /// downward scroll subtracts 0.1, whatever the magnitude.
        /// </summary>
        private void OnScrowWheel(InputAction.CallbackContext context)
        {
            var value = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
            if (value.y > 0)
            {
                bar_StorageBox.value += 0.1f;
            }
            else if (value.y < 0)
            {
                bar_StorageBox.value -= 0.1f;
            }
        }

        /// <summary>
        /// In pick mode nothing is sorted, and the storage grid is only redrawn without hiding any
        /// slots. Otherwise the box is sorted and redrawn with the filter applied, the info and
        /// focus are restored, and the player inventory is sorted last.
        /// </summary>
        private void OnSortStorage()
        {
            if (state == InventoryState.Pick)
            {
                RefreshStorageBoxBag(false);
                return;
            }
            storageBox.SortStorage();
            RefreshStorageBoxBag(true);
            RefreshInfo(CurrentSelectedSlot);
            EventSystem.current.SetSelectedGameObject(CurrentSelectedSlot.gameObject);
            
            InventoryService.CommonInventory.SortStorage();
        }

        private void OnSearchTargetType()
        {
            FindTargetTypeItem(_currentFilterIndex);
        }

        /// <summary>
        /// Ignored while the option menu is open. OnSwitchInputDevice hides btn_l1 for mouse and
        /// keyboard, so paging left needs another input device.
        /// </summary>
        private void OnPageLeft()
        {
            if(optionMenu.gameObject.activeSelf) return;
            // 上一个
            if (btn_l1.isActiveAndEnabled)
            {
                ChangeSearcherIndex(-1);
            }
        }

        private void OnPageRight()
        {
            if(optionMenu.gameObject.activeSelf) return;
            // 下一个
            if (btn_r1.isActiveAndEnabled)
            {
                ChangeSearcherIndex(1);
            }
        }

        /// <summary>
        /// Turns interaction for the whole dialog canvas on or off; the upgrade panel flow disables
        /// it and its close callback enables it again.
        /// </summary>
        private void SetInteractable(bool enable)
        {
            canvasGroup.interactable = enable;
        }

        #endregion

        #region 方法

        /// <summary>
        /// Moves count items from the selected slot to the other container. It returns false only
        /// for an empty slot; every other path returns true whether or not anything moved, and
        /// itemRef is left as ItemReference.Null.
        /// </summary>
        private bool GiveSomeItemOfCurrentSelectSlot(int count, out ItemReference itemRef)
        {
            itemRef = ItemReference.Null;
            if (CurrentSelectedSlot.IsEmpty)
            {
                return false;
            }

            #region 卸下装备，如果装备的话 

            // An equipped item is unequipped before it leaves its container.
            if (CheckSlotEquipped(CurrentSelectedSlot, out _))
            {
                UnEquipItem(CurrentSelectedSlot);
            }

            #endregion

            #region 源容器和目标容器

            ISlotContainer thisBag = GetSelectedBag();
            ISlotContainer anotherBag = GetAnotherBag(thisBag);

            #endregion

            var itemInfo = CurrentSelectedSlot.SlotReference.GetItemSlot().GetItem();

            // The opposite container is used only if it can take the whole count. Moving 5 items
            // when it can take 3 falls through to the else branch, and nothing is moved there.
            if (anotherBag.GetCanReceiveCount(itemInfo.itemId) >= count)
            {
                // 物品能否从容器A移动到容器B
                if (thisBag.TryProvideItemAtSlot(CurrentSelectedSlot.SlotReference,
                        count, out var provideItemInfo)
                    && anotherBag.TryReceiveItem(provideItemInfo, out var receiveItemRefs))
                {
                    if (anotherBag.Equals(storageBox))
                    {
                        // Only references received by the storage box are recorded, so those slots
                        // stay visible under the current filter until the next rebuild.
                        foreach (var receivedRef in receiveItemRefs)
                        {
                            if(!tempOperates.Contains(receivedRef))
                                tempOperates.Add(receivedRef);
                        }
                    }
                }
            }
            else
            {
                // When the storage box is the source, the move is retried directly against
                // _playerInventory. If that also lacks room, the no-space tip is shown.
                if (thisBag.Equals(storageBox))
                {
                    var list = _playerInventory;
                    // 允许转移进角色背包
                    if (list != null && list.GetCanReceiveCount(itemInfo.itemId) >= count)
                    {
                        if (thisBag.TryProvideItemAtSlot(CurrentSelectedSlot.SlotReference, count,
                                out var provideItemInfo))
                        {
                            list.TryReceiveItem(provideItemInfo, out var receiveItemRefs2);
                        }
                        return true;
                    }
                    else
                    {
                        UIService.ShowHudTip(Language.GetTheTranslation("UI/Storagebox/NoSpaceTip"));
                        return true;
                    }
                }
                else
                {
                    UIService.ShowHudTip(Language.GetTheTranslation("UI/Storagebox/NoSpaceTip"));
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// GetCharacterEquippedWithThisItem returns (MemberType)(-1) when nobody wears the item.
        /// Any other value is the wearer, returned through memberType, and the method then returns
        /// true.
        /// </summary>
        private bool CheckSlotEquipped(UIItemSlot uiItemSlot, out MemberType memberType)
        {
            var equippedTheItemRef =
                InventoryService.GetCharacterEquippedWithThisItem(uiItemSlot.SlotReference.GetItemReference());
            memberType = equippedTheItemRef;
            return !(equippedTheItemRef == ((MemberType)(-1)));
        }
        private bool CheckSlotEquipped(ItemSlotReference slotRef, out MemberType memberType)
        {
            var equippedTheItemRef =
                InventoryService.GetCharacterEquippedWithThisItem(slotRef.GetItemReference());
            memberType = equippedTheItemRef;
            return !(equippedTheItemRef == ((MemberType)(-1)));
        }

        /// <summary>
        /// The player inventory maps to the storage box, and any other container maps to the player
        /// inventory.
        /// </summary>
        private ISlotContainer GetAnotherBag(ISlotContainer bag)
        {
            if (bag.Equals(_playerInventory))
            {
                return storageBox;
            }
            else
            {
                return _playerInventory;
            }
        }

        /// <summary>
        /// 刷新SlotInfo.
        /// </summary>
        private void RefreshInfo(UIItemSlot slot)
        {
            // Endurance is read before the empty check. isBroken means the endurance is exactly 0.
            var itemId = slot.SlotReference.ItemId;
            var endurance = slot.SlotReference.GetItemSlot().GetEndurance();
            bool isBroken = endurance == 0;

            // The cold-storage line is hidden first and shown again only at the end, when the slot
            // qualifies.
            textObject_ColdStorage.SetActive(false);
            if (slot.IsEmpty)
            {
                itemName.text = string.Empty;
                description.text = string.Empty;
                enduranceText.text = string.Empty;
                brokenTip.gameObject.SetActive(false);
                itemAttributeList.ShowAttributes(null);
                return;
            }

            itemName.text = ItemService.GetItemName(itemId);
            description.text = ItemService.GetItemDescription(itemId);

            var itemInfo = ItemService.GetItemPrototypeByItemId(itemId);
            

            if (itemInfo.CheckWithEndurance())
            {
                if (itemInfo.BASETYPE == BaseType.Food)
                {
                    // Food shows freshness as a percentage and other items show plain endurance.
                    // Endurance 72.4 formats as 72 with "f0", followed by % for food.
                    enduranceText.text = Language.GetTheTranslation("UI/Inventory/Fresh") + ": " + endurance.ToString("f0") + "%";
                }
                else
                {
                    enduranceText.text = Language.GetTheTranslation("UI/Inventory/Endurance") + ": " + endurance.ToString("f0");
                }

                brokenTip.gameObject.SetActive(isBroken);
                // These two item ids show the no-power tip when broken, while every other item
                // shows the zero-endurance tip.
                if (itemId == "item_flashlight" || itemId == "item_Intercom")
                {
                    brokenTip.GetComponentInChildren<Text>().text = Language.GetTheTranslation("NoPowerTip");
                }
                else
                {
                    brokenTip.GetComponentInChildren<Text>().text = Language.GetTheTranslation("tip_endurance_0");
                }

                // A broken item shows the tip in place of its endurance line.
                enduranceText.gameObject.SetActive(!isBroken);
            }
            else
            {
                enduranceText.gameObject.SetActive(false);
                brokenTip.gameObject.SetActive(false);
            }

            var attributes = attributeHandleCenter.GetAttributes(itemInfo.GetItemId());
            itemAttributeList.ShowAttributes(attributes);

            // 如果是冷柜，则解析信息
            if (storageBoxSlots.Contains(slot))
            {
                // Only storage slots of a StorageBoxBehaviour get the cold or hot line. A powered
                // cold slot reads as cold and an unpowered cold slot as hot, and the line appears
                // only for a non-empty slot whose item has ExtType.Storage.
                if (storageBox is StorageBoxBehaviour stb)
                {
                    HomeStorageBoxSlot stbSlot = stb.GetSlotStrongType(slot.SlotReference.SlotIndex);
                    bool hasElePwr = false;
                    if (storageBox is StorageBoxBehaviour storageBoxBehaviour)
                    {
                        hasElePwr = storageBoxBehaviour.Cooling;
                    }
                    bool cold = stbSlot.isColdSlot && hasElePwr;
                    bool hot = stbSlot.isColdSlot && hasElePwr == false;

                    bool canShow = (cold || hot) && !stbSlot.IsEmpty() &&
                                   stbSlot.GetItem().GetPrototype().CheckExtType(ExtType.Storage);

                    text_coldStorage.text = cold
                        ? Language.GetTheTranslation("UI/Storagebox/ColdTip")
                        : hot
                            ? Language.GetTheTranslation("UI/Storagebox/HotTip")
                            : null;
                    // Ordinary slots get white text and no message, although the line stays hidden
                    // for them anyway.
                    text_coldStorage.color = cold ? col_coldStorage : hot ? col_hotStorage : Color.white;

                    if (canShow)
                    {
                        textObject_ColdStorage.SetActive(true);
                    }
                }
            }
        }

        // 获取当前选中对象的常规存储容器
        private ISlotContainer GetSelectedBag()
        {
            // A slot whose container is the player inventory maps to it, and any other slot is
            // treated as being in the storage box.
            if (CurrentSelectedSlot.SlotReference.slotContainer == (ISlotContainer)_playerInventory)
            {
                return _playerInventory;
            }

            return storageBox;
        }

        /// <summary>
        /// Instantiates prefabs until the root has more than index children, so asking for index 5
        /// under a root with 3 children creates children 3, 4 and 5. Each new slot is appended to
        /// slots as well, which keeps the list and the root's children in the same order.
        /// </summary>
        private UIItemSlot GetOrCreateSlot(int index, List<UIItemSlot> slots, Transform slotRoot, out bool newCreate)
        {
            newCreate = false;
            while (slotRoot.childCount <= index)
            {
                var go = Instantiate(slotPrefab);
                go.name = $"Slot_{index}";
                go.transform.SetParent(slotRoot);
                go.transform.localScale = Vector3.one;
                newCreate = true;
                slots.Add(go.GetComponent<UIItemSlot>());
            }

            return slotRoot.GetChild(index).GetComponent<UIItemSlot>();
        }

        /// <summary>
        /// 储存箱已使用槽位计数
        /// </summary>
        private void RefreshStorageItemCounter()
        {
            // The length of GetAllItem counts as the used slots. Car storage divides by all of its
            // slots, home boxes by their unlocked slots only, and other types leave the text
            // unchanged; 7 items in a home box with 20 unlocked slots shows 7/20.
            var itemCount = storageBox.GetAllItem().Length;

            #region 车子储存箱显示

            if (storageBox is CarStorageBehaviour carStorageBehaviour)
            {
                var totalCount = carStorageBehaviour.GetSlotCount();
                storageItemCounter.text = $"{itemCount}/{totalCount}";
                return;
            }

            #endregion

            #region 家园储存箱根据解锁的格子显示

            if (storageBox is StorageBoxBehaviour storageBoxBehaviour)
            {
                var unlockedCount = storageBoxBehaviour.GetUnlockedSlotCount();
                storageItemCounter.text = $"{itemCount}/{unlockedCount}";
            }

            #endregion
        }

        /// <summary>
        /// 玩家背包已使用槽位计数
        /// </summary>
        private void RefreshMainPlayerItemCounter()
        {
            // Counts the non-empty slots against all slots, so 12 filled slots out of 30 shows
            // 12/30.
            var (itemCount, totalCount) = GetBagItemCount(_playerInventory);
            mainPlayerCountText.text = $"{itemCount}/{totalCount}";
        }

        /// <summary>
        /// 合伙人包已使用槽位计数
        /// </summary>
        private void RefreshPartnerItemCounter()
        {
        }

        /// <summary>
        /// A slot can be picked or transferred only when it is available and not empty.
        /// </summary>
        private bool CheckCurrentSlotCanBePicked()
        {
            IItemSlot curSelectedItemSlot = CurrentSelectedSlot.SlotReference.GetItemSlot();

            if (!curSelectedItemSlot.IsAvailable())
            {
                return false;
            }

            if (curSelectedItemSlot.IsEmpty())
            {
                return false;
            }

            // equip check
            CheckSlotEquipped(CurrentSelectedSlot, out _);

            return true;
        }

        /// <summary>
        /// Removes the input handlers before hiding, plays the fridge close sound for ExtraFood,
        /// then asks DialogueService to recheck bubble talk.
        /// </summary>
        private void Close()
        {
            UnRegistryInput();
            GameUI.Instance.Dialog.Hide("Dialog_Storage");

            // 冰箱一系列
            if (storageBox.StorageType == StorageType.ExtraFood)
            {
                SoundService.PlaySFX2D("event:/SFXV2/Environment/Home/FridgeClosed");
            }

            // 强行触发
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.ReCheck);
        }

        // ReSharper disable Unity.PerformanceAnalysis
        private void OnPickSlot(InputAction.CallbackContext context)
        {
            // Closes the menu and, for an available non-empty slot, marks it as dragged, lifts its
            // whole stack and moves the preview next to it.
            optionMenu.Close();
            if (CheckCurrentSlotCanBePicked())
            {
                draggingObject.Value = CurrentSelectedSlot.gameObject;
                PickSlotItem(CurrentSelectedSlot.SlotReference);
                UpdatePickedItemPosition(CurrentSelectedSlot);
            }
        }

        /// <summary>
        /// Asks for the slot's full Count, so the whole stack leaves the container and lives only
        /// in pickedItem until it is dropped.
        /// </summary>
        private void PickSlotItem(ItemSlotReference slotRef)
        {
            if (slotRef.GetItemSlot().IsEmpty())
            {
                return;
            }

            EnterPickMode();

            if (slotRef.slotContainer.TryProvideItemAtSlot(slotRef, slotRef.Count, out ItemInfo itemInfo))
            {
                pickedItem = itemInfo;
                bePickedSlotRef = slotRef;
                uiPickedItem.Refresh(pickedItem);
                uiPickedItem.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Drops only in pick mode onto an available slot, and leaves pick mode only if the drop
        /// succeeded. Any other press plays the highlight sound.
        /// </summary>
        private void OnDropSlot(InputAction.CallbackContext context)
        {
            if (state == InventoryState.Pick && PickedItemCanDropInCurrentSlot())
            {
                if (DropPickedItem(CurrentSelectedSlot.SlotReference))
                {
                    ExitPickMode();
                }
            }
            else
            {
                SoundsManager.PlayMenuHighLightSound();
            }
        }

        /// <summary>
        /// Fails without changing anything if either reference is Null or either slot is
        /// unavailable. For a matching id the stack is merged into the target; otherwise the
        /// target's contents move to the source slot and the picked stack to the target.
        /// </summary>
        private bool DropPickedItem(ItemSlotReference targetSlotRef)
        {
            var srcSlot = bePickedSlotRef.GetItemSlot();
            var targetSlot = targetSlotRef.GetItemSlot();

            if (bePickedSlotRef.Equals(ItemSlotReference.Null) ||
                targetSlotRef.Equals(ItemSlotReference.Null) ||
                !srcSlot.IsAvailable() ||
                !targetSlot.IsAvailable())
            {
                return false;
            }

            // 判定是否触及装备栏
            if (!bePickedSlotRef.slotContainer.Equals(targetSlotRef.slotContainer))
            {
                // Same rule as drag and drop: crossing containers unequips the items on both
                // sides.
                if (CheckSlotEquipped(bePickedSlotRef, out _))
                {
                    UnEquipItem(bePickedSlotRef);
                }

                if (CheckSlotEquipped(targetSlotRef, out _))
                {
                    UnEquipItem(targetSlotRef);
                }
            }

            // 合并物品
            if (!targetSlot.IsEmpty() && pickedItem.itemId == targetSlot.GetItemId())
            {
                // The stack is first written back to its source, because TwoSlotMerge works on two
                // slot references rather than on the detached pickedItem. bePickedSlotRef is then
                // cleared by the caller's ExitPickMode.
                bePickedSlotRef.SetItem(pickedItem);
                pickedItem = ItemInfo.Null;

                InventoryService.TwoSlotMerge(bePickedSlotRef, targetSlotRef);
                return true;
            }

            // 交换物品
            bePickedSlotRef.SetItem(targetSlot.GetItem());
            targetSlotRef.SetItem(pickedItem);
            pickedItem = ItemInfo.Null;
            bePickedSlotRef = ItemSlotReference.Null;
            return true;
        }

        private bool PickedItemCanDropInCurrentSlot()
        {
            ItemSlotReference targetSlotRef = CurrentSelectedSlot.SlotReference;

            // 目标槽必须是Availabled状态
            if (!targetSlotRef.GetItemSlot().IsAvailable())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 根据选中槽更新拖拽中的物品对象位置.
        /// </summary>
        /// <param name="targetSlot"></param>
        private void UpdatePickedItemPosition(UIItemSlot targetSlot)
        {
            // Places the preview using world positions, so pickedItemOffset is in world units.
            uiPickedItem.transform.position = targetSlot.transform.position + pickedItemOffset;
        }

        /// <summary>
        /// Closes the option menu so its close callback cannot set state back to Normal after Pick
        /// has been set.
        /// </summary>
        private void EnterPickMode()
        {
            optionMenu.Close();
            state = InventoryState.Pick;
        }

        /// <summary>
        /// Resets every piece of pick state together, so Picked, pickedItem, bePickedSlotRef and
        /// the preview all agree after a drop or a cancel.
        /// </summary>
        private void ExitPickMode()
        {
            draggingObject.Value = null;
            pickedItem = ItemInfo.Null;
            bePickedSlotRef = ItemSlotReference.Null;
            uiPickedItem.gameObject.SetActive(false);

            state = InventoryState.Normal;
        }

        /// <summary>
        /// Transfers the whole stack of the selected slot, then refreshes the info, because the
        /// slot may now be empty or only partly emptied.
        /// </summary>
        private void GiveAllItem()
        {
            if (CurrentSelectedSlot.IsEmpty)return;

            var remindingCount = CurrentSelectedSlot.SlotReference.Count;

            GiveSomeItemOfCurrentSelectSlot(
                remindingCount, out var _);
            RefreshInfo(CurrentSelectedSlot);
            optionMenu.Close();
        }

        /// <summary>
        /// Finds the wearer through the equipment lookup and asks that player to unequip the item.
        /// A member type with no player does nothing here.
        /// </summary>
        private void UnEquipItem(UIItemSlot slot)
        {
            var itemRef = slot.SlotReference.GetItemReference();
            var memberType = InventoryService.GetCharacterEquippedWithThisItem(itemRef);
            IPlayer player = CharacterService.GetByMemberType(memberType);
            player?.UnEquip(itemRef);
        }

        private void UnEquipItem(ItemSlotReference slotRef)
        {
            var itemRef = slotRef.GetItemReference();
            var memberType = InventoryService.GetCharacterEquippedWithThisItem(itemRef);
            IPlayer player = CharacterService.GetByMemberType(memberType);
            player.UnEquip(itemRef);
        }

        /// <summary>
        /// With doClose true, the active filter hides non-matching slots; with false, slots are
        /// only ever shown. After the rebuild it recomputes the counter and the cold or hot look of
        /// every slot below GetSlotCount.
        /// </summary>
        private void RefreshStorageBoxBag(bool doClose = false)
        {
            IEnumerable<ItemSlotReference> storageBoxSlotReferences = storageBox.GetAllSlotReference();
            RefreshBag(storageBoxSlotReferences, storageBoxSlots, storageBoxBagSlotRoot,true, doClose);
            RefreshStorageItemCounter();

            #region 家园冷柜

            int slotCount = storageBox.GetSlotCount();
            for (int i = 0; i < storageBoxSlots.Count; i++)
            {
                var slot = GetOrCreateSlot(i, storageBoxSlots, storageBoxBagSlotRoot, out var _);
                if (i < slotCount)
                {
                    var slotInfo = storageBox.GetSlot(i);
                    bool cold = false;
                    bool hot = false;
                    var hasElePwr = false;
                    if (storageBox is StorageBoxBehaviour s)
                    {
                        hasElePwr = s.Cooling;
                    }
                    if (slotInfo is HomeStorageBoxSlot stbSlot)
                    {
                        cold = stbSlot.isColdSlot && hasElePwr;
                        hot = stbSlot.isColdSlot && hasElePwr == false;
                    }

                    // Tint: white for ordinary slots, _coldColor for a powered cold slot and
                    // _hotColor for an unpowered cold slot.
                    slot.SetBackgroundColor(cold ? _coldColor : hot ? _hotColor : Color.white);

                    bool canShow = (cold || hot) && !slotInfo.IsEmpty() &&
                                   slotInfo.GetItem().GetPrototype().CheckExtType(ExtType.Storage);
                    // A mark icon is set only for a cold or hot slot holding an ExtType.Storage
                    // item; every other slot gets null, which clears any earlier mark.
                    Sprite markIcon = !canShow ? null : cold ? coldSlotMarkIcon : hotSlotMarkIcon;
                    slot.SetMarkIcon(markIcon);
                }
            }

            #endregion
        }

        /// <summary>
        /// A null enumeration hides every UI slot. Otherwise it ensures one UI slot per container
        /// slot, sets its visibility, draws the item and the equip mark, and hides UI slots left
        /// over from a larger earlier container.
        /// </summary>
        private void RefreshBag(IEnumerable<ItemSlotReference> bagSlots, List<UIItemSlot> slots, Transform slotRoot, bool isStorageBox ,bool doClose = false)
        {
            if (bagSlots == null)
            {
                for (var i = 0; i < slots.Count; i++)
                {
                    slots[i].gameObject.SetActive(false);
                }

                return;
            }

            // Converts the enumeration once, so the container's references are not enumerated
            // again for the length and each index.
            ItemSlotReference[] slotReferences =
                bagSlots as ItemSlotReference[] ?? bagSlots.ToArray();
            var slotCount = slotReferences.Length;
            var oldSlotCount = slots.Count;
            for (var i = 0; i < slotCount; i++)
            {
                var slot = GetOrCreateSlot(i, slots, slotRoot, out var _);

                // 玩家背包
                if (!isStorageBox)
                {
                    // Player slots are always shown, and only the storage grid passes through the
                    // filter.
                    slot.gameObject.SetActive(true);
                }
                // 储存箱背包
                else
                {
                    // 类型过滤
                    StorageSlotActivator(slot, slotReferences[i], doClose);
                }

                MemberType memberType =
                    InventoryService.GetCharacterEquippedWithThisItem(slotReferences[i].GetItemReference());
                // The second argument flags the slot as equipped whenever someone wears its item,
                // and SetEquipMark shows who.
                slot.Refresh(slotReferences[i], memberType != (MemberType)(-1), false);
                slot.SetEquipMark(memberType);
            }

            // 玩家储存箱的临时性操作记录清理
            if (isStorageBox)
            {
                // Cleared only after the loop, so every slot in this pass has already been checked
                // against the records.
                tempOperates.Clear();
            }
            
            // Clear old items
            if (oldSlotCount > slotCount)
            {
                // After a 30-slot container, rebuilding for a 20-slot one hides entries 20 to 29.
                for (int i = slotCount; i < oldSlotCount; ++i)
                {
                    slots[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Returns the count of non-empty slots together with the total slot count.
        /// </summary>
        private (int itemCount, int totalCount) GetBagItemCount(ISlotContainer container)
        {
            var totalCount = container.GetSlotCount();
            var itemCount = 0;
            for (var i = 0; i < totalCount; i++)
            {
                if (!container.GetSlot(i).IsEmpty())
                {
                    itemCount += 1;
                }
            }

            return (itemCount, totalCount);
        }

        /// <summary>
        /// 目标物品是否可被物品栏内转移.
        /// </summary>
        /// <returns></returns>
        private bool CheckCurrentSelectSlotTransferable()
        {
            if (!CheckCurrentSlotCanBePicked())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same cold and hot tinting as RefreshStorageBoxBag. It also activates every
        /// UI slot below the container's slot count and hides the rest.
        /// </summary>
        private void InitStorageSlotsStatus()
        {
            int slotCount = storageBox.GetSlotCount();
            for (int i = 0; i < storageBoxSlots.Count; i++)
            {
                var slot = GetOrCreateSlot(i, storageBoxSlots, storageBoxBagSlotRoot, out _);
                if (i < slotCount)
                {
                    var slotInfo = storageBox.GetSlot(i);
                    bool hasElePwr = false;
                    if (storageBox is StorageBoxBehaviour s)
                    {
                        hasElePwr = s.Cooling;
                    }
                    bool cold = false;
                    bool hot = false;
                    if (slotInfo is HomeStorageBoxSlot stbSlot)
                    {
                        cold = stbSlot.isColdSlot && hasElePwr;
                        hot = stbSlot.isColdSlot && hasElePwr == false;
                    }

                    slot.SetBackgroundColor(cold ? _coldColor : hot ? _hotColor : Color.white);

                    bool canShow = (cold || hot) && !slotInfo.IsEmpty() &&
                                   slotInfo.GetItem().GetPrototype().CheckExtType(ExtType.Storage);
                    Sprite markIcon = !canShow ? null : cold ? coldSlotMarkIcon : hotSlotMarkIcon;
                    slot.SetMarkIcon(markIcon);
                    slot.gameObject.SetActive(true);
                }
                else
                {
                    slot.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Submit route into the menu. If the dialog was enabled at frame 100, a submit on frame
        /// 104 is dropped and one on frame 105 passes; the state must also be Normal.
        /// </summary>
        private void OnOpenOptionMenu(InputAction.CallbackContext context)
        {
            // 启用后延迟5帧开启，防止直接选中弹出操作菜单等问题
            if (Time.frameCount - enableFrameCount < 5)
            {
                return;
            }

            if (state != InventoryState.Normal)
            {
                return;
            }

            TryOpenOptionMenu(CurrentSelectedSlot.gameObject);
        }
        
        /// <summary>
        /// An empty slot only gets focus back. Otherwise the scroll is adjusted, the method awaits
        /// Task.Delay(1), builds the options and pops the menu up at the slot's bottom anchor.
        /// </summary>
        private async void TryOpenOptionMenu(GameObject slotObj)
        {
            if (state != InventoryState.Normal)
            {
                return;
            }

            UIItemSlot uiItemSlot = slotObj.GetComponent<UIItemSlot>();
            if (uiItemSlot.IsEmpty)
            {
                EventSystem.current.SetSelectedGameObject(CurrentSelectedSlot.gameObject);
                return;
            }
            Debug.Log("Click!!!!");
            AutoSetTransform_Player();
            await Task.Delay(1);
            SetOptionMenuOptions(uiItemSlot);
            // A slot that cannot be transferred gets no options, so the menu stays closed.
            if (optionMenu.OptionCount != 0)
            {
                optionMenu.PopUp(slotObj.GetComponent<UIItemSlot>().GetBottomAnchor().position);
            }
        }

        /// <summary>
        /// Player slots get the store keys and storage slots get the takeout keys. The second
        /// option's key is the first key with All appended.
        /// </summary>
        private void SetOptionMenuOptions(UIItemSlot uiItemSlot)
        {
            optionMenu.ClearOptions();

            int count = uiItemSlot.SlotReference.Count;

            string pickKeyName_0 = mainPlayerBagSlots.Contains(uiItemSlot) || partnerBagSlots.Contains(uiItemSlot) ? "UI/Storagebox/Store" : "UI/Storagebox/Takeout";
            string optTxt_0 = Language.GetTheTranslation(pickKeyName_0);
            string optTxt_1 = Language.GetTheTranslation(pickKeyName_0 + "All");

            // 拿取
            if (CheckCurrentSelectSlotTransferable())
            {
                // Moves one item. While items remain, it rebuilds the options and returns false;
                // once the slot is empty it returns true. A stack of 3 therefore rebuilds after
                // the first two uses and returns true on the third.
                optionMenu.AddOption(optTxt_0 ?? string.Empty, () =>
                {
                    GiveSomeItemOfCurrentSelectSlot(1,
                        out var _);
                    RefreshInfo(CurrentSelectedSlot);
                    if (!uiItemSlot.IsEmpty)
                    {
                        SetOptionMenuOptions(uiItemSlot);
                        optionMenu.RefreshOptionItems();
                        return false;
                    }

                    return true;
                });

                // Offered only for stacks other than one. It moves the count captured when the
                // menu was built, not the count at the moment it is clicked.
                if (count != 1)
                {
                    optionMenu.AddOption(optTxt_1 ?? string.Empty, () =>
                    {
                        GiveSomeItemOfCurrentSelectSlot(count, out var _);
                        RefreshInfo(CurrentSelectedSlot);
                        return CurrentSelectedSlot.IsEmpty;
                    });
                }
            }
        }

        public void OnMenuOptionButton(int index)
        {
            // Any menu button closes the menu, whatever its index.
            optionMenu.Close();
        }

        /// <summary>
        /// While the menu is up, submit, upgrade and sort all see OptionMenu and do nothing.
        /// </summary>
        private void OnOptionMenuPopUp()
        {
            state = InventoryState.OptionMenu;
        }

        /// <summary>
        /// Focus returns to the selected slot. State reverts to Normal unless a pick or the upgrade
        /// panel is active.
        /// </summary>
        private void OnOptionMenuClosed()
        {
            if (currentSelectedSlot)
            {
                currentSelectedSlot.GetComponent<Selectable>().Select();
            }

            if (state == InventoryState.Pick)
            {
                return;
            }
            if (state != InventoryState.PlatformUpgradePanel)
            {
                state = InventoryState.Normal;
            }
        }
        

        /// <summary>
        /// Disables the canvas, clears focus and stores the current state. The panel's close
        /// callback uses it to restore that state, register the public buttons again and reselect
        /// the slot, while onClose closes this whole dialog.
        /// </summary>
        private void UpgradePanelOpen()
        {
            SetInteractable(false);
            EventSystem.current.SetSelectedGameObject(null);
            cacheState = state;
            state = InventoryState.PlatformUpgradePanel;

            Action onClose = Close;
            Action onCloseUI = () =>
            {
                SetInteractable(true);
                PublicButtonController.Instance().AddCancelListener(OnCancel);
                PublicButtonController.Instance().AddUpgradeListener(OnUpgradeBtn);
                PublicButtonController.Instance().AddSortListener(OnSortStorage);
                PublicButtonController.Instance().AddSubmit1Listener(OnSubmit);
                state = cacheState;
                EventSystem.current.SetSelectedGameObject(currentSelectedSlot.gameObject);
            };
            Action onFinishUpgrade = null;
            List<ConsumeItemData> consumeItems = new List<ConsumeItemData>();

            if (storageBox is IUpgradable upgradable)
            {
                foreach (var itemMaterial in upgradable.GetUpgradeMaterials())
                {
                    // Each material pairs its item id with the amount held in the current level's
                    // inventory and the amount required.
                    consumeItems.Add(new ConsumeItemData(itemMaterial.itemId,
                        InventoryService.GetInventoryItemCount(itemMaterial.itemId, new[] { LevelService.GetCurrentLevelId() }),
                        itemMaterial.count));
                }

                var info = upgradable.GetUpgradeInfoText();
                // craftPlatformId is the box's title term for a StorageBoxBehaviour and the
                // upgrade title otherwise. The time cost is fixed at 10 and the power cost at 0.
                var cupInfo = new UpgradeInfoPack()
                {
                    _upgradeType =  CommonUpgradableType.Storage,
                    craftPlatformId = storageBox is StorageBoxBehaviour _sb ? _sb.GetTitleTerm() : info.Item1,
                    _disable = false,
                    _title = info.Item1,
                    _subTitle = Language.GetTheTranslation(info.Item2),
                    _list = consumeItems.ToArray(),
                    _costTime = 10,
                    _costPwr = 0,
                };

                GameUI.Instance.Dialog.Show("Dialog_UpgradePanel").SendData(PlatformUpgradeType.InGame, storageBox, "UI/Upgrade/StorageboxOption", onClose,
                    onCloseUI, onFinishUpgrade, cupInfo);
            }
        }
        
        /// <summary>
        /// Wraps around at both ends, so with 7 tabs, index 6 plus 1 becomes 0 and 0 minus 1
        /// becomes 6.
        /// </summary>
        private void ChangeSearcherIndex(int delta)
        {
            var target_0 = _currentFilterIndex + delta;
            if (target_0 >= _searcherOpotions.Length)
            {
                target_0 = 0;
            }
            else if(target_0 < 0)
            {
                target_0 = _searcherOpotions.Length - 1;
            }

            SetCurrentSearcherIcon(target_0);
            FindTargetTypeItem(target_0);
        }

        /// <summary>
        /// 设置过滤选项的视觉效果
        /// </summary>
        /// <param name="targetIndex"></param>
        private void SetCurrentSearcherIcon(int targetIndex)
        {
            // Stores the index before the visuals change, because StorageSlotActivator reads the
            // filter from this field.
            _currentFilterIndex = targetIndex;
            for (int i = 0; i < _searcherOpotions.Length; i++)
            {
                _searcherOpotions[i].SetSelect(i == targetIndex);
            }
        }

        /// <summary>
        /// targetIndex is not read here; the filter comes from _currentFilterIndex.
        /// SetCurrentSearcherIcon must therefore run first, as it does in both callers.
        /// </summary>
        private void FindTargetTypeItem(int targetIndex)
        {
            RefreshStorageBoxBag(true);

            SelectTargetHelper();
        }

        private void ShowTargetTypeItem(StorageItemType targetType)
        {
        }
        
        // 隐藏/展示储存格
        private void StorageSlotActivator(UIItemSlot slot, ItemSlotReference slotRef, bool doClose )
        {
            // Matching slots are shown. Non-matching slots are hidden only when doClose is true,
            // so a pass with doClose false never hides a slot.
            void Activator(UIItemSlot _slot, bool _doClose, bool _isTargetType)
            {
                if (_isTargetType)
                {
                    _slot.gameObject.SetActive(true);
                }
                else if (_doClose)
                {
                    _slot.gameObject.SetActive(false);
                }
            }
            
            // Starts as a match only under the all filter, so an empty slot matches only when tab
            // 0 is selected.
            bool _isTargetType = _currentFilterIndex == 0;
            // 首先检查物品类型,如果是storageType则进行过滤,其余略过.
            string _id = slotRef.ItemId;
            if(!string.IsNullOrEmpty(_id))
            {
                var item = ItemService.GetItemPrototypeByItemId(_id);
                var _targetType = (StorageItemType) _currentFilterIndex;
                
                if (_targetType != StorageItemType.all)
                {
                    // With the food tab, which is index 3, an item matches when its Booktag
                    // contains "food".
                    _isTargetType = item.Booktag.Contains(_targetType.ToString());
                }
            }
                    
            //判定双重过滤器:
            // 优先级很高,只要存在就必须拿掉:
            if (tempOperates.Contains(slotRef.GetItemReference()))
            {
                // Items stored during this session stay visible even when they fail the filter.
                _isTargetType = true;
            }
           
            Activator(slot, doClose, _isTargetType);
        }

        /// <summary>
        /// Acts only when the selection is in the storage box. If the filter hid the selected slot,
        /// the selection moves to the first visible slot at or after its index, or to the last
        /// visible slot; with visible indices 2, 5 and 9, a selection at 6 goes to 9 and one at 10
        /// goes to 9.
        /// </summary>
        private async void SelectTargetHelper()
        {
            // 选择一个新槽
            if (CurrentSelectedSlot != null && CurrentSelectedSlot.SlotReference.slotContainer.Equals(storageBox))
            if (CurrentSelectedSlot.SlotReference.slotContainer.Equals(storageBox))
            {
                if (!CurrentSelectedSlot.gameObject.activeSelf)
                {
                    int curSelectedSlotId = CurrentSelectedSlot.SlotReference.SlotIndex;

                    UIItemSlot target = null;
                    for (int i = 0; i < storageBoxSlots.Count; i++)
                    {
                        var slot = storageBoxSlots[i];
                        if (slot.gameObject.activeSelf == false)
                            continue;
                        
                        target = slot;
                        
                        if (slot.SlotReference.SlotIndex >= curSelectedSlotId)
                        {
                            break;
                        }
                    }

                    CurrentSelectedSlot = target;
                    RefreshInfo(CurrentSelectedSlot);
                    EventSystem.current.SetSelectedGameObject(CurrentSelectedSlot.gameObject);
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(CurrentSelectedSlot.gameObject);
                    // Waits two yields after refocusing before recentering the scroll.
                    await Task.Yield();
                    await Task.Yield();
                    SetStorageSelectionCenter();
                }
            }
        }

        #region 输入设备切换相关

        /// <summary>
        /// Button sprites and L1/R1 labels follow the device. The L1 button is hidden for mouse and
        /// keyboard and shown for every other device.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            img_comboSubmit.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.PlayerSubmitBtn);
            img_combo.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.PlayerButtonClick);

            if (InputService.CurrentInputDevice == InputDeviceModel.MouseKeyboard)
            {
                btn_l1.gameObject.SetActive(false);
            }else
            {
                btn_l1.gameObject.SetActive(true);
            }

            btn_l1.text = PlatformInputService.GetButtonText(ButtonDefine.UI_L1Btn);
            btn_r1.text = PlatformInputService.GetButtonText(ButtonDefine.UI_R1Btn);
        }

        #endregion

        #region 移动端的相关事件

        /// <summary>
        /// Any scroll movement closes the option menu.
        /// </summary>
        public void OnScrollValueChange()
        {
            optionMenu.Close();
        }

        #endregion
        
        /// <summary>
        /// Takes the slot's depth as -localPosition.y - 69.5 and checks it against a window that
        /// starts at the root's anchoredPosition.y. When the slot is outside that window, the bar
        /// is set to 1 - depth/height, snapping to 0 below 0.2. In a 1000-high root, depth 400
        /// gives 0.6 and depth 850 gives 0.15, which snaps to 0.
        /// </summary>
        public void AutoSetTransform_Player()
        {
            if (currentSelectedSlot.transform.parent == mainPlayerBagSlotRoot)
            {
                float height_1 = mainPlayerBagSlotRoot.transform.GetComponent<RectTransform>().rect.height;
                float anchoredPosition = -currentSelectedSlot.transform.localPosition.y - 69.5f;
                float rectHeight_1 = mainPlayerBagSlotRoot.transform.GetComponent<RectTransform>().anchoredPosition.y;
                Debug.Log(rectHeight_1 + "            " + anchoredPosition);
                if (rectHeight_1 > anchoredPosition || rectHeight_1 + 558 < anchoredPosition + 139)
                {

                    if ((1 - (anchoredPosition / height_1)) < 0.2f)
                    {
                        bar_player.value = 0;
                    }
                    else
                    {
                        bar_player.value = 1 - (anchoredPosition / height_1);
                    }
                    Debug.Log(anchoredPosition / height_1);
                }
            }
            else
            {
                float height_1 = storageBoxBagSlotRoot.transform.GetComponent<RectTransform>().rect.height;
                float anchoredPosition = -currentSelectedSlot.transform.localPosition.y - 69.5f;
                float rectHeight_1 = storageBoxBagSlotRoot.transform.GetComponent<RectTransform>().anchoredPosition.y;
                Debug.Log(rectHeight_1 + "            " + anchoredPosition);
                if (rectHeight_1 > anchoredPosition || rectHeight_1 + 623 < anchoredPosition + 139)
                {

                    if ((1 - (anchoredPosition / height_1)) < 0.2f)
                    {
                        bar_StorageBox.value = 0;
                    }
                    else
                    {
                        bar_StorageBox.value = 1 - (anchoredPosition / height_1);
                    }
                    Debug.Log(anchoredPosition / height_1);
                }
            }

        }

        /// <summary>
        /// Frame number stored by OnEnable for the five-frame guard in OnOpenOptionMenu.
        /// </summary>
        private float enableFrameCount;
        /// <summary>
        /// State saved by UpgradePanelOpen and restored when the upgrade panel's close callback
        /// runs.
        /// </summary>
        private InventoryState cacheState;

        #endregion
    }
}

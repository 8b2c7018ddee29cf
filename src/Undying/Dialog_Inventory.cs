/*
 * Runs the inventory dialog. It copies the shared CommonInventory into a grid of pooled UI slots,
 * shows details for the selected item, and turns input into item actions: pick and drop by button
 * or by drag, option-menu interactions, sorting, bag upgrade, applying poison and showing
 * enhancement info. OnReceiveData opens the dialog, stores the opener's callbacks, binds the
 * inventory and rebuilds the slots, and LateUpdate redraws whenever the inventory reports itself
 * dirty. A small private state machine holds the mode (normal, picking up, choosing a poison
 * target, a window in front, enhancement info). The mode decides which inputs act, whether the
 * EventSystem sends navigation, and what the opener's input-skip callback is told every frame.
 * Input hooks are added in OnEnable and removed in OnDisable, which also disposes the reactive
 * subscriptions and clears the shared public button bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using FMODUnity;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Inventory.Core;
using Undying.Item;
using Undying.Reactive;
using Undying.Service;
using Undying.Sound;
using Undying.UI;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// Serves as the input-device listener so the operation tip sprite is refreshed, and passes
    /// itself as the parent to each pooled slot's DragableUI so slot drags come back through
    /// OnSlotDragBegin and OnSlotDragEnd.
    /// </summary>
    public class Dialog_Inventory : MonoBehaviour, IInputDeviceChangeListener, ISlotParent
    {
#region 数据字段
        /// <summary>
        /// OnDropEvent reads draggingObject.Value as the slot being dragged. A null value turns a
        /// drop into a no-op.
        /// </summary>
        [Header("数据")]
        [SerializeField] private GameObjectVariable draggingObject;

        [SerializeField] private ItemAttributeHandleCenter attributeHandleCenter;
        [SerializeField] private Undying.GameCharacter.Buff.CharacterBuffDatabase buffDatabase;
        /// <summary>
        /// The left-click, right-click and select events are subscribed in OnEnable. The drop event
        /// is subscribed in OnReceiveData. All four subscriptions are disposed in OnDisable.
        /// </summary>
        [SerializeField] private GameObjectEvent slotLeftClickEvent;
        [SerializeField] private GameObjectEvent slotRightClickEvent;
        [SerializeField] private GameObjectEvent slotSelectEvent;
        [SerializeField] private GameObjectEvent dropEvent;

        [Header("引用")]
        [SerializeField] private CanvasGroup canvasGroup;

        [SerializeField] private Text itemName;
        [SerializeField] private Text description;
        [SerializeField] private Text endurance;
        [SerializeField] private Text enduranceText;
        [SerializeField] private Text collectionProgress;
        [SerializeField] private Text collectionProgressText;
        [SerializeField] private Text brokenTip;
        [SerializeField] private Text buffTip;
        [SerializeField] private Text text_firstUseTip;
        [SerializeField] private Text textZombieAnlingSpecialItem;
        [SerializeField] private Text sourceText;
        [SerializeField] private Text text_needPower;
        [SerializeField] private Image itemIconImg;
        /// <summary>
        /// Init collects the MaterialCell children under this root once. UpdateCraftList fills them
        /// in order and hides the rest.
        /// </summary>
        [SerializeField] private GameObject craftListRoot;
        /// <summary>
        /// Floating icon used for button picks and poison targeting. UpdatePickedItemPosition
        /// places it at the selected slot's position plus pickedItemOffset.
        /// </summary>
        [SerializeField] private UIPickedItem uiPickedItem;

        [SerializeField] private GameObject bookInfo;
        [SerializeField] private Text bookInfoTitle;
        [SerializeField] private Text bookInfoDes;
        [SerializeField] private Image bookBuffIcon;
        /// <summary>
        /// Shown when SetMainPlayerBagInteractable gets false, and the bag slots are deactivated at
        /// the same time.
        /// </summary>
        [FormerlySerializedAs("anlingBagMask")] [SerializeField] private GameObject mainPlayerBagMask;
        [SerializeField] private ItemAttributeList itemAttributeList;
        
        /// <summary>
        /// Pool that supplies and takes back slot objects under the keys "Slot" and
        /// "EquipmentSlot". RefreshAllSlots picks the key from the slot's index or name.
        /// </summary>
        [SerializeField] private GameObjectPooler slotPooler;
        /// <summary>
        /// Parent of the pooled slots. AutoSetTransform also reads its height and anchored position
        /// to decide how far to scroll.
        /// </summary>
        [SerializeField] private Transform leftSlotRoot;
        [SerializeField] private OptionMenu optionMenu;
        [SerializeField] private Text rainDecayText;
        [SerializeField] private Image img_operationTip;

        /// <summary>
        /// UI slots kept in the same order as the inventory's slot references, so entry i shows
        /// reference i. RefreshAllSlots grows or shrinks this list to match the inventory, and the
        /// first six entries use the equipment prefab.
        /// </summary>
        [FormerlySerializedAs("mainPlayerBagSlots")]
        [SerializeField] private List<UIItemSlot> bagSlots = new();

        /// <summary>
        /// The layout group's constraintCount on this panel is used as the column count when slot
        /// navigation is rebuilt.
        /// </summary>
        [Header("BagSlot")]
        [SerializeField] private UIPlayerInventoryPanel _mainPlayerPanel;

        [SerializeField] private ScrollRect _inventoryScrollRect;
        [SerializeField] private Scrollbar _inventoryScrollBar;

        /// <summary>
        /// Distance limit for using the partner's bag. CheckAnlingAndCodyDistance compares with
        /// strict less-than, so a distance exactly equal to the value counts as too far.
        /// </summary>
        [SerializeField] private FloatReference codyBagUsableDistance;

        /// <summary>
        /// Candidate option-menu actions. Null entries are skipped, and the array order is the
        /// fallback sort order in InteractCompare.
        /// </summary>
        [SerializeField] private ItemInteractBase[] itemInteracts;

        [FormerlySerializedAs("abilityCraftOptionProvider")]
        [SerializeField] private AbilityCraftOptionProvider abilityUnlockToolProvider;
        
        [SerializeField] private AbilityCraftOptionProvider abilityUnlockMedicineProvider;
        
        [SerializeField] private PoisonEnhanceConfigTable poisonEnhanceConfigTable;
        
        [SerializeField] private GameObject poisonDamageEffect;
        
        [SerializeField] private GameObject paralyzedEffect;
        
        [SerializeField] private ItemList zombieAnlingItemList;

        /// <summary>
        /// Added to the selected slot's world position to place the floating picked-item icon.
        /// </summary>
        [Header("配置")]
        [SerializeField] private Vector3 pickedItemOffset = new Vector3(-10, 10, 0);
        /// <summary>
        /// Alpha given to slots that cannot take the chosen poison while a poison target is being
        /// chosen. Slots that can take it stay at 1.
        /// </summary>
        [SerializeField] private float poisonStateIconAlpha = 0.2f;
        /// <summary>
        /// Translation term formatted with the poison item's name to build the confirm window text.
        /// </summary>
        [SerializeField] private string tipTerm = "UI_Inventory_Confirm_UsePoison";

        /// <summary>
        /// Both callbacks come from the opener as args[0] and args[1] of OnReceiveData. Update
        /// passes onUIInputSkip true each frame while the upgrade panel is up or the state is not
        /// NormalState.
        /// </summary>
        private Action onCloseCall;
        private Action<bool> onUIInputSkip;

        private List<MaterialCell> craftMatCells;

        /// <summary>
        /// Subscriptions released in OnDisable. Disposal there uses the null-conditional form, so
        /// any that were never assigned are passed over.
        /// </summary>
        private IDisposable momBagChangedObserver;
        private IDisposable sonBagChangedObserver;
        private IDisposable momEquipmentChangedObserver;
        private IDisposable sonEquipmentChangedObserver;
        private IDisposable dropEventObserver;
        private IDisposable slotSelectEventDisposable;
        private IDisposable slotSubmitObserver;
        private IDisposable slotLeftClickObserver;
        private IDisposable slotRightClickObserver;

        #region SpeCode

        /// <summary>
        /// CheckCurrentSlotCanBePicked refuses picks from this slot and from partenerSpeSlot.
        /// </summary>
        [Header("SpeBagSlot")]
        [SerializeField] private UIItemSlot mainSpeSlot;

        [SerializeField] private UIItemSlot partenerSpeSlot;
        /// <summary>
        /// One text per bag upgrade level, filled and coloured by ShowUpgradeInfo.
        /// </summary>
        [SerializeField] private Text[] text_upgradeDes;
        /// <summary>
        /// IsFirstUse is read from this panel's active flag, so showing or hiding the panel is what
        /// changes that property.
        /// </summary>
        [SerializeField] private GameObject panel_firstUse;
        [SerializeField] private Text text_firstUse;
        /// <summary>
        /// Use-poison confirm window. When it is the BackgroundState front, submit confirms the
        /// poison application.
        /// </summary>
        [SerializeField] private GameObject confirmWindow;
        [SerializeField] private Text usePoisonTipText;
        [SerializeField] private Button usePoisonOkBtn;
        [SerializeField] private Button usePoisonCancelBtn;

        /// <summary>
        /// IsShowingEnhancedInfo is read from this panel's active flag.
        /// </summary>
        [SerializeField] public GameObject EnhancedInfoPanel;
        /// <summary>
        /// Indexed in step with the enhance-level array from ItemService, so it needs at least as
        /// many entries as that array.
        /// </summary>
        [SerializeField] public EnhancedController[] enhancedControllers;
        [SerializeField] private CraftDatabase craftDatabase;
        [SerializeField] private CraftPlatformDatabase craftPlatformDatabase;
        [SerializeField] private AdditionalCraftDatabase additionalCraftDatabase;
        [SerializeField] private FoodDatabase foodDatabase;

        /// <summary>
        /// Drag picks pass isDragging true and start time 0. The floating icon is therefore not
        /// shown, and PickUpState.CanExitState is true straight away.
        /// </summary>
        public void OnSlotDragBegin(GameObject slotObj)
        {
            var uiItemSlot = slotObj.GetComponent<UIItemSlot>();
            StartPick(uiItemSlot.SlotReference, true, 0);
        }

        /// <summary>
        /// Ends the pick only if one is running, so a drag end after a drop or cancel has already
        /// left PickUpState does nothing.
        /// </summary>
        public void OnSlotDragEnd(GameObject slotObj)
        {
            if (_stateMachine.CurrentState is PickUpState)
            {
                EndPick();
            }
        }

        private CommonInventory _inventory;
        private UIItemSlot currentSelectedSlot;

        /// <summary>
        /// The setter ignores null and the already-selected slot. Otherwise it deselects the old
        /// slot, marks and focuses the new one, refreshes the detail panel, and restarts the
        /// hover-tip timer through SelectNew. It then tweens the scrollbar toward the slot.
        /// </summary>
        private UIItemSlot CurrentSelectedSlot
        {
            get => currentSelectedSlot;

            set
            {
                if (value != null && value != currentSelectedSlot)
                {
                    if (currentSelectedSlot != null)
                        currentSelectedSlot.SetSelect(false);

                    currentSelectedSlot = value;
                    currentSelectedSlot.SetSelect(true);
                    RefreshInfo(currentSelectedSlot);
                    currentSelectedSlot.GetComponent<Selectable>().Select();
                    SelectNew();
                    if (currentSelectedSlot != null)
                    {
                        var rect = currentSelectedSlot.GetComponent<RectTransform>();
                        // A negative result means no scrolling is applied.
                        var scrollValue = UIService.GetScrollBarValue_Vertical(_inventoryScrollRect, rect, 1.3f);
                        if (scrollValue >= 0)
                        {
                            // Any running scroll tween is killed first so two tweens never fight
                            // over the scrollbar value.
                            if (_tempTween != null)
                            {
                                _tempTween.Kill();
                                _tempTween = null;
                            }

                            // SetUpdate(true) runs the 0.2 s tween on unscaled time, so it still
                            // moves while the game's time scale is zero.
                            _tempTween = DOTween.To(() => _inventoryScrollBar.value,
                                x => _inventoryScrollBar.value = x, scrollValue, 0.2f).SetUpdate(true)
                                .Play();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each option index, a level below zero hides that controller. Otherwise the enhance
        /// option at the same index fills it with icon, name, level and description. Stored levels
        /// are zero-based: a level of 0 with MaxLevel 2 is shown as "Lv.1 (Max: Lv.3)".
        /// </summary>
        public void RefreshEnahncedInfoPanel()
        {
            int[] enhancelevel = ItemService.GetItemEnhanceLevel(CurrentSelectedSlot.SlotReference.GetItemSlot().GetItem());
            for (int i = 0; i < enhancelevel.Length; i++)
            {
                if (enhancelevel[i] >= 0 )
                {
                    // The options are written into the shared five-entry buffer tempEnhanceOption.
                    // Indexing it with i assumes the level array is no longer than that buffer.
                    SingletonData.ItemUpgradeDatabase.GetEnhanceOptionsNonAlloc(
                         CurrentSelectedSlot.SlotReference.ItemId, tempEnhanceOption);
                    var enhanceOption = tempEnhanceOption[i];
                    if (enhanceOption != null)
                    {
                        string spriteKey = "Sp_" + enhanceOption.Key;
                        // The sprite key is "Sp_" plus the option key. WaitForCompletion blocks
                        // until the atlas sprite has loaded.
                        var sprite = SF.PureSingleton<SF.SAssetsManager>.Instance.LoadAsset<Sprite>(@"Dialog_Disassemble/Dialog_Disassemble.spriteatlas[" + spriteKey + "]").WaitForCompletion();
                        StringBuilder sb = new StringBuilder();
                        sb.Append(Language.GetTheTranslation(enhanceOption.nameTerm));
                        sb.Append(" ");
                        // The level is read again by option key from the item info, rather than
                        // taken from the array entry.
                        int level = ItemService.GetItemEnhanceLevel(CurrentSelectedSlot.SlotReference.GetItemReference().GetItemInfo(), enhanceOption.Key);
                        sb.Append(string.Format("Lv.{0}  <color=#F5DEB3>(Max: Lv.{1})</color>", level + 1, enhanceOption.MaxLevel+1));
                        string description = enhanceOption.GetDescription(level);
                        enhancedControllers[i].SetInfo(sprite, sb.ToString(), description);

                    }
                    else
                    {
                        enhancedControllers[i].gameObject.SetActive(false);
                    }

                }
                else
                {
                    enhancedControllers[i].gameObject.SetActive(false);
                }

            }
        }

        /// <summary>
        /// Computed on each read from the partner's presence, health, distance and hiding state in
        /// GetPartnerBagEnable.
        /// </summary>
        private bool PartnerBagEnable => GetPartnerBagEnable();

        #endregion

        private NormalState _normalState;
        private PoisonState _poisonState;
        private PickUpState _pickUpState;
        private BackgroundState _backgroundState;
        private ShowEnhancedInformationState _showEnhancedState;

        /// <summary>
        /// Replaced in Init by a machine that starts in NormalState. Until then CurrentState is
        /// null.
        /// </summary>
        private StateMachine<InventoryStateBase> _stateMachine = new StateMachine<InventoryStateBase>();

        /// <summary>
        /// Type name of the current state, or an empty string when there is no machine or no state.
        /// TryOpenOptionMenu compares it with nameof(PickUpState).
        /// </summary>
        private string CurrentState => _stateMachine is not {CurrentState: not null} ? string.Empty :
            _stateMachine.CurrentState.GetType().Name;

        /// <summary>
        /// Init runs here so the global OpenInventoryImpl hook, the data handler and the state
        /// objects exist before any data is received.
        /// </summary>
        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Applies the current device first and then registers for changes. OnDestroy removes the
        /// registration.
        /// </summary>
        private void Start()
        {
            OnInitInputDeviceListen();
        }

        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// Every += here has a matching -= in OnDisable, so handlers are attached only while the
        /// component is enabled.
        /// </summary>
        private void OnEnable()
        {
            InputService.PlayerInput.BagUI.PickSlot.performed += OnPickSlot;
            InputService.PlayerInput.BagUI.PickSlot.canceled += OnPickSlotCanceled;
            InputService.PlayerInput.BagUI.DropSlot.performed += OnDropSlot;
            InputService.PlayerInput.BagUI.OpenOptionMenu.started += OnOpenOptionMenuInputStart;
            InputService.PlayerInput.BagUI.OpenOptionMenu.performed += OnOpenOptionMenuInput;

            UISystem.NavigateEvent += OnNavigate;
            UISystem.SubmitEvent += OnSubmit;
            UISystem.CancelEvent += OnCancel;
            UISystem.UpgradeEvent += OnUpgradeBtn;
            UISystem.Submit_Sort += OnSortInventory;

            // The FaceDownFaceUp map is enabled so its Trick action can open the enhancement
            // panel. OnDisable disables it again.
            InputService.PlayerInput.FaceDownFaceUp.Trick.performed += OnEnhancedInfo;
            InputService.PlayerInput.FaceDownFaceUp.Enable();

            slotSelectEventDisposable = slotSelectEvent.AsObservable().Subscribe(OnSlotSelectEvent);
            slotRightClickObserver = slotRightClickEvent.AsObservable().Subscribe(OnSlotRightClickEvent);
            slotLeftClickObserver = slotLeftClickEvent.AsObservable().Subscribe(OnSlotLeftClickEvent);
        }

        /// <summary>
        /// Rebinds the shared public button bar to this dialog. The upgrade button is interactable
        /// only when the inventory can be upgraded. Paths that return to NormalState from
        /// poisoning, a background window or the enhancement panel call this again because those
        /// paths clear the bar.
        /// </summary>
        private void RegisterButtonListener()
        {
            var publicController = global::PublicButtonController.Instance();
            var interactable = InventoryService.GetInventoryCanUpgrade();

            publicController.AddUpgradeListener(OnUpgradeBtn, interactable);
            publicController.AddSortListener(OnSortInventory, true);
            publicController.AddSubmit1Listener(OnSubmitClick, true);
            publicController.AddEnhancedInfoListener(OnEnhancedInfo, true);
            publicController.AddCancelListener(OnCancel, true);
            publicController.ShowFullNavigation();
        }

        /// <summary>
        /// Besides removing input hooks, this clears the public buttons and disposes every
        /// subscription, including the drop subscription created by OnReceiveData.
        /// </summary>
        private void OnDisable()
        {
            if (InputService.PlayerInput != null)
            {
                InputService.PlayerInput.BagUI.PickSlot.performed -= OnPickSlot;
                InputService.PlayerInput.BagUI.PickSlot.canceled -= OnPickSlotCanceled;
                InputService.PlayerInput.BagUI.DropSlot.performed -= OnDropSlot;
                InputService.PlayerInput.BagUI.OpenOptionMenu.started -= OnOpenOptionMenuInputStart;
                InputService.PlayerInput.BagUI.OpenOptionMenu.performed -= OnOpenOptionMenuInput;
            }

            UISystem.CancelEvent -= OnCancel;
            UISystem.NavigateEvent -= OnNavigate;
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.UpgradeEvent -= OnUpgradeBtn;
            UISystem.Submit_Sort -= OnSortInventory;

            InputService.PlayerInput.FaceDownFaceUp.Trick.performed -= OnEnhancedInfo;
            InputService.PlayerInput.FaceDownFaceUp.Disable();

            global::PublicButtonController.Instance().ClearPublicButtons();
            momBagChangedObserver?.Dispose();
            sonBagChangedObserver?.Dispose();
            momEquipmentChangedObserver?.Dispose();
            sonEquipmentChangedObserver?.Dispose();
            dropEventObserver?.Dispose();
            slotSelectEventDisposable?.Dispose();
            slotSubmitObserver?.Dispose();
            slotLeftClickObserver?.Dispose();
            slotRightClickObserver?.Dispose();
        }

        /// <summary>
        /// The opener is told each frame whether to skip its own UI input. Navigation events are on
        /// only in NormalState, PoisonState and PickUpState. The value is compared before it is
        /// written, so the EventSystem is touched only when it changes.
        /// </summary>
        private void Update()
        {
            onUIInputSkip?.Invoke(IsUpgrading || _stateMachine.CurrentState is not NormalState);

            SelectEnterUpdate();
            if (EventSystem.current != null)
            {
                var state = _stateMachine.CurrentState;
                var activate = state is NormalState or PoisonState or PickUpState;
                if (EventSystem.current.sendNavigationEvents != activate)
                {
                    EventSystem.current.sendNavigationEvents = activate;
                }
            }
        }

        /// <summary>
        /// The three "just closed" flags stay true only until the end of the frame in which their
        /// window closed. An option-menu or drop press handled in that same frame is therefore
        /// ignored instead of acting on the press that closed the window.
        /// </summary>
        private void LateUpdate()
        {
            _justCloseOptionMenu = false;
            _justCloseUsePoisonConfirmWindow = false;
            _justCloseConfirmFirstUseWindow = false;
            if (_inventory == null)
                return;

            // A dirty inventory triggers a slot rebuild and a detail refresh. RefreshAllSlots
            // binds slots after a yield, so the detail refresh here runs before the new bindings
            // land.
            if (_inventory.IsDirty)
            {
                RefreshAllSlots();
                RefreshInfo(CurrentSelectedSlot);
            }
        }

        /// <summary>
        /// Applies the current device's sprite once before registering, so the tip is right even if
        /// no device change ever comes.
        /// </summary>
        private void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// Rebuilds the UI slot list from all slot references of the bound inventory.
        /// </summary>
        private void RefreshAllSlots()
        {
            var slots = _inventory.GetAllSlotReference();
            RefreshAllSlots(slots, bagSlots, leftSlotRoot);
        }

        /// <summary>
        /// 处理当前slot与物品数量不匹配的情况
        /// </summary>
        /// <param name="theBagSlots"></param>
        /// <param name="slots"></param>
        /// <param name="slotRoot"></param>
        private async void RefreshAllSlots(IEnumerable<ItemSlotReference> theBagSlots,
            List<UIItemSlot> slots, Transform slotRoot)
        {
            // Here theBagSlots holds the inventory's slot references and slots the UI list. The
            // method works in three phases: surplus UI slots go back to the pool, pooled slots are
            // added for missing indices, and after a one-frame yield each UI slot is bound to its
            // reference. Because this is async void, the caller resumes at the yield, before
            // binding happens.
            var willRemoveSlots = new List<UIItemSlot>();

            // The input is turned into an array once, or reused if it already is one, so it is
            // enumerated only once.
            var itemSlotReferences = theBagSlots as ItemSlotReference[] ?? theBagSlots.ToArray();

            // Example: 20 references and 24 UI slots mark indices 20 to 23 for removal. They are
            // collected first because removing inside this loop would shift the indices.
            for (var i = itemSlotReferences.Length; i < slots.Count; i++)
            {
                var slot = slots[i];
                willRemoveSlots.Add(slot);
            }

            foreach (var slot in willRemoveSlots)
            {
                var navigation = slot.GetComponent<Selectable>().navigation;
                navigation.mode = Navigation.Mode.None;
                
                // The slot is cleared with the Null reference before pooling, so a reused object
                // does not show its previous item.
                slot.GetComponent<UIItemSlot>().Refresh(ItemSlotReference.Null, false, false);
                // The pool key comes from the object's name. A slot renamed "Slot_7" contains
                // "Slot" and goes back to the "Slot" pool, while "Equipment_0" does not and goes
                // to "EquipmentSlot".
                if (slot.gameObject.name.Contains("Slot"))
                {
                    slotPooler.ReturnToPool(slot.gameObject, "Slot");
                }
                else
                {
                    slotPooler.ReturnToPool(slot.gameObject, "EquipmentSlot");
                }
                
                slots.Remove(slot);
            }

            var needRebuildNavigation = false;
            for (var i = 0; i < itemSlotReferences.Length; i++)
            {
                // Only indices beyond the current count get a new object. Indices 0 to 5 take the
                // equipment prefab and the rest take the normal slot prefab.
                if (slots.Count <= i)
                {
                    string name = i < 6 ? "EquipmentSlot" : "Slot";
                    
                    var go = slotPooler.GetPooledObject(name);
                    go.transform.SetParent(slotRoot);
                    go.GetComponent<DragableUI>().SetParent(this);
                    // Scale is reset after SetParent, which keeps the world transform by default
                    // and could otherwise leave a non-unit local scale.
                    go.transform.localScale = new Vector3(1, 1, 1);
                    go.gameObject.SetActive(true);

                    var slot = go.GetComponent<UIItemSlot>();
                    slots.Add(slot);

                    // Navigation is rebuilt only when slots were added. Trimming alone leaves the
                    // existing links as they are.
                    needRebuildNavigation = true;
                }
            }

            // Binding continues on a later frame, after the newly activated slots have been
            // through a frame.
            await Task.Yield();

            for (var i = 0; i < itemSlotReferences.Length; i++)
            {
                var slotRef = itemSlotReferences[i];
                var itemRef = slotRef.GetItemReference();
                var slot = slots[i];
                // A slot is drawn as equipped whenever some member holds the item, and the mark
                // shows which member that is.
                var equippedMember = InventoryService.GetCharacterEquippedWithThisItem(itemRef);

                if (i < 6)
                {
                    slot.name = $"Equipment_{i}";
                }
                else
                {
                    slot.name = $"Slot_{i}";
                }

                slot.Refresh(slotRef, !equippedMember.Equals(MemberType.None), false);
                slot.SetEquipMark(equippedMember);
            }

            // Uses the panel layout's column count, so the navigation grid matches the visual
            // grid.
            if (needRebuildNavigation)
            {
                var slotMaxSizeInOneRow = _mainPlayerPanel._layOutGroup.constraintCount;
                RebuildOneBagSlotNavigation(slots, slotMaxSizeInOneRow);
            }
        }

        /// <summary>
        /// Turns raycasts and interaction on or off for this dialog, its option menu and the
        /// skill-note inventory controller together.
        /// </summary>
        private void SetInteract(bool enable)
        {
            canvasGroup.blocksRaycasts = enable;
            canvasGroup.interactable = enable;
            optionMenu.SetInteract(enable);
            Dialog_SkillNoteInventoryCtr.Instance.SetInteract(enable);
        }

        /// <summary>
        /// Keyboard or gamepad submit acts only while a background window is in front: it confirms
        /// either the poison window or the first-use panel.
        /// </summary>
        private void OnSubmit()
        {
            if (_stateMachine.CurrentState is BackgroundState background)
            {
                if (background.front == confirmWindow)
                {
                    OnUsePoisonOkBtn();
                }
                else if (background.front == panel_firstUse)
                {
                    ConfirmFirstUse();
                }
            }
        }

        /// <summary>
        /// An open option menu takes priority and gets the submit. Otherwise a background confirm
        /// window is confirmed, or NormalState opens the option menu. Other states ignore the
        /// button.
        /// </summary>
        private void OnSubmitClick()
        {
            if (optionMenu.OptionCount != 0)
            {
                optionMenu.OnSubmitButton();
                return;
            }

            switch (_stateMachine.CurrentState)
            {
                case BackgroundState backgroundState:
                    if (backgroundState.front == confirmWindow)
                    {
                        OnUsePoisonOkBtn();
                        return;
                    }

                    if (backgroundState.front == panel_firstUse)
                    {
                        ConfirmFirstUse();
                        return;
                    }

                    break;
                case NormalState:
                    OnOpenOptionMenu();
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Registers OpenInventory as the global open hook, hooks the menu and poison buttons, and
        /// builds the states. Passing _normalState to the new StateMachine calls its OnEnterState
        /// at once.
        /// </summary>
        private void Init()
        {
            UIService.OpenInventoryImpl = OpenInventory;

            GetComponent<SF.BaseUI>().AddReciveDataHandler(OnReceiveData);
            optionMenu.OnPopUp += OnOptionMenuPopUp;
            optionMenu.OnClosed += OnOptionMenuClosed;

            usePoisonOkBtn.onClick.AddListener(OnUsePoisonOkBtn);
            usePoisonCancelBtn.onClick.AddListener(OnUsePoisonCancelBtn);
            craftMatCells = new List<MaterialCell>();
            craftMatCells.AddRange(craftListRoot.GetComponentsInChildren<MaterialCell>());

            _normalState = new NormalState();
            _poisonState = new PoisonState();
            _pickUpState = new PickUpState();
            _backgroundState = new BackgroundState();
            _stateMachine = new StateMachine<InventoryStateBase>(_normalState);
            _showEnhancedState = new ShowEnhancedInformationState();
        }

        /// <summary>
        /// Cancel steps back one level from the current state. In NormalState it closes the
        /// inventory, and the other states return to NormalState and restore the public buttons.
        /// </summary>
        private void OnCancel()
        {
            switch (_stateMachine.CurrentState)
            {
                case NormalState:
                    Close();
                    break;

                case PickUpState:
                    EndPick();
                    break;

                // Poison targeting is undone by restoring slot alpha and hiding the floating icon
                // before the state changes.
                case PoisonState:
                    EndPoisoningTargetSelect();
                    _stateMachine.TrySetState(_normalState);
                    RegisterButtonListener();
                    break;

                // Closes whatever window is in front, then rebinds the buttons and redraws the
                // details, which the window may have covered.
                case BackgroundState:
                    BackgroundStateReturnNormalState();
                    RegisterButtonListener();
                    RefreshInfo(currentSelectedSlot);
                    break;
                case ShowEnhancedInformationState:
                    OnEnhancedInfoClose();
                    RegisterButtonListener();
                    break;
            }
        }

        /// <summary>
        /// Used when an item interaction asks to hide the dialog. It clears the input skip and
        /// closes without the close sound. It assumes OnReceiveData has already supplied
        /// onUIInputSkip.
        /// </summary>
        private void SkipInputAndClose()
        {
            onUIInputSkip.Invoke(false);
            Close(false);
        }

        /// <summary>
        /// Turns navigation events back on, because Update or BackgroundState may have turned them
        /// off. It then raises the bag-change event, runs the opener's close callback and starts
        /// any close-bag bubble talk.
        /// </summary>
        private void Close(bool needToPlaySound = true)
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.sendNavigationEvents = true;
            }

            EventService.Trigger(EventService.Bag_Change);
            onCloseCall?.Invoke();
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CloseBag);
            if (needToPlaySound)
                SoundService.PlaySFX2D("event:/SFXV2/UI/InventoryUI/CloseInventory");
        }

        #region 数据接收

        private void OnNavigate(Vector2 value)
        {
        }

        /// <summary>
        /// Installed as UIService.OpenInventoryImpl. It opens the skill-note inventory dialog with
        /// the inventory tab, not this dialog directly.
        /// </summary>
        private void OpenInventory()
        {
            GameUI.Instance.Dialog.Show("Dialog_1SkillNoteInventory").SendData(SkilNoteInventroy.UI_INVENTORY);
        }

        /// <summary>
        /// args[0] must be an Action and args[1] an Action&lt;bool&gt;, otherwise the casts throw.
        /// The dialog resets to NormalState, hides the hover tip, binds CommonInventory, rebuilds
        /// slots and subscribes to drop events. The first slot is selected one frame later.
        /// </summary>
        public async void OnReceiveData(params object[] args)
        {
            onCloseCall = (Action)args[0];
            onUIInputSkip = (Action<bool>)args[1];
            _stateMachine.TrySetState(_normalState);
            delayShowObj.SetActive(false);
            RegisterButtonListener();
            _inventory = InventoryService.CommonInventory;
            ShowUpgradeInfo();
            RefreshAllSlots();
            dropEventObserver = dropEvent.AsObservable().Subscribe(OnDropEvent);

            SetMainPlayerBagInteractable(GetMainPlayerBagEnable());

            // The field is cleared directly because the property setter ignores null.
            if (currentSelectedSlot)
            {
                //如果之前有选过一个格子，关闭重开的时候，把他标记为没选过，能避免很多问题
                currentSelectedSlot.SetSelect(false);
                currentSelectedSlot = null;
            }

            SetInteract(true);
            if (_tempTween != null)
            {
                _tempTween.Kill();
                _tempTween = null;
            }

            // A scrollbar value of 1 puts the list back at the top on every open.
            _inventoryScrollBar.value = 1;
            SoundService.PlaySFX2D("event:/SFXV2/UI/InventoryUI/OpenInventory");

            await Task.Yield();
            SelectFirst();
        }

        /// <summary>
        /// Does nothing when there are no slots. RefreshInfo runs again here even though the setter
        /// already refreshed a newly chosen slot.
        /// </summary>
        private void SelectFirst()
        {
            if (bagSlots.Count > 0)
            {
                CurrentSelectedSlot = bagSlots[0];
                RefreshInfo(CurrentSelectedSlot);
            }
        }

        /// <summary>
        /// Selecting a slot closes any background window first. During picking or poisoning the
        /// floating icon follows the selection. The submit button is shown in NormalState, or
        /// during poisoning when the selected item can take the poison, and is hidden while the
        /// upgrade panel is up.
        /// </summary>
        private void OnSlotSelectEvent(GameObject slotObj)
        {
            if (_stateMachine.CurrentState is BackgroundState)
            {
                BackgroundStateReturnNormalState();
            }

            var uiItemSlot = slotObj.GetComponent<UIItemSlot>();
            if (uiItemSlot != null)
            {
                CurrentSelectedSlot = uiItemSlot;
            }

            if (_stateMachine.CurrentState is PickUpState or PoisonState)
            {
                UpdatePickedItemPosition(CurrentSelectedSlot);
            }
            bool showSubmit1 = false;
            switch (_stateMachine.CurrentState)
            {
                case NormalState:
                    showSubmit1 = true;
                    break;
                case PoisonState state:
                    showSubmit1 = CheckItemCanPoisoning(state.PoisonItemRef.ItemId, CurrentSelectedSlot.SlotReference.GetItemReference());
                    break;
            }

            if (showSubmit1 && !GameUI.Instance.Dialog.IsShow("Dialog_UpgradePanel"))
            {
                global::PublicButtonController.Instance().ShowButton(global::PublicButtonController.PublicButtonType.submit1);
            }
            else
            {
                global::PublicButtonController.Instance().HideButton(global::PublicButtonController.PublicButtonType.submit1);
            }
        }

        private void OnSlotLeftClickEvent(GameObject slotObj)
        {
        }

        /// <summary>
        /// A right click acts in NormalState, or when the option menu is already in front, in which
        /// case the menu reopens for the clicked slot. ignoreState is passed because the state is
        /// BackgroundState at that point.
        /// </summary>
        private void OnSlotRightClickEvent(GameObject slotObj)
        {
            switch (_stateMachine.CurrentState)
            {
                case NormalState:
                case BackgroundState { front: var front } when front == optionMenu.gameObject:
                    {
                        if (CurrentSelectedSlot.gameObject != slotObj)
                        {
                            CurrentSelectedSlot = slotObj.GetComponent<UIItemSlot>();
                            RefreshInfo(CurrentSelectedSlot);
                        }

                        TryOpenOptionMenu(CurrentSelectedSlot, true);
                        Debug.Log("111111111111");
                        break;
                    }
            }
        }

        /// <summary>
        /// Closes whichever background window is in front and returns to NormalState.
        /// </summary>
        public void OnBlockClick()
        {
            BackgroundStateReturnNormalState();
        }

        /// <summary>
        /// The press is judged when it starts. The menu opens on performed only if the press began
        /// in NormalState and not in a frame where a confirm window had just closed, so the press
        /// that closed a window does not also open the menu.
        /// </summary>
        private void OnOpenOptionMenuInputStart(InputAction.CallbackContext context)
        {
            _openOptionMenuClickStartInNormalState = !_justCloseUsePoisonConfirmWindow &&
                                                     !_justCloseConfirmFirstUseWindow &&
                                                     _stateMachine.CurrentState is NormalState;
        }

        private void OnOpenOptionMenuInput(InputAction.CallbackContext context)
        {
            if (!_openOptionMenuClickStartInNormalState)
                return;

            TryOpenOptionMenu(CurrentSelectedSlot);
        }

        /// <summary>
        /// Button version of the same guard, worked out and acted on in one step.
        /// </summary>
        private void OnOpenOptionMenu()
        {
            _openOptionMenuClickStartInNormalState = !_justCloseUsePoisonConfirmWindow &&
                                                     !_justCloseConfirmFirstUseWindow &&
                                                     _stateMachine.CurrentState is NormalState;

            if (!_openOptionMenuClickStartInNormalState)
                return;

            TryOpenOptionMenu(CurrentSelectedSlot);
        }

        /// <summary>
        /// After an option is chosen, the menu is closed and the state returns to NormalState, but
        /// only when the menu is the front window.
        /// </summary>
        public void OnMenuOptionButton(int index)
        {
            switch (_stateMachine.CurrentState)
            {
                case BackgroundState {front: var front}:
                    if (front == optionMenu.gameObject)
                    {
                        optionMenu.Close();
                        _stateMachine.TrySetState(_normalState);
                    }

                    break;
            }
        }

        private void OnOptionMenuPopUp()
        {
        }

        /// <summary>
        /// Sets the flag that makes OnDropSlot ignore a drop in this frame. If the menu object is
        /// still active it stops there. Otherwise it returns focus to the selected slot and
        /// restarts the hover-tip timer.
        /// </summary>
        private void OnOptionMenuClosed()
        {
            _justCloseOptionMenu = true;
            if (optionMenu.gameObject.activeSelf)
                return;
            if (currentSelectedSlot)
                currentSelectedSlot.GetComponent<Selectable>().Select();
            SelectNew();
        }

        /// <summary>
        /// Refused during a pick. The scroll is adjusted first, and after the short delay the state
        /// is checked again, because input may have changed it meanwhile. Empty slots are refused
        /// silently and locked ones with a hint. The menu opens, with BackgroundState in front,
        /// only when at least one option applies.
        /// </summary>
        private async void TryOpenOptionMenu(UIItemSlot uiItemSlot, bool ignoreState = false)
        {
            if (CurrentState == nameof(PickUpState))
            {
                return;
            }
            AutoSetTransform();
            await Task.Delay(1);
            if (!ignoreState && _stateMachine.CurrentState is not NormalState)
                return;
            if (GameUI.Instance.Dialog.IsShow("Dialog_UpgradePanel"))
                return;
            
            if (uiItemSlot.IsEmpty)
                return;

            if (uiItemSlot.SlotReference.GetItemSlot().IsLocked)
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("UI_Tool_Occupied"));
                return;
            }

            SetOptionMenuOptions(uiItemSlot);
            if (optionMenu.OptionCount != 0)
            {
                optionMenu.PopUp(uiItemSlot.GetBottomAnchor().position);
                _backgroundState.front = optionMenu.gameObject;
                _stateMachine.TrySetState(_backgroundState);
            }
        }

        /// <summary>
        /// Each interaction is asked whether it applies to the item, and the applicable ones are
        /// added in InteractCompare order. Each option runs OnInteract on the item reference
        /// captured here, closes the inventory when the result asks to hide the dialog, and passes
        /// success back to the menu.
        /// </summary>
        private void SetOptionMenuOptions(UIItemSlot uiItemSlot)
        {
            optionMenu.ClearOptions();

            var itemId = uiItemSlot.SlotReference.GetItemSlot().GetItemId();
            var slotRef = uiItemSlot.SlotReference;
            var itemRef = slotRef.GetItemReference();
            var options = new List<(ItemInteractBase interact, string description)>();

            foreach (var itemInteract in itemInteracts)
            {
                if (itemInteract == null)
                    continue;

                var (available, description) = itemInteract.CheckInteract(itemRef);
                if (available)
                {
                    options.Add((itemInteract, description));
                }
            }

            // Ties fall back to the index in itemInteracts, so the order does not depend on the
            // unstable List.Sort.
            options.Sort((a, b) => InteractCompare(a.interact, b.interact));

            foreach (var (interact, description) in options)
            {
                optionMenu.AddOption(description, () =>
                {
                    var (success, hideDialog) = interact.OnInteract(itemRef);
                    if (hideDialog)
                    {
                        SkipInputAndClose();
                    }

                    return success;
                });
            }
        }

        /// <summary>
        /// Closes any background window before sorting the shared storage, then rebuilds the slots
        /// and details.
        /// </summary>
        private void OnSortInventory()
        {
            if (_stateMachine.CurrentState is BackgroundState)
            {
                BackgroundStateReturnNormalState();
            }

            InventoryService.CommonInventory.SortStorage();
            RefreshAllSlots();
            RefreshInfo(CurrentSelectedSlot);
        }

        /// <summary>
        /// An empty slot clears every detail field. A filled slot fills name, description,
        /// endurance, rain debuff, attributes, buff tip, icon, source, collection progress, group
        /// preference, poison effects, special-item tip and book info. Both cases end by refreshing
        /// the craft list for the slot's item id.
        /// </summary>
        private void RefreshInfo(UIItemSlot slot)
        {
            if (slot.IsEmpty)
            {
                itemName.text = string.Empty;
                description.text = string.Empty;
                enduranceText.text = "";
                endurance.text = "";
                collectionProgressText.gameObject.SetActive(false);
                collectionProgress.text = "";
                buffTip.text = "";
                brokenTip.gameObject.SetActive(false);
                itemAttributeList.ShowAttributes(null);
                rainDecayText.gameObject.SetActive(false);

                itemIconImg.gameObject.SetActive(false);

                sourceText.text = "";
                text_needPower.gameObject.SetActive(false);
                text_firstUseTip.text = "";
                poisonDamageEffect.SetActive(false);
                paralyzedEffect.SetActive(false);
                textZombieAnlingSpecialItem.gameObject.SetActive(false);

                bookInfo.SetActive(false);
                // The enhancement-info button is hidden, so OnEnhancedInfo, which checks that
                // button, stays inactive for empty slots.
                global::PublicButtonController.Instance().HideButton(global::PublicButtonController.PublicButtonType.enhancedInfo);
            }
            else
            {
                var itemInfo = slot.SlotReference.GetItemSlot().GetItem();
                var itemId = slot.SlotReference.ItemId;
                // Endurance is rounded up, so only values at or below zero count as broken. For
                // example 0.2 shows as 1 and 37.4 shows as 38.
                var enduranceVal = Math.Ceiling(itemInfo.endurance);
                var isBroken = enduranceVal <= 0;

                itemName.text = ItemService.GetItemName(itemId);
                description.text = ItemService.GetItemDescription(itemId);

                var itemData = ItemService.GetItemPrototypeByItemId(itemId);

                // Showing this button is what allows OnEnhancedInfo to open the panel for this
                // item.
                if (ItemService.CheckItemIsEnhanced(itemInfo))
                {
                    global::PublicButtonController.Instance().ShowButton(global::PublicButtonController.PublicButtonType.enhancedInfo);
                }
                else
                {
                    global::PublicButtonController.Instance().HideButton(global::PublicButtonController.PublicButtonType.enhancedInfo);
                }

                if (itemData.CheckWithEndurance())
                {
                    var enduranceType = EnduranceType.Endurance;
                    enduranceText.enabled = true;
                    endurance.enabled = true;

                    // Food reads as freshness, but the flashlight and intercom ids override that
                    // and read as power. Freshness and power are shown with a percent sign, and
                    // endurance is shown as a plain number.
                    if (itemData.CheckExtType(ExtType.Food))
                    {
                        enduranceType = EnduranceType.Freshness;
                    }

                    if (itemId == "item_flashlight" || itemId == "item_Intercom")
                        enduranceType = EnduranceType.Power;

                    switch (enduranceType)
                    {
                        case EnduranceType.Freshness:
                            enduranceText.text = Language.GetTheTranslation("UI/Inventory/Fresh");
                            endurance.text = ((int) enduranceVal) + "%";
                            break;
                        case EnduranceType.Power:
                            enduranceText.text = Language.GetTheTranslation("UI/Inventory/Power");
                            endurance.text = ((int) enduranceVal) + "%";
                            break;
                        case EnduranceType.Endurance:
                            enduranceText.text = Language.GetTheTranslation("UI/Inventory/Endurance");
                            endurance.text = ((int) enduranceVal).ToString();
                            break;
                    }

                    // A broken item shows the broken tip in place of the number.
                    brokenTip.gameObject.SetActive(isBroken);
                    brokenTip.GetComponentInChildren<Text>().text = Language.GetTheTranslation("tip_endurance_0");
                    endurance.gameObject.SetActive(!isBroken);
                    // The wet debuff line is shown only while the current level is raining. Food
                    // and rain-affected weapons get different wording.
                    if (itemData.CheckExtType(ExtType.Food))
                    {
                        rainDecayText.text =
                            Language.GetTheTranslation("UI/Inventory/WetDebuff");
                        rainDecayText.gameObject.SetActive(
                            WeatherService.CheckCurrentLevelIsRaining());
                    }
                    else if (ItemService.CheckWeaponAffectedByRain(itemData.GetItemId()))
                    {
                        rainDecayText.text =
                            Language.GetTheTranslation("UI/Inventory/WetWeaponDebuff");
                        rainDecayText.gameObject.SetActive(
                            WeatherService.CheckCurrentLevelIsRaining());
                    }
                    else
                    {
                        rainDecayText.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Items without endurance still get the rain debuff line when the weapon is
                    // rain-affected. The endurance labels are disabled while their object stays
                    // active.
                    if (ItemService.CheckWeaponAffectedByRain(itemData.GetItemId()))
                    {
                        rainDecayText.text =
                            Language.GetTheTranslation("UI/Inventory/WetWeaponDebuff");
                        rainDecayText.gameObject.SetActive(
                            WeatherService.CheckCurrentLevelIsRaining());
                        enduranceText.enabled = false;
                        endurance.enabled = false;
                        endurance.gameObject.SetActive(true);
                        rainDecayText.gameObject.SetActive(WeatherService.CheckCurrentLevelIsRaining());
                    }
                    else
                    {
                        enduranceText.enabled = true;
                        endurance.enabled = true;
                        endurance.gameObject.SetActive(false);
                        rainDecayText.gameObject.SetActive(false);
                    }

                    brokenTip.gameObject.SetActive(false);
                }

                var attributes = attributeHandleCenter.GetAttributes(itemData.GetItemId());
                itemAttributeList.ShowAttributes(attributes);

                #region 是否拿药，提示检查分支

                // The buff tip is built only for food whose buff is an attribute-change buff. The
                // first value is duration / (updateInterval * 60) and the second is value per step
                // * updateInterval. For example, duration 600 with interval 5 gives 2, and a step
                // value of 3 gives 15.
                buffTip.text = "";
                if (itemData.CheckExtType(ExtType.Food))
                {
                    var foodData = foodDatabase.GetFoodData(itemData.GetItemId());
                    if (foodData && !string.IsNullOrEmpty(foodData.BufferId))
                    {
                        if (buffDatabase.GetBuffDefine(foodData.BufferId) is Undying.GameCharacter.Buff
                            .AttributeChangeBuffDefine define)
                        {
                            var duration = define.duration;
                            var restore = define.valueOfAttributeAtEachStep;
                            buffTip.text = string.Format(Language.GetTheTranslation("Inventory_Medicine_Tip"),
                                duration / (define.updateInterval * 60), restore * define.updateInterval);
                        }
                    }
                }

                #endregion

                itemIconImg.gameObject.SetActive(true);
                itemIconImg.sprite = ItemService.GetItemIcon(itemId);

                // This source text is a default that the craft lookups below may overwrite.
                if (!string.IsNullOrEmpty(itemData.Sourcekey))
                    sourceText.text = LanguageService.GetTranslation(itemData.Sourcekey);
                else
                    sourceText.text = "";

                var craftData = craftDatabase.GetCraftDataByItemId(itemId);
                if (craftData != null)
                {
                    if (craftData.Platforms != null && craftData.Platforms.Length > 0)
                    {
                        // Only the last listed platform is named. A platform id containing "med"
                        // uses the medicine wording and any other uses the tool wording.
                        string platform = craftData.Platforms[craftData.Platforms.Length - 1];
                        if (platform.Contains("med"))
                        {
                            sourceText.text = string.Format(LanguageService.GetTranslation("Source_Craft_Medicine"), LanguageService.GetTranslation(platform));
                        }
                        else
                        {
                            sourceText.text = string.Format(LanguageService.GetTranslation("Source_Craft_Tool"), LanguageService.GetTranslation(platform));
                        }

                        text_needPower.gameObject.SetActive(craftData.ForceNeedPower);
                    }
                }
                else
                {
                    // Items with no craft data may still name a required skill, and the need-power
                    // line is hidden for them.
                    string skillName = ItemService.GetSkillLimitForCraftItem(itemId);
                    if (!string.IsNullOrEmpty(skillName))
                        sourceText.text = string.Format(LanguageService.GetTranslation("Source_Craft_Medicine_NeedSkill"), LanguageService.GetTranslation(skillName));
                    text_needPower.gameObject.SetActive(false);
                }

                // For this robot toy id, the description is replaced with the scene description
                // and a progress line. "Full" is added when the collected count equals the
                // MaxValue property.
                if (itemData.GetItemId() == "Item_Tools_Toy_Robot_T01")
                {
                    var totalCollect = RobotToyHelper.GetCollectCount(slot.SlotReference.GetItemReference().GetItemInfo());
                    var maxCollect = slot.SlotReference.GetItemReference().GetItemInfo()
                        .GetMutablePropertyValue("MaxValue").AsInt();
                    var fullStr = totalCollect == maxCollect
                        ? $"({Language.GetTheTranslation("UI/Inventory/CollectionFull")})"
                        : string.Empty;

                    var product = RobotToyHelper.GetRobotSceneInfo();
                    StringBuilder sb = new StringBuilder();
                    if(product != null)
                    {
                        string robotDescription = product.GetInventoryDescription();
                        sb.AppendLine(string.Format("{0} \n{1}", Language.GetTheTranslation("Item/" + itemId + "_des"), robotDescription));
                    }

                    sb.Append("<color=red>" + Language.GetTheTranslation("UI/Inventory/CollectorProgress") + ":" + 
                        $"{totalCollect}/{maxCollect} {fullStr}" + "</color>");
                    description.text = sb.ToString();
                }
                else
                {
                    collectionProgressText.gameObject.SetActive(false);
                    collectionProgress.text = "";
                }
                // Grouped items show which item of their group is currently preferred. Only the
                // Water and CutWood groups map to a term, and any other group formats an empty
                // term.
                var itemGroup = ItemService.ItemInItemGroup(itemId);
                if (itemGroup.inGroup)
                {
                    var itemInUse = ItemService.GetGroupPreferredItem(itemGroup.groupId);
                    string term = "";
                    switch (itemGroup.groupId)
                    {
                        case "Water":
                            term = "UI/Inventory/WaterDefaultItemInfo";
                            break;
                        case "CutWood":
                            term = "UI/Inventory/ChopDefaultItemInfo";
                            break;
                    }

                    text_firstUseTip.text = string.Format(Language.GetTheTranslation(term), Language.GetTheTranslation("Item/" + itemInUse));
                }
                else
                {
                    text_firstUseTip.text = "";
                }

                poisonDamageEffect.SetActive(ItemService.CheckWeaponWithPoisonDamageEffect(itemInfo));
                paralyzedEffect.SetActive(ItemService.CheckWeaponWithParalyzedEffect(itemInfo));

                // When the character returned by GetAnling implements IPartner, the zombie item
                // list decides whether the special-item tip shows. Otherwise the wildness list is
                // used, but only while that effect is active.
                if (CharacterService.GetAnling() is IPartner)
                {
                    textZombieAnlingSpecialItem.gameObject.SetActive(zombieAnlingItemList.List.Contains(itemId));
                }
                else if (CheckAnlingWildnessUnleashedDecline())
                {
                    textZombieAnlingSpecialItem.gameObject.SetActive(AnlingService.GetWildnessUnleashedItemList().List.Contains(itemId));
                }
                else
                {
                    textZombieAnlingSpecialItem.gameObject.SetActive(false);
                }

                // The book check uses the id with "Item_" removed, so "Item_X" checks "X", while
                // the book data is fetched with the full item id.
                string bookId = itemId.Replace("Item_", string.Empty);
                if (SingletonData.BookDatabase.CheckContainData(bookId))
                {
                    var codyEffect = SingletonData.BookDatabase.GetBookData(itemId).GetEffect();
                    string buffName = codyEffect.Name;
                    string buffDes = codyEffect.Description;
                    string buffIconName = codyEffect.IconName;
                    bookBuffIcon.sprite = SF.PureSingleton<SF.SAssetsManager>.Instance.LoadAsset<Sprite>(@"BookEffectsIcon/BookEffects.spriteatlas[" + buffIconName + "]").WaitForCompletion();
                    bookInfoTitle.text = buffName;
                    bookInfoDes.text = buffDes;
                    bookInfo.SetActive(true);
                }
                else
                {
                    bookInfo.SetActive(false);
                }
            }

            UpdateCraftList(slot.SlotReference.ItemId);
        }

        /// <summary>
        /// Scans Anling's active effects for the "WildnessUnleashed" id and returns true on the
        /// first match.
        /// </summary>
        private bool CheckAnlingWildnessUnleashedDecline()
        {
            var anling = GameWorldBase.Instance.anling;
            var effectIter = anling.Effects;
            foreach (var effect in effectIter)
            {
                if (effect.id == "WildnessUnleashed")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Material cells are filled in Mat1 to Mat4 order, skipping empty materials, so materials
        /// 1 and 3 fill cells 0 and 1. The remaining cells are hidden. The additional craft
        /// database is tried when the main one has no entry, and the whole list is hidden when
        /// neither has one.
        /// </summary>
        private void UpdateCraftList(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                craftListRoot.SetActive(false);
                return;
            }

            ICraftData craftData = craftDatabase.GetCraftDataByItemId(itemId);
            if (craftData == null)
                craftData = additionalCraftDatabase.GetAdditionalCraftData(itemId);

            if (craftData == null)
            {
                craftListRoot.SetActive(false);
                return;
            }

            var matIndex = 0;

            if (!string.IsNullOrEmpty(craftData.Mat1))
            {
                var sprite = ItemService.GetItemIcon(craftData.Mat1);
                var count = craftData.Mat1Num.ToString();

                craftMatCells[matIndex].gameObject.SetActive(true);
                craftMatCells[matIndex].UpdateContent(
                    new MaterialCellData
                        {name = string.Empty, desc = string.Empty, count = count, icon = sprite, isGray = false}, false, true);
                matIndex++;
            }

            if (!string.IsNullOrEmpty(craftData.Mat2))
            {
                var sprite = ItemService.GetItemIcon(craftData.Mat2);
                var count = craftData.Mat2Num.ToString();
                craftMatCells[matIndex].gameObject.SetActive(true);
                craftMatCells[matIndex].UpdateContent(
                    new MaterialCellData
                        {name = string.Empty, desc = string.Empty, count = count, icon = sprite, isGray = false}, false, true);
                matIndex++;
            }

            if (!string.IsNullOrEmpty(craftData.Mat3))
            {
                var sprite = ItemService.GetItemIcon(craftData.Mat3);
                var count = craftData.Mat3Num.ToString();
                craftMatCells[matIndex].gameObject.SetActive(true);
                craftMatCells[matIndex].UpdateContent(
                    new MaterialCellData
                        {name = string.Empty, desc = string.Empty, count = count, icon = sprite, isGray = false}, false, true);
                matIndex++;
            }

            if (!string.IsNullOrEmpty(craftData.Mat4))
            {
                var sprite = ItemService.GetItemIcon(craftData.Mat4);
                var count = craftData.Mat4Num.ToString();

                craftMatCells[matIndex].gameObject.SetActive(true);
                craftMatCells[matIndex].UpdateContent(
                    new MaterialCellData
                        {name = string.Empty, desc = string.Empty, count = count, icon = sprite, isGray = false}, false, true);
                matIndex++;
            }

            for (; matIndex < craftMatCells.Count; matIndex++)
            {
                craftMatCells[matIndex].gameObject.SetActive(false);
            }

            craftListRoot.SetActive(true);
        }

        #endregion

        /// <summary>
        /// A slot can be picked only if it is available and non-empty, is neither of the two
        /// special slots, and its item is not equipped by any member.
        /// </summary>
        private bool CheckCurrentSlotCanBePicked()
        {
            var slotRef = CurrentSelectedSlot.SlotReference;
            var slot = slotRef.GetItemSlot();
            var itemRef = ItemReference.CreateItemReference(slotRef.slotContainer as Bag,
                slot.GetItem().serializableGuid);
            if (!slot.IsAvailable())
            {
                return false;
            }
            if (slot.IsEmpty())
            {
                return false;
            }

            if (CurrentSelectedSlot == mainSpeSlot || CurrentSelectedSlot == partenerSpeSlot)
                return false;
            return InventoryService.GetCharacterEquippedWithThisItem(CurrentSelectedSlot.SlotReference
                .GetItemReference()) == MemberType.None;
        }

        /// <summary>
        /// Acts only in BackgroundState. The first-use panel is closed whenever it is open, and the
        /// option menu or poison window is closed only if it is the front. The state then returns
        /// to NormalState, which returns true immediately if the poison window's close already set
        /// it.
        /// </summary>
        private void BackgroundStateReturnNormalState()
        {
            if (_stateMachine.CurrentState is BackgroundState backgroundState)
            {
                if (IsFirstUse)
                {
                    CloseFirstUsePanel();
                }

                if (backgroundState.front == optionMenu.gameObject)
                {
                    optionMenu.Close();
                }

                if (backgroundState.front == confirmWindow)
                {
                    CloseUsePoisonConfirmWindow();
                }

                _stateMachine.TrySetState(_normalState);
            }
        }

        /// <summary>
        /// Remembers the selected slot's item as the poison, shows it as the floating icon and dims
        /// every slot holding an item that cannot take it. Slots whose item reference is not valid
        /// keep their current alpha. The state then enters PoisonState.
        /// </summary>
        public void StartPoisoning()
        {
            ShowUIPickedItem(currentSelectedSlot.SlotReference);
            _poisonState.PoisonItemRef = currentSelectedSlot.SlotReference.GetItemReference();
            foreach (var slot in bagSlots)
            {
                var itemRef = slot.SlotReference.GetItemReference();
                if (itemRef.IsValid())
                {
                    slot.SetAlpha(CheckItemCanPoisoning(_poisonState.PoisonItemRef.ItemId, itemRef)
                        ? 1f
                        : poisonStateIconAlpha);
                }
            }

            _stateMachine.TrySetState(_poisonState);
        }

        /// <summary>
        /// Undoes StartPoisoning's visuals: hides the floating icon and puts every slot back to
        /// full alpha.
        /// </summary>
        private void EndPoisoningTargetSelect()
        {
            HideUIPickedItem();
            foreach (var slot in bagSlots)
            {
                slot.SetAlpha(1);
            }
        }

        /// <summary>
        /// Each of the two potion ids maps to one enhance type. The target must be allowed that
        /// enhancement by the config table and must not already have the effect. Any other item id
        /// returns false.
        /// </summary>
        private bool CheckItemCanPoisoning(string poisonItemId, ItemReference targetItemRef)
        {
            switch (poisonItemId)
            {
                case "Item_Material_WeaponPoisonPotion_T01":
                    return poisonEnhanceConfigTable.CheckCanEnhance(targetItemRef.ItemId, PoisonEnhanceType.Lethal) &&
                           !ItemService.CheckWeaponWithPoisonDamageEffect(targetItemRef.GetItemInfo());
                case "Item_Material_ParalyzingPotion_T01":
                    return poisonEnhanceConfigTable.CheckCanEnhance(targetItemRef.ItemId,
                               PoisonEnhanceType.Paralyzed) &&
                           !ItemService.CheckWeaponWithParalyzedEffect(targetItemRef.GetItemInfo());
            }

            return false;
        }

        /// <summary>
        /// Sets the matching mutable property on the target's item info, writes the info back into
        /// the target slot and consumes one potion from its stack.
        /// </summary>
        private void ConvertItemToPoisonItem(ItemReference poisonItemRef, ItemSlotReference targetSlotRef)
        {
            //目标物品
            var itemRef = targetSlotRef.GetItemReference();
            var itemInfo = itemRef.GetItemInfo();
            var itemId = itemInfo.itemId;

            switch (poisonItemRef.ItemId)
            {
                case "Item_Material_WeaponPoisonPotion_T01":
                    itemInfo.SetMutablePropertyValue("PoisonDamage", true);
                    break;
                case "Item_Material_ParalyzingPotion_T01":
                    itemInfo.SetMutablePropertyValue("Paralyzed", true);
                    break;
            }

            itemInfo.itemId = itemId;
            targetSlotRef.SetItem(itemInfo);
            poisonItemRef.ChangeCount(-1);
        }

        /// <summary>
        /// The eat-food interaction of whichever character is the main player sorts ahead of the
        /// other one. With Anling as main player, Anling's eat option comes before Cody's. All
        /// other pairs keep their order in itemInteracts.
        /// </summary>
        private int InteractCompare(ItemInteractBase interactA, ItemInteractBase interactB)
        {
            if (WorldService.GetMainPlayerType() == MemberType.Anling)
            {
                switch (interactA)
                {
                    case CodyEatFoodInteract when interactB is AnlingEatFoodInteract:
                        return 1;
                    case AnlingEatFoodInteract when interactB is CodyEatFoodInteract:
                        return -1;
                }
            }
            else
            {
                switch (interactA)
                {
                    case AnlingEatFoodInteract when interactB is CodyEatFoodInteract:
                        return 1;

                    case CodyEatFoodInteract when interactB is AnlingEatFoodInteract:
                        return -1;
                }
            }

            return Comparer<int>.Default.Compare(Array.IndexOf(itemInteracts, interactA),
                Array.IndexOf(itemInteracts, interactB));
        }

        /// <summary>
        /// Locked slots are refused with a hint. An open background window is closed first. The
        /// slot, drag flag and start time are stored before entering PickUpState, and the floating
        /// icon is shown only for button picks.
        /// </summary>
        private void StartPick(ItemSlotReference slotRef, bool isDragging, double startTime)
        {
            if (slotRef.GetItemSlot().IsLocked)
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("UI_Tool_Occupied"));
                return;
            }

            if (_stateMachine.CurrentState is BackgroundState)
            {
                BackgroundStateReturnNormalState();
            }

            _pickUpState.PickedSlotRef = slotRef;
            _pickUpState.IsDragging = isDragging;
            _pickUpState.enterTime = startTime;
            _stateMachine.TrySetState(_pickUpState);
            
            if (!isDragging)
                ShowUIPickedItem(slotRef);
        }

        /// <summary>
        /// The icon is placed at the selected slot, which for a button pick is the slot being
        /// picked.
        /// </summary>
        private void ShowUIPickedItem(ItemSlotReference slotRef)
        {
            uiPickedItem.Refresh(slotRef.GetItemSlot().GetItem());
            UpdatePickedItemPosition(CurrentSelectedSlot);
            uiPickedItem.gameObject.SetActive(true);
        }

        /// <summary>
        /// A drag in progress is ended on the UI slot that shows the picked reference.
        /// ForceSetState then skips CanExitState, so cancelling a pick works even before the hold
        /// button is released.
        /// </summary>
        private void EndPick()
        {
            HideUIPickedItem();
            if (_pickUpState.IsDragging)
            {
                foreach (var slot in bagSlots)
                {
                    if (slot.SlotReference.Equals(_pickUpState.PickedSlotRef))
                    {
                        slot.GetComponent<DragableUI>().ForceDragEnd();
                    }
                }
            }

            _stateMachine.ForceSetState(_normalState);
        }

        private void HideUIPickedItem()
        {
            uiPickedItem.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returning true asks the caller to end the pick. Dropping on the same slot returns true
        /// with no change. Null or unavailable slots return false. Two different items, or an empty
        /// target, are swapped.
        /// </summary>
        private bool DropPickedItem(ItemSlotReference targetSlotRef)
        {
            var requestSlotRef = _pickUpState.PickedSlotRef;
            var requestSlot = requestSlotRef.GetItemSlot();

            var targetSlot = targetSlotRef.GetItemSlot();

            if (object.Equals(requestSlot, targetSlot))
                return true;

            if (requestSlotRef.Equals(ItemSlotReference.Null)
                || targetSlotRef.Equals(ItemSlotReference.Null)
                || !requestSlot.IsAvailable() || !targetSlot.IsAvailable())
            {
                return false;
            }

            //目标不为空，才会加入合成操作   
            ItemInfo theItem;
            var requestRef = requestSlotRef.GetItemReference();
            theItem = requestRef.GetItemInfo();

            // The same item on both sides is stacked. Items with a stack size of 1 are swapped
            // instead, and EndPick is called here while false is returned so the caller does not
            // end the pick again.
            if (!targetSlot.IsEmpty() && theItem.itemId == targetSlot.GetItemId())
            {
                var itemData = ItemService.GetItemPrototypeByItemId(theItem.itemId);
                if (itemData.GetStackCount() == 1)
                {
                    requestSlotRef.SetItem(targetSlot.GetItem());
                    targetSlotRef.SetItem(theItem);
                    SoundPlayer.PlayOneShot2D("event:/SFX/Generic/Item Swap", -1f);
                    EndPick();
                    return false;
                }

                //只能放 “不能放入的的总数 ”或者 堆叠上限
                requestSlotRef.SetItem(theItem);
                // Only the room left in the target moves across. With a stack size of 10, 7 in the
                // target and 5 carried, room is 3, so 3 move and 2 stay. A target already over the
                // limit gives 0.
                var savedStack = itemData.GetStackCount() - targetSlotRef.Count;
                if (savedStack < 0)
                    savedStack = 0;
                var putInCount = Mathf.Min(savedStack, theItem.count);
                if (_inventory.TryProvideItemAtSlot(requestSlotRef, putInCount, out var toPut))
                {
                    _inventory.TryReceiveItemAt(toPut, targetSlotRef.SlotIndex, out _);
                    return true;
                }
            }
            else
            {
                requestSlotRef.SetItem(targetSlot.GetItem());
                targetSlotRef.SetItem(theItem);
                SoundPlayer.PlayOneShot2D("event:/SFX/Generic/Item Swap", -1f);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 滑动条销毁 会触发 value值 变为0这一事件
        /// </summary>
        public void OnScrollValueChange()
        {
            // Restarts the hover-tip timer and closes any background window when the list scrolls.
            SelectNew();
            BackgroundStateReturnNormalState();
        }

        /// <summary>
        /// Handles mouse drops. A drop is refused for an unavailable target or a target holding an
        /// equipped item. Same stackable item merges up to the inventory's stack count, a stack
        /// size of 1 swaps and returns early, and anything else swaps. Except for that early
        /// return, the pick ends and the target becomes selected.
        /// </summary>
        private void OnDropEvent(GameObject dropTarget)
        {
            if (draggingObject.Value == null)
                return;
            UIItemSlot targetItemSlot = dropTarget.GetComponent<UIItemSlot>();
            UIItemSlot dragSlot = draggingObject.Value.GetComponent<UIItemSlot>();
            if (targetItemSlot == null)
                return;
            var itemSlot = targetItemSlot.SlotReference.GetItemSlot();
            if (!itemSlot.IsAvailable()) return;

            var slotContainer = targetItemSlot.SlotReference.slotContainer as Bag;
            var itemRef = ItemReference.CreateItemReference(slotContainer, itemSlot.GetItem().serializableGuid);
            if (InventoryService.GetCharacterEquippedWithThisItem(itemRef) != MemberType.None) return;

            var dragSlotSlot = dragSlot.SlotReference.GetItemSlot();
            if (!targetItemSlot.IsEmpty && dragSlotSlot.GetItemId() == itemSlot.GetItemId())
            {
                var itemId = dragSlotSlot.GetItemId();
                var itemData = ItemService.GetItemPrototypeByItemId(itemId);
                if (itemData.GetStackCount() == 1)
                {
                    SoundPlayer.PlayOneShot2D("event:/SFX/Generic/Item Swap", -1f);
                    var swapSlot = dragSlot.SlotReference.GetItemSlot().GetItem();
                    dragSlot.SlotReference.SetItem(targetItemSlot.SlotReference.GetItemSlot().GetItem());
                    targetItemSlot.SlotReference.SetItem(swapSlot);
                    return;
                }

                //只能放 “不能放入的的总数 ”或者 堆叠上限
                var savedStack = InventoryService.CommonInventory.GetStackCount(itemId) -
                                 targetItemSlot.SlotReference.Count;
                if (savedStack < 0)
                    savedStack = 0;

                var putInCount = Mathf.Min(savedStack, dragSlot.SlotReference.Count);

                if (_inventory.TryProvideItemAtSlot(dragSlot.SlotReference, putInCount, out var toPut))
                {
                    _inventory.TryReceiveItemAt(toPut, targetItemSlot.SlotReference.SlotIndex,
                        out var receive);
                }
            }
            else
            {
                SoundPlayer.PlayOneShot2D("event:/SFX/Generic/Item Swap", -1f);
                var swapSlot = dragSlot.SlotReference.GetItemSlot().GetItem();
                dragSlot.SlotReference.SetItem(targetItemSlot.SlotReference.GetItemSlot().GetItem());
                targetItemSlot.SlotReference.SetItem(swapSlot);
            }

            EndPick();
            CurrentSelectedSlot = targetItemSlot;
        }

        /// <summary>
        /// Works only in NormalState. Locked slots are skipped silently here, before StartPick
        /// could show its hint. The press start time is stored so OnDropSlot can ignore this same
        /// press.
        /// </summary>
        private void OnPickSlot(InputAction.CallbackContext context)
        {
            Debug.Log("OnPickSlot");

            if(_stateMachine.CurrentState is NormalState)
            {
                if (CurrentSelectedSlot.SlotReference.GetItemSlot().IsLocked)
                    return;
                
                if (CheckCurrentSlotCanBePicked())
                {
                    StartPick(CurrentSelectedSlot.SlotReference, false, context.startTime);
                    SoundsManager.PlayMenuHighLightSound();
                }
            }

        }

        /// <summary>
        /// Releases less than 0.4 s after the press started are ignored. A later release sets
        /// HoldButtonReleased, which PickUpState.CanExitState needs before TryDropSlot can drop a
        /// button pick.
        /// </summary>
        private void OnPickSlotCanceled(InputAction.CallbackContext context)
        {
            if (context.time - context.startTime < 0.4f)
                return;

            if (_stateMachine.CurrentState is PickUpState pickUp)
            {
                pickUp.HoldButtonReleased = true;
            }
        }

        /// <summary>
        /// During a pick, a drop press that began before the pick did is ignored. During poisoning,
        /// a press in the frame the option menu closed is ignored. A valid target stops targeting
        /// and opens the confirm window.
        /// </summary>
        private void OnDropSlot(InputAction.CallbackContext context)
        {
            switch (_stateMachine.CurrentState)
            {
                case PickUpState pickUp:
                    if (context.startTime < pickUp.enterTime) return;

                    TryDropSlot();
                    return;

                case PoisonState poisonState:
                    if (_justCloseOptionMenu)
                        return;

                    if (CheckItemCanPoisoning(poisonState.PoisonItemRef.ItemId,
                            currentSelectedSlot.SlotReference.GetItemReference()))
                    {
                        EndPoisoningTargetSelect();
                        ShowUsePoisonConfirmWindow();
                    }

                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// The checks short-circuit, so DropPickedItem changes items only after the slot and exit
        /// checks pass. A true result ends the pick and plays the highlight sound.
        /// </summary>
        private void TryDropSlot()
        {
            if (_stateMachine.CurrentState is PickUpState && PickedItemCanDropInCurrentSlot() &&
                _stateMachine.CurrentState.CanExitState &&
                DropPickedItem(CurrentSelectedSlot.SlotReference))
            {
                EndPick();
                SoundsManager.PlayMenuHighLightSound();
            }
        }

        /// <summary>
        /// The target must be available and must not hold an item worn, carried as a bag or wielded
        /// by either Anling or Cody.
        /// </summary>
        private bool PickedItemCanDropInCurrentSlot()
        {
            var slotRef = CurrentSelectedSlot.SlotReference;
            if (!slotRef.GetItemSlot().IsAvailable())
                return false;

            var currentItem = slotRef.GetItemReference();
            if (!currentItem.Equals(ItemReference.Null))
            {
                if (AnlingService.GetEquipmentItemReference(EquipmentSlotType.Wearable) == currentItem
                    || AnlingService.GetEquipmentItemReference(EquipmentSlotType.Bag) == currentItem
                    || AnlingService.GetEquipmentItemReference(EquipmentSlotType.Weapon) == currentItem
                    || CodyService.GetEquipmentItemReference(EquipmentSlotType.Wearable) == currentItem
                    || CodyService.GetEquipmentItemReference(EquipmentSlotType.Bag) == currentItem
                    || CodyService.GetEquipmentItemReference(EquipmentSlotType.Weapon) == currentItem)
                {
                    return false;
                }
            }

            return true;
        }

        private void UpdatePickedItemPosition(UIItemSlot targetSlot)
        {
            uiPickedItem.transform.position = targetSlot.transform.position + pickedItemOffset;
        }

        #region 光标停留提示

        /// <summary>
        /// The hover tip appears once a selection has stayed unchanged for delayShowTime seconds of
        /// unscaled time.
        /// </summary>
        [Header("光标停留提示")]
        [SerializeField] private GameObject delayShowObj;

        [SerializeField] private float delayShowTime;

        private float _selectStartTime;


        /// <summary>
        /// The tip is hidden for no selection, an empty slot, an open option menu or the upgrade
        /// panel. Otherwise it appears at the slot's bottom anchor after the delay: selected at
        /// 10.0 s with a delay of 0.8 gives the tip after 10.8 s.
        /// </summary>
        private void SelectEnterUpdate()
        {
            if (CurrentSelectedSlot == null
                || CurrentSelectedSlot.IsEmpty
                || optionMenu.gameObject.activeSelf
                || IsUpgrading)
                delayShowObj.SetActive(false);
            else if (!delayShowObj.activeSelf)
            {
                if (Time.unscaledTime > _selectStartTime + delayShowTime)
                {
                    delayShowObj.GetComponent<RectTransform>().position =
                        CurrentSelectedSlot.GetBottomAnchor().position;
                    delayShowObj.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Restarts the delay from now and hides the tip, so it reappears only after the new slot
        /// has been held long enough.
        /// </summary>
        private void SelectNew()
        {
            _selectStartTime = Time.unscaledTime;
            delayShowObj.SetActive(false);
        }

        #endregion

        #region 背包区域切换

        /// <summary>
        /// false shows the mask and hides every bag slot, and true does the reverse.
        /// </summary>
        private void SetMainPlayerBagInteractable(bool value)
        {
            mainPlayerBagMask.SetActive(!value);
            foreach (var slot in bagSlots)
            {
                slot.gameObject.SetActive(value);
            }
        }

        
        private bool GetMainPlayerBagEnable()
        {
            return true;
        }

        /// <summary>
        /// The partner's bag is unusable when there is no partner, when the partner is sick outside
        /// the take-care state, when it is too far, or when it is in a hide point.
        /// </summary>
        private bool GetPartnerBagEnable()
        {
            var anling = CharacterService.GetMainPlayer();
            var cody = CharacterService.GetPartnerPlayer();
            if (cody == null)
                return false;

            if (!TakeCarePartnerSystem.CheckInTakeCarePartnerState() && cody.IsSickness)
                return false;

            if (!CheckAnlingAndCodyDistance(anling, cody))
                return false;

            if (cody is ICody codyInHide && codyInHide.CheckInHidePoint())
                return false;

            return true;
        }

        private bool CheckAnlingAndCodyDistance(IPlayer anling, IPlayer cody)
        {
            return (anling.Position - cody.Position).magnitude < codyBagUsableDistance.Value;
        }

        #endregion

        #region 制作列表

        /// <summary>
        /// Index i sits at column i % columnLength and row i / columnLength. Each slot links to
        /// whichever of its four grid neighbours exist, and a missing neighbour leaves that
        /// direction unchanged. With 6 columns, index 7 is (1,1): left 6, up 1, right 8, and down
        /// 13 if it exists.
        /// </summary>
        private void RebuildOneBagSlotNavigation(List<UIItemSlot> slots, int columnLength)
        {
            for (var i = 0; i < slots.Count; i++)
            {
                var slot = slots[i];
                var coordinate = GetCoordinateByIndex(i, columnLength);
                // 左
                var leftCoordinate = new Vector2Int(coordinate.x - 1, coordinate.y);
                var leftSlot = GetSlotByCoordinate(slots, leftCoordinate, columnLength);

                // 上
                var upCoordinate = new Vector2Int(coordinate.x, coordinate.y - 1);
                var upSlot = GetSlotByCoordinate(slots, upCoordinate, columnLength);

                // 右
                var rightCoordinate = new Vector2Int(coordinate.x + 1, coordinate.y);
                UIItemSlot rightSlot = null;
                rightSlot = GetSlotByCoordinate(slots, rightCoordinate, columnLength);

                // 下
                var downCoordinate = new Vector2Int(coordinate.x, coordinate.y + 1);
                var downSlot = GetSlotByCoordinate(slots, downCoordinate, columnLength);

                // 设置自身
                if (leftSlot)               
                    slot.SetNavigation(UIItemSlot.NavigationDirection.Left, leftSlot.GetSelectable());

                if (upSlot)
                    slot.SetNavigation(UIItemSlot.NavigationDirection.Up, upSlot.GetSelectable());

                if (rightSlot)
                    slot.SetNavigation(UIItemSlot.NavigationDirection.Right, rightSlot.GetSelectable());

                if (downSlot)
                    slot.SetNavigation(UIItemSlot.NavigationDirection.Down, downSlot.GetSelectable());
            }
        }
        
        /// <summary>
        /// Negative indices map to (0,0). columnLength must be above zero or the division throws.
        /// </summary>
        private Vector2Int GetCoordinateByIndex(int index, int columnLength)
        {
            if (index < 0)
                return new Vector2Int(0, 0);

            var columnSize = columnLength;
            var rowIndex = index / columnSize;
            return new Vector2Int(index % columnSize, rowIndex);
        }

        /// <summary>
        /// Negative or too-large columns return null. Rows are limited by the slot count divided by
        /// the column count in integer division, and the final index check catches a short last
        /// row: with 20 slots in 6 columns, (2,3) gives index 20 and returns null.
        /// </summary>
        private UIItemSlot GetSlotByCoordinate(List<UIItemSlot> slots, Vector2Int coordinate, int columnLength)
        {
            var rowIndex = coordinate.y;
            var columnIndex = coordinate.x;
            if (rowIndex < 0 || columnIndex < 0)
                return null;

            if (columnIndex >= columnLength)
                return null;

            var columnSize = columnLength;
            var totalRowCount = slots.Count / columnSize;

            if (rowIndex > totalRowCount)
                return null;
            var index = rowIndex * columnSize + columnIndex;
            if (index >= slots.Count)
            {
                return null;
            }

            return slots[index];
        }

        #endregion

        #region 输入图标

        /// <summary>
        /// The argument is not read; the D-pad sprite for the current platform is set every time.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel InputDevice)
        {
            img_operationTip.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.Dpad, false);
        }

        #endregion

        #region 背包升级

        /// <summary>
        /// True while the upgrade dialog is shown. Hover tips, option menus and other actions check
        /// it.
        /// </summary>
        private bool IsUpgrading => GameUI.Instance.Dialog.IsShow("Dialog_UpgradePanel");

        /// <summary>
        /// Entry i is marked upgraded and drawn white when the bag level is at least i + 1. At
        /// level 2, entries 0 and 1 are white and the rest grey.
        /// </summary>
        private void ShowUpgradeInfo()
        {
            if (InventoryService.GetInventoryCanUpgrade())
            {
                global::PublicButtonController.Instance().ShowButton(global::PublicButtonController.PublicButtonType.upgrade);
            }
            else
            {
                global::PublicButtonController.Instance().HideButton(global::PublicButtonController.PublicButtonType.upgrade);
            }

            int currentLevel = InventoryService.GetBagLevel();
            for (int i = 0; i < text_upgradeDes.Length; i++)
            {
                bool unlock = currentLevel >= i + 1;
                var content = InventoryService.GetUpgradeInventoryString(i);
                StringBuilder sb = new StringBuilder();
                sb.Append(content.title);
                sb.Append('\n');
                sb.Append(content.info);
                sb.Append('\n');
                if (unlock)
                {
                    sb.Append(Language.GetTheTranslation("UpgradeTag_Ungraded"));
                }
                else
                {
                    sb.Append(Language.GetTheTranslation("UpgradeTag_NotUngraded"));
                }

                text_upgradeDes[i].text = sb.ToString();
                text_upgradeDes[i].color = unlock ? Color.white : Color.gray;
            }
        }

        private void DisableAllItemsSelectable()
        {
            for (int i = 0; i < bagSlots.Count; i++)
            {
                bagSlots[i].GetComponent<Selectable>().enabled = false;
            }
        }

        private void EnableAllItemsSelectable()
        {
            for (int i = 0; i < bagSlots.Count; i++)
            {
                bagSlots[i].GetComponent<Selectable>().enabled = true;
            }
        }

        /// <summary>
        /// Refused while the enhancement panel, the first-use panel or the upgrade panel is open,
        /// when no upgrade is possible, or when the main player cannot accept the probe upgrade
        /// command. Otherwise the upgrade panel opens in front and the slots stop being selectable.
        /// </summary>
        private void OnUpgradeBtn()
        {
            if (_stateMachine.CurrentState is BackgroundState)
            {
                BackgroundStateReturnNormalState();
            }

            if (IsShowingEnhancedInfo)
                return;

            if (IsFirstUse)
                return;

            if (IsUpgrading)
                return;

            if (!InventoryService.GetInventoryCanUpgrade()) //可以升级再点开
                return;

            if (!CharacterService.GetMainPlayer().CheckCanPushCommand(new InterruptableGeneralCommand(null, null)
                {
                    CommandType = "InteractData_Upgrade_Plat_StorageBox"
                }))
            {
                UIService.ShowHudTip(Language.GetTheTranslation("Tips_Warning_MainPlayerBusyCantUpGradeBag"));
                return;
            }

            global::PublicButtonController.Instance().ClearPublicButtons();
            var dialog = GameUI.Instance.Dialog.Show("Dialog_UpgradePanel");
            // An active drag is ended and HoldButtonReleased is set before the state reset below.
            if (_pickUpState.IsDragging)
            {
                _pickUpState.HoldButtonReleased = true;
                currentSelectedSlot.GetComponent<DragableUI>().ForceDragEnd();
            }

            DisableAllItemsSelectable();
            _backgroundState.front = dialog.gameObject;
            // TryResetState skips the equality check, so BackgroundState is entered again even if
            // it is already current, provided the current state can exit.
            _stateMachine.TryResetState(_backgroundState);
            EventSystem.current.SetSelectedGameObject(null);
            var upgradeMats = InventoryService.GetUpgradeConsumeMats();

            var contents = InventoryService.GetUpgradeInventoryString(InventoryService.GetBagLevel());
            var platformId = InventoryService.GetUpgradeInventoryTitleTerm(InventoryService.GetBagLevel());
            UpgradeInfoPack data = new UpgradeInfoPack()
            {
                _upgradeType = CommonUpgradableType.Inventory, craftPlatformId = platformId,
                _disable = false, _title = contents.title, _subTitle = contents.info,
                _list = upgradeMats, _costTime = 10, _costPwr = 0
            };
            
            // Three callbacks go to the panel. After the upgrade, the first one returns to
            // NormalState, waits a frame, re-enables slots and calls OnCancel, which in
            // NormalState closes the inventory. The cancel callback restores the selection,
            // buttons, selectability and details.
            dialog.SendData(PlatformUpgradeType.Inventory, InventoryService.CommonInventory, "UI/Upgrade/BagOption",
                // 行为事件
                new Action(async () =>
                {
                    _stateMachine.TrySetState(_normalState);
                    await Task.Yield();
                    EnableAllItemsSelectable();
                    OnCancel();
                }),
                // 取消后刷新界面
                new Action(() =>
                {
                    _stateMachine.TrySetState(_normalState);
                    EventSystem.current.SetSelectedGameObject(currentSelectedSlot.gameObject);
                    RegisterButtonListener();
                    EnableAllItemsSelectable();
                    RefreshInfo(currentSelectedSlot);
                }),
                new Action(() => { }),
                // parameters
                data);
        }

        #endregion

        #region 某些物品的首次使用提示

        private bool IsFirstUse => panel_firstUse.activeSelf;
        /// <summary>
        /// Holds the pending item and group between opening the first-use panel and confirming it.
        /// Closing the panel resets it to nulls.
        /// </summary>
        private (string itemId, string groupId) tempFirstUse;

        /// <summary>
        /// 不关闭背包的开启特殊提示面板
        /// </summary>
        public void OpenFirstUsePanel(string itemId, string groupId)
        {
            // Puts the panel in front. Only the Water and CutWood groups have a confirm term, and
            // other groups format an empty term.
            _backgroundState.front = panel_firstUse.gameObject;
            _stateMachine.TrySetState(_backgroundState);
            panel_firstUse.gameObject.SetActive(true);
            string term = "";
            switch (groupId)
            {
                case "Water":
                    term = "UI/Inventory/WaterDefaultConfirm";
                    break;
                case "CutWood":
                    term = "UI/Inventory/ChopDefaultConfirm";
                    break;
            }

            text_firstUse.text = string.Format(Language.GetTheTranslation(term), Language.GetTheTranslation("Item/" + itemId));
            tempFirstUse = (itemId, groupId);
        }

        private void CloseFirstUsePanel()
        {
            panel_firstUse.gameObject.SetActive(false);
            tempFirstUse = (null, null);
            _justCloseConfirmFirstUseWindow = true;
        }

        /// <summary>
        /// The preference is saved before the details are redrawn, so the tip shows the newly
        /// chosen item. The panel is closed after that.
        /// </summary>
        private void ConfirmFirstUse()
        {
            ItemService.SetGroupPreferredItem(tempFirstUse.groupId, tempFirstUse.itemId);
            RefreshInfo(currentSelectedSlot);
            CloseFirstUsePanel();
            _stateMachine.TrySetState(_normalState);
        }

        #endregion

        #region 使用毒药

        /// <summary>
        /// Clears the public buttons, enters BackgroundState with the confirm window in front and
        /// fills its text with the poison item's name.
        /// </summary>
        private void ShowUsePoisonConfirmWindow()
        {
            global::PublicButtonController.Instance().ClearPublicButtons();
            _stateMachine.TrySetState(_backgroundState);
            _backgroundState.front = confirmWindow;
            confirmWindow.gameObject.SetActive(true);
            usePoisonTipText.text = string.Format(LanguageService.GetTranslation(tipTerm),
                ItemService.GetItemName(_poisonState.PoisonItemRef.ItemId));
        }

        /// <summary>
        /// The window hides and the buttons return only if the switch to NormalState succeeds. The
        /// just-closed flag then blocks an option-menu press in the same frame.
        /// </summary>
        private void CloseUsePoisonConfirmWindow()
        {
            if (_stateMachine.TrySetState(_normalState))
            {
                confirmWindow.gameObject.SetActive(false);
                _justCloseUsePoisonConfirmWindow = true;
                RegisterButtonListener();
            }
        }

        /// <summary>
        /// The window closes first. The target is checked again before conversion, and marking the
        /// inventory dirty makes LateUpdate redraw the slots.
        /// </summary>
        private void OnUsePoisonOkBtn()
        {
            CloseUsePoisonConfirmWindow();
            if (CheckItemCanPoisoning(_poisonState.PoisonItemRef.ItemId, currentSelectedSlot.SlotReference.GetItemReference()))
            {
                var slot = CurrentSelectedSlot.SlotReference;
                ConvertItemToPoisonItem(_poisonState.PoisonItemRef, slot);
                _inventory.MarkDirty();
                RefreshInfo(currentSelectedSlot);
            }
        }

        private void OnUsePoisonCancelBtn()
        {
            CloseUsePoisonConfirmWindow();
        }

        #endregion

        /// <summary>
        /// Set when a window or menu closes and cleared in LateUpdate, so each one blocks input
        /// only within that frame.
        /// </summary>
        private bool _justCloseOptionMenu, _justCloseUsePoisonConfirmWindow, _justCloseConfirmFirstUseWindow;
        /// <summary>
        /// Set when an option-menu press starts, and read when it is performed.
        /// </summary>
        private bool _openOptionMenuClickStartInNormalState;
        /// <summary>
        /// The single scroll tween, so a new selection can kill the previous one.
        /// </summary>
        private DG.Tweening.Tween _tempTween;

        #region 物品详细信息
        private bool IsShowingEnhancedInfo => EnhancedInfoPanel.activeSelf;
        /// <summary>
        /// Buffer filled by GetEnhanceOptionsNonAlloc and indexed by option position in
        /// RefreshEnahncedInfoPanel.
        /// </summary>
        private ItemEnhanceOption[] tempEnhanceOption = new ItemEnhanceOption[5];
        private ItemEnhanceOption[] tempEnhanceOptionArray = new ItemEnhanceOption[5];
        /// <summary>
        /// Input-action version. It does nothing unless the enhancement button is active, which
        /// RefreshInfo allows only for enhanced items. Opening clears the buttons, fills the panel,
        /// enters its state and binds cancel to closing it.
        /// </summary>
        public void OnEnhancedInfo(InputAction.CallbackContext context)
        {
            if (!global::PublicButtonController.Instance().CheckButtonActive(global::PublicButtonController.PublicButtonType.enhancedInfo))
            {
                return;
            }
            if (!EnhancedInfoPanel.activeSelf)
            {
                global::PublicButtonController.Instance().ClearPublicButtons();
                RefreshEnahncedInfoPanel();
                EnhancedInfoPanel.SetActive(true);
                _stateMachine.TrySetState(_showEnhancedState);
                global::PublicButtonController.Instance().AddCancelListener(OnEnhancedInfoClose, true);
            }
        }

        /// <summary>
        /// Button-bar version, with the same steps as the input-action handler.
        /// </summary>
        public void OnEnhancedInfo()
        {
            if (!global::PublicButtonController.Instance().CheckButtonActive(global::PublicButtonController.PublicButtonType.enhancedInfo))
            {
                return;
            }
            if (!EnhancedInfoPanel.activeSelf)
            {
                global::PublicButtonController.Instance().ClearPublicButtons();
                RefreshEnahncedInfoPanel();
                EnhancedInfoPanel.SetActive(true);
                _stateMachine.TrySetState(_showEnhancedState);
                global::PublicButtonController.Instance().AddCancelListener(OnEnhancedInfoClose, true);
            }
        }
        /// <summary>
        /// Acts only if the panel is open. It returns to NormalState and rebinds the full button
        /// bar.
        /// </summary>
        public void OnEnhancedInfoClose()
        {
            if (EnhancedInfoPanel.activeSelf)
            {
                EnhancedInfoPanel.SetActive(false);
                _stateMachine.TrySetState(_normalState);
                RegisterButtonListener();
            }
        }
        #endregion
        /// <summary>
        /// Works out how far the selected slot sits below the top of the slot root, using fixed
        /// pixel offsets. When that is outside the visible window, the scrollbar is set to 1 -
        /// offset/height, snapping to 0 below 0.2. For example, an offset of 500 on a height of
        /// 2000 gives 0.75, and 1700 gives 0.15, which snaps to 0.
        /// </summary>
        public void AutoSetTransform()
        {
            var leftSlotRoot_hegiht = leftSlotRoot.transform.GetComponent<RectTransform>().rect.height;
            var currentSelectedSlot_height = -currentSelectedSlot.transform.localPosition.y - 57.5f;
            var leftSlotRoot_position = leftSlotRoot.transform.GetComponent<RectTransform>().anchoredPosition.y;
            Debug.Log(leftSlotRoot_position.ToString() + "            " + currentSelectedSlot_height.ToString());
            if (leftSlotRoot_position > currentSelectedSlot_height || leftSlotRoot_position + 623.19f < currentSelectedSlot_height + 115f)
            {
                if (1 - (currentSelectedSlot_height / leftSlotRoot_hegiht) < 0.2f)
                {
                    _inventoryScrollBar.value = 0f;
                }
                else
                {
                    _inventoryScrollBar.value = 1 - (currentSelectedSlot_height / leftSlotRoot_hegiht);
                }
                Debug.Log(currentSelectedSlot_height / leftSlotRoot_hegiht);
            }
        }
        #endregion

        /// <summary>
        /// TrySetState treats the current state as success without re-entering it. TryResetState
        /// checks that the old state can exit and the new one can enter, then re-enters even the
        /// same state. ForceSetState skips all checks, and either side may be null.
        /// </summary>
        private class StateMachine<TState> where TState : class, IState
        {
            private const bool PrintStateChange = false;

            public TState CurrentState { get; private set; }

            public StateMachine()
            {
            }

            /// <summary>
            /// Enters the given state at once by calling its OnEnterState.
            /// </summary>
            public StateMachine(TState state)
            {
                CurrentState = state;
                state.OnEnterState();
            }

            public bool TrySetState(TState state)
            {
                if (CurrentState == state)
                    return true;

                return TryResetState(state);
            }

            public bool TryResetState(TState state)
            {
                if (!CanSetState(state))
                    return false;

                ForceSetState(state);
                return true;
            }

            public bool CanSetState(TState state)
            {
                if (CurrentState != null && !CurrentState.CanExitState)
                    return false;

                if (state != null && !state.CanEnterState)
                    return false;

                return true;
            }

            public void ForceSetState(TState state)
            {
                CurrentState?.OnExitState();
                CurrentState = state;
                state?.OnEnterState();
            }
        }

        /// <summary>
        /// By default a state can always be entered and exited, and its enter and exit hooks do
        /// nothing.
        /// </summary>
        private abstract class InventoryStateBase : IState
        {
            public virtual void OnEnterState()
            {
            }

            public virtual void OnExitState()
            {
            }

            public virtual bool CanExitState => true;

            public virtual bool CanEnterState => true;
        }

        private class NormalState : InventoryStateBase
        {
        }

        private class ShowEnhancedInformationState : InventoryStateBase
        {
        }

        /// <summary>
        /// Holds the picked slot, whether it came from a drag, the press start time, and whether
        /// the hold button has been released. Entering resets the release flag, and exiting clears
        /// the slot and drag flag. Exit is allowed only for drags or after a counted release.
        /// </summary>
        private class PickUpState : InventoryStateBase
        {
            public ItemSlotReference PickedSlotRef;
            public bool HoldButtonReleased;
            public bool IsDragging;
            public double enterTime;

            public override void OnEnterState()
            {
                HoldButtonReleased = false;
            }

            public override void OnExitState()
            {
                PickedSlotRef = ItemSlotReference.Null;
                IsDragging = false;
            }

            public override bool CanExitState => IsDragging || HoldButtonReleased;
        }

        /// <summary>
        /// Holds the chosen poison item. On entering, the current selection is cleared for a frame
        /// and then restored, so the slot is selected again under the new state.
        /// </summary>
        private class PoisonState : InventoryStateBase
        {
            public ItemReference PoisonItemRef;

            public override void OnEnterState()
            {
                ReSelectAsync().Forget();
            }

            private async UniTaskVoid ReSelectAsync()
            {
                var previousSelected = EventSystem.current.currentSelectedGameObject;
                if (previousSelected != null)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    await UniTask.WaitForEndOfFrame();
                    EventSystem.current.SetSelectedGameObject(previousSelected);
                }
            }
        }

        /// <summary>
        /// While a window is in front, EventSystem navigation is off, and leaving the state turns
        /// it back on. front names the window that submit, cancel and the close paths compare
        /// against.
        /// </summary>
        private class BackgroundState : InventoryStateBase
        {
            public GameObject front;
            private GameObject _previousSelect;

            public override void OnEnterState()
            {
                EventSystem.current.sendNavigationEvents = false;
            }

            public override void OnExitState()
            {
                EventSystem.current.sendNavigationEvents = true;
            }
        }

        /// <summary>
        /// Hooks and entry/exit checks used by StateMachine.
        /// </summary>
        private interface IState
        {
            void OnEnterState();
            void OnExitState();
            bool CanExitState { get; }
            bool CanEnterState { get; }
        }
    }
}

/*
 * Runs the disassembly platform dialog. When a platform arrives through OnReceiveData, the dialog
 * builds a fresh Bag from the common inventory's disassemblable items and binds pooled UIItemSlot
 * objects to it. It also links grid navigation between the slots and fills the disassemble, mend
 * and enhance panels for whichever slot is selected. The _state field decides what every input
 * handler does: Select leads to OnOptionMenu and then to one confirm state, with the upgrade
 * panels and the clear-weapon-effect window as side states. A confirm builds a _confirmAction
 * closure for the acting character, runs it now or after the weapon-effect window, and lets the
 * platform do the craft, closing the dialog on success. Input subscription is delayed and
 * versioned through registryInputVersion, so disabling the dialog or registering again drops a
 * pending subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.GameData;
using Undying.GameSystem;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Inventory.Core;
using Undying.Item;
using Undying.Reactive;
using Undying.Service;
using Undying.UI;
using UnityEngine.Assertions;

namespace Undying
{
    /// <summary>
    /// A MonoBehaviour on the dialog object. It needs an SF.BaseUI component beside it, because
    /// OnEnable and OnDisable attach and detach the data handler there.
    /// </summary>
    public class Dialog_DisassembleV2 : MonoBehaviour
                                        , IInputDeviceChangeListener
    {
        #region 事件

        [Header("数据")]
        [SerializeField]
        private GameObjectPooler slotPooler;

        [Header("事件")][SerializeField]
        private GameObjectEvent slotSelectEvent;
        [SerializeField]
        private GameObjectEvent slotRightClickEvent;

        /// <summary>
        /// Holds the subscription made in OnEnable; OnDisable disposes it so slot selections stop
        /// reaching a hidden dialog.
        /// </summary>
        private IDisposable slotSelectEventDisposable = null;
        private IDisposable slotRightClickObserver = null;
        /// <summary>
        /// Generation counter for delayed input registration. Each delayed registration takes the
        /// incremented value and OnDisable bumps it, so a wait that finishes after either event
        /// sees a mismatch and does not subscribe.
        /// </summary>
        private int registryInputVersion;


        [Header("面板引用")]
        [SerializeField]
        private OptionMenu optionMenu;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private GameObject cantOperateMask;


        /// <summary>
        /// Pooled UI slots under _bagRoot. Slot i shows bag slot i, whose source item is stored
        /// under key i in dic_Anling.
        /// </summary>
        List<UIItemSlot> slots_Anling = new List<UIItemSlot>();
        List<UIItemSlot> slots_Cody = new List<UIItemSlot>();

        List<UIPanel_MatRequireData> _disassembleMatPanelData = new List<UIPanel_MatRequireData> { };
        List<UIPanel_MatRequireData> _mendMatPanelData = new List<UIPanel_MatRequireData> { };
        List<UIPanel_MatRequireData> _enhanceMatPanelData = new List<UIPanel_MatRequireData> { };


        /// <summary>
        /// Maps bag slot index to the inventory ItemReference it was built from. The bag slots only
        /// receive GetItemInfo() values, while platform operations need the reference itself, and
        /// GetItemFromOriginalBag fetches it from here.
        /// </summary>
        Dictionary<int, ItemReference> dic_Anling = new Dictionary<int, ItemReference>();
        Dictionary<int, ItemReference> dic_Cody = new Dictionary<int, ItemReference>();

        #endregion

        /// <summary>
        /// Replaced from args[0] on every OnReceiveData, so every level, power and recipe query
        /// refers to the platform that last opened the dialog.
        /// </summary>
        [Header("")] public DisassemblePlatformBehaviour platform;

        /// <summary>
        /// Recreated by ClearAllBags on each data receive. GetItemFromOriginalBag compares a slot's
        /// container against this exact instance, so slot references bound to an earlier bag no
        /// longer resolve.
        /// </summary>
        Undying.Inventory.Bag bag_mainPlayer;

        [SerializeField] private Text text_title;
        [SerializeField] private GridLayoutGroup _bagRoot;
        [SerializeField] private Scrollbar _bagScrowBar;
        [SerializeField] private ScrollRect _srollRect;
        /// <summary>
        /// The running scroll animation. It is killed before a new one starts, and before the
        /// scrollbar is set directly, so two tweens never write the scrollbar value at once.
        /// </summary>
        private Tween _scrowTween;
        [SerializeField] private UI_ItemInfoPanel _itemInfoPanel;

        [SerializeField] private MaterialCell icon_targetItem;

        [SerializeField] private Text text_nothingOperate;

        [SerializeField] private UIPanel_MatRequire panel_disassembleRequire;
        [SerializeField] private Sprite hideResultItemIcon;
        [SerializeField] private UIPanel_MatRequire panel_mendRequire;

        [SerializeField] private Text text_mendTitle;
        [SerializeField] private Text text_mendRequireUpdate;

        [SerializeField] private UIPanel_EnhanceMatRequire panel_enhanceRequire;

        [SerializeField] private Text text_enhanceRequireUpdate;
        [SerializeField] private UpgradeSelectPanel panel_upgradeSelect;

        [SerializeField] private GameObject root_confirmPanel;
        [SerializeField] private MaterialCell icon_confirmTarget;
        [SerializeField] private Text text_confirmPanelTitle;
        [SerializeField] private Text text_confirmTypeTitle;

        [SerializeField] private GameObject root_cf_dis;
        [SerializeField] private Image img_cf_dis_pwrBG;
        [SerializeField] private UIPanel_MatRequire panel_confirmDis;
        [SerializeField] private GameObject disassembleIncreaseBtn;
        [SerializeField] private GameObject disassembleDecreaseBtn;

        [SerializeField] private GameObject root_cf_mE;
        [SerializeField] private Image img_cf_mE_pwrBG;
        [SerializeField] private UIPanel_MatRequire panel_confirmME;
        [SerializeField] private GameObject ob_confirmMark_Mend;
        [SerializeField] private GameObject ob_confirmMark_Enhanced;

        [SerializeField] private GameObject clearWeaponEffectConfirmWindow;
        [SerializeField] private Button clearWeaponEffectOkBtn;
        [SerializeField] private Button clearWeaponEffectCancelBtn;

        [SerializeField] private MendableItemDatabase mendableItemDatabase;
        [SerializeField] private CraftDatabase craftDatabase;


        #region StateControl

        /// <summary>
        /// Current step of the dialog. OnSubmit, OnCancel, OnSubmit2, OnUpdateBtn, slot events and
        /// navigation all branch on it, so each state change must go through SwitchState or set it
        /// together with the matching UI.
        /// </summary>
        [Header("StateControl")]
        private DisassembleState _state = DisassembleState.Select;

        public enum DisassembleState
        {
            Select, //选中背包物品状态
            OnOptionMenu, //弹出分解和修复选项
            MendConfirm, //修复确认状态
            DisassembleConfirm, //分解确认状态
            WillUpgradePanelOpen, //升级to高等级流程，弹出确认Panel
            UpgradePanelOpen, //升级流程
            /// <summary>
            /// The enhance option panel is open. While it is, the dialog's UISystem handlers are
            /// unregistered and panel_upgradeSelect receives input.
            /// </summary>
            EnhanceConfirm,
            /// <summary>
            /// The clear-weapon-effect window is up; _preState holds the state restored by cancel.
            /// </summary>
            ClearWeaponEffectConfirm
        }

        /// <summary>
        /// The highlighted bag slot. Most handlers dereference it without a check once the option
        /// menu is open, so it must be set before leaving Select.
        /// </summary>
        private UIItemSlot currentSelectItem;
        /// <summary>
        /// The slot captured when a confirm panel was filled. GetItemFromOriginalBag reads this
        /// rather than currentSelectItem, so the action works on the item shown in the confirm
        /// panel.
        /// </summary>
        private UIItemSlot currentOperateItemUI;
        /// <summary>
        /// How many items of the selected stack one disassembly consumes. It stays between 1 and
        /// the stack Count and is reset to 1 on each new selection and on cancelling the
        /// disassemble confirm.
        /// </summary>
        private int currentDisassembleItemCount = 1;

        /// <summary>
        /// Scratch storage for up to four disassembly outputs, already multiplied by the chosen
        /// count; RefreshDisassembleInfo resets them before each use.
        /// </summary>
        private string _itemId1;
        private string _itemId2;
        private string _itemId3;
        private string _itemId4;
        private int _count1;
        private int _count2;
        private int _count3;
        private int _count4;

        /// <summary>
        /// Which option panel is highlighted: 0 disassemble, 1 mend, 2 enhance, and -1 for none.
        /// HighLightPanel writes it even when the requested option is unavailable.
        /// </summary>
        int currentPanelIndex = 0;

        /// <summary>
        /// Grid position of a slot: x is the column and y the row, both counted from zero in
        /// row-major order.
        /// </summary>
        public struct int2
        {
            public int x;
            public int y;

            public int2(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Set when a partner player exists. When the main player is Anling, it decides whether
        /// confirm panels also offer the Cody confirm button.
        /// </summary>
        private bool isCodyAround = false;
        MemberType mainPlayerMemberType;
        /// <summary>
        /// Materials required by the mend shown in the confirm panel. SetConfirmPanel fills it in
        /// the mend case and clears it on every call.
        /// </summary>
        List<ItemMaterial> trackItemsCache = new List<ItemMaterial>();

        /// <summary>
        /// State saved when the clear-weapon-effect window opens, so cancelling returns exactly
        /// there.
        /// </summary>
        private DisassembleState _preState;

        #endregion

        /// <summary>
        /// Intermediate prompt that offers a direct upgrade. WillUpgradePanelOpen expects a Text
        /// component on its second child.
        /// </summary>
        [Header("WillUpgradePanel")]
        [SerializeField]
        private GameObject willUpgradePanel;

        #region UnityLifeCycle

        /// <summary>
        /// The button listeners are added here rather than in OnEnable, so repeated enabling does
        /// not stack duplicate handlers.
        /// </summary>
        private void Awake()
        {
            clearWeaponEffectOkBtn.onClick.AddListener(OnClearWeaponEffectOkBtn);
            clearWeaponEffectCancelBtn.onClick.AddListener(OnClearWeaponEffectCancelBtn);
        }

        private void Start()
        {
            // Registering for device changes in Start ties it to the object's lifetime; OnDestroy
            // removes it.
            OnInitInputDeviceListen();
        }

        private void OnInitInputDeviceListen()
        {
            // Applies the current device once before listening, so the dialog starts in the right
            // mode without waiting for a change event.
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this); 
        }

        /// <summary>
        /// Each time the dialog shows, it starts back in Select with the confirm panel hidden.
        /// </summary>
        private void OnEnable()
        {
            GetComponent<SF.BaseUI>().AddReciveDataHandler(OnReceiveData);
            slotSelectEventDisposable = slotSelectEvent.AsObservable().Subscribe(OnSlotSelectEvent); 
            _state = DisassembleState.Select;
            root_confirmPanel.SetActive(false);
            // OnReceiveData fills these with Dictionary.Add, which throws on an existing key, so
            // they must be empty before new data arrives.
            dic_Anling.Clear();
            dic_Cody.Clear();
        }

        /// <summary>
        /// Waits 0.2 s of unscaled time so it still counts down while the game is paused (timeScale
        /// 0), then subscribes. If the dialog is disabled or input is registered again during the
        /// wait, this call does not subscribe.
        /// </summary>
        private async void RegistryInputAsync()
        {
            float timer = 0;
            // The pre-increment gives this call its own number. For example, if the counter was 3,
            // this call waits as 4; if OnDisable moves it to 5 during the wait, the check below
            // returns without subscribing.
            var version = ++registryInputVersion;
            while (timer < 0.2f)
            {
                timer += Time.unscaledDeltaTime;
                // Yields so later frames can run while unscaledDeltaTime accumulates toward 0.2
                // seconds.
                await Task.Yield();
            }
            if (version != registryInputVersion)
            {
                return;
            }
            
            // Both the UISystem events and the public buttons are hooked up, so keyboard/gamepad
            // input and on-screen button presses reach the same handlers.
            UISystem.SubmitEvent     += OnSubmit;
            UISystem.Submit2Event    += OnSubmit2;
            UISystem.UpgradeEvent    += OnUpdateBtn;
            UISystem.CancelEvent     += OnCancel; 
            
            PublicButtonController.Instance().AddSubmit1Listener(Submit_Select);
            PublicButtonController.Instance().AddCancelListener(OnCancel);
        }

        /// <summary>
        /// Immediate form of the registration, used when control comes back from the enhance panel
        /// or the upgrade dialog. Every call must be paired with UnRegistryInput, since adding a
        /// handler twice makes it fire twice.
        /// </summary>
        private void RegistryInput()
        {
            UISystem.SubmitEvent     += OnSubmit;
            UISystem.Submit2Event    += OnSubmit2;
            UISystem.UpgradeEvent    += OnUpdateBtn;
            UISystem.CancelEvent     += OnCancel;
            
            PublicButtonController.Instance().AddSubmit1Listener(Submit_Select);
            PublicButtonController.Instance().AddCancelListener(OnCancel);
        }

        /// <summary>
        /// Besides detaching the events, this clears all public buttons, so any caller that stays
        /// on screen must show its buttons again afterwards.
        /// </summary>
        private void UnRegistryInput()
        {
            UISystem.SubmitEvent     -= OnSubmit;
            UISystem.Submit2Event    -= OnSubmit2;
            UISystem.UpgradeEvent    -= OnUpdateBtn;
            UISystem.CancelEvent     -= OnCancel; 
            PublicButtonController.Instance().ClearPublicButtons();
        }

        private void OnDisable()
        {
            // Invalidates any pending delayed registration before the handlers are removed below.
            registryInputVersion++;
            GetComponent<SF.BaseUI>().RemoveReciveDataHandler(OnReceiveData);
            UnRegisterNavigateEvent();
            slotSelectEventDisposable?.Dispose();
            slotRightClickObserver?.Dispose();
            slotsSelectables = null;
            UnRegistryInput();
        }


        /// <summary>
        /// Disables the Selectable on every bag slot, so navigation input stays with the option
        /// panels instead of moving through the grid. The upgrade button is hidden while an item's
        /// options are open.
        /// </summary>
        private void BlockBagRoot()
        {
            slotsSelectables = _bagRoot.GetComponentsInChildren<UIItemSlot>().ToList();
            for (int i = 0; i < slotsSelectables.Count; i++)
            {
                if (slotsSelectables[i] != null)
                {
                    slotsSelectables[i].GetComponent<Selectable>().enabled = false;
                }
            }

            PublicButtonController.Instance().ShowUpdownNavigation(); 
            PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.upgrade);
        }

        /// <summary>
        /// Reverses BlockBagRoot and clears the option-mode look on the selected slot. The upgrade
        /// button is shown while the platform is below its max level or its efficiency level is
        /// still 0. For example, a platform at its max level 2 with efficiency 0 still shows it.
        /// </summary>
        private void UnBlockBagRoot()
        {
            slotsSelectables = _bagRoot.GetComponentsInChildren<UIItemSlot>().ToList();
            if (currentSelectItem != null)
            {
                currentSelectItem.OnDisassembleDeSelected();
            }
 

            for (int i = 0; i < slotsSelectables.Count; i++)
            {
                if (slotsSelectables[i] != null)
                {
                    slotsSelectables[i].GetComponent<Selectable>().enabled = true; 
                }
            }

            
            //升级解锁新功能流程
            if (platform.GetCurrentLevel() < platform.GetMaxLevel()|| platform.GetEfficencyLevel()<1)
            {
                PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.upgrade);
            }
            else
            {
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.upgrade); 
            }
        }

        /// <summary>
        /// Routes directional input to SelectDisassembleSlot. OpenOptionMenu and ClickEvent
        /// subscribe it, and cancel paths remove it, so the grid does not consume those presses
        /// while options are open.
        /// </summary>
        private void RegisterNavigateEvent()
        {
            UISystem.NavigateBtnEvent += SelectDisassembleSlot;
        }

        private void UnRegisterNavigateEvent()
        {
            UISystem.NavigateBtnEvent -= SelectDisassembleSlot;
        }

        private void ResetSlots()
        {
        }

        #endregion

        /// <summary>
        /// Only stackable items (_Stackable of 2 or more) can change the count. For example, a
        /// stack of 3 at count 2 becomes 3: outputs and power are recomputed for 3, the increase
        /// button hides and the decrease button shows. Both the main panel and the confirm panel
        /// are refreshed so they agree.
        /// </summary>
        public void IncreaseCurrentDisassembleItemCount()
        {
            var itemRef = currentSelectItem.SlotReference.GetItemReference();
            if (ItemService.GetItemPrototypeByItemId(itemRef.ItemId)._Stackable < 2)
                return;
            int totalItemCount = itemRef.Count;
            if (currentDisassembleItemCount < totalItemCount)
            {
                currentDisassembleItemCount++;
                RefreshDisassembleInfo(itemRef.GetItemInfo(), currentDisassembleItemCount);
                UpdateConfirmPanel(_disassembleMatPanelData, itemRef.ItemId, currentDisassembleItemCount);
                disassembleIncreaseBtn.SetActive(currentDisassembleItemCount < totalItemCount);
                disassembleDecreaseBtn.SetActive(currentDisassembleItemCount > 1);
            }
        }

        /// <summary>
        /// Mirror of the increase: the count never goes below 1, and the buttons are re-evaluated
        /// against the stack Count after each step.
        /// </summary>
        public void DecreaseCurrentDisassembleItemCount()
        {
            var itemRef = currentSelectItem.SlotReference.GetItemReference();
            if (ItemService.GetItemPrototypeByItemId(itemRef.ItemId)._Stackable < 2)
                return;
            if (currentDisassembleItemCount > 1)
            {
                currentDisassembleItemCount--;
                RefreshDisassembleInfo(itemRef.GetItemInfo(), currentDisassembleItemCount);
                UpdateConfirmPanel(_disassembleMatPanelData, itemRef.ItemId, currentDisassembleItemCount);
                disassembleDecreaseBtn.SetActive(currentDisassembleItemCount > 1);
                disassembleIncreaseBtn.SetActive(currentDisassembleItemCount < itemRef.Count);
            }
        }

        /// <summary>
        /// Items flagged for disassembly also need a recipe on the current platform. Unflagged
        /// items pass only if their id is one of the four listed box ids.
        /// </summary>
        private bool CheckCanDisassemble(string itemId)
        {
            if (ItemService.GetItemPrototypeByItemId(itemId).DisassembleFlag)
            {
                return GetDisassembleData(itemId) != null;
            }
            else
            {
                if (itemId == "Item_Material_Floating_Box_T01" ||
                    itemId == "Item_Material_Treasure_Box_T01" || itemId == "Item_Material_Treasure_Box_T02" ||
                    itemId == "Item_Material_Treasure_Box_T03")
                    return true;
                else return false;
            }
        }

        #region DisassembleStateBehaviour

        /// <summary>
        /// Left and right change the disassemble count only in DisassembleConfirm. Up and down move
        /// between option panels only in OnOptionMenu, skipping options that do not apply. For
        /// example, moving down from 0 goes to 1 if the item is mendable and damaged; otherwise it
        /// goes to 2 if the item is not at max level; otherwise it stays at 0.
        /// </summary>
        private void SelectDisassembleSlot(Vector2 v)
        {
            if (_state == DisassembleState.DisassembleConfirm)
            {
                if (v.x > 0)
                {
                    IncreaseCurrentDisassembleItemCount();
                }
                else if (v.x < 0)
                {
                    DecreaseCurrentDisassembleItemCount();
                }
            }

            if (_state != DisassembleState.OnOptionMenu)
                return;
            var itemRef = currentSelectItem.SlotReference.GetItemReference();
            // Up moves toward lower indices. From 2 it goes to mend when mend applies, or else to
            // disassemble when that applies; otherwise the index is unchanged.
            if (v.y > 0)
            {
                if (currentPanelIndex == 2)
                {
                    if (platform.CheckIsMendableAndNeedMend(itemRef))
                    {
                        currentPanelIndex = 1;
                    }
                    else if (CheckCanDisassemble(itemRef.ItemId))
                    {
                        currentPanelIndex = 0;
                    }
                }
                else if (currentPanelIndex == 1)
                {
                    if (CheckCanDisassemble(itemRef.ItemId))
                    {
                        currentPanelIndex = 0;
                    }
                }
            }
            else if (v.y < 0)
            {
                if (currentPanelIndex == 0)
                {
                    if (platform.CheckIsMendableAndNeedMend(itemRef))
                    {
                        currentPanelIndex = 1;
                    }
                    else if (!ItemService.CheckItemIsMaxLevel(itemRef.GetItemInfo()))
                    {
                        currentPanelIndex = 2;
                    }
                }
                else if (currentPanelIndex == 1)
                {
                    if (!ItemService.CheckItemIsMaxLevel(itemRef.GetItemInfo()))
                    {
                        currentPanelIndex = 2;
                    }
                }
            }

            // Called even when the index did not change, so the highlight and button state are
            // reapplied.
            HighLightPanel(currentPanelIndex);
        }

        /// <summary>
        /// Acts on the highlighted option. Each case repeats the availability check first, so
        /// confirming an option that cannot apply does nothing. Disassembly below the platform's
        /// required level jumps straight to the upgrade flow. Otherwise disassembly and mend must
        /// pass the material and power checks in CanEnterConfirmPanel before their confirm state
        /// opens.
        /// </summary>
        private void OnOptionConfirm(UIItemSlot slot)
        {
            ItemInfo itemInfo = slot.SlotReference.GetItemReference().GetItemInfo();
            switch (currentPanelIndex)
            {
                case 0:
                    if (GetDisassembleData(itemInfo.itemId) != null)
                    {
                        if (_state != DisassembleState.OnOptionMenu)
                            return;

                        if (platform.GetCurrentLevel() < platform.DisassembleRequireLevel)
                        {
                            SwitchState(DisassembleState.UpgradePanelOpen);
                        }
                        else
                        {
                            if (!CanEnterConfirmPanel(panel_disassembleRequire))
                                return;
                            SwitchState(DisassembleState.DisassembleConfirm);
                        }
                    }

                    break;
                case 1:
                    // Mend needs a damaged mendable item and the platform at or above
                    // MendItemRequireLevel.
                    if (platform.CheckIsMendableAndNeedMend(slot.SlotReference.GetItemReference()) &&
                        platform.GetCurrentLevel() >= platform.MendItemRequireLevel)
                    {
                        if (_state != DisassembleState.OnOptionMenu)
                            return;

                        if (platform.GetCurrentLevel() < platform.MendItemRequireLevel)
                        {
                            SwitchState(DisassembleState.WillUpgradePanelOpen);
                        }
                        else
                        {
                            if (!CanEnterConfirmPanel(panel_mendRequire))
                                return;
                            SwitchState(DisassembleState.MendConfirm);
                        }
                    }

                    break;
                case 2:
                    // Enhance is refused with a power tip when the panel reports insufficient
                    // power; items already at max level are ignored without a message.
                    if (platform.GetCurrentLevel() >= platform.EnhanceItemRequireLevel)
                    {
                        if (_state != DisassembleState.OnOptionMenu)
                            return;

                        if (!panel_enhanceRequire.PwrEnough)
                        {
                            UIService.ShowHudTip(Language.GetTheTranslation("Electric/CraftNoPower"));
                            return;
                        }
                        if (ItemService.CheckItemIsMaxLevel(itemInfo))
                        {
                            return;
                        }

                        if (platform.GetCurrentLevel() < platform.EnhanceItemRequireLevel)
                        {
                            SwitchState(DisassembleState.WillUpgradePanelOpen);
                        }
                        else
                        {
                            SwitchState(DisassembleState.EnhanceConfirm);
                        }
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Empty or null slots do not open options. The first highlighted option is the first one
        /// available, in order disassemble, mend, enhance; index 2 is the fallback even if
        /// enhancing is not possible.
        /// </summary>
        private void OpenOptionMenu(UIItemSlot slot)
        {
            if (slot == null) return;
            if (slot.IsEmpty)
            {
                return;
            }
            
            _state = DisassembleState.OnOptionMenu;
            BlockBagRoot();
            RegisterNavigateEvent();

            ItemReference reference = slot.SlotReference.GetItemReference();
            int enableIndex = 0;
            if (CheckCanDisassemble(reference.ItemId))
            {
                enableIndex = 0;
            }
            else if (platform.CheckIsMendableAndNeedMend(reference))
            {
                enableIndex = 1;
            }
            else
            {
                enableIndex = 2;
            }

            HighLightPanel(enableIndex);
            slot.OnDisassembleSelected();
        }

        #endregion

        /// <summary>
        /// Toggles raycasts and interactivity together with the option menu, so the dialog is
        /// frozen while another panel owns the screen.
        /// </summary>
        private void SetInteract(bool enable)
        {
            canvasGroup.blocksRaycasts = enable;
            canvasGroup.interactable = enable;
            optionMenu.SetInteract(enable);
        }

        /// <summary>
        /// Pointer entry into the option panels. It enters OnOptionMenu with the same setup as
        /// OpenOptionMenu if needed, then highlights the clicked panel.
        /// </summary>
        public void ClickEvent(int index)
        {
            if (_state != DisassembleState.OnOptionMenu)
            {
                _state = DisassembleState.OnOptionMenu;
                BlockBagRoot();
                RegisterNavigateEvent();
                currentSelectItem.OnDisassembleSelected();
                HighLightPanel(index);
            }
            else
            {
                HighLightPanel(index);
            }
        }

        /// <summary>
        /// Each case changes the highlight only when that option applies, yet currentPanelIndex is
        /// set to the requested index either way. Case 2 reads needEnhance from the last
        /// RefreshEnhanceInfo. When the item is at max level, the submit button is replaced by the
        /// cannot-enhance text. Index -1 clears all highlights and restores submit.
        /// </summary>
        private void HighLightPanel(int index)
        {
            switch (index)
            {
                case 0:
                    if ( CheckCanDisassemble(currentSelectItem.SlotReference.GetItemReference().ItemId))
                    {
                        panel_disassembleRequire.SetHightlight(true);
                        panel_mendRequire.SetHightlight(false);
                        panel_enhanceRequire.SetHightlight(false);
                        PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.submit1);
                        PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.cantEnhanceText);
                    }
                    break;
                case 1:
                    if (platform.CheckIsMendableAndNeedMend(currentSelectItem.SlotReference.GetItemReference()) &&
                        platform.GetCurrentLevel() >= platform.MendItemRequireLevel)
                    {
                        panel_disassembleRequire.SetHightlight(false);
                        panel_mendRequire.SetHightlight(true);
                        panel_enhanceRequire.SetHightlight(false);
                        PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.submit1);
                        PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.cantEnhanceText);
                    }

                    break;
                case 2:
                    if (needEnhance &&
                        platform.GetCurrentLevel() >= platform.EnhanceItemRequireLevel)
                    {
                        panel_disassembleRequire.SetHightlight(false);
                        panel_mendRequire.SetHightlight(false);
                        panel_enhanceRequire.SetHightlight(true);
                        if (ItemService.CheckItemIsMaxLevel(currentSelectItem.SlotReference.GetItemReference().GetItemInfo()))
                        {
                            PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.submit1);
                            PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.cantEnhanceText);

                        }
                    }

                    break;
                default:
                    panel_disassembleRequire.SetHightlight(false);
                    panel_mendRequire.SetHightlight(false);
                    panel_enhanceRequire.SetHightlight(false);
                    PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.submit1);
                    PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.cantEnhanceText);
                    break;
            }

            currentPanelIndex = index;
        }


        /// <summary>
        /// Main submit. In confirm states it acts as whichever main confirm button SetConfirmPanel
        /// made active: Anling's when Anling is the main player, otherwise Cody's.
        /// </summary>
        private void OnSubmit()
        { 
            switch (_state)
            {
                case DisassembleState.Select:
                    Submit_Select();
                    break;
                case DisassembleState.MendConfirm:
                case DisassembleState.DisassembleConfirm:
                case DisassembleState.EnhanceConfirm:
                    if (PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.anlingMainConfirm))
                    {
                        Submit_ConfirmAnling(string.Empty);
                    }
                    else if (PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.codyMainConfirm))
                    {
                        Submit2_ConfirmCody(string.Empty);
                    }
                    break;
                case DisassembleState.WillUpgradePanelOpen:
                    WillUpgradePanelOnSubmit();
                    break;
                case DisassembleState.OnOptionMenu:
                    Submit_Select();
                    break;
                case DisassembleState.ClearWeaponEffectConfirm:
                    OnClearWeaponEffectOkBtn();
                    break;
            }
        }

        /// <summary>
        /// Secondary submit works only while the Cody confirm button is shown, which
        /// SetConfirmPanel does only for an Anling main player with a partner present.
        /// </summary>
        private void OnSubmit2()
        {
            if (!PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.codyConfirm))
                return;                            
            switch (_state)
            {
                case DisassembleState.MendConfirm:
                case DisassembleState.DisassembleConfirm:
                case DisassembleState.EnhanceConfirm:
                    if (mainPlayerMemberType == MemberType.Anling)
                    {
                        Submit2_ConfirmCody(string.Empty);
                    }

                    break;
            }
        }

        /// <summary>
        /// Opens the upgrade flow only from Select, and only when the upgrade button is visible and
        /// the intermediate prompt is not already up.
        /// </summary>
        private void OnUpdateBtn()
        {
            if (willUpgradePanel.activeSelf) return;
            if (!PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.upgrade))
                return;
            switch (_state)
            {
                case DisassembleState.Select:
                    SwitchState(DisassembleState.UpgradePanelOpen);
                    break;
            }
        }

        /// <summary>
        /// Runs the pending action, which may close the dialog on success, then returns to Select
        /// whatever the action's outcome.
        /// </summary>
        public void OnClearWeaponEffectOkBtn()
        {
            clearWeaponEffectConfirmWindow.SetActive(false);
            _confirmAction?.Invoke();
            _state = DisassembleState.Select;
        }

        public void OnClearWeaponEffectCancelBtn()
        {
            clearWeaponEffectConfirmWindow.SetActive(false);
            // Returns to the confirm state that opened the window; the action stays stored but
            // does not run.
            _state = _preState;
        }

        public void ShowOptionMenuStateButtons()
        {
            PublicButtonController.Instance().ShowUpdownNavigation();
            PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.submit1);
            PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.cancel);
        }

        /// <summary>
        /// Clears all public buttons first; each case then shows the buttons for the state it
        /// returns to. In Select, cancel closes the dialog. From OnOptionMenu it goes back to
        /// browsing the bag and reselects the current slot for the EventSystem.
        /// </summary>
        void OnCancel()
        {
            Debug.Log(_state);
            PublicButtonController.Instance().ClearPublicButtons();
            switch (_state)
            {
                case DisassembleState.Select:
                    Cancel_QuitDialog();
                    break;
                case DisassembleState.OnOptionMenu:
                    optionMenu.Close();
                    UnBlockBagRoot();
                    PublicButtonController.Instance().ShowFullNavigation();
                    PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.submit1);
                    PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.cancel);
                    UnRegisterNavigateEvent();
                    HighLightPanel(-1);
                    _state = DisassembleState.Select;
                    if (currentSelectItem != null)
                    {
                        EventSystem.current.SetSelectedGameObject(currentSelectItem.gameObject);                                                
                    }
                    break;
                // Cancel_BackToSelection sets the state to Select while the option-menu buttons
                // are shown again.
                case DisassembleState.MendConfirm:
                    Cancel_BackToSelection();
                    if (currentSelectItem != null)
                    {
                        EventSystem.current.SetSelectedGameObject(currentSelectItem.gameObject);
                    }
                    HighLightPanel(-1);
                    ShowOptionMenuStateButtons();
                    break;
                // Resets the count to 1 and recomputes the panel, so the main view stops showing
                // multiplied outputs and power.
                case DisassembleState.DisassembleConfirm:
                    Cancel_BackToSelection();
                        if (currentSelectItem != null)
                        {
                            EventSystem.current.SetSelectedGameObject(currentSelectItem.gameObject);
                        }
                    ShowOptionMenuStateButtons();
                    currentDisassembleItemCount = 1;
                    RefreshDisassembleInfo(currentSelectItem.SlotReference.GetItemReference().GetItemInfo());
                    HighLightPanel(-1);

                    break;
                // ShowEnhanceSelectPanel(false) overwrites the Select set above with OnOptionMenu
                // and re-registers input.
                case DisassembleState.EnhanceConfirm:
                    _state = DisassembleState.Select;
                    if (currentSelectItem != null)
                    {
                        EventSystem.current.SetSelectedGameObject(currentSelectItem.gameObject);
                    }
                    ShowEnhanceSelectPanel(false);
                    ShowOptionMenuStateButtons();
                    break;
                case DisassembleState.ClearWeaponEffectConfirm:
                    OnClearWeaponEffectCancelBtn();
                    break;
                case DisassembleState.WillUpgradePanelOpen:
                    WillUpgradePanelOnCancel();
                    break;
                // The upgrade dialog handles its own cancel while this dialog's input is
                // unregistered.
                case DisassembleState.UpgradePanelOpen:
                    break;
            }
        }

        /// <summary>
        /// Also bound to the public submit button. In Select it opens options for the current slot,
        /// in OnOptionMenu it confirms the highlighted option, and in EnhanceConfirm it forwards to
        /// the enhance panel.
        /// </summary>
        void Submit_Select()
        {
            if (_state == DisassembleState.Select)
            { 
                OpenOptionMenu(currentSelectItem);
            }
            else if (_state == DisassembleState.OnOptionMenu)
            {
                OnOptionConfirm(currentSelectItem);
            }else if (_state == DisassembleState.EnhanceConfirm)
            {
                panel_upgradeSelect.OnSubmit();
            }
        }

        /// <summary>
        /// Before the action is built, the item's equip slot type is looked up and Anling unequips
        /// that slot whenever the item has one. This happens before any weapon-effect confirmation.
        /// The option string is passed through only for enhancing.
        /// </summary>
        public void Submit_ConfirmAnling(string option)
        {
            SoundsManager.PlayMenuHighLightSound();
            var theItem = GetItemFromOriginalBag();

            var CharacterAnling = CharacterService.GetAnling();
            var cSlot = ItemService.GetItemEquipSlotType(theItem.ItemId);
            if (cSlot != null)
            {
                CharacterAnling.UnEquip(cSlot.Value);
            }

            switch (_state)
            {
                case DisassembleState.MendConfirm:
                    _confirmAction = () => { HandlePlayerMendItem(CharacterAnling); };
                    break;
                case DisassembleState.DisassembleConfirm:
                    // The closure reads currentDisassembleItemCount when it runs, so a count
                    // changed before the weapon-effect window is confirmed is the one used.
                    _confirmAction = () =>
                    {
                        HandlePlayerDisassemble(CharacterAnling, currentDisassembleItemCount);
                    };
                    break;
                case DisassembleState.EnhanceConfirm:
                    _confirmAction = () => HandlePlayerEnhance(CharacterAnling, option);
                    break;
            }

            DoActionOrOpenConfirmWindow();

   
        }

        /// <summary>
        /// Weapons carrying a poison or paralysis effect must go through the confirmation window,
        /// which saves the current state to _preState. All other items run the action at once.
        /// </summary>
        void DoActionOrOpenConfirmWindow()
        {
            ItemReference theItem = GetItemFromOriginalBag();
            //是武器就打开二次确认面板
            var itemInfo = theItem.GetItemInfo();
            if (ItemService.CheckWeaponWithPoisonDamageEffect(itemInfo)
                || ItemService.CheckWeaponWithParalyzedEffect(itemInfo))
            {
                clearWeaponEffectConfirmWindow.SetActive(true);
                _preState = _state;
                _state = DisassembleState.ClearWeaponEffectConfirm;
            }
            else
            {
                _confirmAction?.Invoke();
            }
        }

        /// <summary>
        /// Last action built by a confirm; both the immediate path and the clear-weapon-effect OK
        /// button invoke it.
        /// </summary>
        private Action _confirmAction;

        /// <summary>
        /// Same flow as the Anling confirm, acting as Cody, but no equipment is removed first.
        /// </summary>
        public void Submit2_ConfirmCody(string optionKey)
        {
            SoundsManager.PlayMenuHighLightSound();
            var CharacterCody = CharacterService.GetCody();
            switch (_state)
            {
                case DisassembleState.MendConfirm:
                    _confirmAction = () => HandlePlayerMendItem(CharacterCody);
                    break;
                case DisassembleState.DisassembleConfirm:
                    _confirmAction = () => HandlePlayerDisassemble(CharacterCody, currentDisassembleItemCount);
                    break;
                case DisassembleState.EnhanceConfirm:
                    _confirmAction = () => HandlePlayerEnhance(CharacterCody, optionKey);
                    break;
            }

            DoActionOrOpenConfirmWindow();
        }

        /// <summary>
        /// The item is resolved when the action runs, via currentOperateItemUI. If the platform
        /// does not report OnCraftFinished, its message is shown as a tip and the dialog stays
        /// open; on success the dialog closes.
        /// </summary>
        void HandlePlayerDisassemble(IPlayer player, int count)
        {
            ItemReference itemRef = GetItemFromOriginalBag();
            Debug.Log(itemRef.ItemId);
            var resultString = string.Empty;
            var craftResult = platform.HandlePlayerDisassemble(player, itemRef, count, out resultString);
            if (craftResult != CraftResult.OnCraftFinished) // 不成功
            {
                UIService.ShowHudTip(resultString);
                return;
            }
            Close();
        }

        /// <summary>
        /// Same result handling as disassembly: a failure shows the platform's message and stays, a
        /// success closes.
        /// </summary>
        void HandlePlayerMendItem(IPlayer player)
        {
            ItemReference itemRef = GetItemFromOriginalBag();
            var resultString = string.Empty;
            var craftResult = platform.HandlePlayerMendItem(player, itemRef,out resultString);
            if (craftResult != CraftResult.OnCraftFinished) // 不成功
            {
                UIService.ShowHudTip(resultString);
                return;
            }
            Close();
        }

        /// <summary>
        /// On success the enhance panel is hidden before the dialog closes. It is hidden by
        /// ShowEnhanceSelectPanel(false), which also sets OnOptionMenu and registers input again,
        /// before Close.
        /// </summary>
        void HandlePlayerEnhance(IPlayer player, string optionKey)
        {
            ItemReference itemRef = GetItemFromOriginalBag();
            var resultString = string.Empty;
            var craftResult = platform.HandlePlayerEnhanceItem(player, itemRef,out resultString,optionKey);
            if (craftResult != CraftResult.OnCraftFinished) // 不成功
            {
                UIService.ShowHudTip(resultString);
                return;
            }

            ShowEnhanceSelectPanel(false);
            Close();
        }

        void Cancel_QuitDialog()
        {
            Close();
        }

        /// <summary>
        /// Re-enables the bag slots first, so the next opening does not start with their
        /// Selectables disabled, then hides the dialog by its name and shuts the enhance panel.
        /// </summary>
        void Close()
        {
            //关闭之前先解除Mask
            UnBlockBagRoot();
            GameUI.Instance.Dialog.Hide("Dialog_DisassembleV2");
            CloseEnhancePanel();
        }

        /// <summary>
        /// Restores the bag grid, stops routing navigation to the options and returns to Select,
        /// which also hides the confirm panel.
        /// </summary>
        void Cancel_BackToSelection()
        {
            UnBlockBagRoot();
            UnRegisterNavigateEvent();
            SwitchState(DisassembleState.Select);
        }


        /// <summary>
        /// Sets the state before doing that state's UI work, so code running inside it already sees
        /// the new state. Entering Select reselects the current slot, or the first slot when none
        /// is selected. It also stops any scroll tween and sets the scrollbar value to 1; all of
        /// this is skipped when the bag is empty.
        /// </summary>
        private void SwitchState(DisassembleState targetState)
        {
            _state = targetState;
            switch (targetState)
            {
                case DisassembleState.Select:
                    ShowConfirmPanel(false);
                    if (slots_Anling.Count > 0)
                    {
                        if (currentSelectItem != null)
                        {
                            SetSlotSelect(currentSelectItem);
                            EventSystem.current.SetSelectedGameObject(currentSelectItem.gameObject);
                        }
                        else
                        {
                            SetSlotSelect(slots_Anling[0]);
                            EventSystem.current.SetSelectedGameObject(slots_Anling[0].gameObject);                            
                        }

                        if (_scrowTween != null)
                        {
                            _scrowTween.Kill();
                            _scrowTween = null;
                        }

                        _bagScrowBar.value = 1;
                    }

                    break;
                case DisassembleState.MendConfirm:
                    SetConfirmPanel(_mendMatPanelData, currentSelectItem.SlotReference.GetItemReference().ItemId,targetState);
                    ShowConfirmPanel(true);
                    break;
                case DisassembleState.DisassembleConfirm:
                    SetConfirmPanel(_disassembleMatPanelData,
                        currentSelectItem.SlotReference.GetItemReference().ItemId,targetState);
                    ShowConfirmPanel(true);
                    // Increase starts visible for any stackable item and decrease starts hidden,
                    // because the count begins at 1.
                    var shouldShowIncreaseBtn =
                        ItemService.GetItemPrototypeByItemId(currentSelectItem.SlotReference.GetItemReference().ItemId)
                            ._Stackable > 1;
                    disassembleIncreaseBtn.SetActive(shouldShowIncreaseBtn);
                    disassembleDecreaseBtn.SetActive(false);
                    PublicButtonController.Instance().ShowLeftRightNavigation();
                    break;
                case DisassembleState.EnhanceConfirm:
                    ShowEnhanceSelectPanel(true);
                    break;
                case DisassembleState.WillUpgradePanelOpen:
                    WillUpgradePanelOpen();
                    break;
                case DisassembleState.UpgradePanelOpen:
                    UpgradePanelOpen();
                    break;
            }
        }

        /// <summary>
        /// Hides the enhance panel if visible and always asks it to close its own confirm panel.
        /// </summary>
        private void CloseEnhancePanel()
        {
            if (panel_upgradeSelect.gameObject.activeSelf)
            {
                panel_upgradeSelect.gameObject.SetActive(false);
            }

            panel_upgradeSelect.CloseConfirmPanel();
        }

        /// <summary>
        /// Input ownership passes to the enhance panel: enabling sends it the selected slot and
        /// unregisters this dialog's handlers. Disabling returns to OnOptionMenu and registers them
        /// again. Calls must alternate, or handlers are added twice or left removed.
        /// </summary>
        public void ShowEnhanceSelectPanel(bool enable)
        {
            if (enable)
            {
                panel_upgradeSelect.SendData(currentSelectItem);
                UnRegistryInput();
            }
            else
            {
                _state = DisassembleState.OnOptionMenu;
                if (slots_Anling.Count > 0)
                {
                    if (_scrowTween != null)
                    {
                        _scrowTween.Kill();
                        _scrowTween = null;
                    }
    
                    _bagScrowBar.value = 1;
                }

                RegistryInput();
            }

            panel_upgradeSelect.gameObject.SetActive(enable);
        }

        private void ShowConfirmPanel(bool enable)
        {
            root_confirmPanel.SetActive(enable);
        }

        /// <summary>
        /// Refreshes only the disassemble confirm panel when the count changes. It copies power
        /// text and visibility from the main disassemble panel and shows mainItemCount on the
        /// target cell.
        /// </summary>
        void UpdateConfirmPanel(List<UIPanel_MatRequireData> panelData, string targetItemId,int mainItemCount = 1)
        {
            //处理有无能源情况
            panel_confirmDis.text_pwrCost.text = panel_disassembleRequire.pwrCost;
            panel_confirmDis.text_pwrCostTitle.enabled = panel_confirmDis.text_pwrCost.enabled =
                img_cf_dis_pwrBG.enabled = panel_disassembleRequire.PwrOn;


            string title = Language.GetTheTranslation("UI/Disassemble/Titel");

            text_confirmPanelTitle.text = Language.GetTheTranslation("UI/Disassemble/Confirm");
            text_confirmTypeTitle.text = title;

            MaterialCellData data = null;
                data = new MaterialCellData()
                {
                    name= Language.GetTheTranslation("Item/" + targetItemId),
                    icon = ItemService.GetItemIcon(targetItemId),
                    isGray = false,
                    count = mainItemCount.ToString()
                };

            panel_confirmDis.SetDatas(panelData.ToArray(), data);
        }

        /// <summary>
        /// Fills the confirm panel for mend or disassembly and records the slot being acted on. It
        /// hides submit and navigation and shows confirm buttons by main player: Anling gets her
        /// own confirm plus Cody's when a partner exists, while a Cody main player gets only the
        /// Cody main confirm.
        /// </summary>
        void SetConfirmPanel(List<UIPanel_MatRequireData> panelData, string targetItemId, DisassembleState type)
        {
            trackItemsCache.Clear();

            MaterialCellData data = null;
            // The disassemble layout and the mend/enhance layout share the panel root; exactly one
            // of the two is active.
            root_cf_dis.gameObject.SetActive(type == DisassembleState.DisassembleConfirm);
            root_cf_mE.gameObject.SetActive(!(type == DisassembleState.DisassembleConfirm));
            ob_confirmMark_Enhanced.gameObject.SetActive(type == DisassembleState.EnhanceConfirm);
            ob_confirmMark_Mend.gameObject.SetActive(type == DisassembleState.MendConfirm);

            switch (type)
            {
                case DisassembleState.MendConfirm:
                    panel_confirmME.text_pwrCost.text = panel_mendRequire.pwrCost;
                    panel_confirmME.text_pwrCostTitle.enabled = panel_confirmME.text_pwrCost.enabled =
                        img_cf_mE_pwrBG.enabled = panel_mendRequire.PwrOn;


                    string title_mended = string.Format(Language.GetTheTranslation("Fix"), "");

                    text_confirmPanelTitle.text = Language.GetTheTranslation("UI/Fix/Confirm");
                    text_confirmTypeTitle.text = title_mended;

                    for (int i = 0; i < panelData.Count; i++)
                    {
                        trackItemsCache.Add(new ItemMaterial
                        {
                            itemId = panelData[i]._itemId,
                            count = panelData[i]._count
                        });
                    }

                    // When the prototype's _ItemBrokenId is set, that id supplies the target icon;
                    // otherwise the item's own id does.
                    var itemId = SingletonData.ItemDatabase.GetPrototype(targetItemId)._ItemBrokenId;
                    var theMendedItem = string.IsNullOrEmpty(itemId) ? targetItemId : itemId;
                    data = new MaterialCellData()
                    {
                        name= Language.GetTheTranslation("Item/" + targetItemId),
                        icon = ItemService.GetItemIcon(theMendedItem),
                        isGray = false,
                        count = 1.ToString()
                    };
                    panel_confirmME.SetDatas(panelData.ToArray(), data);

                    break;
                case DisassembleState.DisassembleConfirm:
                    panel_confirmDis.text_pwrCost.text = panel_disassembleRequire.pwrCost;
                    panel_confirmDis.text_pwrCostTitle.enabled = panel_confirmDis.text_pwrCost.enabled =
                        img_cf_dis_pwrBG.enabled = panel_disassembleRequire.PwrOn;


                    string title_disasembled = Language.GetTheTranslation("UI/Disassemble/Titel"); 
                    text_confirmPanelTitle.text = Language.GetTheTranslation("UI/Disassemble/Confirm");
                    text_confirmTypeTitle.text = title_disasembled;
                    data = new MaterialCellData()
                    {
                        name= Language.GetTheTranslation("Item/" + targetItemId),
                        icon = ItemService.GetItemIcon(targetItemId),
                        isGray = false,
                        count = 1.ToString()
                    };
                    panel_confirmDis.SetDatas(panelData.ToArray(), data);
                    break;
                case DisassembleState.WillUpgradePanelOpen:
                    break;
                case DisassembleState.UpgradePanelOpen:
                    break;
                case DisassembleState.EnhanceConfirm:
                    break;
            }

            currentOperateItemUI = currentSelectItem;

            PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.submit1);
            PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.navigation);

            if (mainPlayerMemberType == MemberType.Anling)
            {
                PublicButtonController.Instance()
                    .AddAnlingMainConfirmListener(() => { Submit_ConfirmAnling(string.Empty); }, true);
                if (isCodyAround)
                {
                    PublicButtonController.Instance().AddCodyConfirmListener(() => { Submit2_ConfirmCody(string.Empty); }, true);
                }
                else
                {
                    PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.codyConfirm);
                }

                PublicButtonController.Instance()
                    .HideButton(PublicButtonController.PublicButtonType.codyMainConfirm);
            }
            else
            {
                PublicButtonController.Instance()
                    .HideButton(PublicButtonController.PublicButtonType.anlingMainConfirm);
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.codyConfirm);
                PublicButtonController.Instance()
                    .AddCodyMainConfirmListener(() => { Submit2_ConfirmCody(string.Empty); }, true);
            }
        }


        /// <summary>
        /// Lets other code choose the slot that confirm actions act on and drops the cached mend
        /// materials.
        /// </summary>
        public void SetCurrentOperateItemUI(UIItemSlot item)
        {
            trackItemsCache.Clear();
            currentOperateItemUI = item;
        }

        #region Data

        /// <summary>
        /// Entry point when the dialog is shown with data; args[0] must be a
        /// DisassemblePlatformBehaviour, since the following line reads it at once. It resets
        /// selection and panels, rebuilds the bag from the inventory, fixes button texts for the
        /// platform level and enters Select. Input is then registered after a short delay.
        /// </summary>
        private async void OnReceiveData(object[] args)
        {
            willUpgradePanel.SetActive(false);
            SetInteract(true);
            // Clears any selection left from a previous opening before slots are rebuilt.
            SetSlotSelect(null);
            mainPlayerMemberType = CharacterService.GetMainPlayer().GetMemberType();
            isCodyAround = CharacterService.GetPartnerPlayer() != null;
            platform = args[0] as DisassemblePlatformBehaviour;
            text_title.text = LanguageService.GetTranslation(platform.DisassemblePlatformIdPrefix + "_" + platform.GetCurrentLevel());
            ClearAllBags();
            optionMenu.Close();
            HighLightPanel(-1);

            // Only items accepted by FilterDisassembleItem reach the bag; the wrapper's itemRef is
            // all that is read below.
            List<CraftScrollItemData> BagItemRef = InventoryService.CommonInventory.GetAllItemReference()
                .FilterDisassembleItem().Select(x => new CraftScrollItemData() { refMode = true, itemRef = x }).ToList();
            // The slot count must be set before EnsureSlotCount, which sizes the UI list from
            // bag_mainPlayer.SlotCount.
            bag_mainPlayer.SetBagSlotCount(BagItemRef.Count);
            EnsureSlotCount();
            for (int i = 0; i < BagItemRef.Count; i++)
            {
                var extraData = BagItemRef[i];
                ItemReference item = extraData.itemRef;
                bag_mainPlayer.SetSlotItem(new ItemSlotReference(bag_mainPlayer, i), item.GetItemInfo());
                // Key i matches both bag slot i and UI slot i, which CheckSlotEquiped and
                // GetItemFromOriginalBag rely on.
                dic_Anling.Add(i, item);
            }

            RefreshBag(bag_mainPlayer, slots_Anling);
            RebuildOneBagSlotNavigation(slots_Anling);
            PublicButtonController.Instance().ShowFullNavigation();
            PublicButtonController.Instance().AddUpgradeListener(OnUpdateBtn);
            //升级解锁新功能流程
            if (platform.GetCurrentLevel() < platform.GetMaxLevel() || platform.GetEfficencyLevel()<1)
            {
                PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.upgrade);
            }
            else
            {
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.upgrade);
            }

            text_mendRequireUpdate.gameObject.SetActive(platform.GetCurrentLevel() < platform.MendItemRequireLevel);
            text_enhanceRequireUpdate.gameObject.SetActive(platform.GetCurrentLevel() < platform.EnhanceItemRequireLevel);
            // At level 0 the button reads as the translated fix text with its placeholder removed;
            // from level 1 it reads as upgrade.
            PublicButtonController.Instance()
                .SetUpgradeText(platform.GetCurrentLevel() == 0
                    ? LanguageService.GetTranslation("Fix").Replace("{0}","")
                    : LanguageService.GetTranslation("UI/Op/Upgrade"));

            SwitchState(DisassembleState.Select);


            // At level 0 the mask blocks item operations, and after the delay the upgrade flow
            // opens on its own through OnUpdateBtn.
            cantOperateMask.SetActive(platform.GetCurrentLevel() == 0);

            if (platform.GetCurrentLevel() == 0)
            {
                // Same versioning as RegistryInputAsync: disabling the dialog during the 0.2
                // second Task.Delay cancels the registration and the automatic upgrade prompt.
                var version = ++registryInputVersion;
                await Task.Delay(TimeSpan.FromSeconds(0.2f));
                if (version != registryInputVersion)
                {
                    return;
                }
                RegistryInput();
                OnUpdateBtn();
            }
            else
            {
                RegistryInputAsync();
            }

            slotsSelectables = null;
        }

        /// <summary>
        /// A new Bag each time, so no slot from a previous platform or inventory state carries
        /// over.
        /// </summary>
        void ClearAllBags()
        {
            bag_mainPlayer = new Undying.Inventory.Bag();
            bag_mainPlayer.RemoveAllSlots();
        }

        /// <summary>
        /// Each UI slot is refreshed twice. The first call binds it to bag slot i. The second
        /// passes the equipped flag, which CheckSlotEquiped computes from the slot index set by the
        /// first call. Requires at least bag.SlotCount UI slots, which EnsureSlotCount provides.
        /// </summary>
        void RefreshBag(Bag bag, List<UIItemSlot> slots)
        {
            for (int i = 0; i < bag.SlotCount; i++)
            {
                UIItemSlot uiSlot = slots[i];
                uiSlot.Refresh(new ItemSlotReference(bag, i));
                uiSlot.Refresh(uiSlot.SlotReference, CheckSlotEquiped(uiSlot) != (MemberType)(-1));
            }
        }

        /// <summary>
        /// Array form: binds each UI slot to the given reference and sets its equipped flag, with
        /// the same length requirement on slots.
        /// </summary>
        void RefreshBag(ItemSlotReference[] slotRefs, List<UIItemSlot> slots)
        {
            for (int i = 0; i < slotRefs.Length; i++)
            {
                UIItemSlot uiSlot = slots[i];
                uiSlot.Refresh(slotRefs[i], CheckSlotEquiped(uiSlot) != (MemberType)(-1));
            }
        }

        /// <summary>
        /// Makes the UI slot list exactly the target length. Missing slots come from the pooler and
        /// are parented under the root; extras are destroyed from the end. For example, 5 slots and
        /// a target of 3 destroys the last two.
        /// </summary>
        void EnsureSlotCount()
        {
            void Check(List<UIItemSlot> slotList, Transform slotRoot, int targetCount)
            {
                if (slotList.Count < targetCount)
                {
                    int addCount = targetCount - slotList.Count;
                    for (int i = 0; i < addCount; i++)
                    {
                        GameObject slot = slotPooler.GetPooledObject("Slot");
                        slot.transform.SetParent(slotRoot);
                        slot.SetActive(true);
                        UIItemSlot uiSlot = slot.GetComponent<UIItemSlot>();
                        slotList.Add(uiSlot);
                    }
                }
                else
                {
                    int removeCount = slotList.Count - targetCount;
                    for (int i = 0; i < removeCount; i++)
                    {
                        var item = slotList[slotList.Count - 1];
                        Destroy(item.gameObject);
                        slotList.Remove(item);
                    }
                }
            }

            Check(slots_Anling, _bagRoot.transform, bag_mainPlayer.SlotCount);
        }

        /// <summary>
        /// Returns the member type of the player who has the slot's item equipped. (MemberType)(-1)
        /// means no one, which RefreshBag compares against.
        /// </summary>
        MemberType CheckSlotEquiped(UIItemSlot uiItemSlot)
        {
            ItemReference itemRef;

            var index = uiItemSlot.SlotReference.SlotIndex;
            if (slots_Anling.Contains(uiItemSlot) && dic_Anling.ContainsKey(index))
            {
                itemRef = dic_Anling[index];
                var thePlayer = CharacterService.GetMainPlayer();
                if (thePlayer.CheckItemIsEquipped(itemRef))
                {
                    return thePlayer.GetMemberType();
                }
            }

            if (slots_Cody.Contains(uiItemSlot) && dic_Cody.ContainsKey(index))
            {
                itemRef = dic_Cody[index];
                var thePlayer = CharacterService.GetPartnerPlayer();
                if (thePlayer.CheckItemIsEquipped(itemRef))
                {
                    return thePlayer.GetMemberType();
                }
            }

            return (MemberType)(-1);
        }

        /// <summary>
        /// Maps the slot captured for the operation back to its inventory ItemReference. A slot
        /// from any other container logs an error and yields a default ItemReference.
        /// </summary>
        ItemReference GetItemFromOriginalBag()
        {
            ItemSlotReference reference = currentOperateItemUI.SlotReference;
            object cont = reference.slotContainer;
            if (cont == bag_mainPlayer)
            {
                return dic_Anling[reference.SlotIndex];
            }
            else
            {
                Debug.LogError("Cant find ItemRef for Disassemble");
            }

            return new ItemReference();
        }

        #endregion

        #region NavigationLogic

        /// <summary>
        /// Filled by BlockBagRoot and UnBlockBagRoot with the slots under _bagRoot; set to null
        /// again after receiving data and on disable.
        /// </summary>
        private List<UIItemSlot> slotsSelectables = new List<UIItemSlot>();

        /// <summary>
        /// Links each slot to its row-major neighbours in a grid of constraintCount columns. For
        /// example, with 3 columns and 7 slots, index 4 is (1,1): left is 3, right 5, up 1, and
        /// down would be 7, which is out of range. Directions with no neighbour are left as they
        /// were.
        /// </summary>
        void RebuildOneBagSlotNavigation(List<UIItemSlot> slots)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                UIItemSlot self = slots[i];
                int2 theCoordinate = GetCoordinateByIndex(i);
                //Left
                int2 leftCoordinate = new int2(theCoordinate.x - 1, theCoordinate.y);
                var leftSlot = GetSlotByCoordinate(slots, leftCoordinate);
                //up
                int2 upCoordinate = new int2(theCoordinate.x, theCoordinate.y - 1);
                var upSlot = GetSlotByCoordinate(slots, upCoordinate);
                //right
                int2 rightCoordinate = new int2(theCoordinate.x + 1, theCoordinate.y);
                UIItemSlot rightSlot = null;
                
                    rightSlot = GetSlotByCoordinate(slots, rightCoordinate);
               
               
                //down
                int2 downCoordinate = new int2(theCoordinate.x, theCoordinate.y + 1);
                var downSlot = GetSlotByCoordinate(slots, downCoordinate);

                if (leftSlot)
                {
                    self.SetNavigation(UIItemSlot.NavigationDirection.Left, leftSlot.GetSelectable());
                }

                if (upSlot)
                {
                    self.SetNavigation(UIItemSlot.NavigationDirection.Up, upSlot.GetSelectable());
                }

                if (rightSlot)
                {
                    self.SetNavigation(UIItemSlot.NavigationDirection.Right, rightSlot.GetSelectable());
                }

                if (downSlot)
                {
                    self.SetNavigation(UIItemSlot.NavigationDirection.Down, downSlot.GetSelectable());
                }
            }
        }

        /// <summary>
        /// Joins two grids side by side: the last column of the Anling grid links right to the
        /// first column of the Cody grid in the same row, and back. The last column is fixed by
        /// line = 3 here, while coordinates come from constraintCount.
        /// </summary>
        void ReBuildTwoBagNavigation()
        {
            int line = 3; //每行个数

            for (int i = 0; i < slots_Anling.Count; i++)
            {
                UIItemSlot slot = slots_Anling[i];
                int2 theCoordinate = GetCoordinateByIndex(i);

                if (theCoordinate.x == line - 1)
                {
                    int2 rightCoordinate = new int2(0, theCoordinate.y);
                    var rightSlot = GetSlotByCoordinate(slots_Cody, rightCoordinate);
                    if (rightSlot != null)
                    {
                        slot.SetNavigation(UIItemSlot.NavigationDirection.Right, rightSlot.GetSelectable());
                    }
                }
            }

            for (int i = 0; i < slots_Cody.Count; i++)
            {
                UIItemSlot slot = slots_Cody[i];
                int2 theCoordinate = GetCoordinateByIndex(i);
                if (theCoordinate.x == 0)
                {
                    int2 leftCoordinate = new int2(line - 1, theCoordinate.y);
                    var leftSlot = GetSlotByCoordinate(slots_Anling, leftCoordinate);
                    if (leftSlot != null)
                    {
                        slot.SetNavigation(UIItemSlot.NavigationDirection.Left, leftSlot.GetSelectable());
                    }
                }
            }
        }

        /// <summary>
        /// Row-major position. For example, with constraintCount 4, index 9 gives column 1, row 2.
        /// A negative index maps to (0,0).
        /// </summary>
        int2 GetCoordinateByIndex(int index)
        {
            if (index < 0) return new int2(0, 0);
            int line = _bagRoot.constraintCount;
            var y = index / line;
            return new int2(index % line, y);
        }

        /// <summary>
        /// Returns null for any coordinate off the grid. For example, with 7 slots and 3 columns:
        /// maxRow is 2, (0,2) gives index 6, and (1,2) gives index 7, which is rejected because it
        /// is not below the count.
        /// </summary>
        UIItemSlot GetSlotByCoordinate(List<UIItemSlot> slots, int2 coordinate)
        {
            int y = coordinate.y;
            int x = coordinate.x;
            if (y < 0 || x < 0) return null;
            int line = _bagRoot.constraintCount;
            if (x >= line) return null;
            int maxRow = slots.Count / line;
            if (y > maxRow) return null;
            int index = y * line + x;
            if (index >= slots.Count) return null;
            return slots[index];
        }

        public DisassembleState GetDisassembleState()
        {
            return _state;
        }

        #endregion

        #region OperateControl

        /// <summary>
        /// A null slot clears the info panels. Picking the already-selected slot does nothing
        /// further. Otherwise the previous slot loses its selected and option-mode looks, and the
        /// new slot is selected, scrolled into view and has its panels recomputed.
        /// </summary>
        void SetSlotSelect(UIItemSlot slot)
        {
            if (slot == null)
            {
                ClearSelectInfo();
            }

            if (slot == currentSelectItem)
                return;

            if (currentSelectItem)
            {
                currentSelectItem.SetSelect(false); //如果选中第二个就直接取消第一个选中状态,且以下会设置正确
            }

            if (currentSelectItem != null)
            {
                currentSelectItem.OnDisassembleDeSelected();
            }

            currentSelectItem = slot;
            if (slot != null)
            {
                slot.SetSelect(true);
                slot.GetComponent<Selectable>().Select();

                RectTransform rect = slot.GetComponent<RectTransform>();
                // A negative value means no scroll is needed; otherwise the scrollbar is tweened
                // to it over 0.1 seconds.
                float scrollValue = UIService.GetScrollBarValue_Vertical(_srollRect, rect, 1.3f);

                if (scrollValue >= 0)
                {
                    if (_scrowTween != null)
                    {
                        _scrowTween.Kill();
                        _scrowTween = null;
                    }

                    _scrowTween = DOTween.To(() => _bagScrowBar.value, x =>
                    {
                        _bagScrowBar.value = x;
                    }, scrollValue, 0.1f).SetUpdate(true).Play();
                }

                RefreshDisassembleAndMendInfo(slot);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
                ClearSelectInfo();
            }
        }

        /// <summary>
        /// Resets the side panels to the empty look. The cleared mend list is used as an empty
        /// array for both requirement panels.
        /// </summary>
        private void ClearSelectInfo()
        {
            text_nothingOperate.enabled = true;
            _itemInfoPanel.ClearInfo();
            _mendMatPanelData.Clear();
            panel_disassembleRequire.SetDatas(_mendMatPanelData.ToArray(), null, false);
            panel_mendRequire.SetDatas(_mendMatPanelData.ToArray(), null, false);
            icon_targetItem.UpdateContent(null, false, true);
            panel_disassembleRequire.gameObject.SetActive(false);
            panel_mendRequire.gameObject.SetActive(false);
            panel_enhanceRequire.gameObject.SetActive(false);
        }


        /// <summary>
        /// Selection from the pooled slots' event only counts while browsing or in the option menu,
        /// so confirm and upgrade states keep their item.
        /// </summary>
        void OnSlotSelectEvent(GameObject slotObj)
        {
            if (_state != DisassembleState.Select && _state != DisassembleState.OnOptionMenu)
            {
                return;
            }


            UIItemSlot _thisSlot = slotObj.GetComponent<UIItemSlot>();
            if (_thisSlot != null)
            {
                _thisSlot.SlotReference.GetItemSlot();

                _itemInfoPanel.Refresh_BaseInfo(_thisSlot);
                SetSlotSelect(_thisSlot);
            }
        }

        /// <summary>
        /// Right click selects the slot if needed and opens its options directly.
        /// </summary>
        void OnSlotRightClickEvent(GameObject slotObj)
        {
            if (_state != DisassembleState.Select && _state != DisassembleState.OnOptionMenu)
            {
                return;
            }

            UIItemSlot _thisSlot = slotObj.GetComponent<UIItemSlot>();

            if (_thisSlot != currentSelectItem)
            {
                SetSlotSelect(_thisSlot);
            }

            OpenOptionMenu(_thisSlot);
        }
        #endregion


        /// <summary>
        /// Shows the item icon, or an empty cell when the slot has no item, then recomputes all
        /// three panels for a count of 1.
        /// </summary>
        void RefreshDisassembleAndMendInfo(UIItemSlot uiSlot)
        {
            ItemReference itemRef = uiSlot.SlotReference.GetItemReference();
            if (string.IsNullOrEmpty(itemRef.ItemId))
            {
                icon_targetItem.UpdateContent(null, false, true);
            }
            else
            {
                icon_targetItem.UpdateContent(new MaterialCellData()
                {
                    count = "1",
                    icon = ItemService.GetItemIcon(itemRef.ItemId),
                    isGray = false
                }, false, false);
            }

            text_nothingOperate.enabled = false;
            panel_disassembleRequire.gameObject.SetActive(true);
            panel_mendRequire.gameObject.SetActive(true);
            panel_enhanceRequire.gameObject.SetActive(true);
            currentDisassembleItemCount = 1;
            RefreshDisassembleInfo(itemRef.GetItemInfo());
            RefreshMendInfo(itemRef);
            RefreshEnhanceInfo(uiSlot);
        }

        /// <summary>
        /// Builds the disassemble panel for Count items. Items that cannot be disassembled only get
        /// masks and return early. Outputs come from the recipe for the item's endurance state, and
        /// each output count is multiplied by Count. For example, outputs A×2 and B×1 with Count 3
        /// list A 6 and B 3. Power is the recipe cost times Count, adjusted for a Cody main player.
        /// </summary>
        void RefreshDisassembleInfo(ItemInfo item, int Count = 1)
        {
            _disassembleMatPanelData.Clear();

            bool isValidItem = false;
            float powerCost = 0;
            if (!string.IsNullOrEmpty(item.itemId))
            {
                int endureLevel = DisassemblePlatformBehaviour.GetItemEnduranceState(item);

                bool canDisassemble = CheckCanDisassemble(item.itemId);

                bool needHideRes = false;
                // The four listed box ids always count as disassemblable here and show a single
                // hidden placeholder instead of their outputs.
                if (item.itemId == "Item_Material_Floating_Box_T01" ||
                    item.itemId == "Item_Material_Treasure_Box_T01" || item.itemId == "Item_Material_Treasure_Box_T02" ||
                    item.itemId == "Item_Material_Treasure_Box_T03")
                {
                    needHideRes = true;
                    canDisassemble = true;
                }

                panel_disassembleRequire.SetMasks(!canDisassemble);
                panel_disassembleRequire.SetHint(!canDisassemble);

                if (!canDisassemble)
                {
                    return;
                }

                var data = GetDisassembleData(item.itemId);
                ItemInfo[] itemArr = data?.GetDisassembleOutput(endureLevel);
                if (data != null)
                {
                    isValidItem = true;
                    if (needHideRes)//活力包需要隐藏掉分解出来的物品
                    {
                        var hideData = new MaterialCellData()
                        {
                            name = "",
                            count = "",
                            icon = hideResultItemIcon,
                            isGray = false
                        };
                        UIPanel_MatRequireData panelData = new UIPanel_MatRequireData()
                        {
                            _data = hideData,
                            _count = 0,
                            _itemId = "",
                        };
                        _disassembleMatPanelData.Add(panelData);
                    }
                    else
                    {
                        _itemId1 = string.Empty;
                        _itemId2 = string.Empty;
                        _itemId3 = string.Empty;
                        _itemId4 = string.Empty;
                        _count1 = 0;
                        _count2 = 0;
                        _count3 = 0;
                        _count4 = 0;

                        UIPanel_MatRequireData CreateMatRequireData(int count, string itemId)
                        {
                            var res = new MaterialCellData()
                            {
                                name = Language.GetTheTranslation("Item/" + itemId),
                                count = count.ToString(),
                                icon = ItemService.GetItemIcon(itemId),
                                isGray = false
                            };
                            UIPanel_MatRequireData panelData = new UIPanel_MatRequireData()
                            {
                                _data = res,
                                _count = count,
                                _itemId = itemId,
                            };
                            return panelData;
                        }

                        // Only the first four outputs are shown; entries with an empty id or a
                        // count of zero or less are dropped below.
                        if (itemArr.Length > 0)
                        {
                            _itemId1 = itemArr[0].itemId;
                            _count1 = itemArr[0].count * Count;
                        }

                        if (itemArr.Length > 1)
                        {
                            _itemId2 = itemArr[1].itemId;
                            _count2 = itemArr[1].count * Count;
                        }

                        if (itemArr.Length > 2)
                        {
                            _itemId3 = itemArr[2].itemId;
                            _count3 = itemArr[2].count * Count;
                        }

                        if (itemArr.Length > 3)
                        {
                            _itemId4 = itemArr[3].itemId;
                            _count4 = itemArr[3].count * Count;
                        }


                        if (!string.IsNullOrEmpty(_itemId1) && _count1 > 0)
                        {
                            _disassembleMatPanelData.Add(CreateMatRequireData(_count1, _itemId1));
                        }

                        if (!string.IsNullOrEmpty(_itemId2) && _count2 > 0)
                        {
                            _disassembleMatPanelData.Add(CreateMatRequireData(_count2, _itemId2));
                        }

                        if (!string.IsNullOrEmpty(_itemId3) && _count3 > 0)
                        {
                            _disassembleMatPanelData.Add(CreateMatRequireData(_count3, _itemId3));
                        }

                        if (!string.IsNullOrEmpty(_itemId4) && _count4 > 0)
                        {
                            _disassembleMatPanelData.Add(CreateMatRequireData(_count4, _itemId4));
                        }
                    }

                    // For example, a recipe cost of 5 with Count 3 gives 15 before the Cody
                    // adjustment.
                    powerCost = data.GetPowerCost() * Count;

                    if (CharacterService.GetMainPlayer().GetMemberType() == MemberType.Cody)
                    {
                        powerCost = CodyService.ModifyDisassemblePowerCost(powerCost);
                    }
                }
            }

            MaterialCellData targetData = null;
            targetData = new MaterialCellData()
            {
                name = Language.GetTheTranslation("Item/" + item.itemId),
                icon = ItemService.GetItemIcon(item.itemId),
                isGray = false,
                count = Count.ToString()
            };
            panel_disassembleRequire.SetDatas(_disassembleMatPanelData.ToArray(), targetData, true);
            bool infinitePower = platform.InfinitePower;
            bool powerOff = !platform.HasPower;
            float remainPower = platform.RemainingPower;
            panel_disassembleRequire.SetPowerCost(powerCost, infinitePower, powerOff, remainPower);
            // The mask stays on when no recipe was found, including the box ids when the platform
            // has no recipe for them.
            panel_disassembleRequire.SetMasks(!isValidItem);
            panel_disassembleRequire.SetHint(!isValidItem);

            // Disassembly consumes no extra materials, so only the power result can fail.
            bool result0 = true;
            bool result1 = PowerCheckEnough(powerCost, remainPower, infinitePower, powerOff);


            panel_disassembleRequire.SetResult(result0, result1);
        }

        /// <summary>
        /// The recipe comes from the current platform, so the same item may disassemble on one
        /// platform and not on another.
        /// </summary>
        private IDisassembleData GetDisassembleData(string itemId)
        {
            return platform.GetRecipe(itemId);
        }

        /// <summary>
        /// Builds the mend panel. It needs the platform at or above MendItemRequireLevel, mend data
        /// for the item or its _ItemBrokenId, a positive max endurance and some missing endurance.
        /// Each material row shows owned/needed in green or red, and enoughMatToMend ANDs every
        /// row, starting from true.
        /// </summary>
        void RefreshMendInfo(ItemReference itemRef)
        {
            bool platformCanMendItem = platform.GetCurrentLevel() >=
                                       platform.MendItemRequireLevel; //平台状态是否允许修复物品，当前等级大于修复需求等级
            bool canMend = false;
            bool enoughMatToMend = true;

            UIPanel_MatRequireData CreateMatRequireData(int haveCount, int needCount, string itemId)
            {
                string color = haveCount >= needCount ? "#94C793" : "#D54343";
                string suffix = $"<color={color}>{haveCount}</color>/{needCount}";

                var res = new MaterialCellData()
                {
                    name = Language.GetTheTranslation("Item/" + itemId),
                    count = suffix,
                    icon = ItemService.GetItemIcon(itemId),
                    isGray = false
                };
                UIPanel_MatRequireData panelData = new UIPanel_MatRequireData()
                {
                    _data = res,
                    _count = needCount,
                    _itemId = itemId,
                };
                return panelData;
            }

            _mendMatPanelData.Clear();
            MaterialCellData targetData = null;
            float powerCost = 0;
            if (platformCanMendItem && !string.IsNullOrEmpty(itemRef.ItemId))
            {
                MendableItemData data = mendableItemDatabase.GetData(itemRef.ItemId);
                if (data == null)
                {
                    var prototype = ItemService.GetItemPrototypeByItemId(itemRef.ItemId);
                    string mendedItemId = prototype._ItemBrokenId;
                    data = mendableItemDatabase.GetData(mendedItemId);
                }

                if (itemRef.GetMaxEndurance() > 0)
                {
                    float currentPercent = itemRef.GetEndurancePercent();
                    // For example, 75% endurance gives 25, which each GetMatNNum turns into a
                    // required count; a fully repaired item gives 0, so it cannot be mended.
                    float missingPercent = (1 - currentPercent) * 100;
                    canMend = data != null && missingPercent > 0;
                    if (canMend)
                    {
                        //悦灵屋的修复要免除宝匣子物品消耗
                        var currentLevelId = LevelService.GetCurrentLevelId();
                        // In the two listed level ids, inventory counts are queried with the
                        // current level id as an extra argument; elsewhere that argument is null.
                        var currentLevelIsAnlingHouse = currentLevelId == "AnLing_House_L1" ||
                                                        currentLevelId == "AnLing_House_L2";

                        if (!string.IsNullOrEmpty(data.Mat1))
                        {
                            int currentCount = InventoryService.GetInventoryItemCount(
                                data.Mat1,
                                currentLevelIsAnlingHouse ? new[] { LevelService.GetCurrentLevelId() } : null);
                            int costCount = data.GetMat1Num(missingPercent);
                            _mendMatPanelData.Add(CreateMatRequireData(currentCount, costCount, data.Mat1));
                            enoughMatToMend &= currentCount >= costCount;
                        }

                        if (!string.IsNullOrEmpty(data.Mat2))
                        {
                            int currentCount = InventoryService.GetInventoryItemCount(
                                data.Mat2,
                                currentLevelIsAnlingHouse ? new[] { LevelService.GetCurrentLevelId() } : null);
                            int costCount = data.GetMat2Num(missingPercent);
                            _mendMatPanelData.Add(CreateMatRequireData(currentCount, costCount, data.Mat2));
                            enoughMatToMend &= currentCount >= costCount;
                        }

                        if (!string.IsNullOrEmpty(data.Mat3))
                        {
                            int currentCount = InventoryService.GetInventoryItemCount(
                                data.Mat3,
                                currentLevelIsAnlingHouse ? new[] { LevelService.GetCurrentLevelId() } : null);
                            int costCount = data.GetMat3Num(missingPercent);
                            _mendMatPanelData.Add(CreateMatRequireData(currentCount, costCount, data.Mat3));
                            enoughMatToMend &= currentCount >= costCount;
                        }

                        if (!string.IsNullOrEmpty(data.Mat4))
                        {
                            int currentCount = InventoryService.GetInventoryItemCount(
                                data.Mat4,
                                currentLevelIsAnlingHouse ? new[] { LevelService.GetCurrentLevelId() } : null);
                            int costCount = data.GetMat4Num(missingPercent);
                            _mendMatPanelData.Add(CreateMatRequireData(currentCount, costCount, data.Mat4));
                            enoughMatToMend &= currentCount >= costCount;
                        }

                        var theItem = SingletonData.ItemDatabase.GetPrototype(itemRef.ItemId);

                        var itemId = theItem._ItemBrokenId;
                        var theMendedItem = string.IsNullOrEmpty(itemId) ? itemRef.ItemId : itemId;
                        targetData = new MaterialCellData()
                        {
                            count = "1",
                            icon = ItemService.GetItemIcon(theMendedItem),
                            isGray = false
                        };
                        powerCost = data.Power;
                    }
                }
            }

            bool infinitePower = platform.InfinitePower;
            bool powerOff = !platform.HasPower;
            float remainPower = platform.RemainingPower;
            panel_mendRequire.SetPowerCost(powerCost, infinitePower, powerOff, remainPower);
            panel_mendRequire.SetDatas(_mendMatPanelData.ToArray(), targetData);
            // Masked when the platform or the item cannot mend. The hint shows only when the
            // platform could mend but this item cannot, so a low-level platform shows no
            // item-specific hint.
            panel_mendRequire.SetMasks(!platformCanMendItem || !canMend);
            panel_mendRequire.SetHint(platformCanMendItem && !canMend);

            bool result1 = PowerCheckEnough(powerCost, remainPower, infinitePower, powerOff);

            panel_mendRequire.SetResult(enoughMatToMend, result1);
        }

        /// <summary>
        /// Whether the selected item has any enhance options. RefreshEnhanceInfo sets it and
        /// HighLightPanel reads it for index 2.
        /// </summary>
        private bool needEnhance = false;

        /// <summary>
        /// Fills the enhance panel. Options are counted into the reused array, and the cost passed
        /// here is 0. The power result is therefore true unless the platform is off, which is
        /// forced to false. The panel is masked below EnhanceItemRequireLevel, and the hint shows
        /// when no options exist on a capable platform.
        /// </summary>
        void RefreshEnhanceInfo(UIItemSlot itemRef)
        {
            panel_enhanceRequire.ClearInfo();
            int optionCount = SingletonData.ItemUpgradeDatabase
                .GetEnhanceOptionsNonAlloc(itemRef.SlotReference.ItemId, tempEnhanceOptionArray);
            bool platformCanEnhance = platform.GetCurrentLevel() >= platform.EnhanceItemRequireLevel;
            var itemInfo = itemRef.SlotReference.GetItemReference().GetItemInfo();
            bool canEnhance = ItemService.CheckItemIsMaxLevel(itemInfo);

            float powerCost = 0;
            bool result0 = true;
            bool infinitePowerEnhance = platform.InfinitePower;
            bool powerOffEnhance = !platform.HasPower;
            float remainPowerEnhance = platform.RemainingPower;
            panel_enhanceRequire.SetPowerCost(powerCost, infinitePowerEnhance, powerOffEnhance, remainPowerEnhance);
            needEnhance = optionCount != 0;
            panel_enhanceRequire.SetDatas(itemRef);
            panel_enhanceRequire.SetMasks(!platformCanEnhance);
            panel_enhanceRequire.SetHint(optionCount == 0 && platformCanEnhance);

            bool result1 = powerOffEnhance
                ? false
                : PowerCheckEnough(powerCost, remainPowerEnhance, infinitePowerEnhance, powerOffEnhance);

            panel_enhanceRequire.SetResult(result0, result1);
        }


        /// <summary>
        /// Reused buffer for GetEnhanceOptionsNonAlloc; the returned count says how many entries
        /// are valid.
        /// </summary>
        private ItemEnhanceOption[] tempEnhanceOptionArray = new ItemEnhanceOption[5];

        /// <summary>
        /// Hands control to the shared upgrade dialog. This one becomes non-interactive and drops
        /// its input. Each consumption entry pairs the inventory count for the current level with
        /// the required count. Cancel closes this dialog entirely; reopen restores it.
        /// </summary>
        void UpgradePanelOpen()
        {
            SetInteract(false);
            UnRegistryInput();

            var platformUpgradeKey =
                platform.DisassemblePlatformIdPrefix + "_" + (platform.GetCurrentLevel() + 1);

            List<ConsumeItemData> consumeDatas = new List<ConsumeItemData>();
            foreach (var material in platform.GetUpgradeMaterials())
            {
                consumeDatas.Add(new ConsumeItemData(material.itemId,
                    InventoryService.GetInventoryItemCount(material.itemId,
                        new[] { LevelService.GetCurrentLevelId() }),
                    material.count));
            }

            Action cancel = () => Close();
            // On return it goes back to the option menu if that is still open, otherwise to
            // Select. It then restores interaction and input and stops routing navigation to the
            // options.
            Action reopen = () =>
            {
                UnBlockBagRoot();
                HighLightPanel(-1);
                if (optionMenu.gameObject.activeSelf)
                {
                    _state = DisassembleState.OnOptionMenu;
                }
                else
                {
                    SwitchState(DisassembleState.Select);
                }

                SetInteract(true);
                RegistryInput();
                UnRegisterNavigateEvent();
            };
            Action generateData = null;

            var upgradeInfoText = platform.GetUpgradeInfoText();
            string title = upgradeInfoText.Item1;
            string subTitle = platform.GetCurrentLevel() > 0
                ? Language.GetTheTranslation(upgradeInfoText.Item2)
                : Language.GetTheTranslation("UI_Craft_FixAlert");
            UpgradeInfoPack upgradeData = new UpgradeInfoPack()
            {
                _upgradeType = CommonUpgradableType.DisassemblePlatform,
                craftPlatformId = platform.DisassemblePlatformId,
                _disable = false,
                _title = title,
                _subTitle = subTitle,
                _list = consumeDatas.ToArray(),
                _costTime = 10,
                _costPwr = 0
            };

            // The efficiency upgrade is offered disabled until the platform has reached level 1.
            bool enableUpgradeEnhance = platform.GetCurrentLevel() > 0;
            var efficiencyUpgradeInfoText = platform.GetEfficiencyUpgradeInfoText();
            string title2 = efficiencyUpgradeInfoText.Item1;
            string subTitle2 = platform.GetCurrentLevel() > 0
                ? Language.GetTheTranslation(efficiencyUpgradeInfoText.Item2)
                : Language.GetTheTranslation("UI_Craft_FixAlert");

            List<ConsumeItemData> consumeDatas2 = new List<ConsumeItemData>();
            foreach (var material in platform.GetEfficiencyUpgradematerials())
            {
                consumeDatas2.Add(new ConsumeItemData(material.itemId,
                    InventoryService.GetInventoryItemCount(material.itemId,
                        new[] { LevelService.GetCurrentLevelId() }),
                    material.count));
            }

            UpgradeInfoPack upgradeData2 = new UpgradeInfoPack()
            {
                _upgradeType = CommonUpgradableType.DisassembleEfficiency ,
                _disable = !enableUpgradeEnhance,
                craftPlatformId = platform.DisassembleEfficiencyId,
                _title = title2,
                _subTitle = subTitle2,
                _list = consumeDatas2.ToArray(),
                _costTime = 10,
                _costPwr = 0
            };
            platform.subUpgradeDisassemblePlatformId = title2;


            // At level 1 with efficiency 0, the dialog is given the efficiency pack; in every
            // other case it gets the level upgrade pack.
            if (platform.GetCurrentLevel() == 1 && platform.GetEfficencyLevel() == 0)
            {
                GameUI.Instance.Dialog.Show("Dialog_UpgradePanel").SendData(PlatformUpgradeType.Disassemble,
                    platform, "UI/Upgrade/DisassemblePlatformOption", cancel, reopen, generateData, upgradeData2);
            }
            else
            {
                GameUI.Instance.Dialog.Show("Dialog_UpgradePanel").SendData(PlatformUpgradeType.Disassemble,
                    platform, "UI/Upgrade/DisassemblePlatformOption", cancel, reopen, generateData, upgradeData);
            }
        }

        /// <summary>
        /// Prompt shown when an option needs a higher platform level; the headline names the next
        /// level's translated title.
        /// </summary>
        void WillUpgradePanelOpen()
        {
            SetInteract(false);
            willUpgradePanel.SetActive(true);
            willUpgradePanel.transform.GetChild(1).GetComponent<Text>().text =
                string.Format(LanguageService.GetTranslation("UI_Upgrade_Direct_Headline"),
                    LanguageService.GetTranslation(platform.DisassemblePlatformIdPrefix +
                                                   "_" + (platform.GetCurrentLevel() + 1).ToString()));
        }

        void WillUpgradePanelClose()
        {
            SetInteract(true);
            willUpgradePanel.SetActive(false);
        }

        /// <summary>
        /// Accepting moves on to the full upgrade flow.
        /// </summary>
        public void WillUpgradePanelOnSubmit()
        {
            WillUpgradePanelClose();
            SwitchState(DisassembleState.UpgradePanelOpen);
        }

        public void WillUpgradePanelOnCancel()
        {
            WillUpgradePanelClose();
            // Declining returns to the option menu with the same item.
            _state = DisassembleState.OnOptionMenu;
        }

        /// <summary>
        /// Evaluated in order. A cost of 0 or less always passes, even with power off. Infinite
        /// power passes, no power fails, and otherwise the remaining power must cover the cost. For
        /// example, cost 10 with 8 remaining fails, and with 10 remaining it passes.
        /// </summary>
        private bool PowerCheckEnough(float cost, float remain, bool infinityPower, bool powerOff)
        {
            if (cost <= 0)
            {
                return true;
            }

            if (infinityPower)
            {
                return true;
            }
            else
            {
                if (powerOff)
                    return false;
                return remain >= cost;
            }
        }

        /// <summary>
        /// A free-disassembly platform skips both checks; this holds for mend too, since mend uses
        /// this method. Otherwise materials are checked before power, and the first failure shows
        /// its tip and blocks the confirm state.
        /// </summary>
        private bool CanEnterConfirmPanel(UIPanel_MatRequire panel)
        {
            if (platform.IsFreeDisassemble)
                return true;
            if (!panel.MatEnough)
            {
                UIService.ShowHudTip(Language.GetTheTranslation("UI/Craft/NotEnoughMaterial"));
                return false;
            }

            if (!panel.PwrEnough)
            {
                UIService.ShowHudTip(Language.GetTheTranslation("Electric/CraftNoPower"));
                return false;
            }

            return true;
        }

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
        }
    }
}

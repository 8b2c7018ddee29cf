/*
 * Drives a cooking-platform dialog. It shows a CookPlatformBehaviour's material area and the
 * current recipe's craft area as UI slots. Selection, submit, right-click menu and drag-and-drop
 * input become calls that move items between those two areas. After each move the view is rebuilt
 * from the behaviour by BehaviourDataToUISlots, so slot contents are read back rather than patched
 * in place. OnReceiveData must run first, because it stores the behaviour that most other methods
 * read. Confirming opens a panel that tries to cook or clean water for the main player or a
 * partner; upgrading hands the behaviour's upgrade data to a separate upgrade dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SF;
using Cinemachine;
using Undying.Actor;
using UnityAtomsCustom;
using Undying.Reactive;
using DG.Tweening;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine.EventSystems;
using System;
using System.Threading.Tasks;

namespace Undying
{
    public class Dialog_Cook : MonoBehaviour, IInputDeviceChangeListener
    {
        /// <summary>
        /// Assigned in OnReceiveData from the first data argument. Refreshes, moves, menus and
        /// title switches all dereference it, so they can only run after data has been received.
        /// </summary>
        private CookPlatformBehaviour cookPlatformBehaviour;
        /// <summary>
        /// Toggled by SetInteract: it blocks raycasts and interaction while the confirm panel or
        /// upgrade dialog is open, and enables them again when those return.
        /// </summary>
        [SerializeField] private CanvasGroup canvasGroup;

        #region Event
        [Header("事件")]
        [SerializeField] private GameObjectEvent dropEvent;
        /// <summary>
        /// Shared drag state. OnDropEvent ignores any drop while its Value is null, so drops only
        /// count during an active drag.
        /// </summary>
        [SerializeField] private GameObjectVariable draggingObject;
        [SerializeField] private GameObjectEvent slotSelectEvent; 
        [SerializeField] private GameObjectEvent slotRightClickEvent;
        /// <summary>
        /// Subscriptions made in OnEnable and disposed in OnDisable. The null-conditional dispose
        /// covers a disable that comes before any enable.
        /// </summary>
        private IDisposable slotSelectEventDisposable;
        private IDisposable slotRightClickObserver;
        private IDisposable dropEventObserver; 
        #endregion

        #region Data 模块数据
        [Header("数据")]
        [SerializeField] private ItemAttributeHandleCenter attributeHandleCenter;
        #endregion

        #region Panel Panel组件设置

        [Header("Panel")]
        [SerializeField] private GameObject itemCountExceedPanel;
        /// <summary>
        /// Set up once in Awake with three callbacks: main-player craft, partner craft, and a back
        /// action that restores buttons and interaction.
        /// </summary>
        [SerializeField] private UICookConfirmPanel confirmPanel;
        [SerializeField] private GameObject cantCookMask;
        #endregion

        #region Title 标题组件设置

        /// <summary>
        /// Tab widgets whose array index is cast directly to RecipeType in OnTitleButtonSelect. The
        /// array length is also the upper bound used by OnTitleArrowSelect.
        /// </summary>
        [Header("Title")]
        [SerializeField] private UICookTitle[] titles;
        [SerializeField] private Text titleTitleText;
        [SerializeField] private Text leftArrowText;
        [SerializeField] private Text rightArrowText;

        #endregion
        #region Left Part 左侧材料栏组件设置

        [Header("Left Part")] 
        [SerializeField] private Text titleText;
        [SerializeField] private Text desText;
        [SerializeField] private Transform foodMaterialGridRoot;
        /// <summary>
        /// Filled in Awake in child order under foodMaterialGridRoot, so a slot's list index is the
        /// material-area index passed to the behaviour.
        /// </summary>
        private List<UIItemSlot> foodMaterialUISlots; //材料栏位Slot组件
        #endregion

        #region Mid Part 中间材料栏组件设置
        /// <summary>
        /// Indexed by the integer value of CurrentRecipeType. Only the entry at that index is
        /// shown, and its placeSlots are the craft-area slots for the active recipe.
        /// </summary>
        [Header("Mid Part")]
        [SerializeField] private UICookMidPart[] midParts;
        #endregion

        #region Right Part 右侧合成栏栏组件设置

        [Header("Right Part")] 
        [SerializeField] private Text outputText; //输出物文本内容
        [SerializeField] private Text outputDesText;//输出物描述描述
        [SerializeField] private ItemAttributeList outputAttributeList;//输出物属性列表

        [SerializeField] private GameObject apPanel;
        [SerializeField] private Text apCostText;
        [SerializeField] private GameObject timePanel;
        [SerializeField] private Text timeCostText;
        /// <summary>
        /// costs[j] is paired with the active mid part's placeSlots[j] when an output exists, so
        /// this list needs at least as many entries as any mid part has place slots.
        /// </summary>
        [SerializeField] private List<UICostItem> costs;//所有合成物需要的数量设置
        #endregion

        #region Buttons 按钮组件设置
        [Header("Buttons")]
        [SerializeField] private OptionMenu optionMenu; //右键菜单组件
        #endregion

        /// <summary>
        /// Recomputed by UpdateSelectState each time the selection changes. OnSubmit,
        /// TryOpenOptionMenu and OnDropEvent then use it to decide which direction items move.
        /// </summary>
        private UISelectState selectState = UISelectState.Material; //通过此属性来判断是在合成区还是材料区
        private UIItemSlot currentSelectedSlot;
        private bool isDragging;

        /// <summary>
        /// 当前选中的slot
        /// </summary>
        private UIItemSlot CurrentSelectedSlot
        {
            get => currentSelectedSlot;
            // Assigning null or the slot already selected does nothing. Close's assignment of null
            // therefore leaves the previous slot stored.
            set
            {
                if (value != null && value != currentSelectedSlot)
                {
                    // The drag handlers move from the old slot to the new one, so only the
                    // selected slot's drag begin and end reach OnDragBeginEvent and
                    // OnDragEndEvent, and handlers are never added twice.
                    if (currentSelectedSlot != null)
                    {
                        if (currentSelectedSlot.TryGetComponent<DragableUI>(out var prevSlotDragableComp))
                        {
                            prevSlotDragableComp.OnDragBegin -= OnDragBeginEvent;
                            prevSlotDragableComp.OnDragEnd -= OnDragEndEvent;
                        }
                        currentSelectedSlot.SetSelect(false);
                    }
                    // The field must be updated before UpdateSelectState and
                    // RefreshLeftPartItemInfo run, because both read the new selection.
                    currentSelectedSlot = value;
                    currentSelectedSlot.SetSelect(true);
                    // Also moves Unity's UI selection, so keyboard or gamepad navigation continues
                    // from the slot chosen here.
                    currentSelectedSlot.GetComponent<Selectable>().Select();
                    UpdateSelectState(value);

                    RefreshLeftPartItemInfo();

                    if (currentSelectedSlot.TryGetComponent<DragableUI>(out var slotDragableComp))
                    {
                        slotDragableComp.OnDragBegin += OnDragBeginEvent;
                        slotDragableComp.OnDragEnd += OnDragEndEvent;
                    }
                }
            }
        }

        #region Lifecycle
        private void Awake()
        {
            // Registers OnReceiveData on the sibling BaseUI, which is how the behaviour to display
            // reaches this dialog.
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);

            foodMaterialUISlots = new List<UIItemSlot>();
            for (int i = 0; i < foodMaterialGridRoot.childCount; i++)
            {
                foodMaterialUISlots.Add(foodMaterialGridRoot.GetChild(i).GetComponent<UIItemSlot>());
            }

            // The first two callbacks return whether crafting succeeded back to the panel and
            // close the whole dialog only on success. On failure, the craft method has already
            // shown a HUD tip.
            confirmPanel.SetupAction(() => {             
                SoundsManager.PlayMenuHighLightSound();
                bool success = MainPlayerDo(); 
                if (success)
                {
                    Close(); 
                }
                return success;
            }, 
            () => {
                
                SoundsManager.PlayMenuHighLightSound();
                bool success = PartnerDo(); 
                if (success)
                {
                    Close();                    
                }
                return success;
            },
            () => { 
                // The third callback runs when leaving the confirm panel. It re-registers the
                // public buttons, rebuilds the slots and undoes SetInteract(false) from
                // OpenConfirmPanel.
                PublicButtonController.Instance().AddCancelListener(OnCancel, true);
                PublicButtonController.Instance().AddUpgradeListener(OnUpgradeBtn, true);
                PublicButtonController.Instance().AddSubmit1Listener(OnSubmit, true);
                PublicButtonController.Instance().AddSubmit2Listener(OnConfirm, false); 

                BehaviourDataToUISlots();
                SetInteract(true);
            });
            // Starts with the confirm panel hidden. Many handlers return early while it is active.
            confirmPanel.Close(); 
        }

        private void Start()
        {
            //监听控制逻辑
            OnInitInputDeviceListen();
        }

        private void OnInitInputDeviceListen()
        {
            // Applies the current device's arrow labels immediately, because the listener
            // registered next only fires on later device changes.
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this); 
        }

        private void OnEnable()
        {

            // Global UI input events are subscribed only while enabled and are removed in the same
            // set in OnDisable.
            UISystem.SubmitEvent += OnSubmit;

            UISystem.Submit_Sort += OnConfirm;

            UISystem.UpgradeEvent += OnUpgradeBtn;
            UISystem.CancelEvent += OnCancel;
            UISystem.PageLeftEvent += OnPageLeft;
            UISystem.PageRightEvent += OnPageRight;
           
            slotSelectEventDisposable = slotSelectEvent.AsObservable().Subscribe(OnSlotSelect);
            slotRightClickObserver = slotRightClickEvent.AsObservable().Subscribe(OnSlotRightClickEvent);
            dropEventObserver = dropEvent.AsObservable().Subscribe(OnDropEvent);
        }

        private void OnDisable()
        {
            // Clears the shared public buttons when the dialog goes away. OnReceiveData and the
            // back actions register them again on the next open.
            PublicButtonController.Instance().ClearPublicButtons();

            UISystem.SubmitEvent -= OnSubmit;
            UISystem.Submit_Sort -= OnConfirm;

            UISystem.UpgradeEvent -= OnUpgradeBtn;
            UISystem.CancelEvent -= OnCancel;
            UISystem.PageLeftEvent -= OnPageLeft;
            UISystem.PageRightEvent -= OnPageRight;
 
            slotSelectEventDisposable?.Dispose();
            slotRightClickObserver?.Dispose();
            dropEventObserver?.Dispose();
        }

        /// <summary>
        /// Entry point for each opening. args[0] is cast with as, and is then used directly as the
        /// CookPlatformBehaviour.
        /// </summary>
        private void OnReceiveData(object[] args)
        { 
            //重新设置相关状态
            SetInteract(true);
            PublicButtonController.Instance().AddCancelListener(OnCancel, true);
            PublicButtonController.Instance().AddUpgradeListener(OnUpgradeBtn, true);
            PublicButtonController.Instance().AddSubmit1Listener(OnSubmit, true);
            PublicButtonController.Instance().AddSubmit2Listener(OnConfirm, false);

            //提示UI传递来的数据
            cookPlatformBehaviour = args[0] as CookPlatformBehaviour;
            cookPlatformBehaviour.OpenCookPlatform();

            // The header key is built from the level number: for example, Level 2 gives
            // "UI_Cook_Header_Lv2".
            titleTitleText.text = LanguageService.GetTranslation("UI_Cook_Header_Lv" + cookPlatformBehaviour.Level);

            // At level 0 the upgrade button reads as the "Fix" translation with its "{0}"
            // placeholder removed; above level 0 it reads as the normal upgrade text.
            PublicButtonController.Instance().SetUpgradeText(cookPlatformBehaviour.Level == 0 ? LanguageService.GetTranslation("Fix").Replace("{0}", "") : LanguageService.GetTranslation("UI/Op/Upgrade"));
            RefreshWaterTitleCheck();
            // Selects the first recipe tab, which also sets the recipe on the behaviour and
            // rebuilds every slot.
            OnTitleButtonSelect(0);
            // An unrepaired platform (level 0) shows the mask and jumps straight to the upgrade
            // dialog, where repair happens.
            cantCookMask.SetActive(cookPlatformBehaviour.Level == 0);

            //没修理时 直接打开菜单
            if (cookPlatformBehaviour.Level == 0)
            {
                UpgradePanelOpen();
            }
        }


        #endregion 
        #region CodeEvent 代码事件
        /// <summary>
        /// slot UI的状态信息
        /// </summary>
        private void Clear()
        {
            // Resets every material slot to ItemInfo.Null and hides submit2 before a rebuild. The
            // rebuild shows submit2 again only when there is an output.
            foreach (UIItemSlot slot in foodMaterialUISlots)
            {
                slot.RefreshWithItemInfo(ItemInfo.Null, false, false, false, false);
            }
            outputAttributeList.Clear(); 

            optionMenu.Close(); 
            itemCountExceedPanel.SetActive(false);
            PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.submit2);
        }
        /// <summary>
        /// 将数据绑定到UIslot组件信息
        /// 没有绑定数据的物品栏设置为Null
        /// </summary>
        private void BehaviourDataToUISlots()
        {
            // Full rebuild from the behaviour. Every move, tab switch and return from a sub-panel
            // calls it instead of updating single slots.
            Clear();
            //材料数据
            int i = 0;
            // Fills material slots in area order. An item beyond the slot count logs an error and
            // stops, so extra items are not shown.
            foreach(ItemInfo itemInfo in cookPlatformBehaviour.MaterialArea)
            {
                if (i < foodMaterialUISlots.Count)
                {  
                    foodMaterialUISlots[i++].RefreshWithItemInfo(itemInfo, false, false, true, true);
                }else
                {
                    Debug.LogError("食材超过合成台的可放置数量！");
                    break;
                }
            }
            //如果没有满，则补满
            while( i < foodMaterialUISlots.Count)
            {
                foodMaterialUISlots[i++].RefreshWithItemInfo(ItemInfo.Null, false, false, true, false);
            }

            //合成数据
            ItemInfo outputInfo = cookPlatformBehaviour.GetOutput(out float outputCost);

            //如果有输出数值
            int curRecipeType = (int)cookPlatformBehaviour.CurrentRecipeType;
            // Only the mid part whose index equals the recipe type is shown and refreshed; the
            // others are hidden.
            for (int j = 0; j < midParts.Length; j++)
            {
                if (j == curRecipeType)
                {
                    midParts[j].Show();
                    midParts[j].RefreshPlace(cookPlatformBehaviour.CraftArea);
                    midParts[curRecipeType].RefreshPowerAndFuel(cookPlatformBehaviour);
                    midParts[j].RefreshOutput(cookPlatformBehaviour);
                }
                else
                {
                    midParts[j].Hide();
                }
            }

            RefreshLeftPartItemInfo();

            // A non-Null output fills the right panel and enables the cook button (submit2).
            // OnConfirm checks that button to decide whether crafting is possible.
            if (!outputInfo.Equals(ItemInfo.Null))
            {
                List<UIItemSlot> placeSlots = midParts[(int)cookPlatformBehaviour.CurrentRecipeType].placeSlots;
                outputText.text = Language.GetTheTranslation("Item/" + outputInfo.itemId) + "   +" + outputInfo.count;
                outputDesText.text = Language.GetTheTranslation("Item/" + outputInfo.itemId + "_des"); 

                // Each cost row mirrors the place slot with the same index. Empty place slots
                // clear their row.
                for (int j = 0; j < placeSlots.Count; j++)
                {
                    if (placeSlots[j].itemInfo.count > 0)
                    {
                        costs[j].SetupData(Language.GetTheTranslation("Item/" + placeSlots[j].itemInfo.itemId), "x" + placeSlots[j].itemInfo.count);
                    }
                    else
                    {
                        costs[j].SetupData(null, null);
                    }
                }

                apPanel.SetActive(false);
                CharacterService.GetMainPlayer();
                timePanel.SetActive(true);
                // The duration is divided by 60 and shown with default float formatting. For
                // example, 90 becomes "1.5" followed by the minutes label.
                timeCostText.text = $"{cookPlatformBehaviour.GetCraftDuration(string.Empty, outputInfo.count, false) / 60f}" + LanguageService.GetTranslation("UI_CraftUI_Min");

                List<ItemAttribute> attributes = attributeHandleCenter.GetAttributes(outputInfo.itemId); //输出物品属性
                outputAttributeList.ShowAttributes(attributes);
                PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.submit2);
            }
            else
            {
                outputText.text = "";
                outputDesText.text = "";
                foreach (var cost in costs)
                {
                    cost.SetupData(null, null);
                }
                apPanel.SetActive(false);
                timePanel.SetActive(false);
                outputAttributeList.Clear(); 
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.submit2);
            }

            // The upgrade button stays visible until both the main level and the sub level are at
            // max.
            if (!cookPlatformBehaviour.IsMaxLevel || !cookPlatformBehaviour.IsMaxSubLevel)
            {
                PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.upgrade);
            } else { 
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.upgrade);
            }
        }


        /// <summary>
        /// 刷新下左侧信息面板信息
        /// </summary>
        private void RefreshLeftPartItemInfo()
        {
            // With no selection, the left texts keep their previous content.
            if (currentSelectedSlot == null)
            {
                return;
            }
            ItemInfo info = currentSelectedSlot.itemInfo;
            

            if (!info.Equals(ItemInfo.Null)) 
            {
                // Shown as "name *count". For example, 4 of an item gives "<name> *4".
                titleText.text = $"{ItemService.GetItemName(info.itemId)} *{info.count}";
                desText.text = $"{ItemService.GetItemDescription(info.itemId)}";
              
            } else {
                titleText.text = "";
                desText.text = "";
            }
        }
        /// <summary>
        /// 发送材料到Place,指定材料区slot的index
        /// </summary>
        private void SendMaterialToPlace(int materialIndex, bool sendAll = false)
        {
            // Codes from the behaviour: -1 logs an error and leaves the view unchanged, -2 flashes
            // the exceed panel, -3 shows the per-ingredient-limit tip. Any other value rebuilds
            // the view.
            int result = cookPlatformBehaviour.SendMaterialToCraftArea(materialIndex, sendAll);
            if (result == -1) {
                Debug.LogError("放入Place失败");
                return;
            }
            
            if (result == -2)
            {
                AsyncHideExceedPanel();
            }
            else if (result == -3)     //同种食材达到上限
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("UI_CraftFoodMax"));
            }
            else   //正常情况
            {
                BehaviourDataToUISlots();
                // A non-negative result is the place slot that received the item. Its put-in
                // animation plays only for single moves, not for send-all.
                if (result >= 0 && !sendAll)
                {
                    midParts[(int)cookPlatformBehaviour.CurrentRecipeType].placeSlots[result].GetComponent<Animator>().Play("NewPutIn");
                }
            }
        }
        /// <summary>
        /// 发送材料到材料区,指定place区slot的index
        /// </summary>
        private void SendMaterialToMaterialArea(int materialIndex, bool sendAll = false)
        {
            // No result code is checked here, so the view is always rebuilt after the call.
            cookPlatformBehaviour.SendMaterialToMaterialArea(materialIndex, sendAll);
            BehaviourDataToUISlots();
        }

        /// <summary>
        /// 交换材料区与合成区
        /// </summary>
        private void SwapMaterialAndPlaceArea(int materialIndex, int placeIndex)
        {
            // The returned index, when non-negative, is the place slot that received the material.
            // The animation runs after the rebuild so it plays on refreshed slots.
            int i = cookPlatformBehaviour.SwapMaterialAndCraft(materialIndex, placeIndex);
            BehaviourDataToUISlots();
            if (i >= 0)
            {
                midParts[(int)cookPlatformBehaviour.CurrentRecipeType].placeSlots[i].GetComponent<Animator>().Play("NewPutIn");
            }
        }

        private void UpdateSelectState(UIItemSlot uiItemSlot)
        {
            // Membership is checked against the active recipe's place slots only. Any other slot,
            // including ones from hidden mid parts, counts as Material.
            var slots = midParts[(int)cookPlatformBehaviour.CurrentRecipeType].placeSlots;
            if (slots.Contains(uiItemSlot))
            {
                //材料放置区域
                selectState = UISelectState.Place;
            }
            else
            {
                //材料区的物品
                selectState = UISelectState.Material;
            }
        }

        #endregion

        #region Private Function 私有逻辑函数
        /// <summary>
        /// 根据itemid获取UIslot所在的index
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        private static int GetIndexByItemId(string itemId, ItemInfo[] infos)
        {
            // Returns the first index whose itemId matches. For example, with ids [a, b, a],
            // looking up "a" gives 0.
            for (int i = 0; i < infos.Length; i++)
            {
                if (itemId == infos[i].itemId)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// 根据slot信息打开右键菜单
        /// </summary>
        /// <param name="uiItemSlot"></param>
        private void TryOpenOptionMenu(UIItemSlot uiItemSlot)
        {
            // The slot's index is captured now, and the option callbacks reuse it even if the view
            // is rebuilt later.
            if (uiItemSlot.IsEmpty) //为空就不用打开右键菜单
                return;
            int currSelectSlotIndex = GetSlotIndex(uiItemSlot);
            optionMenu.ClearOptions();
            if (selectState == UISelectState.Material)
            {
                //将材料移到Place区
                optionMenu.AddOption(Language.GetTheTranslation("UI/platform_food_in"), () =>
                {
                    // The single-move option returns whether the slot emptied after the move,
                    // while the move-all options always return true.
                    SendMaterialToPlace(currSelectSlotIndex);
                    return uiItemSlot.IsEmpty;
                });
                optionMenu.AddOption(Language.GetTheTranslation("UI/platform_food_all_in"), () =>
                {
                    SendMaterialToPlace(currSelectSlotIndex, true);
                    return true;
                });
            }
            else  // Place区操作至  材料区
            {
                optionMenu.AddOption(Language.GetTheTranslation("UI/platform_food_out"), () =>
                {
                    SendMaterialToMaterialArea(currSelectSlotIndex);
                    return uiItemSlot.IsEmpty;
                });
                optionMenu.AddOption(Language.GetTheTranslation("UI/platform_food_all_out"), () =>
                {
                    SendMaterialToMaterialArea(currSelectSlotIndex, true);
                    return true;
                });
            }
            optionMenu.RefreshOptionItems();
            // The menu pops up under the slot only when options were added.
            if (optionMenu.OptionCount != 0)
            {
                optionMenu.PopUp(uiItemSlot.GetBottomAnchor().position);
            }

        }
        /// <summary>
        /// 获取当前UIslot的index,如果没有索引到则返回-1
        /// </summary>
        /// <param name="uiItemSlot"></param>
        /// <returns></returns>
        private int GetSlotIndex(UIItemSlot uiItemSlot)
        {
            // Material slots are searched first, then the active place slots. The index is
            // relative to whichever list holds the slot, so callers must already know the area; -1
            // means neither list has it.
            for (int i = 0; i < foodMaterialUISlots.Count; i++)
            {
                if (uiItemSlot == foodMaterialUISlots[i])
                {
                    return i;
                }
            }
            List<UIItemSlot> placeSlots = midParts[(int)cookPlatformBehaviour.CurrentRecipeType].placeSlots;
            for (int i = 0; i < placeSlots.Count; i++)
            {
                if (uiItemSlot == placeSlots[i])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        private void Close()
        {
            // Closing happens in two stages: if the option menu is open, only the menu closes.
            // Otherwise the selection is cleared and the dialog is hidden by name.
            if (optionMenu.gameObject.activeSelf)
            {
                optionMenu.Close();
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
                CurrentSelectedSlot = null;
                GameUI.Instance.Dialog.Hide("Dialog_Cook");
            }
        }

        /// <summary>
        /// 一定时间后动画异步方法
        /// </summary>
        /// <returns></returns>
        private async void AsyncHideExceedPanel()
        { 
            itemCountExceedPanel.SetActive(true);
            await Task.Delay(1000);
            itemCountExceedPanel.SetActive(false);
        }

        /// <summary>
        /// 主控确认逻辑
        /// </summary>
        private bool MainPlayerDo()
        {
            string result;
            CraftResult craftResult;
            float foodCost;
            // Whether the output item is water decides between cleaning water and cooking. The out
            // cost from GetOutput is not used.
            bool isWater = ItemService.CheckIsWater(cookPlatformBehaviour.GetOutput(out foodCost).itemId);

            //判断处理类型
            if (isWater)
            { 
                craftResult = cookPlatformBehaviour.MainPlayerTryCleanWater(out result);
            }
            else
            {
                craftResult = cookPlatformBehaviour.MainPlayerTryCook(out result);
            }

            // Any result other than Success shows the behaviour's message text and returns false,
            // so the confirm callback keeps the dialog open.
            if (craftResult != CraftResult.Success)
            {
                UIService.ShowHudTip(result);
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// 同伴确认逻辑
        /// </summary>
        /// <returns></returns>
        private bool PartnerDo()
        { 
            string result;
            CraftResult craftResult;
            float foodCost;
            // Same decision as MainPlayerDo, but calls the partner variants of the behaviour.
            bool isWater = ItemService.CheckIsWater(cookPlatformBehaviour.GetOutput(out foodCost).itemId);

            //判断处理类型
            if (isWater)
            {
                craftResult = cookPlatformBehaviour.PartnerTryCleanWater(out result);
            }
            else
            {
                craftResult = cookPlatformBehaviour.PartnerTryCook(out result);
            }

            if (craftResult != CraftResult.Success)
            {
                UIService.ShowHudTip(result);
                return false;
            }
            else
            {
                return true;
            }
        }



        private void SetInteract(bool enable)
        {
            // Both flags are set together, so the dialog neither reacts to pointer clicks nor to
            // navigation while disabled.
            canvasGroup.blocksRaycasts = enable;
            canvasGroup.interactable = enable;
        }

        #endregion
        #region UnityEvents 动作绑定事件

        /// <summary>
        /// Dragging closes any open option menu and sets isDragging. OnCancel, OpenConfirmPanel and
        /// UpgradePanelOpen check that flag to force the drag to end first.
        /// </summary>
        private void OnDragBeginEvent(GameObject slotObj)
        {
            isDragging = true;
            optionMenu.Close();
        }

        private void OnDragEndEvent(GameObject slotObj)
        {
            isDragging = false;
        }
 
        //选择
        public void OnSlotSelect(GameObject slotObj)
        {
            // Entry from the slot-select event. The property setter moves the highlight, drag
            // handlers and select state.
            optionMenu.Close();
            CurrentSelectedSlot = slotObj.GetComponent<UIItemSlot>();
        }

        //软提交 尝试提交意思
        public void OnSubmit()
        {
            // Ignored while the upgrade dialog or confirm panel is visible.
            if (isUpgrading) return;
            if (confirmPanel.gameObject.activeSelf) return;

            // Re-focuses the stored slot in the EventSystem. This expects a slot to have been
            // selected already.
            EventSystem.current.SetSelectedGameObject(currentSelectedSlot.gameObject);
            if (CurrentSelectedSlot.itemInfo.count == 0)
                return;
            if (selectState == UISelectState.Material)
            {
                // The target index comes from the item id rather than the slot position, so the
                // first area entry with that id is the one moved.
                SendMaterialToPlace(GetIndexByItemId(CurrentSelectedSlot.itemInfo.itemId, cookPlatformBehaviour.MaterialArea));
            }
            else if (selectState == UISelectState.Place)
            {
                SendMaterialToMaterialArea(GetIndexByItemId(CurrentSelectedSlot.itemInfo.itemId, cookPlatformBehaviour.CraftArea));
            }
        }
        //显示菜单
        private void OpenConfirmPanel()
        {
            optionMenu.Close();
            // Interaction stays off until the confirm panel's back callback, or a successful craft
            // that closes the dialog.
            SetInteract(false);
            if (isDragging)
            {
                currentSelectedSlot.GetComponent<DragableUI>().ForceDragEnd();
            }
            float foodCost;
            ItemInfo outputInfo = cookPlatformBehaviour.GetOutput(out foodCost);
            // The headline is a format string from translations, with the output item's name as
            // its {0} argument.
            string headline = string.Format(LanguageService.GetTranslation("UI_Cook_Confirm_Headline"), ItemService.GetItemName(outputInfo.itemId));
            string description = ItemService.GetItemDescription(outputInfo.itemId);

            var icon = ItemService.GetItemIcon(outputInfo.itemId);
            confirmPanel.Open(headline, description, icon, outputInfo.count);
        }

        //确认菜单
        public void OnConfirm()
        { 
            if (isUpgrading) return;
            if (confirmPanel.gameObject.activeSelf) return;

            if (!cookPlatformBehaviour.CanWork) return;

            // submit2 is visible only when BehaviourDataToUISlots found an output, so this check
            // means there is something to craft.
            if (!PublicButtonController.Instance().CheckButtonActive(PublicButtonController.PublicButtonType.submit2)) return;

            // Blocks only when there is no power and also too little fuel. For example, with
            // HasPower false, 1 fuel item held and 2 needed, the tip is shown; with power on, fuel
            // is not checked.
            if (!cookPlatformBehaviour.HasPower && cookPlatformBehaviour.HaveFuelItemCount < cookPlatformBehaviour.NeedFuelItemCount)
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("UI/Craft/NotEnoughMaterial"));
                return;
            }

            OpenConfirmPanel();
        }

        //升级
        public void OnUpgradeBtn()
        {
            // Only works while the shared upgrade button is active, which BehaviourDataToUISlots
            // turns off once both levels are at max.
            if (!PublicButtonController.Instance().GetUpgradeButtonController().isActiveAndEnabled) return;
            if (isUpgrading) return;
            if (confirmPanel.gameObject.activeSelf) return;

            UpgradePanelOpen();
        }


        //取消
        public void OnCancel()
        {
            if (isUpgrading) return;
            if (confirmPanel.gameObject.activeSelf) return;


            // While dragging, the first cancel only ends the drag; a later cancel closes.
            if (isDragging)
            {
                currentSelectedSlot.GetComponent<DragableUI>().ForceDragEnd();
                return;
            }

            Close();
        }

        private void OnPageLeft()
        {
            if (isUpgrading) return;
            if (confirmPanel.gameObject.activeSelf) return;


            // Moves one tab left; OnTitleArrowSelect ignores moves past either end.
            OnTitleArrowSelect(-1);
        }

        private void OnPageRight()
        {
            if (isUpgrading) return;
            if (confirmPanel.gameObject.activeSelf) return;


            OnTitleArrowSelect(1);
        }
        /// <summary>
        /// A drop moves items only between areas; a drop inside the same area does nothing. The
        /// source area is the stored selectState of the dragged (selected) slot.
        /// </summary>
        private void OnDropEvent(GameObject dropTarget)
        {

            //是否是拖拽状态
            if (draggingObject.Value == null)
            {
                return;
            }

            //空目标
            if (dropTarget == null)
            {
                return;
            }

            var placeSlots = midParts[(int)cookPlatformBehaviour.CurrentRecipeType].placeSlots;
            // A target without UIItemSlot gives null, which is not among the place slots and so
            // counts as Material.
            UIItemSlot slot = dropTarget.GetComponent<UIItemSlot>();


            UISelectState oldState = selectState;
            UISelectState newState = placeSlots.Contains(slot) ? UISelectState.Place : UISelectState.Material;

            if (oldState == UISelectState.Material && newState == UISelectState.Place)
            {
                
                int moveID = GetSlotIndex(currentSelectedSlot);
                int newID = GetSlotIndex(slot);
                // Dropping on an occupied place slot that holds a different item swaps the two. An
                // empty slot or one with the same item instead sends the whole stack into the
                // craft area.
                if (placeSlots[newID].itemInfo.count > 0 && foodMaterialUISlots[moveID].itemInfo.itemId != placeSlots[newID].itemInfo.itemId)
                {
                    SwapMaterialAndPlaceArea(moveID, newID);
                    return;
                }

                //放置槽
                SendMaterialToPlace(moveID, true);
            }
            else if (oldState == UISelectState.Place && newState == UISelectState.Material)
            {
                //放置槽
                int moveID = GetSlotIndex(currentSelectedSlot);
                // Dragging out of the craft area always sends the whole stack back.
                SendMaterialToMaterialArea(moveID, true);
            }
        }

        private void OnSlotRightClickEvent(GameObject slotObj)
        {
            if (isUpgrading) return;

            // The right-clicked object also becomes Unity's current selection.
            EventSystem.current.SetSelectedGameObject(slotObj);
            if (slotObj != CurrentSelectedSlot)  // 来自二次点击
            {
                CurrentSelectedSlot = slotObj.GetComponent<UIItemSlot>();
                TryOpenOptionMenu(CurrentSelectedSlot); // 打开当前右键菜单
            }
        }


        /// <summary>
        /// The tab index is cast directly to RecipeType before rebuilding, so tab order must match
        /// the enum's values.
        /// </summary>
        public void OnTitleButtonSelect(int index)
        {
            if (isUpgrading) return;

            for (int i = 0; i < titles.Length; i++)
            {
                if (i == index)
                {
                    titles[i].OnSelect();
                }
                else
                {
                    titles[i].OnDiselect();
                }
            }

            cookPlatformBehaviour.SetRecipe((RecipeType)index);
            BehaviourDataToUISlots();
            // Tab 1 is the one that triggers the water badge check.
            if (index == 1)
            {
                OnWaterTitleCheck();
            }

            //将选中初始化！
            EventSystem.current.SetSelectedGameObject(foodMaterialUISlots[0].gameObject);
        }

        public void OnTitleArrowSelect(int deltaIndex)
        {
            if (isUpgrading) return;

            int index = (int)cookPlatformBehaviour.CurrentRecipeType;
            index += deltaIndex;
            // No wrap-around. For example, at index 0 with delta -1 the result -1 is rejected and
            // nothing changes.
            if (index < 0 || index >= titles.Length) return;

            OnTitleButtonSelect(index);
        }



        /// <summary>
        /// Blackboard flag key. Once set, the water tab badge stays hidden.
        /// </summary>
        private string waterCheckKey = "HasheckCookWater";
        [Header("Water Title Check")]
        [SerializeField] private GameObject waterTitleCheck;
        private void OnWaterTitleCheck()
        {
            // The flag is only set when water crafting is currently possible, so visiting the tab
            // earlier leaves the badge pending.
            if (!cookPlatformBehaviour.CheckCanCraftWater()) return;
            if (!BlackboardService.GetBool(waterCheckKey, false))
            {
                BlackboardService.SetBool(waterCheckKey, true);
            }

            RefreshWaterTitleCheck();
        }
        private void RefreshWaterTitleCheck()
        {
            bool hasCheck = BlackboardService.GetBool(waterCheckKey, false);
            bool canCheck = cookPlatformBehaviour.CheckCanCraftWater();
            // The badge shows only when water can be crafted and the flag has not yet been set.
            waterTitleCheck.SetActive(canCheck && !hasCheck);
        }
        #endregion

        #region 升级处理
        /// <summary>
        /// 打开升级确认框
        /// </summary>
        public void UpgradePanelOpen()
        {
            optionMenu.Close();
            // Mirrors OpenConfirmPanel: it disables interaction, ends any drag and clears the UI
            // selection before handing control to the upgrade dialog.
            SetInteract(false);
            if (isDragging)
            {
                currentSelectedSlot.GetComponent<DragableUI>().ForceDragEnd();
            }
            EventSystem.current.SetSelectedGameObject(null);
            OpenUpgradeOption();
        }
        [SerializeField] private UIOptionUpgradePanel _optionUpgradePanel;
        /// <summary>
        /// Computed on each read from the upgrade dialog's visibility, so handlers see the live
        /// state without any flag to reset.
        /// </summary>
        private bool isUpgrading => GameUI.Instance.Dialog.IsShow("Dialog_UpgradePanel");

        private void OpenUpgradeOption()
        {
            // Cancel in the upgrade dialog closes this dialog. Back restores the public buttons,
            // rebuilds the slots, re-enables interaction and focuses the first material slot.
            Action cancelAction = () => Close();
            Action backAction = () =>
            {
                PublicButtonController.Instance().AddCancelListener(OnCancel, true);
                PublicButtonController.Instance().AddUpgradeListener(OnUpgradeBtn, true);
                PublicButtonController.Instance().AddSubmit1Listener(OnSubmit, true);
                PublicButtonController.Instance().AddSubmit2Listener(OnConfirm, false);

                BehaviourDataToUISlots();
                SetInteract(true);
                EventSystem.current.SetSelectedGameObject(foodMaterialUISlots[0].gameObject);
            };
            Action superAction = () =>
            {
            };

            var mainUpgradeData = cookPlatformBehaviour.GetOptionUpgradeConsumeMats();

            // An empty main material array marks the main upgrade as finished. The pack then uses
            // the "upgraded" text for both its id and its title.
            bool mainIsDisabled = mainUpgradeData.Item1.Length == 0; //数组全空了，表示升级完成！
            var mainInfoText = cookPlatformBehaviour.GetUpgradeInfoText();

            UpgradeInfoPack mainPact = new UpgradeInfoPack()
            {
                _upgradeType = CommonUpgradableType.Platform,
                _disable = mainIsDisabled,
                craftPlatformId = mainIsDisabled ? Language.GetTheTranslation("UI/Upgrade/MainUpgraded") : cookPlatformBehaviour.CraftPlatformId,
                _title = mainIsDisabled ? Language.GetTheTranslation("UI/Upgrade/MainUpgraded") : mainInfoText.Item1,
                _subTitle = mainIsDisabled ? null : (cookPlatformBehaviour.Level > 0 ? Language.GetTheTranslation(mainInfoText.Item2) : Language.GetTheTranslation("UI_Craft_FixAlert")),
                _list = mainUpgradeData.Item1,
                _costTime = 10,
                _costPwr = 0
            };

            // The platform id is overwritten with the pack's id, which is the translated
            // "upgraded" text when the main upgrade is disabled.
            cookPlatformBehaviour.PlatformId = mainPact.craftPlatformId;
            //切换次级面板内容
            cookPlatformBehaviour.GetSubUpgradeInfo();
            bool subisPlaceUpgrade = cookPlatformBehaviour.Level > 0;

            // The sub upgrade is disabled when its material list is empty or the platform is still
            // unrepaired (level 0).
            bool subisDisabled = mainUpgradeData.Item2.Length == 0 || !subisPlaceUpgrade; //数组全空了，表示升级完成！
            var subInfoText = cookPlatformBehaviour.GetSubUpgradeInfoText();

            UpgradeInfoPack subPack = new UpgradeInfoPack()
            {
                _upgradeType = CommonUpgradableType.Part,
                _disable = subisDisabled,
                craftPlatformId = !subisPlaceUpgrade ? Language.GetTheTranslation("UI/Upgrade/NeedFoodPlatform") : subisDisabled ? Language.GetTheTranslation("UI/Upgrade/SubUpgraded") : subInfoText.Item1,
                _title = !subisPlaceUpgrade ? Language.GetTheTranslation("UI/Upgrade/NeedFoodPlatform") : subisDisabled ? Language.GetTheTranslation("UI/Upgrade/SubUpgraded") : subInfoText.Item1,
                _subTitle = subisDisabled ? null : Language.GetTheTranslation(subInfoText.Item2),
                _list = mainUpgradeData.Item2,
                _costTime = 10,
                _costPwr = 0,
            };
            cookPlatformBehaviour.subPlatformId = subPack._title;

            // The data array's element order is: upgrade type, behaviour, title key, the cancel,
            // back and super actions, then the main and sub packs.
            GameUI.Instance.Dialog.Show("Dialog_UpgradePanel").SendData(new object[] { PlatformUpgradeType.System, cookPlatformBehaviour, "UI/Upgrade/FoodPlatformOption", cancelAction, backAction, superAction, mainPact, subPack });
        }
        #endregion
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            // The device argument is not read. The labels are fetched from PlatformInputService,
            // so any call refreshes them.
            leftArrowText.text = PlatformInputService.GetButtonText(ButtonDefine.PageLeft);
            rightArrowText.text = PlatformInputService.GetButtonText(ButtonDefine.PageRight);
        }
    }
}

/*
 * Runs the crafting dialog for one craft platform. When BaseUI delivers data, OnReciveData takes
 * the platform from args[0] and keeps only its options with no required skill. It then builds a
 * left-hand list of level header bars and rows of cells from pooled objects, and focuses the first
 * cell. Selecting a cell stores it in currCraftItemCell and refreshes the output cells, the info
 * panel, the confirm button and the track button from that cell's flags. Input comes from UISystem
 * events subscribed in OnEnable and from PublicButtonController listeners. CanButton blocks most
 * handlers while the confirm panel is active or "Dialog_UpgradePanel" is shown. The upgrade flow
 * opens that dialog with two UpgradeInfoPack objects and callbacks, and the cancel callback hands
 * the public buttons back to this dialog.
 */
using Sirenix.OdinInspector;
using SF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Undying.Actor;
using Undying.Item;
using Undying.UI;
using UnityEngine.UI;
using Undying.Constants;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Implements IInputDeviceChangeListener so InputService can call OnSwitchInputDevice; the
    /// listener is registered in Start and unregistered in OnDestroy.
    /// </summary>
    public class Dialog_Craft : MonoBehaviour, IInputDeviceChangeListener
    {
        [Header("标题")]
        [SerializeField] private Text title = null;
        /// <summary>
        /// Made active in OnReciveData whenever the platform's Level is 0.
        /// </summary>
        [SerializeField] private GameObject cantCraftMask = null;

        /// <summary>
        /// The pooler serves two keys: "BarPool" for level header bars and "RowPool" for rows of
        /// cells. RowAlignmentFactor is multiplied by a cell's Row to give the list's target y, so
        /// row 3 scrolls to 3 * 60 = 180.
        /// </summary>
        [Header("LeftPart")]
        [SerializeField] private GameObjectPooler leftPartBarRowPool = null;
        // 行高度系数
        [SerializeField] private float RowAlignmentFactor = 60f;

        /// <summary>
        /// Parent of every bar and row object; its anchoredPosition.y is tweened to scroll the
        /// selected row into place.
        /// </summary>
        [SerializeField] private RectTransform leftPartRoot = null;
        /// <summary>
        /// Moved by the mouse wheel in fixed steps of 0.1.
        /// </summary>
        [SerializeField] private Scrollbar scrollBar = null;

        [Header("信息面板")]
        [SerializeField] private Text itemNameText = null;

        [SerializeField] private Text itemEnduranceText = null;
        [SerializeField] private Text itemDescriptionText = null;
        /// <summary>
        /// Shifted to x = 230 when the upgrade info block is shown, and back to x = 0 when it is
        /// hidden.
        /// </summary>
        [SerializeField] private RectTransform rect_base = null;

        [SerializeField] private ItemAttributeHandleCenter attributeHandleCenter = null;
        [SerializeField] private ItemAttributeList itemAttributeList = null;
        /// <summary>
        /// Its height is set to 100 when the product has attributes, and to 186.5 when it has none.
        /// </summary>
        [SerializeField] private RectTransform descriptionTextScrollView = null;
        [SerializeField] private AutoScrollText autoScrollText = null;

        [Header("产物面板")]
        [SerializeField] private MaterialCell outputCell = null;

        /// <summary>
        /// RefreshOutput indexes entries 0 to 2, so this list needs at least three cells.
        /// </summary>
        [SerializeField] private List<MaterialCell> materialCells = null;
        /// <summary>
        /// Shown when the selected option lacks materials; powerTip is shown when it lacks power.
        /// </summary>
        [SerializeField] private GameObject materialTip = null;
        [SerializeField] private GameObject powerTip = null;
        [SerializeField] private Image img_benchType_icon = null;
        [SerializeField] private Image img_benchType_panel = null;

        /// <summary>
        /// Receives the material list with have counts, the time cost and the power cost state for
        /// the selected option.
        /// </summary>
        [SerializeField] private UI_CraftRequirePanel panel_craftRequire = null;

        /// <summary>
        /// While this panel is active, CanButton returns false and cell selection is ignored.
        /// </summary>
        [SerializeField] private CraftConfirmPanel confirmPanel = null;

        [SerializeField] private GameObject root_upgradeInfo = null;
        /// <summary>
        /// Indexed in step with GetAllSubUpgradeInfo, so it needs at least as many entries as that
        /// array has.
        /// </summary>
        [SerializeField] private Text[] text_upgradeInfo = null;

        [SerializeField] private BenchIconConfigAsset benchIconConfig = null;

        /// <summary>
        /// Set to child 0 of the first generated row. It stays null when no level has options, and
        /// then nothing gets focused.
        /// </summary>
        private GameObject firstCraftItemCellObj = null;
        /// <summary>
        /// RefreshOutput, RefreshItemInfo, RefreshConfirmButton and UpdateTrackButton read this
        /// without a null check, so they run only after a cell has been selected.
        /// </summary>
        private UICraftItemCell currCraftItemCell = null;
        /// <summary>
        /// Built in OnReciveData; GetLevelCraftOption filters it by required level.
        /// </summary>
        private CraftOption[] optionsCache = null;
        /// <summary>
        /// Assigned from args[0] in OnReciveData; almost every other method dereferences it.
        /// </summary>
        private CraftPlatformBehaviour _craftPlatform = null;

        [Header("WillUpgradePanel")] 
        [SerializeField] private GameObject willUpgradePanel = null;
        /// <summary>
        /// Written only by UpdateTrackButton. OnTrackButton reads it to choose between tracking and
        /// untracking.
        /// </summary>
        private bool isTracking = false;

        /// <summary>
        /// Evaluated on every read, so it follows the upgrade dialog's visibility as it changes.
        /// </summary>
        private bool isUpgrading => GameUI.Instance.Dialog.IsShow("Dialog_UpgradePanel");

        /// <summary>
        /// Registers the data handler and the confirm panel's two actions before any data can
        /// arrive.
        /// </summary>
        private void Awake()
        {
            GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);
            // The first action closes the dialog. The second restores focus, re-adds the four
            // public button listeners, shows full navigation and refreshes the upgrade info. That
            // is the same registration OnReciveData performs.
            confirmPanel.SetupAction(closeDialog, () =>
            {
                if (currCraftItemCell != null)
                {
                    // 重新聚焦到当前选中Item
                    if (EventSystem.current.currentSelectedGameObject != currCraftItemCell.gameObject)
                    {
                        EventSystem.current.SetSelectedGameObject(currCraftItemCell.gameObject);
                    }
                }
            
                PublicButtonController.Instance().AddSubmit1Listener(OnSubmit);
                PublicButtonController.Instance().AddCancelListener(OnCancel);
                PublicButtonController.Instance().AddTrackListener(OnTrackButton);
                PublicButtonController.Instance().AddUpgradeListener(OnUpgradeBtn);
                PublicButtonController.Instance().ShowFullNavigation();

                ShowUpgradeInfo();
            });
            // Hidden at start so that CanButton allows input until a craft is confirmed.
            confirmPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Every subscription here has a matching removal in OnDisable, which keeps handlers from
        /// stacking across show and hide cycles.
        /// </summary>
        private void OnEnable()
        {
            UISystem.SubmitEvent += OnSubmit;
            UISystem.TrackEvent += OnTrackButton;
            UISystem.UpgradeEvent += OnUpgradeBtn;
            UISystem.CancelEvent += OnCancel;
            UISystem.NavigateEvent += OnNavigate;
            InputService.PlayerInput.UI.ScrollWheel.performed += OnScrowWheel;
        }

        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.TrackEvent -= OnTrackButton;
            UISystem.UpgradeEvent -= OnUpgradeBtn;
            UISystem.CancelEvent -= OnCancel;
            UISystem.NavigateEvent -= OnNavigate;
            // Clearing the public buttons here is why OnReciveData and the panel callbacks add the
            // listeners again each time.
            PublicButtonController.Instance().ClearPublicButtons();

            // Guards the unsubscribe in case PlayerInput is already gone when the object is
            // disabled.
            if (InputService.PlayerInput != null)
            {
                InputService.PlayerInput.UI.ScrollWheel.performed -= OnScrowWheel;
            }
        }

        #region [快捷操作]
        /// <summary>
        /// Reached through both UISystem.SubmitEvent and the public submit listener. The confirm
        /// panel opens only when the button is interactable, no overlay is active and the selected
        /// cell passes the level, material and power checks.
        /// </summary>
        public void OnSubmit()
        {
            // 确认按钮不可交互时忽略提交
            if(!PublicButtonController.Instance().GetSubmit1ButtonController().IsInteractable)
                return;
            
            if (!CanButton())
            {
                return;
            }

            // willupgradePanel事件处理全都转移到这里
            if (willUpgradePanel.activeSelf)
            {
                // While the will-upgrade panel is shown, submit goes to it and the craft checks
                // below are skipped.
                WillUpgradePanelOnSubmit();
                return;
            }
            
            // 快捷操作，不会在制造等级不足时打开制造界面
            if (!currCraftItemCell.LevelCanCraft)
            {
                return;
            }
            // 快捷操作，材料不足或能量不足时不打开制造界面
            if (!currCraftItemCell.MatCanCraft || !currCraftItemCell.PowerCanCraft)
            {
                return;
            }

            // After this the confirm panel is active, so CanButton blocks other handlers until it
            // is closed.
            confirmPanel.SetupData(_craftPlatform, currCraftItemCell.Data);
            PlayHighLightSound();
        }

        /// <summary>
        /// Needs the upgrade button to be active and enabled. It opens the upgrade dialog, then
        /// puts focus back on the selected cell.
        /// </summary>
        public void OnUpgradeBtn()
        {
            if (!PublicButtonController.Instance().GetUpgradeButtonController().isActiveAndEnabled)
            {
                return;
            }
            
            if (!CanButton())
            {
                return;
            }

            // If no cell is selected, this read yields null instead of throwing.
            var levelRequire = currCraftItemCell?.Data.RequiredLevel;
            // UpgradePanelOpen clears the EventSystem selection, which is why the current cell is
            // selected again afterwards.
            UpgradePanelOpen();
            if (currCraftItemCell != null)
            {
                EventSystem.current.SetSelectedGameObject(currCraftItemCell.gameObject);
            }
        }

        /// <summary>
        /// The will-upgrade panel is checked before CanButton, so a cancel reaches that panel even
        /// while an overlay is active; otherwise the dialog closes.
        /// </summary>
        public void OnCancel()
        {
            if (willUpgradePanel.activeSelf)
            {
                WillUpgradePanelOnCancel();
                return;
            }
            
            if (!CanButton())
                return;
            
            PlayHighLightSound();
            closeDialog();
        }

        /// <summary>
        /// Called through the callback that FillLeftPartRow gives each cell. The guards return in
        /// order for overlays, the will-upgrade panel (which only restores focus), the upgrade
        /// dialog and a repeat selection.
        /// </summary>
        public void OnCraftCellSelect(UICraftItemCell select)
        {
            if (!CanButton())
            {
                return;
            }
            
            if (confirmPanel.gameObject.activeSelf)
            {
                // 禁止与制造cell交互
                return;
            }

            if (willUpgradePanel.activeSelf)
            {
                if (currCraftItemCell != null)
                {
                    // 重新聚焦到当前选中Item
                    if (EventSystem.current.currentSelectedGameObject != currCraftItemCell.gameObject)
                    {
                        EventSystem.current.SetSelectedGameObject(currCraftItemCell.gameObject);
                    }
                }
                return;
            }
            
            // mask依然禁止互动
            if (isUpgrading)
            {
                return;
            }

            if (currCraftItemCell != null)
            {
                // Selecting the cell that is already current returns early, so the tween,
                // refreshes and sound do not run again.
                if (currCraftItemCell == select)
                {
                    return;
                }

                currCraftItemCell.OnDeselect();
            }

            currCraftItemCell = select;
            currCraftItemCell.OnSelect();
            // Tweens the list's y to Row * RowAlignmentFactor over 0.5 s; for example Row 4 moves
            // to 240. SetUpdate(true) makes DOTween ignore Time.timeScale, so the scroll still
            // moves when time is scaled.
            DOTween.To(() => { return leftPartRoot.anchoredPosition.y; },
                    y => { leftPartRoot.anchoredPosition = new Vector2(leftPartRoot.anchoredPosition.x, y); },
                    currCraftItemCell.Row * this.RowAlignmentFactor, 0.5f)
                .SetUpdate(true)
                .Play()
            ;
            // Every refresh below reads the newly set currCraftItemCell, so the assignment above
            // must come first.
            RefreshOutput();
            RefreshItemInfo();
            RefreshConfirmButton();
            UpdateTrackButton();
            // Starts the description text scrolling again from the beginning for the new item.
            autoScrollText.ResetScroll();
            
            // 最终的跟踪按钮交互以此为准
            PublicButtonController.Instance().GetTrackButtonController().interactable = currCraftItemCell.LevelCanCraft;
            PlayHighLightSound();
        }

        private static void PlayHighLightSound()
        {
            SoundsManager.PlayMenuHighLightSound();
        }

        private void OnNavigate(Vector2 value)
        {
            if (isUpgrading)
            {
                return;
            }

            bool confirmAvailiable = PublicButtonController.Instance().GetSubmit1ButtonController().IsInteractable;
        }

        /// <summary>
        /// Reads the action's current value, not the context. Each event moves the bar by exactly
        /// 0.1 whatever the wheel magnitude, and Unity's Scrollbar clamps the value to the 0 to 1
        /// range.
        /// </summary>
        private void OnScrowWheel(InputAction.CallbackContext context)
        {
            var offset = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
            if (offset.y > 0)
            {
                // 滚轮滚上代表offset增加
                this.scrollBar.value += 0.1f;
            }
            if (offset.y < 0)
            {
                // 滚轮滚下代表offset减少
                this.scrollBar.value -= 0.1f;
            }
        }
        
        /// <summary>
        /// 互动中
        /// </summary>
        /// <returns></returns>
        private bool CanButton()
        {
            // Returns false while the upgrade dialog is shown or the confirm panel is active, and
            // true otherwise.
            bool isCanButton = true;
            
            if(isUpgrading)
                isCanButton = false;

            if (confirmPanel.gameObject.activeSelf)
            {
                isCanButton = false;
            }
            return isCanButton;
        }
        #endregion

        /// <summary>
        /// Sets the selection only when focus has moved elsewhere, so an already focused cell is
        /// not selected again.
        /// </summary>
        private void Reselect()
        {
            if (currCraftItemCell != null)
            {
                // 重新聚焦到当前选中Item
                if (EventSystem.current.currentSelectedGameObject != currCraftItemCell.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(currCraftItemCell.gameObject);
                }
            }
        }

        /// <summary>
        /// Applies the current input device once, then registers for later changes.
        /// </summary>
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
        /// args[0] must be a CraftPlatformBehaviour. Any other value becomes null through "as", and
        /// the method returns after only hiding the will-upgrade panel.
        /// </summary>
        private async void OnReciveData(object[] args)
        {
            // Hidden first so that a panel left open earlier does not take over OnSubmit and
            // OnCancel.
            willUpgradePanel.gameObject.SetActive(false);
            
            _craftPlatform = args[0] as CraftPlatformBehaviour;

            if (_craftPlatform == null)
            {
                return;
            }

            #region [UI刷新]
            PublicButtonController.Instance().AddSubmit1Listener(OnSubmit);
            PublicButtonController.Instance().AddCancelListener(OnCancel);
            PublicButtonController.Instance().AddTrackListener(OnTrackButton);
            PublicButtonController.Instance().AddUpgradeListener(OnUpgradeBtn);
            PublicButtonController.Instance().ShowFullNavigation();
            // Options that have a requiredSkill are dropped; every later list build works from
            // this filtered cache.
            optionsCache = _craftPlatform.GetCraftOptionList().Where(x => string.IsNullOrEmpty(x.requiredSkill)).ToArray();
            RefreshTitle();
            // Needs optionsCache from the line above. It also resets firstCraftItemCellObj, which
            // is focused below.
            RefreshLeftPart();
            ShowUpgradeInfo();
            #endregion
            cantCraftMask.SetActive(_craftPlatform.Level == 0);
            
            // 刷新目前所指向的选项，同时兼容第一次进入和重复进入的情况
            EventSystem.current.SetSelectedGameObject(null);
            // Clearing the selection first means a first cell that was already selected on an
            // earlier open still gets selected anew.
            EventSystem.current.SetSelectedGameObject(firstCraftItemCellObj);
            
            // 工作台未修复时直接打开升级界面
            if (_craftPlatform.Level == 0)
            {
                // An unrepaired platform (Level 0) goes straight to the upgrade dialog, which
                // clears the focus set just above.
                UpgradePanelOpen();
            }
        }

        #region [刷新界面]
        /// <summary>
        /// Fills the title from the platform id's translation and sets the bench type icon and
        /// panel sprites.
        /// </summary>
        private void RefreshTitle()
        {
            title.text = Language.GetTheTranslation(_craftPlatform.CraftPlatformId);
            img_benchType_icon.sprite = benchIconConfig.GetBenchTypeIcon(_craftPlatform.GetBenchType);
            img_benchType_panel.sprite = benchIconConfig.GetBenchTypeImage(_craftPlatform.GetBenchType);
        }

        /// <summary>
        /// Rebuilds the list: it returns every child to the pool, then adds one header bar and one
        /// or more rows of cells per level that has options.
        /// </summary>
        private void RefreshLeftPart()
        {
            #region [清理当前列表]
            // Child 0 is read on every pass, so this loop ends only if ReturnToPool takes each
            // child off leftPartRoot.
            while (this.leftPartRoot.childCount > 0)
            {
                var child = this.leftPartRoot.GetChild(0);
                {
                    // Children whose names start with "Bar" go back to "BarPool"; all others go to
                    // "RowPool".
                    if (child.name.StartsWith("Bar"))
                    {
                        this.leftPartBarRowPool.ReturnToPool(child.gameObject, "BarPool");
                    }
                    else
                    {
                        this.leftPartBarRowPool.ReturnToPool(child.gameObject, "RowPool");
                    }
                }
            }
            #endregion
            #region [生成列表数据]
            this.firstCraftItemCellObj = null;
            int row = 0;
            // Levels run from 1 to MaxLevel. A level with no options gets neither a bar nor rows.
            for (int i = 1; i <= _craftPlatform.MaxLevel; ++i)
            {
                var cs = GetLevelCraftOption(i);
                if (cs.Count == 0)
                {
                    continue;
                }

                // 生成bar
                {
                    GameObject bar = this.leftPartBarRowPool.GetPooledObject("BarPool");
                    {
                        // The bar's label is the Text on its child at index 1. Its key is
                        // PlatformTypeStr plus "_" plus the level, for example the type followed
                        // by "_2".
                        var label = bar.transform.GetChild(1).GetComponent<Text>();
                        label.text = LanguageService.GetTranslation(_craftPlatform.PlatformTypeStr + "_" +i);
                    }
                    bar.transform.SetParent(this.leftPartRoot);
                    bar.transform.localScale = Vector3.one;
                    bar.SetActive(true);
                }
                // 生成cell
                var levelOptions = GetLevelCraftOption(i);
                // j advances by the number of slots in the row just filled. With 7 options and
                // 3-slot rows, rows start at 0, 3 and 6, and the last row fills 1 slot and hides
                // 2. The row counter is not reset between levels, so Row is a global index used
                // for scrolling.
                for (int j = 0; j < levelOptions.Count;)
                {
                    GameObject row_obj = this.leftPartBarRowPool.GetPooledObject("RowPool");
                    this.FillLeftPartRow(levelOptions, j, row_obj, row++);
                    row_obj.transform.SetParent(this.leftPartRoot);
                    row_obj.transform.localScale = Vector3.one;
                    row_obj.SetActive(true);
                    // Only the first row of the whole list sets this, so focus starts at the
                    // top-left cell.
                    if (this.firstCraftItemCellObj == null)
                    {
                        // 选中第一个
                        var firstCellObj = row_obj.transform.GetChild(0);
                        this.firstCraftItemCellObj = firstCellObj.gameObject;
                    }

                    j += row_obj.transform.childCount;
                }
            }
            #endregion
        }

        // 刷新当前制造选项的右侧信息
        private void RefreshItemInfo()
        {
            ICraftOption curr = currCraftItemCell.Data;

            #region 刷新修理台产物相关内容刷新
            (string productItemId, int produceCount) = curr.TargetItem;
            ItemData itemPrototypeByItemId = ItemService.GetItemPrototypeByItemId(productItemId);
            var productName = curr.GetTitle();
            itemNameText.text = productName;
            // Max endurance is read from a newly created item info for the product, not from an
            // item the player owns.
            int maxEndurance = ItemService.GetMaxEndurance(ItemService.CreateItemInfo(itemPrototypeByItemId._Itemid));
            // A positive value is shown as full, for example 30/30. Fresh items use the "Fresh"
            // label; others use "Endurance".
            if (maxEndurance > 0) // 耐久大于0，显示耐久数字
            {
                // Fresh保质期
                if(itemPrototypeByItemId.CheckExtType(ExtType.fresh))
                {
                    itemEnduranceText.text = $"{Language.GetTheTranslation("UI/Inventory/Fresh")}: {maxEndurance}/{maxEndurance}";
                }
                else
                {
                    itemEnduranceText.text = $"{Language.GetTheTranslation("UI/Inventory/Endurance")}: {maxEndurance}/{maxEndurance}";
                }
            }
            else if(itemPrototypeByItemId.BASETYPE == BaseType.Defaults)
            {
                itemEnduranceText.text = $"";
            }
            else
            {
                itemEnduranceText.text = $"";
            }
            itemDescriptionText.text = curr.GetDescription();
            #endregion

            #region 输入材料
            // Copies the recipe's materials, then pairs each with the platform's current count for
            // the require panel.
            List<ItemInfo> materials = new();
            foreach (var materialX in _craftPlatform.GetMaterials(currCraftItemCell.Data.RecipeId))
            {
                materials.Add(new ItemInfo()
                {
                    itemId = materialX.itemId,
                    count = materialX.count
                });
            }

            panel_craftRequire.SetMatRequire(materials.Select(x => new MaterialInfo
            {
                itemId = x.itemId,
                needCount = x.count,
                haveCount = _craftPlatform.GetHaveMaterialCount(x.itemId)
            }).ToArray());
            #endregion

            #region 消耗时间
            // The duration is divided by 60 and followed by the minutes label, so a value of 90
            // gives "-1.5" and then that label.
            var timeCost = $"-{_craftPlatform.GetCraftDuration(curr.RecipeId, 1, false) / 60f}" +
                            $"{LanguageService.GetTranslation("UI_CraftUI_Min")}";
            panel_craftRequire.SetTimeCost(timeCost);
            #endregion

            #region 消耗能量
            // Power rows appear only when the option forces power use and the platform can spend
            // power. Infinite power, no power and a normal cost each use their own display call.
            if (curr.ForceNeedPower && _craftPlatform.CanCostPower)
            {
                panel_craftRequire.ShowPowerCost(true);

                if (_craftPlatform.InfinitePower)
                {
                    panel_craftRequire.SetPowerCostSpecial(true, curr.ForceNeedPower);
                }
                else if (!_craftPlatform.HasPower)
                {
                    panel_craftRequire.SetPowerCostSpecial(false, curr.ForceNeedPower);
                }
                else
                {
                    var craftPowerCost = _craftPlatform.GetCraftPowerCost(curr.RecipeId);
                    var remainPower = _craftPlatform.RemainingPower;
                    panel_craftRequire.SetPowerCost(craftPowerCost, remainPower, true, curr.ForceNeedPower);
                }
            }
            else
            {
                panel_craftRequire.ShowPowerCost(false);
            }
            #endregion

            // 产物属性
            var attributes = attributeHandleCenter.GetAttributes(itemPrototypeByItemId.GetItemId());
            // Products with attributes get a shorter description area, which leaves room for the
            // attribute list.
            if(attributes.Count > 0)
            {
                descriptionTextScrollView.sizeDelta = new Vector2(descriptionTextScrollView.sizeDelta.x, 100);
            }
            else
            {
                descriptionTextScrollView.sizeDelta = new Vector2(descriptionTextScrollView.sizeDelta.x, 186.5f);
            }
            itemAttributeList.ShowAttributes(attributes);
        }

        /// <summary>
        /// Updates the product cell and the three material cells, then the material and power tips.
        /// </summary>
        private void RefreshOutput()
        {
            #region 制造物
            ICraftOption curr = currCraftItemCell.Data;
            var mats = _craftPlatform.GetMaterials(currCraftItemCell.Data.RecipeId);

            bool matEnough = currCraftItemCell.MatCanCraft;
            (var itemId, int count) = curr.TargetItem;
            var icon = ItemService.GetItemIcon(itemId);
            // A yield above one is shown as "+count", for example "+2"; a yield of one shows no
            // number.
            string countText = count > 1 ? $"+{count}" : String.Empty;
            outputCell.UpdateContent(new MaterialCellData
            {
                name = String.Empty,
                desc = String.Empty,
                count = countText,
                icon = icon,
                isGray = false,
            }, false);
            #endregion
            #region 制造所需材料
            // Exactly three cells are updated. Materials past the third are not shown, and unused
            // cells get null content.
            for(var i = 0; i < 3; i++)
            {
                // 当前材料cell上限是3
                if(i < mats.Length)
                {
                    var matItemId = mats[i].itemId;
                    int needCount = mats[i].count;
                    var matIco = ItemService.GetItemIcon(matItemId);
                    
                    var matHaveCount = _craftPlatform.GetHaveMaterialCount(matItemId);

                    string text = String.Empty;
                    // 对于材料不足的情况，显示红色数字
                    if (matHaveCount < needCount)
                    {
                        // Wraps the text in a red rich-text tag when the player has fewer than
                        // needed, for example 1 / 3 in red.
                        text = $"<color=red>{matHaveCount} / {needCount}</color>";
                    }
                    else
                    {
                        text = $"{matHaveCount} / {needCount}";
                    }

                    materialCells[i].UpdateContent(new MaterialCellData
                    {
                        name = String.Empty,
                        desc = String.Empty,
                        count = text,
                        icon = matIco,
                        isGray = false,
                    }, false);
                }
                else
                {
                    materialCells[i].UpdateContent(null, false);
                }
            }
            materialTip.SetActive(!matEnough);
            powerTip.SetActive(!currCraftItemCell.PowerCanCraft);
            #endregion
        }
        
        /// <summary>
        /// The submit button is interactable only when all three of the cell's level, power and
        /// material flags are true.
        /// </summary>
        private void RefreshConfirmButton()
        {
            if (currCraftItemCell.LevelCanCraft 
                && currCraftItemCell.PowerCanCraft 
                && currCraftItemCell.MatCanCraft)
            {
                PublicButtonController.Instance().GetSubmit1ButtonController().interactable = true;
            }
            else
            {
                PublicButtonController.Instance().GetSubmit1ButtonController().interactable = false;
            }
        }

        #endregion

        #region [刷新数据]

        /// <summary>
        /// 获取该等级的制造选项(请注意不可做引用缓存)
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private List<CraftOption> GetLevelCraftOption(int level)
        {
            List<CraftOption> craftOptions = new List<CraftOption>();
            foreach (var item in optionsCache)
            {
                if (item.requiredLevel == level)
                    craftOptions.Add(item);
            }
            
            return craftOptions;
        }
        #endregion

        #region [刷新界面(复杂)]

        /// <summary>
        /// 每行单独生成选项
        /// </summary>
        private void FillLeftPartRow(List<CraftOption> options, int start, GameObject rowObj, int row)
        {
            // Slot i shows options[start + i]. Slots past the end of the list are hidden. The
            // local cell is declared inside the loop, so each callback captures its own cell.
            for (int i = 0; i < rowObj.transform.childCount; i++)
            {
                UICraftItemCell cell = rowObj.transform.GetChild(i).GetComponent<UICraftItemCell>();
                var leftPartIndex = i + start;
                if (leftPartIndex < options.Count)
                {
                    // The level check compares the platform's Level with the option's
                    // requiredLevel; the material and power flags are computed once here and
                    // stored on the cell.
                    var levelCanCraft = _craftPlatform.Level >= options[leftPartIndex].requiredLevel;
                    var matCanCraft = CheckMaterialEnough(options[leftPartIndex].craftData);
                    var powerCanCraft = CheckPowerEnough(options[leftPartIndex].craftData);
                    cell.SetupData(options[leftPartIndex], levelCanCraft, matCanCraft, powerCanCraft, options[leftPartIndex].craftData.Cooperate,
                        row, (_) => { OnCraftCellSelect(cell); });
                }
                else
                {
                    cell.Hide();
                }
            }
        }

        /// <summary>
        /// Delegates to the platform using the recipe's CraftId.
        /// </summary>
        private bool CheckMaterialEnough(ICraftData craftData)
        {
            // 查看原材料数量是否满足
            if (_craftPlatform.CheckMaterialsEnough(craftData.CraftId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 检查制造能量是否充足
        /// </summary>
        /// <param name="craftData"></param>
        /// <returns></returns>
        private bool CheckPowerEnough(ICraftData craftData)
        {
            // 强制不依靠制造能量工作
            // 或   制造能量充足
            return !craftData.ForceNeedPower || _craftPlatform.CheckPowerEnough(craftData.CraftId);
        }

        #endregion

        #region [公共面板]

        /// <summary>
        /// Deselects and forgets the current cell before hiding, so a later open starts with no
        /// selection.
        /// </summary>
        private void closeDialog()
        {
            if (currCraftItemCell != null)
            {
                currCraftItemCell.OnDeselect();
                currCraftItemCell = null;
                EventSystem.current.SetSelectedGameObject(null);
            }
            
            GameUI.Instance.Dialog.Hide("Dialog_Craft");
        }
        #endregion

        private void WillUpgradePanelOpen()
        {
        }

        private void WillUpgradePanelClose()
        {
        } 
        
        // 決定
        public void WillUpgradePanelOnSubmit()
        {
        }

        public void WillUpgradePanelOnCancel()
        {
        }

    #region [升级]

        /// <summary>
        /// The upgrade block and button stay visible unless both the main level and the sub level
        /// are at maximum. At Level 0 the button reads "Fix" with its "{0}" placeholder removed.
        /// </summary>
        private void ShowUpgradeInfo()
        {
            if (!_craftPlatform.IsMaxLevel || !_craftPlatform.IsMaxSubLevel)
            {
                // 展示底部升级按钮
                root_upgradeInfo.gameObject.SetActive(true);
                PublicButtonController.Instance().ShowButton(PublicButtonController.PublicButtonType.upgrade);
                PublicButtonController.Instance().GetUpgradeButtonController().text = _craftPlatform.Level == 0 ?
                    LanguageService.GetTranslation("Fix").Replace("{0}", "") :
                    LanguageService.GetTranslation("UI/Op/Upgrade");

                rect_base.anchoredPosition = new Vector2(230, 0);
            }
            else
            {
                root_upgradeInfo.gameObject.SetActive(false);
                PublicButtonController.Instance().HideButton(PublicButtonController.PublicButtonType.upgrade);
                
                rect_base.anchoredPosition = new Vector2(0, 0);
            }
            
            // 等级划分

            int level = _craftPlatform.GetSubLevel;
            UpgradeInfo[] subUpgradeInfos = _craftPlatform.GetAllSubUpgradeInfo();
            // Entry i counts as upgraded when the sub level is at least i + 1. With sub level 2,
            // the first two entries are white and the rest gray. Each text holds a name line, a
            // description line and a status tag.
            for (int i = 0; i < subUpgradeInfos.Length; i++)
            {
                var upgradeInfo = subUpgradeInfos[i];
                var upgraded = level >= (i + 1);
                StringBuilder main_sb = new StringBuilder();
                main_sb.Append(Language.GetTheTranslation($"UI/Upgrade/{upgradeInfo._option.ToString()}"));
                main_sb.Append('\n');
                main_sb.Append(Language.GetTheTranslation($"UI/Upgrade/{upgradeInfo._option.ToString()}_des"));
                main_sb.Append('\n');
                if(upgraded)
                {
                    main_sb.Append(Language.GetTheTranslation($"UpgradeTag_Ungraded"));
                }
                else
                {
                    main_sb.Append(Language.GetTheTranslation($"UpgradeTag_NotUngraded"));
                }

                text_upgradeInfo[i].text = main_sb.ToString();
                text_upgradeInfo[i].color = upgraded ? UnityEngine.Color.white : UnityEngine.Color.gray;
            }
        }
        
        /// <summary>
        /// Clears the focus so no craft cell stays highlighted under the upgrade dialog.
        /// </summary>
        private void UpgradePanelOpen()
        {
            // 选中状态取消
            EventSystem.current.SetSelectedGameObject(null);
            OpenUpgradeOption();
        }
        /// <summary>
        /// Compares the selected product's item id with the current CraftTracking, then sets
        /// isTracking and the button text to match.
        /// </summary>
        private void UpdateTrackButton()
        {
            TrackingBase currTracking = TrackProgressSystem.CurrentTrack;
            string itemId = currCraftItemCell.Data.TargetItem.Item1;
            if(currTracking is CraftTracking craftTracking)
            {
                if(craftTracking.ItemId == itemId)
                {
                    this.isTracking = true;
                    PublicButtonController.Instance().GetTrackButtonController().text = LanguageService.GetTranslation("UI_Button_Untrack");
                    return;
                }
            }
            this.isTracking = false;
            PublicButtonController.Instance().GetTrackButtonController().text = LanguageService.GetTranslation("UI_Button_TrackIt");
        }

        /// <summary>
        /// UpdateTrackButton runs before the toggle to get a current isTracking, and again after it
        /// so the label matches the new state.
        /// </summary>
        public void OnTrackButton()
        {
            if (!PublicButtonController.Instance().GetTrackButtonController().IsInteractable)
            {
                return;
            }
            
            if (!CanButton())
            {
                return;
            }

            UpdateTrackButton();
            // 跟踪或取消跟踪当前选中制造项目
            if (!this.isTracking)
            {
                ICraftOption curr = currCraftItemCell.Data;
                TrackProgressSystem.Instance.TrackCraftItem(curr.TargetItem.Item1);
            }
            else
            {
                TrackProgressSystem.Instance.UnTrack(false);
            }
            UpdateTrackButton();
            // 重新聚焦到当前选中Item
            Reselect();
        }

        #region [具体升级面板]
        /// <summary>
        /// Builds the main level pack and the sub level pack, then opens the upgrade dialog with
        /// callbacks for close, cancel and finish.
        /// </summary>
        private void OpenUpgradeOption()
        {
            void OnCloseCallback()
            {
                // Closing from the upgrade dialog closes this crafting dialog as well.
                closeDialog();
            }
            // When the upgrade panel is cancelled, it hands the public buttons back. Their
            // listeners, focus and interactable states must be set again here. Focus and the
            // interactable states are restored only when a cell is selected.
            void OnCancelCallback()
            {
                // 切换为兼容PC和Xbox的序列
                PublicButtonController.Instance().AddSubmit1Listener(OnSubmit);
                PublicButtonController.Instance().AddCancelListener(OnCancel);
                PublicButtonController.Instance().AddTrackListener(OnTrackButton);
                PublicButtonController.Instance().AddUpgradeListener(OnUpgradeBtn);
                PublicButtonController.Instance().ShowFullNavigation();
                // 重新聚焦到当前选中Item
                if (currCraftItemCell != null)
                {
                    EventSystem.current.SetSelectedGameObject(currCraftItemCell.gameObject);
                    RefreshConfirmButton();
                    PublicButtonController.Instance().GetTrackButtonController().interactable = currCraftItemCell.LevelCanCraft;
                }
            }
            void OnUpgradeFinish()
            {
                return;
            }

            var options = _craftPlatform.GetOptionUpgradeConsumeMats();
            var descriptionPair = _craftPlatform.GetUpgradeInfoText();


            // An empty main material list disables the main option and switches its title to the
            // "MainUpgraded" text.
            var cantUpgradeOption = options.Item1.Length == 0;

            UpgradeInfoPack optionPack = new UpgradeInfoPack()
            {
                _upgradeType = CommonUpgradableType.PlatformOption,
                craftPlatformId = _craftPlatform.CraftPlatformId,
                _disable = cantUpgradeOption,
                _title = cantUpgradeOption ? Language.GetTheTranslation("UI/Upgrade/MainUpgraded") :
                    descriptionPair.Item1,
                _subTitle = cantUpgradeOption ? null : _craftPlatform.Level > 0 ? Language.GetTheTranslation(descriptionPair.Item2) : Language.GetTheTranslation("UI_Craft_FixAlert"),
                _list = options.Item1,
                _costTime = 10,
                _costPwr = 0,
            };
            var subUpgradeInfo = _craftPlatform.GetSubUpgradeInfo();
            bool hasUpgradeBefore = _craftPlatform.Level > 0;
            var subOptions = options.Item2;
            // The sub option is disabled when it has no materials or the platform is still at
            // Level 0. At Level 0 its title asks for the platform type chosen below.
            var cantUpgradeSubOption =   subOptions.Length == 0 || !hasUpgradeBefore;
            // A PlatformTypeStr containing "tool" picks the tool-platform texts; any other value
            // picks the med-platform texts.
            var nextPlatformTypeText = Language.GetTheTranslation(_craftPlatform.PlatformTypeStr.Contains("tool") ? "UI/Upgrade/NeedToolPlatform" : "UI/Upgrade/NeedMedPlatform");
            var subDescriptionPair = _craftPlatform.GetSubUpgradeInfoText();
            UpgradeInfoPack subOptionPack = new UpgradeInfoPack()
            {
                _upgradeType = CommonUpgradableType.Platform,
                craftPlatformId = _craftPlatform.CraftPlatformId,
                _disable = cantUpgradeSubOption,
                _title = !hasUpgradeBefore ? nextPlatformTypeText : cantUpgradeSubOption ? Language.GetTheTranslation("UI/Upgrade/SubUpgraded") : subDescriptionPair.Item1,
                _subTitle = cantUpgradeSubOption ? null : Language.GetTheTranslation(subDescriptionPair.Item2),
                _list = options.Item2,
                _costTime = GameConstants.DefaultUpgradePlatformTimeCostMinutes,
                _costPwr = 0,
            };
            _craftPlatform.subUpgradeCraftPlatformId = subOptionPack._title;
            string title = _craftPlatform.PlatformTypeStr.Contains("tool") ? "UI/Upgrade/ToolPlatformOption" : "UI/Upgrade/MedPlatformOption";
            
            // The object array carries only position, so changing the order changes what each
            // index holds.
            GameUI.Instance.Dialog.Show("Dialog_UpgradePanel").SendData(new object[]
            {
                PlatformUpgradeType.UpgradeLevel,
                this._craftPlatform,
                title,
                (Action)OnCloseCallback,
                (Action)OnCancelCallback,
                (Action)OnUpgradeFinish,
                optionPack,
                subOptionPack,
            });
        }

        /// <summary>
        /// Forwards the device change to the confirm panel.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            confirmPanel.SwitchInputKeyManual(deviceModel);
        }
        #endregion
        #endregion
    }
}

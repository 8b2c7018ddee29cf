/*
 * Drives the planting dialog for a plant platform. When the platform arrives, it caches the plant
 * options, rebuilds a scrolling list grouped by required level from pooled bar and row objects,
 * and selects the first cell after a short delay. Selecting a cell does several things: it tweens
 * the list to that cell's row, fills the output and material cells and the requirement panel,
 * enables submit only when level, power and materials all allow it, and syncs the track label.
 * While the confirm panel or the upgrade panel is showing, selection, submit, cancel and track
 * input are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using SF;
using Undying.Actor;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Undying
{
    public class Dialog_PlantV2 : MonoBehaviour
    {
        [Header("标题")]
        [SerializeField] private Text title;
        [SerializeField] private GameObject cantCraftMask;

        [Header("LeftPart")]
        [SerializeField] private GameObjectPooler leftPartBarRowPool;
        [SerializeField] private RectTransform leftPartRoot;
        /// <summary>
        /// Vertical offset per row: the list is tweened to anchored y = Row * factor, so with 60 a
        /// cell on row 3 scrolls the list to y 180.
        /// </summary>
        [SerializeField] private float RowAlignmentFactor = 60f;
        [SerializeField] private Scrollbar scrollBar;
        [SerializeField] private Image img_benchType;
        [SerializeField] private Image img_benchType_icon;
        [SerializeField] private Text itemNameText;
        [SerializeField] private Text itemEnduranceText;
        [SerializeField] private Text itemDescriptionText;
        [SerializeField] private Text[] matCostTexts;
        [SerializeField] private Text apCostText;
        [SerializeField] private Text timeCostText;
        [SerializeField] private Text powerCostText;
        [SerializeField] private GameObject powerCost;

        [Header("产物面板")]
        [SerializeField] private MaterialCell outputCell;
        [SerializeField] private List<MaterialCell> materialCells;
        [SerializeField] private GameObject materialTip;

        [SerializeField] private UI_CraftRequirePanel panel_craftRequire;

        [Header("Confirm Panel")]
        [SerializeField] private CraftConfirmPanel confirmPanel;

        [SerializeField] private BenchIconConfigAsset benchIconConfig;

        [Header("Private")]
        private GameObject firstCraftItemCellObj;
        /// <summary>
        /// Cell whose option the right-hand panels show. The refresh methods read its Data without
        /// a null check, so they run only after a selection has set it.
        /// </summary>
        private UICraftItemCell currCraftItemCell;
        private IPlantPlatformBehaviour _plantPlatform;
        /// <summary>
        /// Options read from the platform on each data receipt; GetLevelPlantOption filters this
        /// array on every list rebuild.
        /// </summary>
        private PlantOption[] optionsCache;

        [Header("WillUpgradePanel")]
        [SerializeField] private GameObject willUpgradePanel;

        /// <summary>
        /// Whether the global track is the one for the current cell's target item;
        /// UpdateTrackButton rewrites it before OnTrackButton reads it.
        /// </summary>
        private bool isTracking = false;
        
        /// <summary>
        /// The confirm panel's first action closes the whole dialog, and the second returns focus
        /// and re-registers the public buttons.
        /// </summary>
        private void Awake()
        {
            GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);

            confirmPanel.SetupAction(
                () => { closeDialog(); },
                () =>
                {
                    // Closing the confirm panel without planting gives focus back to the current
                    // cell and re-adds the submit, cancel and navigation buttons, as Dialog_Craft does.
                    if (EventSystem.current.currentSelectedGameObject != currCraftItemCell.gameObject)
                    {
                        EventSystem.current.SetSelectedGameObject(currCraftItemCell.gameObject);
                    }

                    // 手动补充注册
                    PublicButtonController.Instance().AddSubmit1Listener(OnSubmit);
                    PublicButtonController.Instance().AddCancelListener(OnCancel);
                    PublicButtonController.Instance().AddTrackListener(OnTrackButton);
                    PublicButtonController.Instance().ShowFullNavigation();
                }
            );

            // Starting hidden keeps the activeSelf guards in the submit, cancel, selection and
            // track handlers from blocking input from the outset.
            confirmPanel.gameObject.SetActive(false);
        }

        private void OnEnable() { RegistryInput(); }

        private void OnDisable()
        {
            UnRegistryInput();
            // Public buttons are cleared on hide; OnReciveData adds the submit, cancel and track
            // listeners again on the next show.
            PublicButtonController.Instance().ClearPublicButtons();
        }

        /// <summary>
        /// args[0] must be an IPlantPlatformBehaviour. The options are cached before
        /// RefreshLeftPart because that method reads optionsCache.
        /// </summary>
        private async void OnReciveData(object[] args)
        {
            willUpgradePanel.gameObject.SetActive(false);
            _plantPlatform = args[0] as IPlantPlatformBehaviour;
            optionsCache = _plantPlatform.GetPlantOptions() as PlantOption[];

            // 注册界面功能（放在这里是为了兼容碎片界面）
            PublicButtonController.Instance().AddSubmit1Listener(OnSubmit);
            PublicButtonController.Instance().AddCancelListener(OnCancel);
            PublicButtonController.Instance().AddTrackListener(OnTrackButton);
            PublicButtonController.Instance().ShowFullNavigation();

            RefreshTitle();
            RefreshLeftPart();
            img_benchType_icon.sprite = benchIconConfig.GetBenchTypeIcon(_plantPlatform.GetBenchType);
            img_benchType.sprite = benchIconConfig.GetBenchTypeImage(_plantPlatform.GetBenchType);

            cantCraftMask.SetActive(false);
            // Waits 200 ms before selecting. If no option exists, firstCraftItemCellObj is null
            // and the event system's selection is cleared.
            await Task.Delay(200);
            // 选中第一个Cell
            EventSystem.current.SetSelectedGameObject(firstCraftItemCellObj);
        }

        private void RegistryInput()
        {
            UISystem.SubmitEvent  += OnSubmit;
            UISystem.CancelEvent  += OnCancel;
            UISystem.TrackEvent   += OnTrackButton;
            UISystem.NavigateEvent += OnNavigate;
            // Every subscription here is removed in UnRegistryInput, so showing and hiding the
            // dialog repeatedly does not stack handlers.
            InputService.PlayerInput.UI.ScrollWheel.performed += OnScrowWheel;
        }

        private void UnRegistryInput()
        {
            UISystem.SubmitEvent  -= OnSubmit;
            UISystem.CancelEvent  -= OnCancel;
            UISystem.TrackEvent   -= OnTrackButton;
            UISystem.NavigateEvent -= OnNavigate;

            // The scroll handler is removed only when PlayerInput exists, so disabling does not
            // dereference a null input object.
            if (InputService.PlayerInput != null)
            {
                InputService.PlayerInput.UI.ScrollWheel.performed -= OnScrowWheel;
            }
        }

        public void OnPlantCellSelect(UICraftItemCell select)
        {
            // The checks run in order: first the confirm panel, then the upgrade panel, and only
            // then an actual change of option.
            if (confirmPanel.gameObject.activeSelf) return;

            // While the upgrade panel is up, focus is pulled back to the current cell instead of
            // switching options.
            if (willUpgradePanel.activeSelf)
            {
                if (currCraftItemCell != null && EventSystem.current.currentSelectedGameObject != currCraftItemCell.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(currCraftItemCell.gameObject);
                }
                return;
            }

            if (currCraftItemCell != null)
            {
                // Selecting the cell that is already current returns early, skipping the tween and
                // all refreshes.
                if (currCraftItemCell == select) return;
                currCraftItemCell.OnDeselect();
            }

            currCraftItemCell = select;
            currCraftItemCell.OnSelect();

            // Tweens leftPartRoot's y from its current value to Row * RowAlignmentFactor over 0.5
            // s. SetUpdate(true) makes the tween ignore Time.timeScale, so it still moves while
            // the game is paused.
            DOTween.To(
                () => leftPartRoot.anchoredPosition.y,
                (float y) =>
                {
                    leftPartRoot.anchoredPosition = new Vector2(
                        leftPartRoot.anchoredPosition.x, y
                    );
                },
                currCraftItemCell.Row * RowAlignmentFactor, 0.5f
            ).SetUpdate(true).Play();

            // Each of these refreshes reads currCraftItemCell, so they must follow the assignment
            // above.
            RefreshOutput();
            RefreshItemInfo();
            RefreshConfirmButton();
            UpdateTrackButton();
        }

        public void OnSubmit()
        {
            if (confirmPanel.gameObject.activeSelf) return;
            // The button's interactable flag is the single gate for planting; RefreshConfirmButton
            // sets it from the level, power and material checks.
            if (!PublicButtonController.Instance().GetSubmit1ButtonController().interactable) return;
            confirmPanel.SetupData(_plantPlatform, currCraftItemCell.Data);
            SoundsManager.PlayMenuHighLightSound();
        }

        public void OnCancel()
        {
            // Cancel while the confirm panel is open does not close the dialog.
            if (confirmPanel.gameObject.activeSelf) return;
            SoundsManager.PlayMenuHighLightSound();
            closeDialog();
        }

        private void OnNavigate(Vector2 value)
        {
            // The highlight sound plays on navigation only while the submit button is not
            // interactable.
            if (PublicButtonController.Instance().GetSubmit1ButtonController().interactable) return;
            SoundsManager.PlayMenuHighLightSound();
        }

        private void OnScrowWheel(InputAction.CallbackContext context)
        {
            // A positive y moves the scrollbar up by 0.1 (0.5 becomes 0.6) and a negative y moves
            // it down. Scrollbar clamps its value to 0..1, and a zero delta changes nothing.
            Vector2 scrollDelta = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
            if (scrollDelta.y > 0) scrollBar.value += 0.1f;
            else if (scrollDelta.y < 0) scrollBar.value -= 0.1f;
        }

        /// <summary>
        /// Returns focus to the current cell, for example after the track button has taken it.
        /// </summary>
        private void Reselect()
        {
            if (currCraftItemCell != null && EventSystem.current.currentSelectedGameObject != currCraftItemCell.gameObject)
            {
                EventSystem.current.SetSelectedGameObject(currCraftItemCell.gameObject);
            }
        }

        private void RefreshTitle() { title.text = Language.GetTheTranslation(_plantPlatform.PlantPlatformTitle); }

        private void RefreshLeftPart()
        {
            // The loop always takes child 0, so it ends only once ReturnToPool has moved each
            // child out of leftPartRoot.
            while (leftPartRoot.childCount > 0)
            {
                Transform child = leftPartRoot.GetChild(0);
                // Children whose name starts with "Bar" return to "BarPool"; every other child
                // returns to "RowPool".
                if (child.name.StartsWith("Bar")) leftPartBarRowPool.ReturnToPool(child.gameObject, "BarPool");
                else leftPartBarRowPool.ReturnToPool(child.gameObject, "RowPool");
            }

            firstCraftItemCellObj = null;

            // The row counter runs across all levels, so each cell's Row is global, and that value
            // drives the scroll offset in OnPlantCellSelect.
            int row = 0;
            // Levels run from 1 to MaxLevel inclusive. A level with no options gets neither a bar
            // nor any rows.
            for (int level = 1; level <= _plantPlatform.MaxLevel; level++)
            {
                if (GetLevelPlantOption(level).Count == 0) continue;

                var bar = leftPartBarRowPool.GetPooledObject("BarPool");
                bar.transform.GetChild(1).GetComponent<Text>().text = "";
                bar.transform.SetParent(leftPartRoot);
                bar.transform.localScale = Vector3.one;
                bar.SetActive(true);
                var options = GetLevelPlantOption(level);

                // i advances by the row's child count, so each row takes as many options as it has
                // cells. For example, with 5 options and 4-cell rows, the first row gets 0..3 and
                // the second gets option 4 plus three hidden cells.
                for (int i = 0; i < options.Count;)
                {
                    var rowObj = leftPartBarRowPool.GetPooledObject("RowPool");
                    FillLeftPartRow(options, i, rowObj, row++);
                    rowObj.transform.SetParent(leftPartRoot);
                    rowObj.transform.localScale = Vector3.one;
                    rowObj.SetActive(true);
                    if (firstCraftItemCellObj == null)
                    {
                        firstCraftItemCellObj = rowObj.transform.GetChild(0).gameObject;
                    }
                    i += rowObj.transform.childCount;
                }
            }
        }

        private void RefreshItemInfo()
        {
            ICraftOption option = currCraftItemCell.Data;
            var (mainItemId, outputCount) = option.TargetItem;
            ItemData itemData = ItemService.GetItemPrototypeByItemId(mainItemId);
            UseHomeResources useHomeRes = null;
            // UseHomeResources is looked up only when the platform is a PlantPlatformBehaviour.
            // When present, material counts are taken at its storage level.
            PlantPlatformBehaviour base_PlantPlatform = _plantPlatform as PlantPlatformBehaviour;
            if (base_PlantPlatform != null)
            {
                useHomeRes = base_PlantPlatform.transform.GetComponent<UseHomeResources>();
            }

            // For an output count above 1 the name gets a suffix, so 3 shows "Name  +3".
            if (outputCount > 1) itemNameText.text = ItemService.GetItemName(mainItemId) + $"  +{outputCount}";
            else itemNameText.text = ItemService.GetItemName(mainItemId);

            ItemInfo itemInfo = new ItemInfo { itemId = mainItemId, count = 1 };

            int endurance = ItemService.GetMaxEndurance(itemInfo);
            // Endurance is shown as full, so 10 gives ": 10/10", with the fresh label for Fresh
            // items. A Facility item without endurance keeps whatever text the previous selection
            // left.
            if (endurance > 0)
            {
                if (itemData.CheckExtType(ExtType.Fresh))
                    itemEnduranceText.text = Language.GetTheTranslation("UI/Inventory/Fresh") + $": {endurance}/{endurance}";
                else
                    itemEnduranceText.text = Language.GetTheTranslation("UI/Inventory/Endurance") + $": {endurance}/{endurance}";
            }
            else if (itemData.BASETYPE != BaseType.Facility)
            {
                itemEnduranceText.text = "";
            }

            itemDescriptionText.text = ItemService.GetItemDescription(mainItemId);

            //* 准备 Materials	
            var materials = new List<ItemInfo>();
            // Only non-empty material ids become requirements, kept in slot order 1 to 3.
            if (!string.IsNullOrEmpty(option.Mat1)) materials.Add(new ItemInfo { itemId = option.Mat1, count = option.Mat1Num });
            if (!string.IsNullOrEmpty(option.Mat2)) materials.Add(new ItemInfo { itemId = option.Mat2, count = option.Mat2Num });
            if (!string.IsNullOrEmpty(option.Mat3)) materials.Add(new ItemInfo { itemId = option.Mat3, count = option.Mat3Num });
            panel_craftRequire.SetMatRequire(materials.Select(x => new MaterialInfo
                {
                    itemId = x.itemId,
                    needCount = x.count,
                    haveCount = useHomeRes == null ?
                        InventoryService.GetInventoryItemCount(x.itemId) :
                        InventoryService.GetInventoryItemCount(x.itemId, useHomeRes.GetStoragesLevel())
                }
            ).ToArray());


            //*刷新制作时间
            string timeCost = $"{_plantPlatform.GetCraftDuration(option.RecipeId, 1, false)}" + LanguageService.GetTranslation("UI_CraftUI_Day");
            // The duration is for one unit, and the translated day word is appended to it.
            panel_craftRequire.SetTimeCost(timeCost);

            // The power section appears only for options that force power. It compares the cost of
            // one unit against the platform's remaining power.
            if (option.ForceNeedPower)
            {
                panel_craftRequire.ShowPowerCost(true);
                float powerCost = CraftService.GetCraftPowerCost(option.RecipeId, 1);
                float remainPower = _plantPlatform.RemainingPower;
                panel_craftRequire.SetPowerCost(powerCost, remainPower, true,option.ForceNeedPower);
            }
            else
            {
                panel_craftRequire.ShowPowerCost(false);
            }
        }

        /// <summary>
        /// Fills the output icon and the three fixed material slots. An empty material id clears
        /// its slot with null. A count below the need is wrapped in red, so have 2, need 5 gives
        /// "&lt;color=red&gt;2 / 5&lt;/color&gt;".
        /// </summary>
        private void RefreshOutput()
        {
            var option = currCraftItemCell.Data;
            bool matCanCraft = currCraftItemCell.MatCanCraft;
            var mainItemId = option.TargetItem.Item1;
            UseHomeResources useHomeRes = null;
            PlantPlatformBehaviour base_PlantPlatform = _plantPlatform as PlantPlatformBehaviour;
            if (base_PlantPlatform != null)
            {
                useHomeRes = base_PlantPlatform.transform.GetComponent<UseHomeResources>();
            }

            //* MainItem
            Sprite sprite = ItemService.GetItemIcon(mainItemId);
            MaterialCellData data = new MaterialCellData()
            {
                name = string.Empty,
                desc = string.Empty,
                count = string.Empty,
                icon = sprite,
                isGray = false,
            };
            outputCell.UpdateContent(data);

            //* materials 
            if (!string.IsNullOrEmpty(option.Mat1))
            {
                Sprite mat1Sprite = ItemService.GetItemIcon(option.Mat1);
                int mat1Count = useHomeRes == null ?
                    InventoryService.GetInventoryItemCount(option.Mat1) :
                    InventoryService.GetInventoryItemCount(option.Mat1, useHomeRes.GetStoragesLevel());
                string mat1CountString = string.Empty;
                if (mat1Count < option.Mat1Num)
                {
                    mat1CountString = $"<color=red>{mat1Count} / {option.Mat1Num}</color>";
                }
                else
                {
                    mat1CountString = $"{mat1Count} / {option.Mat1Num}";
                }

                MaterialCellData mat1Data = new MaterialCellData()
                {
                    name = string.Empty,
                    desc = string.Empty,
                    count = mat1CountString,
                    icon = mat1Sprite,
                    isGray = false,
                };
                materialCells[0].UpdateContent(mat1Data);
            }
            else
            {
                materialCells[0].UpdateContent(null);
            }

            if (!string.IsNullOrEmpty(option.Mat2))
            {
                Sprite mat2Sprite = ItemService.GetItemIcon(option.Mat2);
                int mat2Count = useHomeRes == null ?
                    InventoryService.GetInventoryItemCount(option.Mat2) :
                    InventoryService.GetInventoryItemCount(option.Mat2, useHomeRes.GetStoragesLevel());
                string mat2CountString = string.Empty;
                if (mat2Count < option.Mat2Num)
                {
                    mat2CountString = $"<color=red>{mat2Count} / {option.Mat2Num}</color>";
                }
                else
                {
                    mat2CountString = $"{mat2Count} / {option.Mat2Num}";
                }
                MaterialCellData mat2Data = new MaterialCellData()
                {
                    name = string.Empty,
                    desc = string.Empty,
                    count = mat2CountString,
                    icon = mat2Sprite,
                    isGray = false,
                };
                materialCells[1].UpdateContent(mat2Data);
            }
            else
            {
                materialCells[1].UpdateContent(null);
            }

            if (!string.IsNullOrEmpty(option.Mat3))
            {
                Sprite mat3Sprite = ItemService.GetItemIcon(option.Mat3);
                int mat3Count = useHomeRes == null ?
                    InventoryService.GetInventoryItemCount(option.Mat3) :
                    InventoryService.GetInventoryItemCount(option.Mat3, useHomeRes.GetStoragesLevel());
                string mat3CountString = string.Empty;
                if (mat3Count < option.Mat3Num)
                {
                    mat3CountString = $"<color=red>{mat3Count} / {option.Mat3Num}</color>";
                }
                else
                {
                    mat3CountString = $"{mat3Count} / {option.Mat3Num}";
                }
                MaterialCellData mat3Data = new MaterialCellData()
                {
                    name = string.Empty,
                    desc = string.Empty,
                    count = mat3CountString,
                    icon = mat3Sprite,
                    isGray = false,
                };
                materialCells[2].UpdateContent(mat3Data);
            }
            else
            {
                materialCells[2].UpdateContent(null);
            }

            //* 刷新Tip
            materialTip.SetActive(!matCanCraft);
        }

        private void RefreshConfirmButton()
        {
            // Submit is enabled only when the cell passes all three checks.
            if (currCraftItemCell.LevelCanCraft && currCraftItemCell.PowerCanCraft && currCraftItemCell.MatCanCraft)
            {
                PublicButtonController.Instance().GetSubmit1ButtonController().interactable = true;
            }
            else
            {
                PublicButtonController.Instance().GetSubmit1ButtonController().interactable = false;
            }
        }

        /// <summary>
        /// Builds a new list on each call; RefreshLeftPart calls it twice per level.
        /// </summary>
        private List<PlantOption> GetLevelPlantOption(int level)
        {
            List<PlantOption> result = new List<PlantOption>();
            foreach (var option in optionsCache)
            {
                if (option.RequiredLevel == level) result.Add(option);
            }
            return result;
        }


        private void FillLeftPartRow(List<PlantOption> options, int start, GameObject rowObj, int row)
        {
            for (int i = 0; i < rowObj.transform.childCount; i++)
            {
                var cell = rowObj.transform.GetChild(i).GetComponent<UICraftItemCell>();
                int index = i + start;

                if (index < options.Count)
                {
                    // A cell is usable only when the platform level reaches the option's required
                    // level.
                    bool prequisite = _plantPlatform.Level >= options[index].RequiredLevel;
                    bool matCanCraft = CheckMaterialEnough(options[index]);
                    // The callback ignores its argument and selects the cell declared in this
                    // iteration. Because cell is a loop-local variable, each lambda captures its
                    // own cell.
                    cell.SetupData(options[index], prequisite, matCanCraft, true, false, row, (x) =>
                    {
                        OnPlantCellSelect(cell);
                    });
                }
                else
                {
                    cell.Hide();
                }
            }
        }

        /// <summary>
        /// Checks materials for one unit of the recipe.
        /// </summary>
        private bool CheckMaterialEnough(PlantOption plantOption)
        {
            if (_plantPlatform.CheckMaterialsEnough(plantOption.RecipeId, 1))
                return true;
            return false;
        }

        private void closeDialog()
        {
            // Clearing the current cell and the event system's selection before hiding means the
            // next opening starts without a leftover current cell.
            if (currCraftItemCell != null)
            {
                currCraftItemCell.OnDeselect();
                currCraftItemCell = null;
                EventSystem.current.SetSelectedGameObject(null);
            }
            GameUI.Instance.Dialog.Hide("Dialog_PlantV2");
        }


        #region 追踪功能

        /// <summary>
        /// Syncs isTracking and the button label with the global track. It counts as tracking only
        /// if the current track is the item track OnTrackButton starts for this cell's target item.
        /// </summary>
        private void UpdateTrackButton()
        {
            TrackingBase currTrack = TrackProgressSystem.CurrentTrack;

            string targetItem = currCraftItemCell.Data.TargetItem.Item1;
            if (currTrack is GeneralTracking generalTrack &&
               generalTrack.reason == targetItem)
            {
                //正在追踪
                isTracking = true;
                PublicButtonController.Instance().GetTrackButtonController().text = LanguageService.GetTranslation("UI_Button_Untrack");
            }
            else
            {
                //正在追踪的不是这个内容
                isTracking = false;
                PublicButtonController.Instance().GetTrackButtonController().text = LanguageService.GetTranslation("UI_Button_TrackIt");
            }
        }

        /// <summary>
        /// Ignored while the track button is not interactable, or while the upgrade panel or
        /// confirm panel is up.
        /// </summary>
        private void OnTrackButton()
        {
            if (!PublicButtonController.Instance().GetTrackButtonController().IsInteractable) return;
            if (willUpgradePanel.activeSelf) return;
            if (confirmPanel.gameObject.activeSelf) return;


            // Recomputed first because the global track may have changed since this cell was
            // selected.
            UpdateTrackButton();
            if (!isTracking)
            {
                //开始追踪
                ICraftOption data = currCraftItemCell.Data;
                // Starts a track with the materials for one unit of this recipe and the target
                // item's id.
                var mats = _plantPlatform.GetMaterials(data.RecipeId, 1);
                var targetItem = data.TargetItem;
                TrackProgressSystem.Instance.TrackItem(mats, targetItem.Item1, targetItem.Item1);
            }
            else
            {
                //停止追踪
                TrackProgressSystem.Instance.UnTrack();
            }
            // Refreshes the label after the change and returns focus to the current cell.
            UpdateTrackButton();
            Reselect();

        }

        #endregion
    }
}

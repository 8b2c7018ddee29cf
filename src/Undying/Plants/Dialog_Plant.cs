/*
 * Drives the planting dialog for a plant platform passed in as the dialog's data. When data
 * arrives, it records who the main player is and whether a partner is present. It then builds the
 * scroll list from the plants each player can plant, selects the first entry and fills the seed
 * cell. A selection change refreshes the seed cell, role panels, buttons and AP cost. Submit and
 * Submit2 plant through the Anling or Cody path; each checks that its button is visible and a seed
 * is in stock. The Cody path also checks the planting skill, then either lets Cody plant as main
 * player or calls the partner Cody and takes the seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Undying.Plants
{
    public class Dialog_Plant : MonoBehaviour
    {
        #region 序列化字段

        [SerializeField]
        private CraftItemScrollView scrollView;

        [SerializeField]
        private List<MaterialCell> materialCells;

        [SerializeField]
        private Button anlingCraftButton;

        [SerializeField]
        private Button codyCraftButton;

        [SerializeField]
        private CraftRole anlingCraftRole;

        [SerializeField]
        private CraftRole codyCraftRole;

        [SerializeField]
        private Text apCostText;

        [SerializeField]
        private PlantDatabase plantDatabase;
        #endregion
        

        #region private 变量

        /// <summary>
        /// Set from the first argument of the received data and used as the planting target; an
        /// argument that is not a platform leaves it null.
        /// </summary>
        private IPlantPlatformBehaviour _plantPlatform;

        private bool isCodyAround;

        private MemberType mainPlayerMemberType;

        private void Awake()
        {
            // Registered once in Awake, unlike the UI events, which are attached and removed in
            // OnEnable and OnDisable.
            scrollView.OnSelectionChanged(OnScrollViewSelectionChanged);
        }

        #endregion

        #region onEnable

        private void OnEnable()
        {
            UISystem.SubmitEvent += OnSubmit;
            UISystem.Submit2Event += OnSubmit2;
            UISystem.CancelEvent += OnCancel;
            var dialog = GetComponent<SF.BaseUI>();
            dialog.AddReciveDataHandler(OnReceiveData);
        }

        #endregion

        #region onDisable

        void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.Submit2Event -= OnSubmit2;
            UISystem.CancelEvent -= OnCancel;
            var dialog = GetComponent<SF.BaseUI>();
            dialog.RemoveReciveDataHandler(OnReceiveData);
        }

        #endregion

        public void OnSubmit()
        {
            OnAnlingPlantButton();
        }

        public void OnSubmit2()
        {
            OnCodyPlantButton();
        }

        public void OnCancel()
        {
            Close();
        }


        void OnReceiveData(params object[] args)
        {
            var player = CharacterService.GetMainPlayer();
            // 种植的模式
            mainPlayerMemberType = player.GetMemberType();
            isCodyAround = CharacterService.GetPartnerPlayer() != null;
            // Must be set before UpdatePlantList, which asks for the plants plantable on this
            // platform.
            _plantPlatform = (args[0] as IPlantPlatformBehaviour);
            UpdatePlantList();

            // Expects at least one plantable entry, since entry 0 is read directly.
            scrollView.SelectCell(0);
            var receipeId = scrollView.DataItemSource[0].receipeId;
            PlantData plantData = plantDatabase.GetData(receipeId);
            UpdateMaterialCellsContent(plantData);

            anlingCraftButton.gameObject.SetActive(mainPlayerMemberType == MemberType.MainPlayer);
            // The Cody button is always shown when the main player is not the MainPlayer member;
            // otherwise it is shown only when a partner exists.
            codyCraftButton.gameObject.SetActive(mainPlayerMemberType != MemberType.MainPlayer ? true : isCodyAround);
        }

        void Close()
        {
            GameUI.Instance.Dialog.Hide("Dialog_Plant");
        }

        void UpdatePlantList()
        {
            var player1 = CharacterService.GetMainPlayer();
            var player2 = CharacterService.GetPartnerPlayer();

            var list = new List<PlantData>();
            // Both players' lists are concatenated without merging, so a plant that both can plant
            // appears twice.
            var mainPlayerPlantList = PlantService.GetPlayerCanPlantList(_plantPlatform, player1);
            list.AddRange(mainPlayerPlantList);
            if (player2 != null)
            {
                var partnerPlantList = PlantService.GetPlayerCanPlantList(_plantPlatform, player2);
                list.AddRange(partnerPlantList);
            }

            var craftScrollItemDatas = list.Select(v =>
            {
                // Each entry shows only the plant's first product, and all ability, material and
                // platform flags are set true regardless of stock.
                var itemData =ItemService.GetItemPrototypeByItemId(v.产物列表[0].ItemId);
                var result = new CraftScrollItemData()
                {
                    ItemId = v.产物列表[0].ItemId,
                    productCount = v.产物列表[0].Count,
                    name = ItemService.GetItemName(itemData.GetItemId()),
                    description = Language.GetTheTranslation($"Item/{itemData.GetItemId()}_des"),
                    currentCount = InventoryService.GetInventoryItemCount(itemData.GetItemId()),
                    cooperate = false,
                    receipeId = v.作物Id,
                    abilityCanCraft = true,
                    materialCanCraft = true,
                    platformCanCraft = true,
                };
                return result;
            }).ToList();

            scrollView.UpdateData(craftScrollItemDatas);
        }

        void OnScrollViewSelectionChanged(int index)
        {
            int itemCount = scrollView.DataItemSource.Count;
            // Out-of-range indices are logged and ignored, leaving the previous cell contents in
            // place.
            if (index >= itemCount)
            {
                Debug.LogError($"Index=>{index} 超出范围,可种植数量:{itemCount}");
                return;
            }

            var receipeId = scrollView.DataItemSource[index].receipeId;
            PlantData plantData = plantDatabase.GetData(receipeId);
            UpdateMaterialCellsContent(plantData);

            CharacterService.GetByMemberType(MemberType.Cody);

            // Both roles are always passed as able to plant, so this shows both buttons. The
            // visibility set in OnReceiveData is then applied again below.
            UpdateRoleCraft(plantData, true,true);
            anlingCraftButton.gameObject.SetActive(mainPlayerMemberType == MemberType.MainPlayer);
            codyCraftButton.gameObject.SetActive(mainPlayerMemberType != MemberType.MainPlayer ? true : isCodyAround);

            apCostText.text = plantData.种植AP消耗.ToString();
        }

        void UpdateMaterialCellsContent(PlantData data)
        {
            var plantData = data;
            // Only the first cell carries data: the seed, with a required count of 1. The other
            // three cells are cleared.
            UpdateMaterialCellContent(plantData.种子, 1, materialCells[0]);
            UpdateMaterialCellContent(String.Empty, 0, materialCells[1]);
            UpdateMaterialCellContent(String.Empty, 0, materialCells[2]);
            UpdateMaterialCellContent(string.Empty, 0, materialCells[3]);

        }

        void UpdateMaterialCellContent(string itemId, int count, MaterialCell cell)
        {
            if (!string.IsNullOrEmpty(itemId))
            {
                var itemCount = InventoryService.GetInventoryItemCount(itemId);
                var itemName = ItemService.GetItemName(itemId);
                var itemCountStr = $"{itemName}({itemCount}/{count})";
                var icon = ItemService.GetItemIcon(itemId);
                // The count reads required over owned; for example, needing 1 with 0 owned shows
                // 1/0 and greys the cell.
                cell.UpdateContent(new MaterialCellData()
                {
                    name = ItemService.GetItemName(itemId),
                    desc = ItemService.GetItemDescription(itemId),
                    count = $"{count}/{itemCount}",
                    icon = icon,
                    isGray = itemCount < count
                }, false);
            }
            else
            {
                cell.UpdateContent(null, false);
            }
        }

        void OnAnlingPlantButton()
        {
            // Also guards the Submit shortcut, which reaches this method even when the button is
            // hidden.
            if (!anlingCraftButton.gameObject.activeSelf)
                return;
            var player = CharacterService.GetMainPlayer();
            var index = scrollView.GetCurrentSelectionIndex();
            var receipeId = scrollView.DataItemSource[index].receipeId;
            // Plant data comes from PlantService here but from plantDatabase on the Cody path.
            PlantData plantData = PlantService.GetPlantData(receipeId);
            if (InventoryService.GetInventoryItemCount(plantData.种子) < 1)//消耗1个种子
            {
                UIService.ShowHudTip(Language.GetTheTranslation("UI/Craft/NotEnoughMaterial"));
                SoundsManager.PlayMenuHighLightSound();
                return;
            }
            // No seed is taken here; the seed check only decides whether the call is made.
            player.Plant(_plantPlatform.Entity, receipeId);
            Close();
        }

        void OnCodyPlantButton()
        {
            if (!codyCraftButton.gameObject.activeSelf)
                return;
            var cody = CharacterService.GetCody();
            // Returns quietly when no Cody object implementing ICody is found.
            if (cody is not ICody)
                return;


            var index = scrollView.GetCurrentSelectionIndex();
            var receipeId = scrollView.DataItemSource[index].receipeId;
            var plantData = plantDatabase.GetData(receipeId);
            if (InventoryService.GetInventoryItemCount(plantData.种子) < 1)//消耗1个种子
            {
                UIService.ShowHudTip(Language.GetTheTranslation("UI/Craft/NotEnoughMaterial"));
                SoundsManager.PlayMenuHighLightSound();
                return;
            }
            if(!CodyService.CanPlant)
            {
                UIService.ShowHudTip(string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(CodyService.IndependentlyPlantSkillLimit)));
                SoundsManager.PlayMenuHighLightSound();
                return;
            }

            // When Cody is the main player, Cody plants directly. Otherwise the partner is asked,
            // and the seed is taken only if BeCallToPlant accepts.
            if(mainPlayerMemberType == MemberType.Cody)
            {
                (cody as IMainPlayer)?.Plant(_plantPlatform.Entity, receipeId);
            }
            else
            {
                if((cody as IPartnerCody).BeCallToPlant(_plantPlatform.Entity, receipeId))
                    InventoryService.TryProvideInventoryItem(plantData.种子, 1, null, out _);
            }
            Close();
        }

        /// <summary>
        /// Shows both role panels. Each flag sets its panel's can or cannot state, its button's
        /// visibility, and either its maturity time in days or an empty time.
        /// </summary>
        void UpdateRoleCraft(PlantData data, bool anlingAbilityEnough, bool codyAbilityEnough)
        {
            anlingCraftRole.gameObject.SetActive(true);
            codyCraftRole.gameObject.SetActive(true);
            if (anlingAbilityEnough)
            {
                anlingCraftRole.CanCraft();
                anlingCraftButton?.gameObject.SetActive(true);
                anlingCraftRole.SetTime(data.成熟时间天);
            }
            else
            {
                anlingCraftRole.CannotCraft();
                anlingCraftButton?.gameObject.SetActive(false);
                anlingCraftRole.SetTimeEmpty();
            }

            if (codyAbilityEnough)
            {
                codyCraftRole.CanCraft();
                codyCraftButton?.gameObject.SetActive(true);
                codyCraftRole.SetTime(data.成熟时间天);
            }
            else
            {
                codyCraftRole.CannotCraft();
                codyCraftButton?.gameObject.SetActive(false);
                codyCraftRole.SetTimeEmpty();
            }
        }
    }
}

/*
 * Base command for one cook or clean-water run at a cook platform. On accept it takes the
 * platform's material cost from the inventory and reads the expected output. On abort it returns
 * the taken items and releases the platform. On completion it charges power when power is used,
 * gives back empty bottles for spent potable water, delivers the output to the owner or drops it,
 * then notifies and closes the platform. Subclasses add the timed work and completion events.
 */
using System;
using System.Collections.Generic;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;
namespace Undying
{
    public abstract class CookCommand : CharacterCommandBase, IInterruptableCommand, ICraftCommand
    {
        protected readonly ICookPlatform _cookPlatform;
        protected readonly bool _isCleanWater;
        private ItemInfo[] providedItems;
        protected ItemInfo output;
        /// <summary>
        /// A cook command always counts as a single craft; the item count comes from the output
        /// read at accept time.
        /// </summary>
        public int CraftCount => 1;
        public int CraftItemCount => output.count;
        /// <summary>
        /// The clean-water flag picks which interaction id this command reports.
        /// </summary>
        public string CommandId
        {
            get
            {
                if (!_isCleanWater)
                {
                    return "InteractData_Op_Plat_Food";
                }
                return "InteractData_Op_Plat_Food_CleanWater";
            }
        }
        public string CraftingItemId => _cookPlatform.CraftingRecipeId;
        public bool UsePower { get; }
        public ICookPlatform CookPlatform => _cookPlatform;
        public override UnityEngine.GameObject TargetGameObject => _cookPlatform.GameObject;
        public bool CanManualInterrupt => true;
        protected CookCommand(IPlayer owner, UnityEngine.GameObject targetGameObject, bool isCleanWater, ICookPlatform cookPlatform, bool usePower)
            : base(owner, targetGameObject)
        {
            _isCleanWater = isCleanWater;
            _cookPlatform = cookPlatform;
            UsePower = usePower;
        }
        protected override void BeforeAccept()
        {
            base.BeforeAccept();
            // Fuel is charged as a material only when power is not used. The consume popup appears
            // only when every material was taken, but items already taken stay in providedItems
            // either way.
            if (ProvideMaterials(CookPlatform, out providedItems, !UsePower))
            {
                UIService.ShowConsumeItems(providedItems, ((IUpgradable)CookPlatform).Entity.transform.position);
            }
            // Output is captured once here, and completion and subclasses read this stored value.
            output = CookPlatform.GetOutput(out _);
        }
        protected override void OnAbort()
        {
            base.OnAbort();
            // Items taken at accept go back to the owner before the platform is released.
            foreach (ItemInfo item in providedItems)
            {
                ItemService.ReturnItem(item, Owner);
            }
            CookPlatform.MainWorkerExit();
            CookPlatform.CloseCookPlatform();
        }
        protected override void OnComplete()
        {
            base.OnComplete();
            if (UsePower)
            {
                // Power cost scales with the output count; the recipe id argument is passed empty.
                float craftPowerCost = CookPlatform.GetCraftPowerCost(string.Empty, output.count);
                CookPlatform.CostPower(craftPowerCost);
            }
            if (providedItems != null)
            {
                HandleWaterBottle(providedItems);
            }
            // A null output is skipped; if the owner cannot take the item, it is dropped around
            // the platform's drop center.
            if (!output.Equals(ItemInfo.Null) && !Owner.TryReceiveItem(output, out _))
            {
                ItemService.DropItemAtCircleRandom(output, CookPlatform.DropCenter);
            }
            // Producing potable water signals a water success; any other output counts as food.
            if (output.itemId == "Item_Food_Water_Potable_T01")
            {
                CookPlatform.CookWaterSuccess();
            }
            else
            {
                CookPlatform.CookFoodSuccess();
            }
            CookPlatform.MainWorkerExit();
            CookPlatform.CloseCookPlatform();
        }
        /// <summary>
        /// Takes each cost material from the inventory scoped to the current level and stops at the
        /// first one that cannot be provided, returning false with only the earlier items in the
        /// out array. Example: costs A, B, C with B missing gives [A] and false.
        /// </summary>
        private static bool ProvideMaterials(ICookPlatform cookPlatform, out ItemInfo[] providedItems, bool costFuel)
        {
            ItemMaterial[] materialsCost = cookPlatform.GetMaterialsCost(costFuel);
            bool allProvided = true;
            List<ItemInfo> provided = new List<ItemInfo>();
            foreach (ItemMaterial mat in materialsCost)
            {
                ItemInfo result;
                if (!InventoryService.TryProvideInventoryItem(mat, new string[] { LevelService.GetCurrentLevelId() }, out result))
                {
                    allProvided = false;
                    break;
                }
                provided.Add(result);
            }
            providedItems = provided.ToArray();
            return allProvided;
        }
        /// <summary>
        /// Each potable water item among the consumed materials returns the same count of empty
        /// bottles to the main player, dropped near them if they cannot receive it. Example: 3
        /// water consumed gives 3 bottles.
        /// </summary>
        private static void HandleWaterBottle(ItemInfo[] providedItems)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            foreach (ItemInfo itemInfo in providedItems)
            {
                if (itemInfo.itemId == "Item_Food_Water_Potable_T01")
                {
                    ItemInfo item = ItemService.CreateItemInfo("Item_Material_EmptyBottle_T01", itemInfo.count);
                    if (!mainPlayer.TryReceiveItem(item, out _))
                    {
                        ItemService.DropItemAtCircleRandom(item, mainPlayer.Position);
                    }
                }
            }
        }
    }
}

/*
 * Declares what the disassembly bench offers its main and helping workers: the state of the
 * current disassembly, mend and enhance jobs, their power and material costs, and the calls that
 * carry them out.
 */
using System.Collections.Generic;
using Undying.Inventory;
using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// The disassembly bench: it takes items apart, mends and enhances them, with a main and a
    /// helping worker.
    /// </summary>
    public interface IDisassemblePlatform
    {
        GameObject Entity { get; }
        string DisassemblePlatformId { get; }
        int GetCurrentLevel();
        bool Disassembling { get; }
        int DisassembleItemCount { get; }
        float DisassembleProgress { get; }
        ItemInfo DisassemblingItem { get; set; }
        bool IsMendingItem { get; }
        ItemInfo MendingItem { get; set; }
        ItemReference EnhancingItem { get; set; }
        void MainWorkerJoin(GameObject playerGo);
        void MainWorkerExit();
        void HelpWorkerJoin(GameObject playerGo);
        void HelpWorkerExit();
        IDisassembleData GetRecipe(string itemId);
        float GetDisassemblePowerCost(string itemId);
        ItemInfo[] GetBonusItem(ItemInfo disassemblingItem);
        void GivePlayerItem(ItemInfo disassemblingItem);
        /// <summary>
        /// The power cost takes the item's current and maximum endurance, so it can vary with wear.
        /// </summary>
        float GetMendPowerCost(string itemId, float itemEndurance, float maxEndurance);
        ItemMaterial[] GetMendItemMaterialCost(string itemId, float itemEndurance, float maxEndurance);
        /// <summary>
        /// DoMend takes the item by ref, so the mended item is written back into the caller's
        /// variable.
        /// </summary>
        void DoMend(ref ItemInfo item);
        float GetEnhanceItemPowerCost(string itemId);
        /// <summary>
        /// optionKey selects the enhance option, and DoEnhance takes the same key.
        /// </summary>
        List<ItemInfo> CostMaterial(ItemInfo item, string optionKey);
        /// <summary>
        /// Like DoMend, this writes the enhanced item back through the ref argument.
        /// </summary>
        void DoEnhance(ref ItemInfo item, string optionKey);
        void WorkSuccess();
        void PlayUpgradeSound(bool play, Vector3 pos, int progress = 0);
    }
}

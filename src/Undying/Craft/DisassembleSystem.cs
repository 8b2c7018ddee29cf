/*
 * Decides which inventory items can be offered for disassembly and supplies their disassembly
 * recipes. On load, DisassembleSystem hands FilterDisassemble and GetRecipe to DisassembleService,
 * so callers reach them through that service. Recipes come first from the serialized
 * additionalDisassembleDatas array. Otherwise they come from DisassembleDatabase, which searches
 * its rows by item id.
 */
using System.Collections.Generic;
using System.Linq;
using Undying.GameData;
using Undying.GameSystem;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying.Craft
{
    [CreateAssetMenu(menuName = "Undying/Database/DisassembleDatabase")]
    public class DisassembleDatabase : GameDatabase<DisassembleData>
    {
        /// <summary>
        /// Returns the first row whose item_id matches. When none matches, it logs an error and
        /// returns null, so callers must handle a null recipe.
        /// </summary>
        public DisassembleData GetDisassembleData(string itemId)
        {
            var data = GetAllData().FirstOrDefault(x => x.item_id == itemId);

            if (data == null)
            {
                Debug.LogError("无法找到 " + itemId + " 的拆解数据");
                return null;
            }

            return data;
        }
    }
    
    [CreateAssetMenu(menuName = "Undying/Systems/DisassembleSystem")]
    public class DisassembleSystem : GameSystemBase
    {
        [SerializeField] private DisassembleDatabase disassembleDatabase;
        [SerializeField] private CraftDatabase craftDatabase;
        [SerializeField] private MendableItemDatabase mendableItemDatabase;

        [SerializeField] private RandomDisassembleData[] additionalDisassembleDatas;
        
        protected override void OnLoad()
        {
            RegisterServiceImpl();
        }

        private void RegisterServiceImpl()
        {
            DisassembleService.FilterDisassembleImpl = FilterDisassemble;
            DisassembleService.GetRecipeImpl = GetRecipe;
        }

        private ItemReference[] FilterDisassemble(IEnumerable<ItemReference> allRefs)
        {
            // An item passes if any one check holds, tested in this order: it is listed in the
            // additional array; it is flagged for disassembly and has a database row; it is
            // flagged for enhancement and some option is below its max level; or it is flagged for
            // mending and has mend data. An item that fails all four checks is dropped.
            return allRefs.Where(x =>
            {
                //检查额外拆解
                if (additionalDisassembleDatas.Any(t => t.ItemId == x.ItemId))
                    return true;
                
                var item = ItemService.GetItemPrototypeByItemId(x.ItemId);

                if (item.DisassembleFlag)
                {
                    //拆解
                    foreach (var disassembleData in disassembleDatabase.GetAllData())
                    {
                        if (disassembleData.item_id == x.ItemId)
                        {
                            return true;
                        }
                    }
                }

                if (item.EnhancedFlag)
                {
                    //强化
                    var enhanceOptions = SingletonData.ItemUpgradeDatabase.GetAllEnhanceOptions(x.ItemId);
                    foreach (var option in enhanceOptions)
                    {
                        var curLevel = ItemService.GetItemEnhanceLevel(x.GetItemInfo(), option.Key);
                        // Example: an option with MaxLevel 3 and a current level of 2 keeps the
                        // item; at level 3 the next option is checked.
                        if(curLevel < option.MaxLevel)
                            return true;
                    }
                }
                
                if (item.MendFlag)
                {
                    //修复
                    var data = mendableItemDatabase.GetData(x.ItemId);
                    // When the item's own id has no mend data, the id from _ItemBrokenId is tried
                    // instead.
                    if (data == null)
                    {
                        var brokenId = item._ItemBrokenId;
                        data = mendableItemDatabase.GetData(brokenId);
                    }

                    if (data != null)
                    {
                        return true;
                    }
                }

                return false;
            }).ToArray();
        }

        private IDisassembleData GetRecipe(string itemId)
        {
            // Additional entries take priority, so an id present in both sources uses the
            // additional recipe and never reaches the database lookup or its error log.
            foreach (var additionalDisassembleData in additionalDisassembleDatas)
            {
                if(additionalDisassembleData.ItemId == itemId)
                    return additionalDisassembleData;
            }
            
            return disassembleDatabase.GetDisassembleData(itemId);
        }
    }
}

/*
 * Asset listing the materials for an inventory upgrade. GetUpgradeMaterials builds a fresh array
 * of new ItemMaterial values copied from that list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Inventory/InventoryUpgradeData")]
    public class InventoryUpgradeData: ScriptableObject
    {
        public List<ItemMaterial> _upgradeMats;

        public ItemMaterial[] GetUpgradeMaterials(int level = 0)
        {
            var materials = new List<ItemMaterial>();
            foreach (var itemMaterial in _upgradeMats)
            {
                int dec = 0;
                // dec is 0, so each copy keeps the configured count; for example, a material with
                // count 3 yields a copy with count 3.
                int countIncrease = itemMaterial.count + dec;
                var final = new ItemMaterial()
                {
                    itemId = itemMaterial.itemId,
                    count = countIncrease,
                };
                // Callers get new objects, so editing them leaves the asset's list as it is.
                materials.Add(final);
            }

            return materials.ToArray();
        }
    } 
}

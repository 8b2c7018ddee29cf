using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying.Inventory
{
    /// <summary>
    /// What upgrading a storage box costs: the base materials grow by a fixed count per level, and
    /// taking a level down gives back a share of what that level cost.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Inventory/StorageBoxUpgradeData")]
    public class StorageBoxUpgradeData : ScriptableObject
    {
        [SerializeField] private List<ItemMaterial> baseMaterials = new List<ItemMaterial>();
        [SerializeField] private int countIncreasePerLevel = 1;
        [SerializeField] private float downgradeReturnRate = 0.5f;

        /// <summary>
        /// The materials of the upgrade from level - 1 to level; the first upgrade costs the base.
        /// </summary>
        public ItemMaterial[] GetUpgradeMaterials(int level)
        {
            return baseMaterials
                .Select(x => new ItemMaterial(x.itemId, x.count + Mathf.Max(0, level - 1) * countIncreasePerLevel))
                .ToArray();
        }

        /// <summary>
        /// What taking the box down from level gives back; nothing at level 0.
        /// </summary>
        public IEnumerable<ItemMaterial> GetDowngradeMaterials(int level)
        {
            if (level <= 0)
            {
                return Enumerable.Empty<ItemMaterial>();
            }

            return GetUpgradeMaterials(level)
                .Select(x => new ItemMaterial(x.itemId, Mathf.FloorToInt(x.count * downgradeReturnRate)))
                .Where(x => x.count > 0)
                .ToArray();
        }
    }
}

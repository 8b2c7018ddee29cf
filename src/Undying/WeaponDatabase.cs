using Undying.GameData;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Weapon stats looked up by weapon key, or by the weapon's item id.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/WeaponDatabase")]
    public class WeaponDatabase : GameDatabase<WeaponData>
    {
        public const string ItemIdPrefix = "Item_Weapon_";

        /// <summary>
        /// "Item_Weapon_Sword" finds the weapon "Sword"; null when there is none.
        /// </summary>
        public WeaponData GetWeaponData(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                return null;
            }

            return TryGetData(itemId.Replace(ItemIdPrefix, string.Empty), out var data) ? data : null;
        }
    }
}

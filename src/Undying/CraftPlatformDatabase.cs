using Undying.GameData;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Crafting platform stages looked up by platform id.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/CraftPlatformDatabase")]
    public class CraftPlatformDatabase : GameDatabase<CraftPlatformData>
    {
    }
}

using Undying.Actor;
using Undying.GameData;
using UnityEngine;

namespace Undying.Plants
{
    /// <summary>
    /// Crops looked up by crop id.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/PlantDatabase")]
    public class PlantDatabase : GameDatabase<PlantData>
    {
    }
}

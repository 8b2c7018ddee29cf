using UnityEngine;
using Undying.GameData;

namespace Undying.GameCharacter.Ability
{
    /// <summary>
    /// The table of Cody's abilities.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/AbilityEdgeDatabase")]
    public class AbilityEdgeDatabase : GameDatabase<AbilityEdgeData>
    {
    }
}

using UnityEngine;
using Undying.GameData;

namespace Undying.GameCharacter.Attribute
{
    /// <summary>
    /// The table of attribute ranges.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/AttributeDatabase")]
    public class AttributeDatabase : GameDatabase<AttributeData>
    {
    }
}

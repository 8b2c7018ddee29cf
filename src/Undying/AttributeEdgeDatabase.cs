using UnityEngine;
using Undying.GameData;

namespace Undying
{
    /// <summary>
    /// The table of attribute edges.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/AttributeEdgeDatabase")]
    public class AttributeEdgeDatabase : GameDatabase<AttributeEdgeData>
    {
    }
}

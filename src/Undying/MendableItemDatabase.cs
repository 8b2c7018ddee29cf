using Undying.GameData;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Mending costs looked up by item id.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/MendableItemDatabase")]
    public class MendableItemDatabase : GameDatabase<MendableItemData>
    {
    }
}

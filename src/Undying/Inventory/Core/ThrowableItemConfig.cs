using System;
using UnityEngine;

namespace Undying.Inventory.Core
{
    /// <summary>
    /// The items a partner may throw.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Inventory/ThrowableItemConfig")]
    public class ThrowableItemConfig : ScriptableObject
    {
        public ItemDescription[] ThrowableItem = Array.Empty<ItemDescription>();
    }
}

using UnityEngine;

namespace Undying.Inventory.Core
{
    public class ThrowableItemConfig : ScriptableObject
    {
    }
}

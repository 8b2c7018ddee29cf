using UnityEngine;

namespace Undying.Inventory
{
    public class StorageBoxUpgradeData : ScriptableObject
    {
    }
}

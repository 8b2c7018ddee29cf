using UnityEngine;

namespace Undying.Item
{
    public class ItemList : ScriptableObject
    {
    }
}

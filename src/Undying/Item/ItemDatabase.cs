using UnityEngine;

namespace Undying.Item
{
    public class ItemDatabase : ScriptableObject
    {
    }
}

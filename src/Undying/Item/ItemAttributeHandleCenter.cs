using UnityEngine;

namespace Undying.Item
{
    public class ItemAttributeHandleCenter : ScriptableObject
    {
    }
}

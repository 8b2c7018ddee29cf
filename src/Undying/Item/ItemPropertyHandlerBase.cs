using UnityEngine;

namespace Undying.Item
{
    public abstract class ItemPropertyHandlerBase : ScriptableObject
    {
    }
}

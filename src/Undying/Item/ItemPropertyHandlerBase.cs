using System.Collections.Generic;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// Adds to the list the attributes one kind of item shows; items it does not handle are left
    /// alone.
    /// </summary>
    public abstract class ItemPropertyHandlerBase : ScriptableObject
    {
        public abstract void Handle(string itemId, List<ItemAttribute> attributes);
    }
}

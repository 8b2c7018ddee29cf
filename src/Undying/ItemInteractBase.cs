/*
 * Base component for an inventory item action: CheckInteract returns whether to show it and its
 * label, and OnInteract returns shown and consumed flags.
 */
using Undying.Inventory;
using UnityEngine;

namespace Undying
{
    public abstract class ItemInteractBase : MonoBehaviour
    {
        public abstract (bool show, string name) CheckInteract(ItemReference itemRef);
        public abstract (bool show, bool consumed) OnInteract(ItemReference itemRef);
    }
}

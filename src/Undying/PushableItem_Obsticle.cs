/*
 * A PushableItemBase subtype that adds no members, so it behaves exactly like the base.
 */
using UnityEngine;

namespace Undying
{
    public class PushableItem_Obsticle : PushableItemBase
    {
    
    }
}

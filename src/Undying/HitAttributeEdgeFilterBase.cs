/*
 * Abstract asset base whose Filter decides per IAttributeEdge, returning a bool.
 */
using UnityEngine;

namespace Undying
{
    public abstract class HitAttributeEdgeFilterBase : ScriptableObject
    {
        public abstract bool Filter(IAttributeEdge edge);
    }
}

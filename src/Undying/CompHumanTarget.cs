/*
 * A SearchTarget subtype with no added members; Unity adds a SphereCollider alongside it.
 */
using UnityEngine;

namespace Undying
{
    [RequireComponent(typeof(SphereCollider))]
    public class CompHumanTarget : SearchTarget
    {
    }
}

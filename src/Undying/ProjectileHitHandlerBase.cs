/*
 * Base asset for pluggable projectile hit effects; OnHit returns whether the hit counted as
 * effective.
 */
using UnityEngine;

namespace Undying
{
    public abstract class ProjectileHitHandlerBase : ScriptableObject
    {
        public abstract bool OnHit(SlingshotBehaviour weapon, GameObject projectile, IAttackTarget attackTarget, Vector3 hitPos);
    }
}

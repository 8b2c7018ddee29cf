/*
 * Runtime-only state shared with the shoot action: the current target with its info, and candidate
 * targets with their reasons.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class AIShootActionData : MonoBehaviour
    {
        [System.NonSerialized]
        public (IAttackTarget,PotentialAttackTargetInfo) attackTarget = (null,null);

        [System.NonSerialized]
        public Dictionary<IAttackTarget, PotentialAttackTargetInfo> potentialAttackTargets = new();

    }
}

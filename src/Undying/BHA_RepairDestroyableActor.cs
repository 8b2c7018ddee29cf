/*
 * At task start, fully repairs the serialized destroyable actor using setHP, and does nothing when
 * no actor is assigned.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHA_RepairDestroyableActor : BHA_Base
    {
        [SerializeField]
        DestroyableActorBehaviour actor = null;
        [SerializeField]
        int setHP = -1;

        public override void OnStart()
        {
            if (actor)
            {
                actor.FullRepair(setHP);
            }
        }
    }
}

/*
 * Empty hands are a melee weapon whose attack check always passes, and the base checks are not
 * run.
 */
using Undying.Service;
using UnityEngine;
using Undying.GameCharacter;

namespace Undying {
    public class EmptyHandWeaponBehaviour : MeleeWeaponBehaviour {

        public override bool CheckAttackCondition() {
            return true;
        }
    }

}

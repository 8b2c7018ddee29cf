/*
 * SymptomHandler subclass that adds two serialized FloatConstant percentage settings and no
 * behavior.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.GameCharacter
{
    public class TurtleBreathSymptomHandler : SymptomHandler
    {
        [SerializeField]
        FloatConstant reduceAttackPowerPercent;
        [SerializeField]
        FloatConstant reduceDamageReceivedPercent;
    }

}

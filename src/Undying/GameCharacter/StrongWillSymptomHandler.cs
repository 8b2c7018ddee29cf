/*
 * SymptomHandler subclass that adds one serialized FloatConstant setting and no behavior.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.GameCharacter
{
    public class StrongWillSymptomHandler : SymptomHandler
    {
        [SerializeField]
        FloatConstant strongWillLostHpPercent;
    }

}

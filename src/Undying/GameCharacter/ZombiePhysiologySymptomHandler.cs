/*
 * Declares a SymptomHandler subclass that adds no members or behavior of its own.
 */
using UnityEngine;

namespace Undying.GameCharacter
{
    public class ZombiePhysiologySymptomHandler : SymptomHandler
    {
    }

}

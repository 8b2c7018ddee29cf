/*
 * Shared-variable type that lets behavior trees store and pass an AnlingChoiceType value.
 */
using BehaviorDesigner.Runtime;
using Undying.World;
using UnityEngine;

namespace Undying
{
    public class SharedAnlingChoiceType : SharedVariable<AnlingChoiceType>
    {
    }
}

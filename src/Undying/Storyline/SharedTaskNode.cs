/*
 * Behavior Designer shared variable type holding a TaskBaseNode reference.
 */
using System;
using BehaviorDesigner.Runtime;

namespace Undying.Storyline
{
    [Serializable]
    public class SharedTaskNode : SharedVariable<TaskBaseNode>
    {
    }
}

/*
 * Shared-variable type that lets behavior trees store and pass an NPCData_TalkGroup value.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;


namespace Undying
{
    public class SharedTalkGroup : SharedVariable<NPCData_TalkGroup>
    {
    }
}

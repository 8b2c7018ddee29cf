/*
 * Static helper that sends a named event to the BehaviorTree component found on the given
 * GameObject.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Undying
{
    public static class BoltBehaviorTreeBridge
    {
        public static void SendBehaviorTreeEvent(GameObject gameObject, string eventName)
        {
            gameObject.GetComponent<BehaviorTree>().SendEvent(eventName);
        }
    }
}

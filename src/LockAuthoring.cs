/*
 * Copies the two assigned objects into variables of this object's behavior tree at start, so the
 * tree can reach them.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

public class LockAuthoring : MonoBehaviour
{
    public GameObject lockGameObject;
    public GameObject lockedGameObject;

    void Start()
    {
        var behaviorTree = GetComponent<BehaviorTree>();
        if (behaviorTree == null)
        {
            return;
        }
        // Both variables are set only when lockGameObject is assigned.
        if (lockGameObject)
        {
            behaviorTree.SetVariableValue("LockGameObject", lockGameObject);
            behaviorTree.SetVariableValue("LockedGameObject", lockedGameObject);
        }
    }
}

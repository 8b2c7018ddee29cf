/*
 * Looks up a GameObject through AtomicTags by the tag constant's value and writes both the object
 * and its transform into shared outputs.
 */
using System;
using Undying;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using UnityAtomsCustom;

[TaskCategory("Undying")]
public class FindObjectByTag : BehaviorDesigner.Runtime.Tasks.Action
{
    public StringConstant tag;

    public SharedGameObject gameObjectOutput;
    public SharedTransform transformOutput;

    public override TaskStatus OnUpdate()
    {
        // A missing tag constant or no matching object fails and leaves the outputs unchanged.
        if (tag == null)
        {
            return TaskStatus.Failure;
        }

        var gameObject = AtomicTags.FindByTag(tag.Value);
        if (gameObject != null)
        {
            gameObjectOutput.Value = gameObject;
            transformOutput.Value = gameObject.transform;
            return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }
}

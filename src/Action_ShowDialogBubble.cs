/*
 * Shows a dialogue bubble over a target object, using a term, offset and stay time, and succeeds
 * in the same update.
 */
using System;
using System.ComponentModel.Design.Serialization;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using UnityEngine.Playables;
using Undying;
using Undying.Service;

[TaskCategory("Dialog")]
public class Action_ShowDialogBubble : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedBool _isTrigger = true;
    public SharedString term;
    public SharedGameObject targetObj;
    public Vector3 offset;
    public float stayTime;

    bool finish;

    public override void OnStart()
    {
        finish = _isTrigger.Value;
        // An unassigned target falls back to the object running this tree, so the bubble anchors
        // there.
        if (targetObj.Value == null)
            targetObj.Value = this.gameObject;
    }

    public override TaskStatus OnUpdate()
    {
        DialogueService.ShowDialogueBubble(targetObj.Value, term.Value, offset, stayTime);
        return TaskStatus.Success;
    }
}

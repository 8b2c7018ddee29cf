/*
 * Moves an NPC to another location. With the disappear option, the NPC world manager relocates the
 * NPC at start, and the task then waits until the Yarn conversation dialog is not showing before
 * it succeeds.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;

public class ChangeNpcLocation : Action
{
    public enum HowToExit
    {
        disappear,
        walk
    }

    [SerializeField] private string npcId;
    [SerializeField] private string targetLocation;
    [SerializeField] private HowToExit howToExit;

    private bool error;
    private bool start;

    public override void OnStart()
    {
        switch (howToExit)
        {
            case HowToExit.disappear:
                NpcWorldManager.NpcDisappearTo(npcId, targetLocation);
                start = true;
                break;
            case HowToExit.walk:
                break;
        }
    }

    public override TaskStatus OnUpdate()
    {
        if (error == true)
        {
            return TaskStatus.Failure;
        }

        // Both conditions are needed: while start is still false, as with the walk option, the
        // task keeps returning Running.
        if (start == true && GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation") == false)
        {
            return TaskStatus.Success;
        }
        else
        {
            return TaskStatus.Running;
        }
    }
}

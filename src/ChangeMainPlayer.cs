/*
 * Switches the controlled character to Anling or Cody when the task starts, based on the
 * serialized choice, and succeeds on the first update.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;

public class ChangeMainPlayer : Action
{
    private enum MainPlayerType
    {
        Anling,
        Cody
    }

    /// <summary>
    /// Anling is the default, so an unedited task switches to Anling.
    /// </summary>
    [SerializeField] private MainPlayerType mainPlayer = MainPlayerType.Anling;

    public override void OnStart()
    {
        // 在 Start 方法中执行角色切换逻辑
        switch (mainPlayer)
        {
            case MainPlayerType.Anling:
                CharacterService.SwitchCharacter(MemberType.Anling);
                break;
            case MainPlayerType.Cody:
                CharacterService.SwitchCharacter(MemberType.Cody);
                break;
        }
    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }
}

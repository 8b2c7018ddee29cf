/*
 * Looks up the current level by its id when the task starts, and hands the update step to the base
 * action.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;

public class GetLevelState : Action
{
    [SerializeField] private SharedInt storeResult;
    public override void OnStart()
    {
        var levelId = LevelService.GetCurrentLevelId();
        // TryGetValue does not throw when the id is absent and leaves level at its default.
        Undying.World.GameWorldBase.Instance.levels.TryGetValue(levelId, out var level);
    }

    public override TaskStatus OnUpdate()
    {
        return base.OnUpdate();
    }
}

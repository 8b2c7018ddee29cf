using System.Collections.Generic;
using SGoap;
using Undying;
using UnityEngine;

/// <summary>
/// The GOAP agent of a character: keeps a target for each goal key (the "Work" spot, the "Attack"
/// enemy, ...) and hands its actions and sensors the contexts they bind to.
/// </summary>
public class AIAgent : Agent
{
    private Dictionary<string, object> _goalTargets;
    private int _goalTargetsOwner;

    /// <summary>
    /// The targets belong to this agent alone: a copy of the agent starts with none.
    /// </summary>
    private Dictionary<string, object> GoalTargets
    {
        get
        {
            if (_goalTargets == null || _goalTargetsOwner != GetInstanceID())
            {
                _goalTargets = new Dictionary<string, object>();
                _goalTargetsOwner = GetInstanceID();
            }
            return _goalTargets;
        }
    }

    protected virtual void Start()
    {
        BindContexts();
    }

    /// <summary>
    /// The parts under the agent that ask for the avoidance agent, the partner or the agent itself
    /// get them from the character the agent belongs to.
    /// </summary>
    protected virtual void BindContexts()
    {
        var avoidanceAgent = GetComponentInParent<ObstacleAvoidanceAgent>();
        if (avoidanceAgent == null)
        {
            avoidanceAgent = GetComponentInChildren<ObstacleAvoidanceAgent>(true);
        }
        if (avoidanceAgent != null)
        {
            BindAll(avoidanceAgent);
        }

        var partner = GetComponentInParent<IPartner>();
        if (partner != null)
        {
            BindAll(partner);
        }
    }

    protected void BindAll<T>(T context)
    {
        foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (behaviour is IDataBind<T> bind)
            {
                bind.Bind(context);
            }
        }
    }

    public object GetGoalTarget(string goal)
    {
        if (goal == null)
        {
            return null;
        }
        return GoalTargets.TryGetValue(goal, out var target) ? target : null;
    }

    /// <summary>
    /// A null target removes the goal's target.
    /// </summary>
    public void SetGoalTarget(string goal, object target)
    {
        if (goal == null)
        {
            return;
        }
        if (target == null)
        {
            GoalTargets.Remove(goal);
        }
        else
        {
            GoalTargets[goal] = target;
        }
    }

    public object GetCurrentGoalTarget()
    {
        return CurrentGoal == null ? null : GetGoalTarget(CurrentGoal.Key);
    }

    public void SetCurrentGoalTarget(object target)
    {
        if (CurrentGoal != null)
        {
            SetGoalTarget(CurrentGoal.Key, target);
        }
    }

    public void ClearAllGoalTarget()
    {
        GoalTargets.Clear();
    }
}

using System.Collections.Generic;
using SGoap;

namespace Undying
{
    /// <summary>
    /// The GOAP agent of a character. Each goal gets a goal instance from the provider beside the
    /// agent; only goals whose instance fits take part in planning, and a fitting goal that must
    /// be performed at once interrupts another plan. Goals also keep a target each (a game object
    /// to work on, to attack, to hide at) that their actions read.
    /// </summary>
    public class CharacterAIAgent : Agent
    {
        private readonly Dictionary<string, GoalInstance> _goalInstances = new Dictionary<string, GoalInstance>();
        private readonly Dictionary<string, object> _goalTargets = new Dictionary<string, object>();
        private List<Goal> _allGoals;

        public GoalInstance CurrentGoalInstance => CurrentGoal != null ? GetGoalInstance(CurrentGoal.Key) : null;

        protected virtual void Awake()
        {
            InitGoalInstances();
        }

        public GoalInstance GetGoalInstance(string goalKey)
        {
            InitGoalInstances();
            return goalKey != null && _goalInstances.TryGetValue(goalKey, out var instance) ? instance : null;
        }

        protected virtual void OnGoalInstanceInitialized()
        {
        }

        public object GetGoalTarget(string goalKey)
        {
            return _goalTargets.TryGetValue(goalKey, out var target) ? target : null;
        }

        public void SetGoalTarget(string goalKey, object target)
        {
            if (target == null)
            {
                _goalTargets.Remove(goalKey);
                return;
            }
            _goalTargets[goalKey] = target;
        }

        public object GetCurrentGoalTarget()
        {
            return CurrentGoal != null ? GetGoalTarget(CurrentGoal.Key) : null;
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
            _goalTargets.Clear();
        }

        protected override void Update()
        {
            InitGoalInstances();
            Goals.Clear();
            GoalInstance urgent = null;
            foreach (var goal in _allGoals)
            {
                var instance = goal != null ? GetGoalInstance(goal.Key) : null;
                if (goal == null || (instance != null && !instance.GoalConditionFit))
                {
                    continue;
                }
                Goals.Add(goal);
                if (instance != null && instance.NeedPerformImmediately && urgent == null)
                {
                    urgent = instance;
                }
            }

            // A goal that went out of condition, or an urgent goal that is not the current one,
            // drops the running plan.
            if (CurrentGoal != null && (!Goals.Contains(CurrentGoal) || (urgent != null && urgent.Goal != CurrentGoal)))
            {
                AbortPlan();
            }
            base.Update();
        }

        private void InitGoalInstances()
        {
            if (_allGoals != null)
            {
                return;
            }
            _allGoals = new List<Goal>(Goals);
            var provider = GetComponent<GoalInstanceProviderBase>();
            if (provider != null)
            {
                foreach (var goal in _allGoals)
                {
                    if (goal != null && goal.Key != null)
                    {
                        _goalInstances[goal.Key] = provider.CreateGoalInstance(goal);
                    }
                }
            }
            OnGoalInstanceInitialized();
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using SGoap;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// An agent whose goals each get a goal instance (made by the GoalInstanceProviderBase beside
    /// it) that says when the goal may be planned for and whether it must cut in at once.
    /// </summary>
    public class CharacterAIAgent : AIAgent
    {
        private List<GoalInstance> _goalInstances;
        private Dictionary<string, GoalInstance> _goalInstanceMap;
        private HashSet<GoalInstance> _cutInFailed;
        private GoalInstance _cutIn;
        // The instances are made for one agent and one goal list: a copy of the agent, or a goal
        // list given anew, gets instances of its own.
        private int _goalInstanceOwner;
        private List<Goal> _goalInstanceGoals;

        public GoalInstance CurrentGoalInstance => CurrentGoal == null ? null : GetGoalInstance(CurrentGoal.Key);

        protected override void Start()
        {
            base.Start();
            InitGoalInstances();
        }

        protected override void BindContexts()
        {
            base.BindContexts();
            BindAll(this);
        }

        private void InitGoalInstances()
        {
            if (_goalInstances != null && _goalInstanceOwner == GetInstanceID() && _goalInstanceGoals == Goals)
            {
                return;
            }
            _goalInstances = new List<GoalInstance>();
            _goalInstanceMap = new Dictionary<string, GoalInstance>();
            _cutInFailed = new HashSet<GoalInstance>();
            _cutIn = null;
            _goalInstanceOwner = GetInstanceID();
            _goalInstanceGoals = Goals;
            // The provider sits on the character the agent belongs to, or under the agent.
            var provider = GetComponentInParent<GoalInstanceProviderBase>();
            if (provider == null)
            {
                provider = GetComponentInChildren<GoalInstanceProviderBase>(true);
            }
            foreach (var goal in Goals)
            {
                if (goal == null || goal.Key == null || _goalInstanceMap.ContainsKey(goal.Key))
                {
                    continue;
                }
                var instance = provider != null ? provider.CreateGoalInstance(goal) : new NormalGoal(goal);
                _goalInstances.Add(instance);
                _goalInstanceMap[goal.Key] = instance;
            }
            OnGoalInstanceInitialized();
            SortByPriority();
        }

        /// <summary>
        /// Called once every goal has its instance, to wire instances to each other.
        /// </summary>
        protected virtual void OnGoalInstanceInitialized()
        {
        }

        public GoalInstance GetGoalInstance(string key)
        {
            InitGoalInstances();
            return key != null && _goalInstanceMap.TryGetValue(key, out var instance) ? instance : null;
        }

        /// <summary>
        /// Orders the goals by priority again and, when a goal that fits now outranks the running
        /// one, drops the running plan so the next frame plans for it.
        /// </summary>
        public void SortGoals()
        {
            InitGoalInstances();
            SortByPriority();
            if (CurrentGoal == null)
            {
                return;
            }
            var best = GetBestFitGoal();
            if (best != null && best.Key != CurrentGoal.Key && best.Priority > CurrentGoal.Priority)
            {
                if (CurrentAction == null || CurrentAction.CanAbort())
                {
                    AbortPlan();
                }
            }
        }

        private void SortByPriority()
        {
            var sorted = _goalInstances.OrderByDescending(x => x.Priority).ToList();
            _goalInstances.Clear();
            _goalInstances.AddRange(sorted);
        }

        private GoalInstance GetBestFitGoal()
        {
            foreach (var instance in _goalInstances)
            {
                if (instance.GoalConditionFit && !IsAchieved(instance.Goal))
                {
                    return instance;
                }
            }
            return null;
        }

        private bool IsAchieved(Goal goal)
        {
            foreach (var state in goal.DesiredStates)
            {
                if (state == null)
                {
                    continue;
                }
                if (!States.HasState(state.Key) || !Mathf.Approximately(States.GetValue(state.Key), state.Value))
                {
                    return false;
                }
            }
            return true;
        }

        protected override bool IsGoalUsable(Goal goal)
        {
            var instance = GetGoalInstance(goal.Key);
            return instance == null || instance.GoalConditionFit;
        }

        protected override void Update()
        {
            BindChildren();
            InitGoalInstances();
            // The running goal is dropped once its condition no longer fits, and a goal that must be
            // performed immediately cuts in front of a lower one.
            var current = CurrentGoalInstance;
            if (current != null && !current.GoalConditionFit && (CurrentAction == null || CurrentAction.CanAbort()))
            {
                AbortPlan();
            }
            else if (CurrentGoal != null)
            {
                foreach (var instance in _goalInstances)
                {
                    if (instance == current || instance.Priority <= CurrentGoal.Priority || _cutInFailed.Contains(instance))
                    {
                        continue;
                    }
                    if (instance.NeedPerformImmediately && instance.GoalConditionFit
                        && !IsAchieved(instance.Goal)
                        && (CurrentAction == null || CurrentAction.CanAbort()))
                    {
                        AbortPlan();
                        _cutIn = instance;
                        break;
                    }
                }
            }
            // A goal that cut in but got no plan does not cut in again until its condition has
            // gone and come back.
            _cutInFailed.RemoveWhere(x => !x.GoalConditionFit);
            var cutIn = _cutIn;
            base.Update();
            if (cutIn != null && _cutIn == cutIn && CurrentGoal != null)
            {
                if (CurrentGoal.Key != cutIn.Key)
                {
                    _cutInFailed.Add(cutIn);
                }
                _cutIn = null;
            }
        }
    }
}

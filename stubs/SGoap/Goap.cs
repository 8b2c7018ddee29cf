// Stand-in for the SGoap planner: world states, goals, actions with preconditions and effects, agents that plan and run them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SGoap
{
    // What an action reports each frame while it runs.
    public enum EActionStatus
    {
        Running,
        Success,
        Failed
    }

    [Serializable]
    public class State
    {
        public string Key;
        public float Value;

        public State() { }

        public State(string key, float value)
        {
            Key = key;
            Value = value;
        }
    }

    // A set of named world facts with values.
    [Serializable]
    public class States
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool HasState(string key) => values.ContainsKey(key);

        public float GetValue(string key) => values.TryGetValue(key, out var v) ? v : 0f;

        public void AddState(string key, float value) => values[key] = value;

        // A state set without a value is simply true (1).
        public void SetState(string key, float value = 1f) => values[key] = value;

        public void RemoveState(string key) => values.Remove(key);

        internal bool Satisfies(IEnumerable<State> wanted) =>
            wanted == null || wanted.All(s => s != null && values.TryGetValue(s.Key, out var v) && Mathf.Approximately(v, s.Value));

        internal States With(IEnumerable<State> effects)
        {
            var copy = new States();
            foreach (var kv in values) copy.values[kv.Key] = kv.Value;
            if (effects != null)
            {
                foreach (var e in effects)
                {
                    if (e != null) copy.values[e.Key] = e.Value;
                }
            }
            return copy;
        }

        internal Dictionary<string, float> ToDictionary() => new Dictionary<string, float>(values);

        internal string Signature() => string.Join(";", values.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
    }

    // A goal the agent plans for: the states it wants, and how much it matters.
    [Serializable]
    public class Goal
    {
        public string Key;
        public float Priority;
        public List<State> DesiredStates = new List<State>();
    }

    // What an action's abort check is handed.
    public interface IContext
    {
    }

    // Decides whether the running action should give way (the agent then replans).
    public abstract class UsableEvaluator : MonoBehaviour
    {
        public abstract bool Evaluate(IContext context);
    }

    [Serializable]
    public class StringReference
    {
        public string Value;
    }

    // Keeps an action from being planned again until its cooldown time has passed.
    public class ActionCooldown
    {
        float until = float.NegativeInfinity;

        public bool Active => Time.time < until;

        public void Run(float seconds) => until = Time.time + seconds;
    }

    // One step of a plan, a component under the agent. It runs PrePerform, then Perform each frame, then PostPerform.
    public abstract class Action : MonoBehaviour
    {
        public string Name;
        public List<State> PreConditions = new List<State>();
        public List<State> AfterEffects = new List<State>();
        public UsableEvaluator AbortEvaluator;

        Agent agent;

        // The agent above the action, found on first use when the agent has not handed itself yet (as in an action's Start).
        public Agent Agent { get => agent != null ? agent : agent = GetComponentInParent<Agent>(); set => agent = value; }
        public ActionCooldown Cooldown { get; } = new ActionCooldown();
        public virtual float CooldownTime => 0f;

        public virtual bool IsUsable() => !Cooldown.Active;
        // A check against the planned world state beyond the listed preconditions.
        public virtual bool IsProceduralPreconditionMet(Dictionary<string, float> currentState) => true;
        public virtual bool PrePerform() => true;
        public abstract EActionStatus Perform();
        public virtual bool PostPerform() => true;
        public virtual void OnFailed() { }
        public virtual bool CanAbort() => true;
    }

    // Reads the world into the agent's states.
    public abstract class Sensor : MonoBehaviour
    {
        public Agent Agent { get; set; }
    }

    // Plans a queue of its actions to reach its most important goal and runs it, one action at a time.
    public class Agent : MonoBehaviour, IContext
    {
        public List<Goal> Goals = new List<Goal>();
        public States States = new States();
        List<Action> actions = new List<Action>();

        public Action CurrentAction { get; private set; }
        public Goal CurrentGoal { get; private set; }
        public Queue<Action> StoredActionQueue { get; } = new Queue<Action>();

        Agent boundTo;

        // The actions and sensors under this object belong to it. A copy made by Instantiate gets its own
        // goals, states and plan the first time it runs.
        protected void BindChildren()
        {
            if (boundTo == this) return;
            if (boundTo != null)
            {
                Goals = Goals.Select(g => new Goal { Key = g.Key, Priority = g.Priority, DesiredStates = new List<State>(g.DesiredStates) }).ToList();
                States = States.With(null);
                CurrentAction = null;
                CurrentGoal = null;
            }
            boundTo = this;
            actions = GetComponentsInChildren<Action>(true).ToList();
            foreach (var a in actions) a.Agent = this;
            foreach (var s in GetComponentsInChildren<Sensor>(true)) s.Agent = this;
        }

        protected virtual void Update()
        {
            BindChildren();
            if (CurrentAction == null && !Plan()) return;
            var action = CurrentAction;
            if (action.AbortEvaluator != null && action.CanAbort() && action.AbortEvaluator.Evaluate(this))
            {
                AbortPlan();
                return;
            }
            var status = action.Perform();
            if (CurrentAction != action) return;
            if (status == EActionStatus.Running) return;
            if (status == EActionStatus.Failed)
            {
                AbortPlan();
                return;
            }
            action.PostPerform();
            if (action.CooldownTime > 0f) action.Cooldown.Run(action.CooldownTime);
            CurrentAction = null;
            if (StoredActionQueue.Count == 0)
            {
                CurrentGoal = null;
                return;
            }
            StartNext();
        }

        // Tells the running action it failed and drops the plan; the next frame plans again.
        public virtual void AbortPlan()
        {
            var action = CurrentAction;
            CurrentAction = null;
            CurrentGoal = null;
            StoredActionQueue.Clear();
            if (action != null) action.OnFailed();
        }

        public virtual void ForceReplan()
        {
            AbortPlan();
            BindChildren();
            Plan();
        }

        // Picks the goals by priority and takes the first one that a chain of usable actions reaches.
        protected virtual bool Plan()
        {
            foreach (var goal in Goals.Where(g => g != null).OrderByDescending(g => g.Priority))
            {
                if (!IsGoalUsable(goal)) continue;
                if (States.Satisfies(goal.DesiredStates)) continue;
                var plan = FindPlan(goal);
                if (plan == null) continue;
                CurrentGoal = goal;
                StoredActionQueue.Clear();
                foreach (var a in plan) StoredActionQueue.Enqueue(a);
                return StartNext();
            }
            return false;
        }

        // Lets a derived agent leave goals out of planning for now.
        protected virtual bool IsGoalUsable(Goal goal) => true;

        bool StartNext()
        {
            while (StoredActionQueue.Count > 0)
            {
                var next = StoredActionQueue.Dequeue();
                CurrentAction = next;
                if (next.PrePerform()) return true;
                AbortPlan();
                return false;
            }
            return false;
        }

        // Breadth-first search over the world states that the usable actions' effects lead to.
        protected List<Action> FindPlan(Goal goal)
        {
            var usable = actions.Where(a => a != null && a.isActiveAndEnabled && a.IsUsable()).ToList();
            var open = new Queue<(States state, List<Action> path)>();
            var seen = new HashSet<string> { States.Signature() };
            open.Enqueue((States, new List<Action>()));
            while (open.Count > 0)
            {
                var (state, path) = open.Dequeue();
                foreach (var action in usable)
                {
                    if (path.Contains(action) || !state.Satisfies(action.PreConditions)) continue;
                    if (!action.IsProceduralPreconditionMet(state.ToDictionary())) continue;
                    var next = state.With(action.AfterEffects);
                    var nextPath = new List<Action>(path) { action };
                    if (next.Satisfies(goal.DesiredStates)) return nextPath;
                    if (seen.Add(next.Signature())) open.Enqueue((next, nextPath));
                }
            }
            return null;
        }
    }

    // Shared reusable objects, so hot code does not allocate.
    public static class Pool<T> where T : class, new()
    {
        static readonly Stack<T> items = new Stack<T>();

        public static void Initialize(int count)
        {
            while (items.Count < count) items.Push(new T());
        }

        public static T Get() => items.Count > 0 ? items.Pop() : new T();

        public static void Return(T item)
        {
            // Collections come back empty; other objects are handed out as they were returned.
            if (typeof(T).Namespace != null && typeof(T).Namespace.StartsWith("System.Collections"))
            {
                typeof(T).GetMethod("Clear", Type.EmptyTypes)?.Invoke(item, null);
            }
            items.Push(item);
        }
    }

    public static class ListPool<T>
    {
        public static void Initialize(int count) => Pool<List<T>>.Initialize(count);

        public static List<T> Get() => Pool<List<T>>.Get();

        public static void Return(List<T> list) => Pool<List<T>>.Return(list);
    }
}

using System.Collections.Generic;
using SF.LocomotionActions;
using UnityEngine;
using UnityEngine.AI;

namespace SF
{
    /// <summary>
    /// The part of a mover that path finding can be stopped through.
    /// </summary>
    public abstract class LocomotionBase : MonoBehaviour
    {
        public abstract void StopPathFind();
    }

    /// <summary>
    /// Moves a target transform through locomotion actions: one action per slot (path finding,
    /// moving to a point, turning, direct moves) plus actions that run alongside them. Each
    /// frame the running actions step until they end; while paused they hold.
    /// </summary>
    public class Locomotion : LocomotionBase
    {
        public enum LocomotionType
        {
            Action_PathFind = 0,
            Action_Move = 1,
            Action_Rotate = 2,
            Action_MoveDirect = 3,
        }

        public Transform targetTrans;
        public NavMeshAgent navMeshAgent;
        public NavMeshObstacle navMeshObstacle;

        /// <summary>
        /// Holds every action while set.
        /// </summary>
        public bool pauseFlag;

        private readonly Dictionary<LocomotionType, LocomotionAction> _slots = new Dictionary<LocomotionType, LocomotionAction>();
        private readonly List<LocomotionAction> _parallel = new List<LocomotionAction>();

        protected virtual void Awake()
        {
            if (targetTrans == null)
            {
                SetupLocomotion(transform);
            }
        }

        /// <summary>
        /// Moves the given transform, with the nav mesh agent and obstacle found on it.
        /// </summary>
        public void SetupLocomotion(Transform target)
        {
            targetTrans = target;
            if (target != null)
            {
                navMeshAgent = target.GetComponent<NavMeshAgent>() ?? navMeshAgent;
                navMeshObstacle = target.GetComponent<NavMeshObstacle>() ?? navMeshObstacle;
            }
        }

        public T GetOrCreateLocomotionAction<T>(LocomotionType type) where T : LocomotionAction, new()
        {
            if (_slots.TryGetValue(type, out var existing) && existing is T found)
            {
                return found;
            }

            var action = new T();
            action.AddLocomotion(this);
            _slots[type] = action;
            return action;
        }

        /// <summary>
        /// Starts the slot's action again. An action of another kind running in the slot is
        /// ended first, unless it cannot be cancelled and force is not set; then that one keeps
        /// running and the new one waits unstarted.
        /// </summary>
        public T RunLocomotionAction<T>(LocomotionType type, bool force = false) where T : LocomotionAction, new()
        {
            if (_slots.TryGetValue(type, out var existing) && !(existing is T) && existing.IsRunning)
            {
                if (!existing._canCancel && !force)
                {
                    return new T();
                }

                existing.End(false);
            }

            var action = GetOrCreateLocomotionAction<T>(type);
            action.Begin();
            return action;
        }

        public void RemoveLocomotionAction<T>(LocomotionType type) where T : LocomotionAction
        {
            if (_slots.TryGetValue(type, out var existing) && existing is T && existing.IsRunning)
            {
                existing.End(false);
            }
        }

        public void RemoveLocomotionAction(LocomotionType type)
        {
            if (_slots.TryGetValue(type, out var existing) && existing.IsRunning)
            {
                existing.End(false);
            }
        }

        /// <summary>
        /// Runs the action alongside the slot actions until it ends.
        /// </summary>
        public void AddLocomotionAction(LocomotionAction action)
        {
            action.AddLocomotion(this);
            _parallel.Add(action);
            action.Begin();
        }

        public bool CheckLocomotionActionRunning(LocomotionType type)
        {
            return _slots.TryGetValue(type, out var action) && action.IsRunning;
        }

        /// <summary>
        /// Ends every action, the slot ones and those alongside.
        /// </summary>
        public void ClearLocomotionActions()
        {
            foreach (var action in _slots.Values)
            {
                if (action.IsRunning)
                {
                    action.End(false);
                }
            }

            foreach (var action in _parallel.ToArray())
            {
                action.End(false);
            }

            _parallel.Clear();
        }

        public void SetObstacleEnable(bool enable)
        {
            if (navMeshObstacle != null)
            {
                navMeshObstacle.enabled = enable;
            }
        }

        public void SetPathFindEnable(bool enable)
        {
            if (navMeshAgent != null)
            {
                navMeshAgent.enabled = enable;
            }
        }

        public void PausePathFind()
        {
            if (navMeshAgent != null && navMeshAgent.isActiveAndEnabled)
            {
                navMeshAgent.isStopped = true;
            }
        }

        public void ResumePathFind()
        {
            if (navMeshAgent != null && navMeshAgent.isActiveAndEnabled)
            {
                navMeshAgent.isStopped = false;
            }
        }

        public override void StopPathFind()
        {
            RemoveLocomotionAction(LocomotionType.Action_PathFind);
            if (navMeshAgent != null && navMeshAgent.isActiveAndEnabled)
            {
                navMeshAgent.ResetPath();
            }
        }

        protected virtual void Update()
        {
            if (pauseFlag)
            {
                return;
            }

            float deltaTime = Time.deltaTime;
            foreach (var action in new List<LocomotionAction>(_slots.Values))
            {
                if (action.IsRunning)
                {
                    action.Step(deltaTime);
                }
            }

            foreach (var action in _parallel.ToArray())
            {
                if (action.IsRunning)
                {
                    action.Step(deltaTime);
                }

                if (!action.IsRunning)
                {
                    _parallel.Remove(action);
                }
            }
        }
    }
}

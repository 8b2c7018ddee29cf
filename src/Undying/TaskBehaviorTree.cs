/*
 * Registers the BehaviorTree on this GameObject in a static dictionary under its taskId while the
 * component is enabled, and removes the entry when it is disabled.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Undying
{
    public class TaskBehaviorTree : MonoBehaviour
    {
        public static Dictionary<string, BehaviorTree> RegisteredTaskBehaviorTree =
            new Dictionary<string, BehaviorTree>();

        [SerializeField]
        private string taskId;

        /// <summary>
        /// Clears the static table at subsystem registration, so entries from a previous play
        /// session do not remain when domain reload is skipped.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reload()
        {
            RegisteredTaskBehaviorTree.Clear();
        }

        private void OnEnable()
        {
            if (TryGetComponent<BehaviorTree>(out var behaviorTree))
            {
                // Indexer assignment lets a later component with the same taskId replace the
                // earlier entry instead of throwing.
                RegisteredTaskBehaviorTree[taskId] = behaviorTree;
            }
        }

        private void OnDisable()
        {
            if (TryGetComponent<BehaviorTree>(out var behaviorTree)
                && RegisteredTaskBehaviorTree.ContainsKey(taskId))
            {
                RegisteredTaskBehaviorTree.Remove(taskId);
            }
        }
    }
}

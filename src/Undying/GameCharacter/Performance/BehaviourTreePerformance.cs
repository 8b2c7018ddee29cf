/*
 * Wraps a Behavior Designer tree as a performance step. Start enables the tree, and Update ticks
 * it manually through BehaviorManager, marking the step completed once the tree's Complete
 * variable holds true. Skip sends the tree a Skip event, and CanSkip reads its CanSkip shared
 * bool.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Undying.GameCharacter.Performance
{
    public class BehaviourTreePerformance : IPerformance
    {
        public bool Started { get; private set; }
        public bool Completed { get; private set; }
        public bool CanSkip
        {
            get
            {
                // A direct cast is used, so a CanSkip variable of another type throws here, while
                // a missing variable yields false.
                var shared = (SharedBool)_behaviorTree.GetVariable("CanSkip");
                return shared != null && shared.Value;
            }
        }

        readonly BehaviorTree _behaviorTree;
        public BehaviourTreePerformance(BehaviorTree behaviorTreeCom)
        {
            _behaviorTree = behaviorTreeCom;
        }

        public void Start()
        {
            Started = true;
            _behaviorTree.EnableBehavior();
        }

        public void Update()
        {
            BehaviorManager.instance.Tick(_behaviorTree);

            var exitTask = _behaviorTree.GetVariable("Complete");
            if (exitTask != null)
            {
                // Only a boolean true completes the step; a missing Complete variable or a value
                // of another type leaves it running.
                if (exitTask.GetValue() is bool b)
                {
                    if (b)
                    {
                        // Completed is never reset, so the step stays complete once the flag has
                        // been seen.
                        Completed = true;
                    }
                }
            }
        }

        public void Stop()
        {

        }

        public void Skip()
        {
            _behaviorTree.SendEvent("Skip");
        }
    }
}

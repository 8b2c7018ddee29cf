/*
 * Runs a delegated task as a first-in, first-out queue of sub-tasks. While the task is in the Task
 * state, each Update call counts down only the head sub-task. When the head's time is used up, it
 * finishes and moves to FinishedTasks. The Update call after the queue empties marks the whole
 * task Finished. Outputs collects the outputs of finished sub-tasks, while RemainTime and
 * EnergyCost sum only the ones still queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;

namespace Undying
{
    [Serializable]
    public class StackableSubTaskBase
    {
        public CraftDelegatedTaskSubTaskState state;
        public int remainTime;
        public int costEnergyValue;
        public ItemInfo[] outputs;

        /// <summary>
        /// Sets the state before calling the OnFinish hook, where subclasses fill outputs.
        /// </summary>
        public void Finish()
        {
            state = CraftDelegatedTaskSubTaskState.Finished;
            OnFinish();
        }

        protected virtual void OnFinish()
        {
        }
    }

    public abstract class StackableDelegatedTask<T> : DelegatedTask where T : StackableSubTaskBase
    {
        public Queue<T> TaskQueue = new Queue<T>();
        protected List<T> FinishedTasks = new List<T>();

        public override ItemInfo[] Outputs => FinishedTasks.SelectMany(x => x.outputs).ToArray();

        public int RemainTime
        {
            get
            {
                int sum = 0;
                foreach (var x in TaskQueue)
                {
                    sum += x.remainTime;
                }

                return sum;
            }
        }

        /// <summary>
        /// Counts only queued sub-tasks, so the total drops as sub-tasks finish.
        /// </summary>
        public override int EnergyCost
        {
            get
            {
                int sum = 0;
                foreach (var x in TaskQueue)
                {
                    sum += x.costEnergyValue;
                }

                return sum;
            }
        }

        public override void Update(int deltaTime)
        {
            if (State != DelegatedTaskState.Task)
                return;

            if (TaskQueue.Count > 0)
            {
                var current = TaskQueue.Peek();
                if (current.state == CraftDelegatedTaskSubTaskState.Waiting)
                {
                    current.state = CraftDelegatedTaskSubTaskState.Running;
                }

                // A sub-task queued with zero or negative time spends nothing and finishes at once.
                if (current.remainTime > 0)
                {
                    current.remainTime -= deltaTime;
                }
                // Extra time is not carried over: with remainTime 5 and deltaTime 8, the head
                // finishes at 0 and the surplus 3 is dropped, so at most one sub-task finishes per
                // call.
                if (current.remainTime <= 0)
                {
                    current.remainTime = 0;
                    current.Finish();
                    TaskQueue.Dequeue();
                    FinishedTasks.Add(current);
                }
            }
            else
            {
                State = DelegatedTaskState.Finished;
            }
        }

        /// <summary>
        /// Empties only the finished list; queued sub-tasks stay.
        /// </summary>
        public override void Clear()
        {
            FinishedTasks.Clear();
        }
    }
}

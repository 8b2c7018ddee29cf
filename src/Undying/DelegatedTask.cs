/*
 * Base type for an NPC's delegated work: a state plus virtual hooks for energy cost, outputs,
 * time-based updates, cancelling and clearing, which subclasses override.
 */
using System;
using Undying.Item;

namespace Undying
{
    public class DelegatedTaskCancelResult
    {
        public ItemInfo[] ReturnMaterials;
    }

    [Serializable]
    public class DelegatedTask
    {
        public virtual DelegatedTaskState State
        {
            get;
            protected set;
        }

        public virtual int EnergyCost { get; }
        public virtual ItemInfo[] Outputs { get; }
        public virtual void Update(int deltaTime)
        {
        }

        /// <summary>
        /// Only a task in the Task state can be cancelled; any other state throws. The base returns
        /// null, so no materials are handed back.
        /// </summary>
        public virtual DelegatedTaskCancelResult Cancel()
        {
            if (State != DelegatedTaskState.Task)
                throw new Exception("当前State:"+State.ToString()+"无法取消");
            State = DelegatedTaskState.Canceled;
            
            return null;
        }

        public virtual void Clear()
        {
            
        }
    }
}

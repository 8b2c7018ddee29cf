// Stand-in for Behavior Designer's tasks: the task life cycle, actions, conditionals, composites and the task attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus
    {
        Inactive,
        Failure,
        Success,
        Running
    }

    // One node of a tree. The tree calls OnStart when the task is entered, OnUpdate each tick while it
    // runs, and OnEnd once it returns Success or Failure or is interrupted.
    public abstract class Task
    {
        public Behavior Owner { get; internal set; }
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject != null ? gameObject.transform : null;

        internal bool running;
        internal TaskStatus lastStatus = TaskStatus.Inactive;

        public virtual void OnAwake() { }
        public virtual void OnStart() { }
        public virtual TaskStatus OnUpdate() => TaskStatus.Success;
        public virtual void OnEnd() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnConditionalAbort() { }
        public virtual void OnBehaviorComplete() { }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public GameObject GetDefaultGameObject(GameObject go) => go != null ? go : gameObject;

        public Coroutine StartCoroutine(IEnumerator routine) => Owner.StartCoroutine(routine);

        // Enters the task if it is not running yet, runs one update and ends it when it is done.
        internal TaskStatus Tick()
        {
            if (!running)
            {
                running = true;
                OnStart();
            }
            var status = Update();
            lastStatus = status;
            if (status != TaskStatus.Running)
            {
                running = false;
                OnEnd();
            }
            return status;
        }

        internal virtual TaskStatus Update() => OnUpdate();

        // Stops a running task from outside (tree disabled, restarted or swapped).
        internal virtual void Abort()
        {
            if (!running) return;
            running = false;
            OnConditionalAbort();
            OnEnd();
        }

        internal virtual IEnumerable<Task> Walk()
        {
            yield return this;
        }

        internal virtual void CollectActive(List<Task> into)
        {
            if (running) into.Add(this);
        }

        // A copy for another tree: the same settings, its own shared-variable objects.
        internal virtual Task Copy()
        {
            var copy = (Task)MemberwiseClone();
            copy.running = false;
            copy.Owner = null;
            copy.gameObject = null;
            for (var type = GetType(); type != null && type != typeof(Task); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(this) is SharedVariable v) field.SetValue(copy, v.Clone());
                }
            }
            return copy;
        }
    }

    public abstract class Action : Task
    {
    }

    public abstract class Conditional : Task
    {
    }

    // A task with children: the composites decide which child runs next.
    public abstract class ParentTask : Task
    {
        public List<Task> Children { get; set; } = new List<Task>();

        internal override void Abort()
        {
            foreach (var child in Children) child.Abort();
            base.Abort();
        }

        internal override IEnumerable<Task> Walk()
        {
            yield return this;
            foreach (var child in Children)
            {
                foreach (var t in child.Walk()) yield return t;
            }
        }

        internal override void CollectActive(List<Task> into)
        {
            foreach (var child in Children) child.CollectActive(into);
        }

        internal override Task Copy()
        {
            var copy = (ParentTask)base.Copy();
            copy.Children = Children.ConvertAll(c => c.Copy());
            return copy;
        }
    }

    public abstract class Composite : ParentTask
    {
        protected int current;

        public override void OnStart()
        {
            current = 0;
        }

        // Runs the children in order until one gives 'stopOn' (returned) or all are done (the other status).
        protected TaskStatus RunChildren(TaskStatus stopOn, TaskStatus whenAllDone)
        {
            while (current < Children.Count)
            {
                var status = Children[current].Tick();
                if (status == TaskStatus.Running) return TaskStatus.Running;
                if (status == stopOn) return stopOn;
                current++;
            }
            return whenAllDone;
        }
    }

    // Succeeds when every child succeeds, fails at the first child that fails.
    public class Sequence : Composite
    {
        internal override TaskStatus Update() => RunChildren(TaskStatus.Failure, TaskStatus.Success);
    }

    // Succeeds at the first child that succeeds, fails when every child fails.
    public class Selector : Composite
    {
        internal override TaskStatus Update() => RunChildren(TaskStatus.Success, TaskStatus.Failure);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TaskCategoryAttribute : Attribute
    {
        public string Category { get; }
        public TaskCategoryAttribute(string category) { Category = category; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskDescriptionAttribute : Attribute
    {
        public string Description { get; }
        public TaskDescriptionAttribute(string description) { Description = description; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskNameAttribute : Attribute
    {
        public string Name { get; }
        public TaskNameAttribute(string name) { Name = name; }
    }
}

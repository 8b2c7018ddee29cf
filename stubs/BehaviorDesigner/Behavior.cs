// Stand-in for Behavior Designer's trees: Behavior/BehaviorTree, external trees, variables, events and the manager that ticks them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    // What a tree is made of: its root task and its variables.
    public class BehaviorSource
    {
        internal Behavior owner;
        public Task RootTask { get; set; }
        public List<SharedVariable> Variables { get; set; } = new List<SharedVariable>();

        public SharedVariable GetVariable(string name) => Variables.FirstOrDefault(v => v.Name == name);

        public void SetVariable(string name, SharedVariable variable)
        {
            variable.Name = name;
            var i = Variables.FindIndex(v => v.Name == name);
            if (i >= 0) Variables[i] = variable;
            else Variables.Add(variable);
        }

        internal void SetVariableValue(string name, object value)
        {
            var variable = GetVariable(name);
            if (variable == null)
            {
                variable = KindFor(value);
                variable.Name = name;
                variable.IsShared = true;
                Variables.Add(variable);
            }
            variable.SetValue(value);
        }

        // A new variable takes the shared kind of its first value.
        static SharedVariable KindFor(object value) => value switch
        {
            bool _ => new SharedBool(),
            int _ => new SharedInt(),
            float _ => new SharedFloat(),
            string _ => new SharedString(),
            Vector3 _ => new SharedVector3(),
            GameObject _ => new SharedGameObject(),
            Transform _ => new SharedTransform(),
            List<GameObject> _ => new SharedGameObjectList(),
            List<Transform> _ => new SharedTransformList(),
            _ => new LooseVariable()
        };

        // A copy for one tree: its own tasks and its own variables.
        internal BehaviorSource Copy()
        {
            var copy = new BehaviorSource { RootTask = RootTask?.Copy() };
            foreach (var v in Variables) copy.Variables.Add(v.Clone());
            return copy;
        }
    }

    // A tree kept as an asset and given to BehaviorTree components to run.
    public abstract class ExternalBehavior : ScriptableObject
    {
        public BehaviorSource BehaviorSource { get; set; } = new BehaviorSource();

        public BehaviorSource GetBehaviorSource() => BehaviorSource;
    }

    public class ExternalBehaviorTree : ExternalBehavior
    {
    }

    // Variables shared by every tree.
    public class GlobalVariables : ScriptableObject
    {
        static GlobalVariables instance;
        readonly BehaviorSource source = new BehaviorSource();

        /// <summary>
        /// In this stub the instance starts empty, is made on first use and holds only what
        /// SetVariableValue adds; Behavior Designer loads its global variables from an asset kept
        /// in Resources, so variables made in its editor are not found here.
        /// </summary>
        public static GlobalVariables Instance => instance != null ? instance : instance = CreateInstance<GlobalVariables>();

        public SharedVariable GetVariable(string name) => source.GetVariable(name);

        public void SetVariableValue(string name, object value) => source.SetVariableValue(name, value);
    }

    public abstract class Behavior : MonoBehaviour
    {
        [SerializeField] bool startWhenEnabled = true;
        [SerializeField] bool pauseWhenDisabled;
        [SerializeField] bool restartWhenComplete;
        [SerializeField] ExternalBehavior externalBehavior;

        BehaviorSource source = new BehaviorSource();

        // This tree's own tasks and variables (a copy made by Instantiate takes its own on first use).
        BehaviorSource Source
        {
            get
            {
                OwnSource();
                return source;
            }
        }
        readonly Dictionary<string, List<Delegate>> events = new Dictionary<string, List<Delegate>>();
        bool hasStarted;
        bool initialized;
        internal bool active;

        public event Action<Behavior> OnBehaviorEnd;

        public TaskStatus ExecutionStatus { get; private set; } = TaskStatus.Inactive;

        public bool RestartWhenComplete { get => restartWhenComplete; set => restartWhenComplete = value; }

        // Giving a tree copies its tasks and variables; a variable this tree already holds keeps its value.
        // A tree that runs stops and starts again with the new tasks.
        public ExternalBehavior ExternalBehavior
        {
            get => externalBehavior;
            set
            {
                var wasActive = active;
                if (wasActive) DisableBehavior();
                externalBehavior = value;
                var old = Source;
                source = value != null ? value.BehaviorSource.Copy() : new BehaviorSource();
                source.owner = this;
                foreach (var v in old.Variables)
                {
                    var mine = Source.GetVariable(v.Name);
                    if (mine != null && mine.GetType() == v.GetType()) mine.SetValue(v.GetValue());
                }
                initialized = false;
                if (wasActive || (hasStarted && startWhenEnabled && isActiveAndEnabled)) EnableBehavior();
            }
        }

        public BehaviorSource GetBehaviorSource() => Source;

        public static BehaviorManager CreateBehaviorManager()
        {
            if (BehaviorManager.instance == null)
            {
                new GameObject("Behavior Manager").AddComponent<BehaviorManager>();
            }
            return BehaviorManager.instance;
        }

        // A copy made by Instantiate gets its own tasks and variables and starts afresh.
        void Awake()
        {
            OwnSource();
        }

        void OwnSource()
        {
            if (source.owner == this) return;
            if (source.owner != null)
            {
                source = source.Copy();
                active = false;
                initialized = false;
                ExecutionStatus = TaskStatus.Inactive;
                OnBehaviorEnd = null;
            }
            source.owner = this;
            // A tree given in the serialized field (as a prefab gives it) is taken as if it were set.
            if (source.RootTask == null && externalBehavior != null) ExternalBehavior = externalBehavior;
        }

        void Start()
        {
            hasStarted = true;
            if (startWhenEnabled) EnableBehavior();
        }

        void OnEnable()
        {
            if (hasStarted && (startWhenEnabled || pauseWhenDisabled)) EnableBehavior();
        }

        void OnDisable()
        {
            DisableBehavior(pauseWhenDisabled);
        }

        public void EnableBehavior()
        {
            CreateBehaviorManager().EnableBehavior(this);
        }

        public void DisableBehavior() => DisableBehavior(false);

        public void DisableBehavior(bool pause)
        {
            if (BehaviorManager.instance != null) BehaviorManager.instance.DisableBehavior(this, pause);
        }

        public SharedVariable GetVariable(string name) => Source.GetVariable(name);

        public void SetVariableValue(string name, object value) => Source.SetVariableValue(name, value);

        public List<Task> GetActiveTasks()
        {
            var list = new List<Task>();
            if (active) Source.RootTask?.CollectActive(list);
            return list;
        }

        /// <summary>
        /// This stub only takes handlers with no argument or one; Behavior Designer also has
        /// RegisterEvent, UnregisterEvent and SendEvent overloads for two and three arguments.
        /// </summary>
        public void RegisterEvent(string name, System.Action handler) => Register(name, handler);
        public void RegisterEvent<T>(string name, Action<T> handler) => Register(name, handler);
        public void UnregisterEvent(string name, System.Action handler) => Unregister(name, handler);
        public void UnregisterEvent<T>(string name, Action<T> handler) => Unregister(name, handler);

        void Register(string name, Delegate handler)
        {
            if (!events.TryGetValue(name, out var list)) events[name] = list = new List<Delegate>();
            list.Add(handler);
        }

        void Unregister(string name, Delegate handler)
        {
            if (events.TryGetValue(name, out var list)) list.Remove(handler);
        }

        public void SendEvent(string name)
        {
            if (!events.TryGetValue(name, out var list)) return;
            foreach (var handler in list.ToArray())
            {
                if (handler is System.Action a) a();
            }
        }

        public void SendEvent<T>(string name, T arg)
        {
            if (!events.TryGetValue(name, out var list)) return;
            foreach (var handler in list.ToArray())
            {
                if (handler is Action<T> a) a(arg);
                else if (handler is System.Action b) b();
            }
        }

        // Called by the manager when the tree is enabled: tasks are bound to this tree once, then run from the root.
        internal void Activate()
        {
            OwnSource();
            active = true;
            Initialize();
            ExecutionStatus = TaskStatus.Running;
        }

        void Initialize()
        {
            if (initialized || Source.RootTask == null) return;
            initialized = true;
            var tasks = Source.RootTask.Walk().ToList();
            foreach (var task in tasks) Bind(task);
            foreach (var task in tasks) task.OnAwake();
        }

        internal void Deactivate(bool pause)
        {
            active = false;
            if (pause) return;
            Source.RootTask?.Abort();
            if (ExecutionStatus == TaskStatus.Running) ExecutionStatus = TaskStatus.Inactive;
            initialized = false;
        }

        // One tick of the tree. A finished tree restarts when RestartWhenComplete is set, or else stops.
        internal void Step()
        {
            if (!active || Source.RootTask == null) return;
            Initialize();
            var status = Source.RootTask.Tick();
            if (status == TaskStatus.Running) return;
            ExecutionStatus = status;
            foreach (var task in Source.RootTask.Walk()) task.OnBehaviorComplete();
            OnBehaviorEnd?.Invoke(this);
            if (restartWhenComplete)
            {
                ExecutionStatus = TaskStatus.Running;
            }
            else
            {
                BehaviorManager.instance?.DisableBehavior(this, false);
                ExecutionStatus = status;
            }
        }

        internal void FixedStep()
        {
            if (!active) return;
            foreach (var task in GetActiveTasks()) task.OnFixedUpdate();
        }

        // Gives a task its owner and turns its shared-variable fields into this tree's variables of the same name.
        void Bind(Task task)
        {
            task.Owner = this;
            task.gameObject = gameObject;
            for (var type = task.GetType(); type != null && type != typeof(Task); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(SharedVariable).IsAssignableFrom(field.FieldType)) continue;
                    var value = (SharedVariable)field.GetValue(task);
                    if (value == null)
                    {
                        if (field.FieldType.IsAbstract) continue;
                        value = (SharedVariable)Activator.CreateInstance(field.FieldType, true);
                        field.SetValue(task, value);
                    }
                    if (!value.IsShared || string.IsNullOrEmpty(value.Name)) continue;
                    var shared = Source.GetVariable(value.Name) ?? GlobalVariables.Instance.GetVariable(value.Name);
                    if (shared == null)
                    {
                        Source.Variables.Add(value);
                    }
                    else if (field.FieldType.IsInstanceOfType(shared))
                    {
                        field.SetValue(task, shared);
                    }
                    else if (Source.Variables.Contains(shared))
                    {
                        // Set from outside with another kind: the task's kind takes over the value.
                        try
                        {
                            value.SetValue(shared.GetValue());
                            Source.SetVariable(value.Name, value);
                        }
                        catch (InvalidCastException)
                        {
                        }
                    }
                }
            }
        }
    }

    public class BehaviorTree : Behavior
    {
    }

    /// <summary>
    /// This stub has only two intervals; Behavior Designer's UpdateIntervalType also has
    /// SpecifySeconds, which ticks the trees every set number of seconds.
    /// </summary>
    public enum UpdateIntervalType
    {
        EveryFrame,
        Manual
    }

    // Ticks the enabled trees each frame, or only when asked (Manual).
    public class BehaviorManager : MonoBehaviour
    {
        public static BehaviorManager instance;

        readonly List<Behavior> behaviors = new List<Behavior>();

        public UpdateIntervalType UpdateInterval { get; set; } = UpdateIntervalType.EveryFrame;

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        public void EnableBehavior(Behavior behavior)
        {
            if (behavior == null) return;
            if (!behaviors.Contains(behavior)) behaviors.Add(behavior);
            behavior.Activate();
        }

        public void DisableBehavior(Behavior behavior) => DisableBehavior(behavior, false);

        public void DisableBehavior(Behavior behavior, bool paused)
        {
            if (behavior == null || !behaviors.Remove(behavior)) return;
            behavior.Deactivate(paused);
        }

        /// <summary>
        /// Private in this stub; Behavior Designer's BehaviorManager has a public Tick() that ticks
        /// every enabled tree, as a Manual interval needs.
        /// </summary>
        void TickAll()
        {
            foreach (var b in behaviors.ToArray())
            {
                if (b != null) b.Step();
            }
        }

        public void Tick(Behavior behavior)
        {
            if (behavior != null && behaviors.Contains(behavior)) behavior.Step();
        }

        void Update()
        {
            if (UpdateInterval == UpdateIntervalType.Manual) return;
            TickAll();
        }

        void FixedUpdate()
        {
            if (UpdateInterval == UpdateIntervalType.Manual) return;
            foreach (var b in behaviors.ToArray())
            {
                if (b != null) b.FixedStep();
            }
        }
    }
}

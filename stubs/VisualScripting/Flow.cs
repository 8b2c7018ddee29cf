// Stand-in for Bolt's flow graphs: units with control and value ports, flows that run them, machines and custom events.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Bolt
{
    public abstract class UnitPort
    {
        internal Unit unit;
        internal string key;
    }

    public class ControlInput : UnitPort
    {
        internal Func<Flow, ControlOutput> action;
        internal Func<Flow, IEnumerator> coroutineAction;
    }

    public class ControlOutput : UnitPort
    {
        public ControlInput connection { get; private set; }

        public void ConnectTo(ControlInput destination) => connection = destination;
    }

    public class ValueInput : UnitPort
    {
        internal Type type;
        internal object defaultValue;
        public ValueOutput connection { get; private set; }
        public bool hasValidConnection => connection != null;

        public void SetDefaultValue(object value) => defaultValue = value;

        public void ConnectTo(ValueOutput source) => connection = source;
    }

    public class ValueOutput : UnitPort
    {
        internal Type type;
        internal Func<Flow, object> getValue;

        /// <summary>
        /// Marks nothing here and returns the port unchanged, while Bolt records the port as
        /// predictable.
        /// </summary>
        public ValueOutput Predictable() => this;
    }

    // A node of a flow graph. Definition() makes its ports; entering a control input runs its action.
    public abstract class Unit
    {
        internal FlowGraph graph;
        internal readonly List<ControlInput> controlInputs = new List<ControlInput>();
        internal readonly List<ControlOutput> controlOutputs = new List<ControlOutput>();
        internal readonly List<ValueInput> valueInputs = new List<ValueInput>();
        internal readonly List<ValueOutput> valueOutputs = new List<ValueOutput>();
        bool defined;

        protected abstract void Definition();

        internal void Define()
        {
            if (defined) return;
            defined = true;
            Definition();
        }

        protected ControlInput ControlInput(string key, Func<Flow, ControlOutput> action) =>
            Add(controlInputs, new ControlInput { key = key, action = action });

        protected ControlInput ControlInputCoroutine(string key, Func<Flow, IEnumerator> coroutineAction) =>
            Add(controlInputs, new ControlInput { key = key, coroutineAction = coroutineAction });

        protected ControlOutput ControlOutput(string key) => Add(controlOutputs, new ControlOutput { key = key });

        /// <summary>
        /// Gives every input a default, the type's zero value or null, so GetValue on an
        /// unconnected port returns it; in Bolt an input whose default was never set has nothing to
        /// fall back on.
        /// </summary>
        protected ValueInput ValueInput(Type type, string key) =>
            Add(valueInputs, new ValueInput { key = key, type = type, defaultValue = type.IsValueType ? Activator.CreateInstance(type) : null });

        protected ValueInput ValueInput<T>(string key) => ValueInput(typeof(T), key);

        protected ValueInput ValueInput<T>(string key, T @default)
        {
            var port = ValueInput(typeof(T), key);
            port.defaultValue = @default;
            return port;
        }

        protected ValueOutput ValueOutput<T>(string key) => Add(valueOutputs, new ValueOutput { key = key, type = typeof(T) });

        protected ValueOutput ValueOutput<T>(string key, Func<Flow, T> getValue)
        {
            var port = ValueOutput<T>(key);
            if (getValue != null) port.getValue = flow => getValue(flow);
            return port;
        }

        // Which outputs an input may lead to and which inputs it reads: graph metadata, nothing to run.
        protected void Succession(ControlInput source, ControlOutput destination) { }
        protected void Requirement(ValueInput source, ControlInput destination) { }
        protected void Assignment(ControlInput source, ValueOutput destination) { }

        T Add<T>(List<T> list, T port) where T : UnitPort
        {
            port.unit = this;
            list.Add(port);
            return port;
        }
    }

    // A unit that runs its Await coroutine on entry and leaves by the output it yields (exit when done).
    public abstract class WaitUnit : Unit
    {
        public ControlInput enter { get; private set; }
        public ControlOutput exit { get; private set; }

        protected override void Definition()
        {
            enter = ControlInputCoroutine(nameof(enter), Await);
            exit = ControlOutput(nameof(exit));
            Succession(enter, exit);
        }

        protected abstract IEnumerator Await(Flow flow);
    }

    // One run through a graph: follows control connections and carries the values set on outputs.
    public class Flow
    {
        readonly Dictionary<ValueOutput, object> locals = new Dictionary<ValueOutput, object>();

        internal GraphReference stack { get; }
        public MonoBehaviour coroutineRunner => stack.machine;

        Flow(GraphReference reference)
        {
            stack = reference;
        }

        public static Flow New(GraphReference reference) => new Flow(reference);

        public object GetValue(ValueInput input)
        {
            var source = input.connection;
            if (source == null) return input.defaultValue;
            if (locals.TryGetValue(source, out var value)) return value;
            return source.getValue != null ? source.getValue(this) : null;
        }

        public T GetValue<T>(ValueInput input)
        {
            var value = GetValue(input);
            if (value == null) return default;
            if (value is T same) return same;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public void SetValue(ValueOutput output, object value) => locals[output] = value;

        // Runs what the output leads to, to the end of that chain, before returning.
        public void Invoke(ControlOutput output)
        {
            while (output?.connection != null)
            {
                var input = output.connection;
                // Hands the rest of the chain to a coroutine even in a flow not started as one,
                // while Bolt rejects coroutine-only inputs outside coroutine flows.
                if (input.coroutineAction != null)
                {
                    StartCoroutine(input);
                    return;
                }
                output = input.action?.Invoke(this);
            }
        }

        /// <summary>
        /// Only invokes, while Bolt's Run also disposes the flow afterwards.
        /// </summary>
        public void Run(ControlOutput output) => Invoke(output);

        // Runs a coroutine input on the machine: each output it yields is run, null waits a frame.
        public void StartCoroutine(ControlInput input)
        {
            coroutineRunner.StartCoroutine(Routine(input));
        }

        IEnumerator Routine(ControlInput input)
        {
            var routine = input.coroutineAction(this);
            while (routine.MoveNext())
            {
                if (routine.Current is ControlOutput output) Invoke(output);
                else yield return routine.Current;
            }
        }
    }

    // The units of one graph.
    public class FlowGraph
    {
        internal readonly List<Unit> units = new List<Unit>();
        public VariableDeclarations variables { get; } = new VariableDeclarations();

        public void Add(Unit unit)
        {
            unit.graph = this;
            unit.Define();
            units.Add(unit);
        }
    }

    public class GraphReference
    {
        internal FlowMachine machine { get; }
        internal FlowGraph graph => machine.graph;

        GraphReference(FlowMachine machine)
        {
            this.machine = machine;
        }

        /// <summary>
        /// Ignores ensureValid and never checks the machine, while Bolt validates the reference
        /// when asked to.
        /// </summary>
        public static GraphReference New(FlowMachine machine, bool ensureValid) => new GraphReference(machine);
    }

    // Runs a flow graph on its object: its custom event units answer the custom events sent to the object.
    public class FlowMachine : MonoBehaviour
    {
        public FlowGraph graph { get; set; } = new FlowGraph();
        // Whether the graph's per-frame events run; custom events are answered either way.
        public bool enableUpdate = true;

        void OnEnable()
        {
            EventBus.Register(gameObject, OnCustomEvent);
        }

        void OnDisable()
        {
            EventBus.Unregister(gameObject, OnCustomEvent);
        }

        void OnCustomEvent(string name, object[] args)
        {
            foreach (var unit in graph.units.ToArray())
            {
                if (unit is CustomEvent e && e.eventName == name) e.Start(GraphReference.New(this, true), args);
            }
        }
    }

    // Custom events delivered to the machines on an object.
    internal static class EventBus
    {
        static readonly Dictionary<GameObject, List<Action<string, object[]>>> listeners = new Dictionary<GameObject, List<Action<string, object[]>>>();

        public static void Register(GameObject target, Action<string, object[]> handler)
        {
            if (!listeners.TryGetValue(target, out var list)) listeners[target] = list = new List<Action<string, object[]>>();
            list.Add(handler);
        }

        public static void Unregister(GameObject target, Action<string, object[]> handler)
        {
            if (listeners.TryGetValue(target, out var list)) list.Remove(handler);
        }

        public static void Trigger(GameObject target, string name, object[] args)
        {
            if (target == null || !listeners.TryGetValue(target, out var list)) return;
            foreach (var handler in list.ToArray()) handler(name, args);
        }
    }

    // The event unit a graph starts from when a custom event of its name reaches the object.
    public class CustomEvent : Unit
    {
        public string eventName;
        public int argumentCount;

        public ControlOutput trigger { get; private set; }
        public List<ValueOutput> argumentPorts { get; } = new List<ValueOutput>();

        protected override void Definition()
        {
            trigger = ControlOutput(nameof(trigger));
            for (var i = 0; i < argumentCount; i++) argumentPorts.Add(ValueOutput<object>("argument_" + i));
        }

        internal void Start(GraphReference reference, object[] args)
        {
            var flow = Flow.New(reference);
            for (var i = 0; i < argumentPorts.Count; i++) flow.SetValue(argumentPorts[i], args != null && i < args.Length ? args[i] : null);
            flow.Run(trigger);
        }

        public static void Trigger(GameObject target, string name, params object[] args) => EventBus.Trigger(target, name, args);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class UnitCategoryAttribute : Attribute
    {
        public string fullName { get; }
        public UnitCategoryAttribute(string fullName) { this.fullName = fullName; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class UnitTitleAttribute : Attribute
    {
        public string title { get; }
        public UnitTitleAttribute(string title) { this.title = title; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PortLabelAttribute : Attribute
    {
        public string label { get; }
        public PortLabelAttribute(string label) { this.label = label; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PortLabelHiddenAttribute : Attribute
    {
    }
}

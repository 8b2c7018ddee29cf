// Stand-in for the node graph processor add-on (namespace GraphProcessor): graphs of nodes whose [Output] fields feed [Input] fields along edges, processed in dependency order.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace GraphProcessor
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InputAttribute : Attribute
    {
        public string name;
        public bool acceptMultipleEdges;

        public InputAttribute(string name = null, bool acceptMultipleEdges = true)
        {
            this.name = name;
            this.acceptMultipleEdges = acceptMultipleEdges;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class OutputAttribute : Attribute
    {
        public string name;
        public bool allowMultiple;

        public OutputAttribute(string name = null, bool allowMultiple = true)
        {
            this.name = name;
            this.allowMultiple = allowMultiple;
        }
    }

    /// <summary>Where a node kind appears in the graph editor's menu.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class NodeMenuItemAttribute : Attribute
    {
        public string menuTitle;
        public Type onlyCompatibleWithGraph;

        public NodeMenuItemAttribute(string menuTitle = null, Type onlyCompatibleWithGraph = null)
        {
            this.menuTitle = menuTitle;
            this.onlyCompatibleWithGraph = onlyCompatibleWithGraph;
        }
    }

    /// <summary>Limits a node kind to graphs of the given types.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ShowInGraphAttribute : Attribute
    {
        public Type[] graphTypes;

        public ShowInGraphAttribute(params Type[] graphTypes) { this.graphTypes = graphTypes; }
    }

    /// <summary>Shows a field in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowInInspectorAttribute : Attribute
    {
        public bool showInPlayMode;

        public ShowInInspectorAttribute(bool showInPlayMode = true) { this.showInPlayMode = showInPlayMode; }
    }

    /// <summary>Joins an output field of one node to an input field of another.</summary>
    [Serializable]
    public class SerializableEdge
    {
        public BaseNode outputNode;
        public string outputFieldName;
        public BaseNode inputNode;
        public string inputFieldName;
    }

    [Serializable]
    public abstract class BaseNode
    {
        [NonSerialized] public BaseGraph graph;
        public string GUID = Guid.NewGuid().ToString();
        [NonSerialized] public int computeOrder;

        public virtual string name => GetType().Name;

        /// <summary>Takes the values of the connected outputs into this node's input fields, then processes it.</summary>
        public void OnProcess()
        {
            if (graph != null)
            {
                foreach (var edge in graph.edges)
                {
                    if (edge.inputNode != this || edge.outputNode == null) continue;
                    FieldInfo from = FindField(edge.outputNode.GetType(), edge.outputFieldName);
                    FieldInfo to = FindField(GetType(), edge.inputFieldName);
                    if (from == null || to == null) continue;
                    object value = from.GetValue(edge.outputNode);
                    if (value == null || to.FieldType.IsInstanceOfType(value)) to.SetValue(this, value);
                    else to.SetValue(this, Convert.ChangeType(value, to.FieldType));
                }
            }
            Process();
        }

        protected virtual void Process()
        {
        }

        internal static FieldInfo FindField(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }
            return null;
        }
    }

    /// <summary>A graph asset: its nodes and the edges between them.</summary>
    public class BaseGraph : ScriptableObject
    {
        [SerializeReference] public List<BaseNode> nodes = new List<BaseNode>();
        public List<SerializableEdge> edges = new List<SerializableEdge>();

        public virtual void OnBeforeSerialize()
        {
        }

        /// <summary>Links the loaded nodes back to this graph.</summary>
        public virtual void OnAfterDeserialize()
        {
            foreach (var node in nodes)
                if (node != null) node.graph = this;
        }

        public T AddNode<T>(T node) where T : BaseNode
        {
            node.graph = this;
            nodes.Add(node);
            return node;
        }

        /// <summary>Joins outputNode's [Output] field to inputNode's [Input] field.</summary>
        public SerializableEdge Connect(BaseNode outputNode, string outputFieldName, BaseNode inputNode, string inputFieldName)
        {
            if (BaseNode.FindField(outputNode.GetType(), outputFieldName) == null)
                throw new ArgumentException($"{outputNode.GetType().Name} has no field {outputFieldName}");
            if (BaseNode.FindField(inputNode.GetType(), inputFieldName) == null)
                throw new ArgumentException($"{inputNode.GetType().Name} has no field {inputFieldName}");
            var edge = new SerializableEdge { outputNode = outputNode, outputFieldName = outputFieldName, inputNode = inputNode, inputFieldName = inputFieldName };
            edges.Add(edge);
            return edge;
        }
    }

    public abstract class BaseGraphProcessor
    {
        protected BaseGraph graph;

        protected BaseGraphProcessor(BaseGraph graph)
        {
            this.graph = graph;
            UpdateComputeOrder();
        }

        public abstract void UpdateComputeOrder();
        public abstract void Run();
    }

    /// <summary>Processes every node once per Run, each after the nodes that feed it.</summary>
    public class ProcessGraphProcessor : BaseGraphProcessor
    {
        private List<BaseNode> order = new List<BaseNode>();

        public ProcessGraphProcessor(BaseGraph graph) : base(graph)
        {
        }

        public override void UpdateComputeOrder()
        {
            order = new List<BaseNode>();
            if (graph == null) return;
            var pending = new Dictionary<BaseNode, int>();
            foreach (var node in graph.nodes)
            {
                if (node == null) continue;
                node.graph = graph;
                pending[node] = 0;
            }
            foreach (var edge in graph.edges)
                if (edge.inputNode != null && pending.ContainsKey(edge.inputNode) && edge.outputNode != null && pending.ContainsKey(edge.outputNode))
                    pending[edge.inputNode]++;
            var ready = new Queue<BaseNode>();
            foreach (var node in graph.nodes)
                if (node != null && pending[node] == 0) ready.Enqueue(node);
            while (ready.Count > 0)
            {
                var node = ready.Dequeue();
                node.computeOrder = order.Count;
                order.Add(node);
                foreach (var edge in graph.edges)
                {
                    if (edge.outputNode != node || edge.inputNode == null || !pending.ContainsKey(edge.inputNode)) continue;
                    if (--pending[edge.inputNode] == 0) ready.Enqueue(edge.inputNode);
                }
            }
            // Nodes on a cycle come last, in the graph's order.
            foreach (var node in graph.nodes)
            {
                if (node == null || order.Contains(node)) continue;
                node.computeOrder = order.Count;
                order.Add(node);
            }
        }

        public override void Run()
        {
            if (graph != null && CountNodes() != order.Count) UpdateComputeOrder();
            foreach (var node in order) node.OnProcess();
        }

        private int CountNodes()
        {
            int n = 0;
            foreach (var node in graph.nodes) if (node != null) n++;
            return n;
        }
    }
}

// Stand-in for Bolt's variables: named values on objects, graphs and the application.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bolt
{
    public class VariableDeclaration
    {
        public string name { get; }
        public object value { get; set; }

        public VariableDeclaration(string name, object value)
        {
            this.name = name;
            this.value = value;
        }
    }

    public class VariableDeclarations
    {
        readonly Dictionary<string, VariableDeclaration> declarations = new Dictionary<string, VariableDeclaration>();

        public bool IsDefined(string name) => declarations.ContainsKey(name);

        public VariableDeclaration GetDeclaration(string name) =>
            declarations.TryGetValue(name, out var d) ? d : throw new InvalidOperationException($"Variable not found: '{name}'.");

        public object Get(string name) => GetDeclaration(name).value;

        public T Get<T>(string name)
        {
            var value = Get(name);
            if (value == null) return default;
            if (value is T same) return same;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public void Set(string name, object value)
        {
            if (declarations.TryGetValue(name, out var d)) d.value = value;
            else declarations[name] = new VariableDeclaration(name, value);
        }
    }

    // The object variables of one GameObject; the static members reach the other scopes.
    public class Variables : MonoBehaviour
    {
        public VariableDeclarations declarations { get; } = new VariableDeclarations();

        public static VariableDeclarations Object(GameObject go)
        {
            var v = go.GetComponent<Variables>();
            if (v == null) v = go.AddComponent<Variables>();
            return v.declarations;
        }

        public static VariableDeclarations Object(Component component) => Object(component.gameObject);

        public static VariableDeclarations Graph(GraphReference reference) => reference.graph.variables;

        // The variables that live as long as the application.
        public static class Application
        {
            /// <summary>
            /// Application here is a static class wrapping one declarations set, so it can't be
            /// passed where a VariableDeclarations is expected, unlike Bolt, where
            /// Variables.Application is a static property of that type.
            /// </summary>
            static readonly VariableDeclarations declarations = new VariableDeclarations();

            public static bool IsDefined(string name) => declarations.IsDefined(name);
            public static object Get(string name) => declarations.Get(name);
            public static T Get<T>(string name) => declarations.Get<T>(name);
            public static void Set(string name, object value) => declarations.Set(name, value);
        }
    }
}

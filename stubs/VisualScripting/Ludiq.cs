// Stand-in for Ludiq (Bolt's base library): serialization attributes, the AOT-safe dictionary and the list/array pools.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Ludiq
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DoNotSerializeAttribute : Attribute
    {
    }

    // The names a type or member had before, so saved graphs still find it.
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RenamedFromAttribute : Attribute
    {
        public string previousName { get; }
        public RenamedFromAttribute(string previousName) { this.previousName = previousName; }
    }

    // An ordered object-to-object dictionary that graphs can hold.
    public class AotDictionary : OrderedDictionary
    {
    }
}

namespace Ludiq
{
    // Reused lists: New hands out an empty one, Free takes it back.
    public static class ListPool<T>
    {
        static readonly Stack<List<T>> free = new Stack<List<T>>();

        public static List<T> New() => free.Count > 0 ? free.Pop() : new List<T>();

        public static void Free(List<T> list)
        {
            list.Clear();
            free.Push(list);
        }
    }

    // Reused arrays by length: New hands out a cleared one, Free takes it back.
    public static class ArrayPool<T>
    {
        static readonly Dictionary<int, Stack<T[]>> free = new Dictionary<int, Stack<T[]>>();

        public static T[] New(int length) =>
            free.TryGetValue(length, out var stack) && stack.Count > 0 ? stack.Pop() : new T[length];

        public static void Free(T[] array)
        {
            Array.Clear(array, 0, array.Length);
            if (!free.TryGetValue(array.Length, out var stack)) free[array.Length] = stack = new Stack<T[]>();
            stack.Push(array);
        }
    }
}

namespace Ludiq
{
    // The component of a type on an object, added when it has none.
    public static class ComponentHolderProtocol
    {
        public static T GetOrAddComponent<T>(this UnityEngine.GameObject gameObject) where T : UnityEngine.Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this UnityEngine.Component component) where T : UnityEngine.Component
        {
            return component.gameObject.GetOrAddComponent<T>();
        }

        public static T AddComponent<T>(this UnityEngine.Component component) where T : UnityEngine.Component
        {
            return component.gameObject.AddComponent<T>();
        }
    }
}

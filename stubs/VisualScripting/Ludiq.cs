// Stand-in for Ludiq (Bolt's base library): serialization attributes and the AOT-safe dictionary.
using System;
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

using System;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// Value of a mutable item property. It holds one number; bools are kept as 1 and 0 and ints as
    /// whole numbers, so the same property can be read back as any of them.
    /// </summary>
    [Serializable]
    public class Property
    {
        [SerializeField] private float value;

        public Property()
        {
        }

        public Property(float value)
        {
            this.value = value;
        }

        public float AsFloat() => value;

        public int AsInt() => Mathf.RoundToInt(value);

        public bool AsBool() => value != 0f;

        public static implicit operator Property(float value) => new Property(value);

        public static implicit operator Property(int value) => new Property(value);

        public static implicit operator Property(bool value) => new Property(value ? 1f : 0f);

        public static bool operator >(Property a, Property b) => a.AsFloat() > b.AsFloat();

        public static bool operator <(Property a, Property b) => a.AsFloat() < b.AsFloat();

        public static bool operator >=(Property a, Property b) => a.AsFloat() >= b.AsFloat();

        public static bool operator <=(Property a, Property b) => a.AsFloat() <= b.AsFloat();

        public override string ToString() => value.ToString();
    }
}

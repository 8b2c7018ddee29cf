using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// A value with the weight of its chance to be picked.
    /// </summary>
    [Serializable]
    public class WeightedValue<T>
    {
        public float weight = 1f;
        public T value;

        /// <summary>
        /// Picks one entry with a chance in proportion to its weight; null when there is nothing
        /// to pick or every weight is zero.
        /// </summary>
        public static WeightedValue<T> RandomSelectOne(IList<WeightedValue<T>> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }

            var total = 0f;
            foreach (var value in values)
            {
                total += Math.Max(0f, value.weight);
            }

            if (total <= 0f)
            {
                return null;
            }

            var roll = UnityEngine.Random.Range(0f, total);
            var current = 0f;
            foreach (var value in values)
            {
                current += Math.Max(0f, value.weight);
                if (roll <= current)
                {
                    return value;
                }
            }

            return values[values.Count - 1];
        }
    }
}

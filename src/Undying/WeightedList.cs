using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Values to draw from at random, each with its weight.
    /// </summary>
    [Serializable]
    public class WeightedList<T> : IEnumerable<WeightedValue<T>>
    {
        [SerializeField] private List<WeightedValue<T>> _values = new List<WeightedValue<T>>();

        public int Count => _values.Count;

        public void Add(WeightedValue<T> value)
        {
            _values.Add(value);
        }

        public void Clear()
        {
            _values.Clear();
        }

        /// <summary>
        /// Draws one value by weight; the list keeps it. default when nothing can be drawn.
        /// </summary>
        public T RandomElement()
        {
            var picked = WeightedValue<T>.RandomSelectOne(_values);
            return picked == null ? default : picked.value;
        }

        public IEnumerator<WeightedValue<T>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

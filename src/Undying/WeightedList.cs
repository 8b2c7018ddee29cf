using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// Values to draw from at random, each with its weight.
    /// </summary>
    public class WeightedList<T>
    {
        private readonly List<WeightedValue<T>> _values = new List<WeightedValue<T>>();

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
    }
}

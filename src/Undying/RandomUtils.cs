// RandomUtils.cs

using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// Picks one element uniformly at random after copying the collection into a list; an empty
    /// collection throws.
    /// </summary>
    public static class RandomUtils
    {
        public static T RandomSelect<T>(IEnumerable<T> collection)
        {
            var list = new List<T>(collection);
            return list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}

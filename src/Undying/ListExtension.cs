using System.Collections.Generic;

namespace Undying
{
    public static class ListExtension
    {
        /// <summary>
        /// One element picked at random, each with the same chance; an empty list gives the
        /// default value.
        /// </summary>
        public static T RandomElement<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default;
            }

            return list[UnityEngine.Random.Range(0, list.Count)];
        }
    }
}

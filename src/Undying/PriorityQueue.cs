/*
 * Hands back items in order of lowest float priority first, holding them in an unsorted list.
 * Enqueue only appends, and each Dequeue scans the whole list, so removal costs time in proportion
 * to Count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class PriorityQueue<T>
    {
        public int Count => list.Count;

        private List<Tuple<T>> list = new List<Tuple<T>>();

        public void Enqueue(T item, float priority)
        {
            list.Add(new Tuple<T>(item, priority));
        }

        public T Dequeue()
        {
            // On an empty queue nothing is removed and default(T) is returned, so callers should
            // check Count first.
            T item = default(T);
            if (list.Count > 0)
            {
                int minIndex = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    // Strict less-than keeps the earliest entry on ties: priorities 2, 1, 1 return
                    // the item at index 1 first.
                    if (list[i].priority < list[minIndex].priority)
                    {
                        minIndex = i;
                    }
                }

                item = list[minIndex].item;
                list.RemoveAt(minIndex);
            }

            return item;
        }
    }

    struct Tuple<T>
    {
        public T item;
        public float priority;

        public Tuple(T item, float priority)
        {
            this.item = item;
            this.priority = priority;
        }
    }
}

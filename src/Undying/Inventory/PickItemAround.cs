using System.Collections.Generic;
using System.Linq;
using Undying.Actor;
using UnityEngine;

namespace Undying.Inventory
{
    /// <summary>
    /// The loose items within reach of a point, nearest first, for the pick-around window.
    /// </summary>
    public class PickItemAround
    {
        public const float Radius = 3f;

        private Vector3 _center;
        private readonly List<IItemInstance> _items = new List<IItemInstance>();

        public int ItemInstanceCount => _items.Count;

        public void Init(Vector3 center)
        {
            _center = center;
            Refresh();
        }

        /// <summary>
        /// Looks again, leaving out items that were picked or are gone.
        /// </summary>
        public void Refresh()
        {
            _items.Clear();
            _items.AddRange(Object.FindObjectsOfType<MonoBehaviour>()
                .OfType<IItemInstance>()
                .Where(x => x.Entity != null && x.CanBePick && !x.Picked)
                .Where(x => Vector3.Distance(x.Entity.transform.position, _center) <= Radius)
                .OrderBy(x => Vector3.Distance(x.Entity.transform.position, _center)));
        }

        public IItemInstance GetItem(int index) => _items[index];

        public IItemInstance[] GetItems() => _items.ToArray();
    }
}

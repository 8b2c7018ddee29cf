using System.Collections.Generic;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// A named set of item ids, such as the foods that count as fresh.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Item/ItemList")]
    public class ItemList : ScriptableObject
    {
        [SerializeField] private List<string> list = new List<string>();

        public List<string> List => list;
    }
}

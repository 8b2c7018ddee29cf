using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// Data asset holding a list of data objects (data assets, yarn programs, ...) read by index.
    /// </summary>
    [CreateAssetMenu(menuName = "SF/DataList")]
    public class SDataList : ScriptableObject
    {
        [SerializeField] private List<Object> _datas = new List<Object>();

        public int Count => _datas.Count;

        /// <summary>
        /// The entry at index as T, or the default when it is of another type.
        /// </summary>
        public T Get<T>(int index)
        {
            return _datas[index] is T data ? data : default;
        }
    }
}

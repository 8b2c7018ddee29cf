using System.Collections.Generic;
using UnityEngine;

namespace Undying.GameData
{
    /// <summary>
    /// Base for databases whose rows are kept in the asset itself and looked up by GetId. The index
    /// is built on first use, or again by InitDatabase.
    /// </summary>
    public abstract class GameDatabase<T> : ScriptableObject where T : IGameData
    {
        [SerializeField] protected List<T> datas = new List<T>();

        private Dictionary<string, T> _dataDic;

        public void InitDatabase()
        {
            _dataDic = new Dictionary<string, T>();
            foreach (var data in datas)
            {
                if (data != null)
                {
                    // A later row with the same id replaces the earlier one.
                    _dataDic[data.GetId()] = data;
                }
            }
        }

        private Dictionary<string, T> DataDic
        {
            get
            {
                if (_dataDic == null)
                {
                    InitDatabase();
                }

                return _dataDic;
            }
        }

        /// <summary>
        /// Logs an error and returns default for an unknown id; use TryGetData where absence is
        /// expected.
        /// </summary>
        public T GetData(string id)
        {
            if (id != null && DataDic.TryGetValue(id, out var data))
            {
                return data;
            }

            Debug.LogError($"无法找到Id为 {id} 的数据");
            return default;
        }

        public bool TryGetData(string id, out T data)
        {
            if (id != null)
            {
                return DataDic.TryGetValue(id, out data);
            }

            data = default;
            return false;
        }

        public T[] GetAllData()
        {
            return datas.ToArray();
        }

        /// <summary>
        /// The number of rows.
        /// </summary>
        public int Count => datas.Count;

        public bool CheckContainData(string id)
        {
            return id != null && DataDic.ContainsKey(id);
        }
    }
}

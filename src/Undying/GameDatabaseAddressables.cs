/*
 * Base for database assets that load one addressable SDataList and index its entries by id.
 * InitDatabase must run before lookups; it clears the table, loads the list synchronously and adds
 * each non-null entry. When two entries share an id, the later one wins, because AddData assigns
 * through the indexer.
 */
using System.Collections.Generic;
using System.Linq;
using SF;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    public abstract class GameDatabaseAddressables<T> : ScriptableObject where T : IGameData
    {
        [SerializeField]
        private AssetReference rawDatasRef;

        protected Dictionary<string, T> dataDic = new Dictionary<string, T>();

        private SDataList _rawData;
        public void InitDatabase()
        {
            this.dataDic.Clear();
            // WaitForCompletion blocks the calling thread until the addressable list has loaded.
            _rawData = Addressables.LoadAssetAsync<SDataList>(rawDatasRef).WaitForCompletion();
            for (int i = 0; i < _rawData.Count; i++)
            {
                T t = _rawData.Get<T>(i);
                if((Object)(object)t!=null)
                    AddData(t);
            }
        }

        public void AddData(T data)
        {
            this.dataDic[data.GetId()] = data;
        }

        /// <summary>
        /// A missing id logs an error and returns default(T), which is null for reference types;
        /// TryGetData gives the same lookup without logging.
        /// </summary>
        public T GetData(string id)
        {
            if (this.dataDic.TryGetValue(id, out var data))
            {
                return data;
            }
            Debug.LogError($"无法找到Id为 {id} 的数据");
            return default(T);
        }

        public bool TryGetData(string id,out T item)
        {
            if (this.dataDic.TryGetValue(id, out item))
            {
                return true;
            }
            return false;
        }

        public T[] GetAllData()
        {
            return dataDic.Values.ToArray();
        }

        public bool CheckContainData(string id)
        {
            return dataDic.ContainsKey(id);
        }
    }
}

/*
 * Loads a list asset through Addressables and indexes every YarnProgram in it by asset name, so
 * scripts can be looked up by id. GetData builds the index once, on first use. GetAllData rebuilds
 * it on every call. Both paths go through InitDatabase, which clears the dictionary before
 * refilling it.
 */
using System.Collections.Generic;
using SF;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying.GameData
{
    [CreateAssetMenu(menuName = "Undying/Database/YarnProgramDataBase")]
    public class YarnProgramDataBase : ScriptableObject
    {
        [SerializeField] AssetReference dataListRef;
        SDataList _dataList;
        bool inited = false;

        public void InitDatabase()
        {
            inited = true;
            // WaitForCompletion blocks the calling thread until the list asset has finished
            // loading, so the loop below always sees a loaded list.
            _dataList = Addressables.LoadAssetAsync<SDataList>(dataListRef).WaitForCompletion();

            dataDic.Clear();
            for (int i = 0; i < _dataList.Count; i++)
            {
                var data = (_dataList.Get<YarnProgram>(i));
                // Entries that come back null or destroyed fail Unity's object truth test and are
                // skipped.
                if (data)
                    AddData(data);
            }
        }

        public void AddData(YarnProgram data)
        {
            string dataId = data.name;
            // Uses the indexer rather than Add, so a later program with the same name replaces the
            // earlier one instead of throwing.
            dataDic[dataId] = data;
        }
        
        Dictionary<string, YarnProgram>
            dataDic = new Dictionary<string, YarnProgram>();

        public Dictionary<string, YarnProgram> GetAllData()
        {
            // Reloads and re-indexes on every call, even when the database is already initialised.
            InitDatabase();
            return dataDic;
        }
        
        public YarnProgram GetData(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                Debug.LogError("itemId不能为空");
                return null;
            }

            if (!inited)
                InitDatabase();
            
            if (dataDic.TryGetValue(id, out var data))
            {
                return data;
            }

            Debug.LogError("无法找到 " + id + " 的数据");
            return null;
        }
    }
}

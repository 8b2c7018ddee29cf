/*
 * Indexes the rows of a ZombieCombatDataCollection by their day count. InitDatabase must run
 * before any lookup, because the dictionary is not serialized and starts empty. Both getters
 * return null for unknown days.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Zombie/ZombieCombatDatabase", fileName = "ZombieCombatDatabase")]
    public class ZombieCombatDatabase : ScriptableObject
    {
        [SerializeField] private ZombieCombatDataCollection dataCollection;
        private Dictionary<int, ZombieCombatData> dataDict = new Dictionary<int, ZombieCombatData>();


        public void InitDatabase()
        {
            dataDict.Clear();
            foreach (var data in dataCollection.dataArray)
            {
                // Dictionary.Add throws ArgumentException when two rows share the same Days value.
                dataDict.Add(data.Days, data);
            }
        }

        public ZombieCombatData GetData(int days)
        {
            if (dataDict.ContainsKey(days))
            {
                return dataDict[days];
            }

            return null;
        }

        public ZombieCombatData GetLastData(int days)
        {
            if (dataDict.ContainsKey(days))
            {
                // Finds the row's position in the array and steps back one. Example: with rows for
                // days 1, 3 and 7, asking for 7 gives the day-3 row, and asking for 1 gives null.
                var index = dataCollection.dataArray.ToList().IndexOf(dataDict[days]) - 1;
                if (index < 0)
                {
                    return null;
                }

                return dataCollection.dataArray[index];
            }

            return null;
        }
    }
}

/*
 * Finds weapon attack definitions and enemy data by weapon id, after InitDatabase builds the
 * lookup from the configured entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC/NpcWeaponRelatedInfoDatabase")]
    public class NpcWeaponRelatedInfoDatabase : ScriptableObject
    {
        [SerializeField] private WeaponRelatedInfo[] configs;

        private Dictionary<string, WeaponRelatedInfo> _lookUpDic = new ();

        public void InitDatabase()
        {
            _lookUpDic.Clear();
            
            foreach (var c in configs)
            {
                _lookUpDic[c.weaponId] = c;
            }
        }
        
        public WeaponRelatedInfo GetWeaponRelatedInfoData(string weaponId)
        {
            // Only the query is trimmed, so " sword " matches a stored "sword", while stored ids
            // are compared as written. A null weaponId throws before the lookup.
            return _lookUpDic.TryGetValue(weaponId.Trim(), out var result) ? result : null;
        }
    }

    [System.Serializable]
    public class WeaponRelatedInfo
    {
        public string weaponId;
        public EnemyAttackDef[] attackDefs;
        public EnemyData enemyData;
    }
}

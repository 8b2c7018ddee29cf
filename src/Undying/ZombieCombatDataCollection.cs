/*
 * Asset holding the combat data rows; the order of the array decides what
 * ZombieCombatDatabase.GetLastData returns.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Zombie/ZombieCombatDataCollection")]
    public class ZombieCombatDataCollection : ScriptableObject
    {
        public string WorksheetName = "CombatData";
        public ZombieCombatData[] dataArray;
    }
}

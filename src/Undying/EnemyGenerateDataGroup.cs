/*
 * Editor-creatable asset that bundles several EnemyGenerateData entries into one array.
 */
using UnityEngine;
using Undying;

namespace Undying {
    [System.Serializable]
    [CreateAssetMenu(menuName = "Undying/Enemy/EnemyGenerateDataGroup")]
    public class EnemyGenerateDataGroup : ScriptableObject {
        public EnemyGenerateData[] _datas;
    }
}

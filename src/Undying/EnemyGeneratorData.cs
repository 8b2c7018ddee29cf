/*
 * Serialisable settings for timed enemy generation: an asset pairs a starting day with a template
 * cell group, initial and target counts, an interval and a drop cell.
 */
using UnityEngine;
using Undying;

namespace Undying {
    [System.Serializable]
    public class EnemyGenerateConfig {
        public int _initCount;
        public int _targetCount;

        public float _generateMinute;
        public int _perGenerateCount;
    }

    [System.Serializable]
    [CreateAssetMenu(menuName = "Undying/Enemy/EnemyGenerateData")]
    public class EnemyGenerateData : ScriptableObject {
        public int startDay;

        public EnemyTemplateCellGroup cellGroup;
        public EnemyGenerateConfig _config;
        public EnemyTemplateDropCell _dropCell;
    }
}

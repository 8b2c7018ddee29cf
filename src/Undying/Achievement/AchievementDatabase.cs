using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying.Achievement
{
    /// <summary>
    /// An achievement: the record it counts (dataId), the count that unlocks it, and whether the
    /// record is kept across worlds (in the public save) rather than in the world.
    /// </summary>
    [Serializable]
    public class AchievementConfig
    {
        public string id;
        public string dataId;
        public int count;
        public bool isGlobal;
    }

    /// <summary>
    /// The achievements, found by id once Init has run.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Data/AchievementDatabase")]
    public class AchievementDatabase : ScriptableObject
    {
        [SerializeField] private List<AchievementConfig> achievements = new List<AchievementConfig>();

        private Dictionary<string, AchievementConfig> _byId;

        public void Init()
        {
            _byId = new Dictionary<string, AchievementConfig>();
            foreach (var config in achievements)
            {
                if (config != null && !string.IsNullOrEmpty(config.id))
                {
                    _byId[config.id] = config;
                }
            }
        }

        /// <summary>
        /// The achievement with the id, or null.
        /// </summary>
        public AchievementConfig FindAchievementConfig(string id)
        {
            if (_byId == null)
            {
                Init();
            }

            return id != null && _byId.TryGetValue(id, out var config) ? config : null;
        }
    }
}

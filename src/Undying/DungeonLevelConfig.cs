/*
 * Serializable settings for a dungeon level: its id, description term, resource types, escape
 * failure rate and a weighted list of events. Also holds a small per-location escape rate whose
 * Inspector slider runs from 0 to 0.15.
 */
using System;
using Undying.World;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [Serializable]
    public class DungeonLevelConfig
    {
        [SerializeField]
        private string levelId;
        /// <summary>
        /// Lets assets saved under the old field name load into this one.
        /// </summary>
        [FormerlySerializedAs("descriptionTerm")]
        [SerializeField]
        private string desTerm;

        [FormerlySerializedAs("resType")]
        [SerializeField]
        Undying.World.ResourceType[] resourceTypes;
        [SerializeField]
        private float escapeFailRate;

        [SerializeField]
        private WeightedList<DungeonEventBase> eventWeights;

        public string LevelId
        {
            get => levelId;
            set => levelId = value;
        }

        public string DesTerm
        {
            get => desTerm;
            set => desTerm = value;
        }

        public float EscFailRate
        {
            get => escapeFailRate;
            set => escapeFailRate = value;
        }

        public ResourceType[] ResourceTypes => resourceTypes;

        /// <summary>
        /// Created on first access, so callers always get a list to read or add to.
        /// </summary>
        public WeightedList<DungeonEventBase> Events
        {
            get
            {
                if (eventWeights == null)
                {
                    eventWeights= new WeightedList<DungeonEventBase>();
                }
                return eventWeights;
            }
        }
    }

    [Serializable]
    public class DungeonLocationConfig
    {
        public string locationId;
        /// <summary>
        /// Limits only the Inspector slider; values assigned in code are not clamped.
        /// </summary>
        [Range(0, .15f)] 
        public float escapeFailRate;
    }
}

/*
 * ScriptableObject asset listing danger level definitions, each pairing a LocationDangerLevel with
 * an integer range whose x is read as MinValue and y as MaxValue. It also holds an NPC danger
 * value multiplier that defaults to 1. The code only stores and exposes these values; no lookup is
 * done here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// 危险等级的定义
    /// </summary>
    [Serializable]
    public struct LocationDangerLevelDefine
    {
        [SerializeField] private LocationDangerLevel dangerLevel;
        [SerializeField] private Vector2Int dangerValueRange;

        public LocationDangerLevel DangerLevel => dangerLevel;
        public int MinValue => dangerValueRange.x;
        public int MaxValue => dangerValueRange.y;
    }
    
    /// <summary>
    /// 危险等级的值的范围配置
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Location/LocationDangerLevelConfig")]
    public class LocationDangerLevelConfig:ScriptableObject
    {
        [SerializeField] private List<LocationDangerLevelDefine> locationDangerLevelDefines;
        public List<LocationDangerLevelDefine> LocationDangerLevelDefines => locationDangerLevelDefines;
        [SerializeField] private float npcDangerValueMultiplier = 1;

        public float NpcDangerValueMultiplier => npcDangerValueMultiplier;
    }
}

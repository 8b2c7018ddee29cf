/*
 * Holds the settings for one sleeping-enemy setup and the saved state of an
 * EnemySleepTriggerControl, which picks one EnemySleepSet at random and exposes its values through
 * IEnemyGenerator.
 */
using System;
using Undying.Actor;
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    public class EnemySleepSet
    {
        /// <summary>
        /// An unassigned genPoint or _awakePoint is replaced with the trigger's own transform when
        /// the set is picked.
        /// </summary>
        public Transform genPoint;
        [Tooltip("FaceBlueArrow")]
        public bool useGenPointRotation;
        
        public Transform _awakePoint;
        public string _sleepAnimId = "laydown_up_1";
        public float _awakeMoveSpeed = 0.75f;
        public string _awakeMoveAnimId = "lie_creep_loop";
        public float _awakeMoveAnimSpeed = 2f;
        public string _awakeAnimId = "climbup";
        public float _awakeAnimSpeed = 1f;
    }
    [System.Serializable]
    public class EnemySleepTriggerControlActor : GameActor
    {
        /// <summary>
        /// A saved true makes the next load spawn the enemy already awake.
        /// </summary>
        public bool _awaked;
        public int _existsCount;
        public float _lastSecond;
        public float _nextSecond;
        public float _notFullTimeStamp;
    }
}

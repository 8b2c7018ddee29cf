/*
 * Asset data for an enemy grab attack: attack values, the charge time and shake-off value, and
 * paired animation and event ids for the grabbing side and the target, plus reach and attack
 * timing.
 */
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    [CreateAssetMenuAttribute(menuName = "Data/EnemyCatchData")]
    public class EnemyCatchData : IGameData
    {
        public string _enemyCatchId;
        public string _name;
        public float BaseAtk;
        public float FinalAtk;
        public float Power;
        
        public float _catchTime = 2; // 蓄力时间，在这个时间内可以打断
        public float _shakeOffValue = 1;//摇晃值

        public string _userLoopAnimId;
        public string _userSuccessAnimId;
        public string _userFailId;

        public string _targetAnimId;
        public string _targetSuccessAnimId;
        public string _targetFailId;
        
        
        /// <summary>
        /// An empty _enemyCatchId falls back to the object's name, which is not written back into
        /// the field.
        /// </summary>
        public override string GetId()
        {
            if (string.IsNullOrEmpty(_enemyCatchId))
            {
                return base.name;
            }
            return _enemyCatchId;
        }

        public float _distance;

        public string _loopEventId;
        public string _successEventId;
        public string _failEventId;
        
        public float _attackSpeed;
        public float _attackCD;
    }
}

/*
 * Configures one enemy weapon attack as a Unity asset, grouped in regions that follow the attack's
 * phases: damage and type, hit area, start of movement, moving, pre-attack, the attack animation
 * and the recovery after it, and then armor with a sound id and an effect type. Each phase pairs
 * an EnemyAnimInfo with a _toughDelta value, and the moving and attack phases add velocities.
 */
using System;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Data/EnemyWeaponData")]
    [Serializable]
    public class EnemyWeaponData : IGameData
    {
        #region 1-AttackData
        public string _enemyWeaponId;
        public AttackType AttackType;
        public ProjectileType ProjectileType;
        public float BaseAtk;
        public float Power;
        public string _eventId;

        public float _attackCD;
        public bool _isCatch;

        public EnemyCatchData _catchData;
        #endregion
        #region 2-AttackArea
        public float _attackStartDistance = 2;
        public Vector3 _attackSize;
        public Vector3 _attakcPosition;

        #endregion
        
        #region 3-StartMove
        /// <summary>
        /// An animation id with its playback speed, reused by every phase below.
        /// </summary>
        [Serializable]
        public class EnemyAnimInfo
        {
            public string animId;
            public float animSpeed;
        }
        public EnemyAnimInfo _animInfo_startMove;
        public float _toughDelta_startMove;
        #endregion
        #region 4-Moving
        /// <summary>
        /// _moveVelo defaults to 3 and _attackVelo to 2, and both rotation flags, _doRot_beforeAtk
        /// and _doRot_Atk, default to true.
        /// </summary>
        public float _moveVelo = 3;
        public EnemyAnimInfo _animInfo_moving;
        public float _maxMoveTime;
        public float _toughDelta_moving;
         #endregion
        #region 5-PreAttack
        
        public EnemyAnimInfo _animInfo_beforeAtk;
        public float _toughDelta_beforeAtk;
        public bool _doRot_beforeAtk = true;
        #endregion
        #region 6-AttackAnimation
        public bool _doRot_Atk = true;
        public float _attackVelo =2f;
        public EnemyAnimInfo _animInfo_Atk;
        public float _toughDelta_Atk;
        #endregion
        #region 7-afterAttackAnimation
        public EnemyAnimInfo _animInfo_afterAtk;
        public float _toughDelta_afterAtk;
        #endregion
        
        #region AdditionSetting
        [HeaderAttribute("护甲")]
        public float _armor;
        [HeaderAttribute("攻击声效/特效")]
        public string _attackFmodId;
        public AttackEffectType _attackEffectType;
        #endregion

        /// <summary>
        /// An empty _enemyWeaponId falls back to the object's name without writing it back.
        /// </summary>
        public override string GetId()
        {
            if (String.IsNullOrEmpty(_enemyWeaponId))
            {
                return base.name;
            }
            return _enemyWeaponId;
        }
    }
}

/*
 * A player tuning asset with values for the HelpCody range, pause slow-down, bullet trails, the
 * lock-on icon offset, attribute difference limits, hit height, aim-critical and weak-point
 * damage, per-weapon aiming move speeds, melee prediction and a maximum move speed.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Conf/PlayerConfig")]
    public class PlayerConfig : ScriptableObject
    {
        /// <summary>
        /// A Unity Atoms FloatReference, so the distance can be a fixed number or can point at a
        /// shared FloatVariable.
        /// </summary>
        public FloatReference HelpCody_MaxDistance;
        
        public float pauseSlowDown;
        public float pauseSlowDown_Enemy;
        public bool force_madHand = false;
        public float Bullet_Trail_Standard_Time = 0.15f;
        public float Bullet_Trail_Small_Gun_Dis = 1f;
        public float Bullet_Trail_Small_Gun_Height = 0.2f;
        
        public Vector3 Lock_On_Icon_Offset = new Vector3(0f,1.5f,0f);
            
        [HeaderAttribute("")]
        public float AttributeDiffUpLimit = 5f;
        public float AttributeDiffDownLimit = -3f;
        public float HelpCody_CheckCodyRadius = 3;

        [HeaderAttribute("AtkHeightYOffset")]
        public float maxNormalHitHeight = 0.2f;
        [HeaderAttribute("AimCritical")]
        public float maxAimTime = 3;//持续瞄准，随机锁定到该敌人身上 伤害不吃强制准星
        public float critAtkPauseTime = 0.1f;//可以暴击的时候才锁定
        [HeaderAttribute("WeakPoint")]
        public float weakPointDamageMutiply = 2;//当瞄准了敌人朝向一定范围内且其他人和自身之间没有遮挡则显示 暴击伤害

        /// <summary>
        /// Aiming move speeds are set per weapon, with defaults from 1.5 for the handgun up to 2.2
        /// for the two swords.
        /// </summary>
        [HeaderAttribute("AimmingMovement")]
        public float moveSpeed_Handgun = 1.5f;
        public float moveSpeed_DoubleHand = 2f;
        public float moveSpeed_Knife = 2f;
        public float movespeed_warsword = 2.2f;
        public float movespeed_peachwoodsword = 2.2f;

        [HeaderAttribute("MeleeAtkPrediction")]
        public float meleeAtkPre_maxDis = 0.2f;
        public float meleeAtkPre_time = 0.2f;
        
        [SerializeField]
        public float maxMoveSpeed = 2;
    }
}

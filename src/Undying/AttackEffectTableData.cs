/*
 * Describes one row of hit-effect data. For an AttackEffectType it holds an effect name for each
 * kind of target surface: zombie, human, wood, stone and Harmony. The row is keyed by the type's
 * name.
 */
using System;
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    [CreateAssetMenu(menuName ="Data/AttackEffectTableData")]
    public class AttackEffectTableData : IGameData
    {
        /// <summary>
        /// 攻击特效，攻击类型
        /// </summary>
        public AttackEffectType AttackEffectType;
        /// <summary>
        /// 目标为僵尸,攻击到的特效
        /// </summary>
        public string Zombie;
        /// <summary>
        /// 目标为人类,攻击到的特效
        /// </summary>
        public string Human;
        /// <summary>
        /// 目标为软质，木头,攻击到的特效
        /// </summary>
        public string Wood;
        /// <summary>
        /// 目标为硬质，石头,攻击到的特效
        /// </summary>
        public string Stone;
        public string Harmony;


        /// <summary>
        /// The id is the enum member's name, not its numeric value, so renaming a member changes
        /// the id this row answers to.
        /// </summary>
        public override string GetId()
        {
            return AttackEffectType.ToString();
        }
    }
}

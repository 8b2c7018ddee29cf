/*
 * Sends damage requests to the battle system that assigned the delegates. CauseDamage and
 * CommonOnDamage do nothing while their delegates are unset. GetAttackTarget calls its delegate
 * directly, so it throws a NullReferenceException until one is assigned.
 */
using System;
using UnityEngine;
using Undying.GameCharacter;

namespace Undying.Service
{
    /// <summary>
    /// Damage between characters; the battle systems assign the *Impl delegates.
    /// </summary>
    public static class DamageService
    {
        public static Action<IAttackTarget, ICharacter, float, Vector3, bool, float, float, GameCharacter.Buff.ICharacterBuff[]> CauseDamageImpl;
        public static Action<IAttackDamage> CommonOnDamageImpl;
        public static Func<GameObject, IAttackTarget> GetAttackTargetImpl;

        /// <summary>
        /// Only target, attacker and damage are required. The rest default to zero, false or null
        /// and are passed on unchanged.
        /// </summary>
        public static void CauseDamage(IAttackTarget target, ICharacter attacker, float damage, Vector3 hitPos = default, bool causeWeakPoint = false, float stealthStunTime = 0f, float pushBackForce = 0f, GameCharacter.Buff.ICharacterBuff[] buffs = null)
        {
            CauseDamageImpl?.Invoke(target, attacker, damage, hitPos, causeWeakPoint, stealthStunTime, pushBackForce, buffs);
        }

        public static void CommonOnDamage(IAttackDamage attackDamage)
        {
            CommonOnDamageImpl?.Invoke(attackDamage);
        }

        public static IAttackTarget GetAttackTarget(GameObject hitObj)
        {
            return GetAttackTargetImpl(hitObj);
        }
    }
}

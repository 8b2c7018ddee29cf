/*
 * Carries everything one hit needs: the attacker, the origin and hit positions, the damage value,
 * the push force, the pause time and several flags. Callers fill it in step by step through the
 * setters before the target reads it. The constructor fills only the attacker, the positions and
 * the damage; the push force, the effect type and the flags keep their defaults until set. The
 * list of targets already hit and the list of buffs both start empty and only grow as the attack
 * goes on.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying.GameCharacter.Buff;

namespace Undying
{
    /// <summary>
    /// The damage of one attack. It remembers the targets it has already hit so one swing hits each
    /// target once, and carries the buffs the hit puts on the target.
    /// </summary>
    public class AttackDamage : IAttackDamage
    {
        /// <summary>
        /// Lookups through Contains scan the whole list, and targets stay in the order they were
        /// first hit.
        /// </summary>
        private readonly List<Transform> _hitTargets = new List<Transform>();
        private readonly List<ICharacterBuff> _buffs = new List<ICharacterBuff>();
        private bool _isCatch;

        public AttackDamage(IAttacker attacker, Vector3 fromPosition, float damage)
        {
            Attacker = attacker;
            FromPosition = fromPosition;
            // The hit position starts at the origin, so a hit never given SetSubInfo still has a
            // sensible point.
            HitPosition = fromPosition;
            DamageValue = damage;
        }

        public IAttacker Attacker { get; private set; }

        /// <summary>
        /// This has a public setter and can also be set through SetAttackTarget; both write the
        /// same value.
        /// </summary>
        public IAttackTarget AttackTarget { get; set; }

        public IDamageSource DamageSource { get; set; }

        public Vector3 FromPosition { get; private set; }

        public Vector3 HitPosition { get; private set; }

        public Vector3 HitDir { get; private set; }

        public Transform AttachedTarget { get; private set; }

        public AttackEffectType AtkEffectType { get; private set; }

        public float DamageValue { get; private set; }

        public float PushBackForce { get; private set; }

        public float SlowMotionTime { get; private set; }

        public float StealthStun { get; private set; }

        public bool CauseWeakPoint { get; private set; }

        public bool IsCritical { get; private set; }

        public bool NotKillButPutDown { get; private set; }

        public bool Slice { get; set; }

        /// <summary>
        /// Whether the hit makes the target hate the attacker; off for silent sneak attacks.
        /// </summary>
        public bool AddHatred { get; set; } = true;

        public bool CanTriggerElbowStrike { get; set; }

        /// <summary>
        /// Damage only counted by targets that are close enough to be updated.
        /// </summary>
        public bool DistanceLimit { get; set; }

        public bool ForceHurtLevel { get; set; }

        public int ForceHurtLevelValue { get; set; }

        /// <summary>
        /// This is a read-only view of the live list, so buffs added later through WithBuff show
        /// through it.
        /// </summary>
        public IReadOnlyList<ICharacterBuff> Buffs => _buffs;

        public bool IsCatch()
        {
            return _isCatch;
        }

        public void Set_IsCatch(bool isCatch)
        {
            _isCatch = isCatch;
        }

        public void Set_IsCritical(bool isCritical)
        {
            IsCritical = isCritical;
        }

        public void Set_PauseTime(float time)
        {
            SlowMotionTime = time;
        }

        public void SetAttackTarget(IAttackTarget attackTarget)
        {
            AttackTarget = attackTarget;
        }

        /// <summary>
        /// Unlike the constructor, this leaves HitPosition, the hit targets and the buffs
        /// untouched. An instance refilled this way still remembers the targets its earlier swing
        /// hit.
        /// </summary>
        public void SetAttackDamage(IAttacker attacker, Vector3 fromPosition, float damage, float pushBackForce)
        {
            Attacker = attacker;
            FromPosition = fromPosition;
            DamageValue = damage;
            PushBackForce = pushBackForce;
        }

        public void SetDamage(float damage)
        {
            DamageValue = damage;
        }

        public void SetPushBackForce(float pushBackForce)
        {
            PushBackForce = pushBackForce;
        }

        /// <summary>
        /// attachedTarget defaults to null, so a call that leaves it out clears any target attached
        /// earlier.
        /// </summary>
        public void SetSubInfo(AttackEffectType effectType, Vector3 hitPosition, Vector3 hitDir, Transform attachedTarget = null)
        {
            AtkEffectType = effectType;
            HitPosition = hitPosition;
            HitDir = hitDir;
            AttachedTarget = attachedTarget;
        }

        public void Set_StealthStun(float time)
        {
            StealthStun = time;
        }

        public void Set_CauseWeakPoint(bool causeWeakPoint)
        {
            CauseWeakPoint = causeWeakPoint;
        }

        public void SetNotKillButPutDown(bool value)
        {
            NotKillButPutDown = value;
        }

        /// <summary>
        /// Null buffs are dropped here, so Buffs never holds null.
        /// </summary>
        public void WithBuff(ICharacterBuff buff)
        {
            if (buff != null)
            {
                _buffs.Add(buff);
            }
        }

        public bool ContainsTarget(Transform target)
        {
            return _hitTargets.Contains(target);
        }

        /// <summary>
        /// A target that is already listed is not added again, so each transform appears at most
        /// once.
        /// </summary>
        public void AddTarget(Transform target)
        {
            if (!_hitTargets.Contains(target))
            {
                _hitTargets.Add(target);
            }
        }
    }
}

using UnityEngine;
using Undying.GameCharacter.Buff;

namespace Undying
{
    /// <summary>
    /// One hit as its target receives it: who dealt it and from where, how much, where it landed,
    /// how it looks and what it adds (buffs, stun, weak point, slow motion).
    /// </summary>
    public interface IAttackDamage
    {
        IAttacker Attacker { get; }

        IAttackTarget AttackTarget { get; set; }

        IDamageSource DamageSource { get; set; }

        Vector3 FromPosition { get; }

        Vector3 HitPosition { get; }

        Vector3 HitDir { get; }

        Transform AttachedTarget { get; }

        AttackEffectType AtkEffectType { get; }

        float DamageValue { get; }

        float PushBackForce { get; }

        float SlowMotionTime { get; }

        float StealthStun { get; }

        bool CauseWeakPoint { get; }

        bool Slice { get; set; }

        bool AddHatred { get; set; }

        bool CanTriggerElbowStrike { get; set; }

        bool IsCatch();

        void SetAttackTarget(IAttackTarget attackTarget);

        void SetAttackDamage(IAttacker attacker, Vector3 fromPosition, float damage, float pushBackForce);

        void SetSubInfo(AttackEffectType effectType, Vector3 hitPosition, Vector3 hitDir, Transform attachedTarget = null);

        void Set_StealthStun(float time);

        void Set_CauseWeakPoint(bool causeWeakPoint);

        void SetNotKillButPutDown(bool value);

        void WithBuff(ICharacterBuff buff);
    }
}

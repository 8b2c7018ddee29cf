/*
 * Turns an AreaDamageBuff's accumulated count into damage hits on the buff's owner, with this
 * handler recorded as the attacker in each hit. An update computes one hit's damage from the
 * buff's mode, scales it by the difficulty damage-taken rate when the owner is a player, applies
 * that hit AccumulatedCount times, then clears the count so the next update starts from zero.
 */
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = nameof(Undying) + "/Character/Buff/Handler/" + "AreaDamageBuffHandler")]
    public class AreaDamageBuffHandle : BuffHandlerBase<AreaDamageBuff>, IAttacker
    {
        public void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo)
        {
            
        }

        public void HandleAttack(IAttackDamage damage)
        {
            
        }

        public string GetAttackerId { get; }

        public AttackerType GetAttackerType => AttackerType.Normal;

        public Transform GetTransform()
        {
            throw new System.NotImplementedException();
        }

        public GameObject Entity { get; }
        
        /// <summary>
        /// Reached through the generic base only for AreaDamageBuff instances; an owner that is not
        /// an IAttackTarget takes nothing, and its count is left as it is.
        /// </summary>
        protected override void TheBuffUpdate(IBuffOwner buffOwner, AreaDamageBuff buff, uint ticks)
        {
            if (buff.AccumulatedCount == 0)
            {
                return;
            }
            
            var attackTarget = buffOwner as IAttackTarget;
            if (attackTarget == null)
            {
                return;
            }

            // 伤害值计算
            var damage = 0f;
            switch (buff.damageMode)
            {
                case PoisoningBuff.DamageModeType.Constant: // 固定伤害
                default:
                {
                    damage = buff.damage;
                    break;
                }
                // Percent mode scales with the owner's HP upper limit, e.g. a limit of 200 and
                // percent 0.05 give 10 per hit; an owner without ILife falls back to the flat
                // damage value.
                case PoisoningBuff.DamageModeType.Percent: // 百分比伤害
                {
                    if (!(buffOwner is ILife life))
                    {
                        damage = buff.damage;
                    }
                    else
                    {
                        damage = life.HpUpperLimit * buff.percent;
                    }

                    break;
                }
            }

            if (buffOwner is PlayerCharacter)
            {
                var damageTaken = DifficultyService.GetDamageTakenRate();
                damage *= damageTaken;
            }

            var attackDamage = new AttackDamage(this, attackTarget.Position, damage);
            attackDamage.SetAttackDamage(this, attackTarget.Position, damage, 0);
            attackDamage.SetSubInfo(
                AttackEffectType.Collision,
                attackTarget.Position, 
                Vector3.forward,
                attackTarget.Entity != null? attackTarget.Entity.transform : null
            );
            attackDamage.DamageSource = buff;
            
            // Each accumulated unit is a separate OnDamage call with the same damage object, so a
            // count of 3 makes three calls.
            for (int i = 0; i < buff.AccumulatedCount; i++)
            {
                attackTarget.OnDamage(attackDamage);
            }
            
            buff.ClearAccumulatedCount();
        }
    }
}

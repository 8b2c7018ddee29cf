/*
 * Applies accumulated poison damage to a PoisoningBuff's owner, with this handler recorded as the
 * attacker. For a player owner one hit's damage is picked as flat or HP-percent, scaled by the
 * difficulty damage-taken rate, shown in a fog-damage inform and recorded with PoisonFogService.
 * That hit is then applied once per accumulated unit and the count is cleared.
 */
using Cysharp.Threading.Tasks;
using Undying.Service;
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = nameof(Undying) + "/Character/Buff/Handler/" + nameof(PoisoningBuffHandler))]
    public class PoisoningBuffHandler : BuffHandlerBase<PoisoningBuff>, IAttacker
    {
        private bool anlingUnequiping;
        private bool codyUnequiping;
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
        protected override void TheBuffUpdate(IBuffOwner buffOwner, PoisoningBuff buff, uint ticks)
        {
            // With a zero count the update returns before any damage, inform or fog record.
            if (buff.AccumulatedCount == 0)
            {
                return;
            }
            
            CauseDamage(buffOwner, buff);
        }

        private async UniTask CodyUnEquipAsync()
        {
            codyUnequiping = true;
            await UniTask.Delay(5 * 1000);
            CharacterService.GetCody()?.UnEquip(EquipmentSlotType.Medicament);
            codyUnequiping = false;
        }
        
        private async UniTask AnlingUnEquipAsync()
        {
            anlingUnequiping = true;
            await UniTask.Delay(5 * 1000);
            CharacterService.GetAnling()?.UnEquip(EquipmentSlotType.Medicament);
            anlingUnequiping = false;
        }

        private void CauseDamage(IBuffOwner buffOwner, PoisoningBuff buff)
        {
            var attackTarget = buffOwner as IAttackTarget;
            if (attackTarget == null)
            {
                return;
            }

            // 伤害值计算
            var damage = 0f;
            // Only a PlayerCharacter owner gets damage computed; an NPCController or any other
            // IAttackTarget owner still receives the hits, carrying 0 damage.
            if (buffOwner is NPCController)
            {
                
            }
            else if (buffOwner is PlayerCharacter playerCharacter)
            {
                switch (buff.damageMode)
                {
                    case PoisoningBuff.DamageModeType.Constant: // 固定伤害
                    default:
                    {
                        damage = buff.damage;
                        break;
                    }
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
                
                // Difficulty scaling comes after the mode choice, e.g. flat 10 at a rate of 1.5
                // gives 15 per hit.
                var damageTaken = DifficultyService.GetDamageTakenRate();
                damage *= damageTaken;

                var memberType = playerCharacter.MemberType;
                var key = "UI/Inform/PoisonousFog_Deal_Dmg";
                // The inform shows the negated damage truncated to int, so 15.7 shows as -15, and
                // it reflects one hit, not the accumulated count.
                UIService.ShowInformCustom(
                    "PoisonousFog_Deal_Dmg",
                    string.Format(LanguageService.GetTranslation(key), 
                        LanguageService.GetTranslation(memberType.ToString()),
                        -(int) damage));

                // Recorded once per update at the single-hit value, whatever the accumulated
                // count.
                PoisonFogService.RecordMainCharacterFogDamage(damage);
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

            // The same damage object is applied AccumulatedCount times, then the count is cleared
            // so the next update does not repeat these hits.
            for (int i = 0; i < buff.AccumulatedCount; i++)
            {
                attackTarget.OnDamage(attackDamage);
            }
            
            buff.ClearAccumulatedCount();
        }
    }
}

/*
 * Heals a player character once per configured interval of accumulated ticks while the buff's
 * condition holds: always for the per-hour symptom buff, at home for RecoverHpInHomeBuff, and
 * above a thirst or hunger threshold for the two rate-based buffs. Ticks sum into the buff's
 * AccumulatedTime and reset to zero when the condition fails. Each full interval drained from that
 * sum shortens a positive remainTime, heals the member's character if present and not dying, and
 * shows an HP inform.
 */
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = nameof(Undying) + "/Character/Buff/Handler/" + nameof(RecoverHpBuffHandler))]
    public class RecoverHpBuffHandler : BuffHandlerBase
    {
        /// <summary>
        /// A zero or negative value turns the handler off, since BuffUpdate returns at once.
        /// </summary>
        [SerializeField] private int updateInterval = 60 * 60;
        [SerializeField] private FloatReference hpRecoverPerHourAtHome;
        [SerializeField] private FloatReference hpRecoverRatePerHourWhenNoThirst;
        [SerializeField] private FloatReference hpRecoverRatePerHourWhenSatiated;
        [SerializeField] private FloatReference hpRecoverThresholdWhenNoThirst;
        [SerializeField] private FloatReference hpRecoverThresholdWhenSatiated;

        public override void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase buff, uint ticks)
        {

            if (updateInterval <= 0)
            {
                return;
            }
            
            var playerCharacter = buffOwner as PlayerCharacter;
            if (playerCharacter == null)
            {
                return;
            }
            var memberType = playerCharacter.MemberType;

            var needHandle = false;
            var condition = false;
            float value = 0;
            float hpUpperLimit;
            // The HP upper limit is the y of the attribute range; other member types get 0, which
            // makes the rate-based heals 0.
            switch (memberType)
            {
                case MemberType.Anling:
                    hpUpperLimit = AnlingService.GetAttributeRange("Hp").y;
                    break;
                case MemberType.Cody:
                    hpUpperLimit = CodyService.GetAttributeRange("Hp").y;
                    break;
                default:
                    hpUpperLimit = 0;
                    break;
            }
            switch (buff)
            {
                // This case tests the id before the typed cases, and its amount comes from
                // AnlingService's symptom config whichever member owns the buff.
                case CharacterBuffBase b when b.GetBuffId() == "RecoverHpPerHourBuff":
                    needHandle = true;
                    condition = true;
                    value = AnlingService.GetSymptomConfigFloat(b.BuffSource, "每小时恢复生命值");
                    break;
                case RecoverHpInHomeBuff _:
                    needHandle = true;
                    condition = LevelService.CheckInHome();
                    value = hpRecoverPerHourAtHome.Value;
                    break;
                case RecoverHpWhenNoThirstBuff _:
                    needHandle = true;
                    condition = CheckNoThirst(memberType);
                    // Rate buffs heal a share of the upper limit, e.g. a limit of 100 and a rate
                    // of 0.05 restore 5 per interval.
                    value = hpUpperLimit * hpRecoverRatePerHourWhenNoThirst.Value;
                    break;
                case RecoverHpWhenSatiatedBuff _:
                    needHandle = true;
                    condition = CheckSatiated(memberType);
                    value = hpUpperLimit * hpRecoverRatePerHourWhenSatiated.Value;
                    break;
            }

            if (!needHandle)
            {
                return;
            }
            
            if (condition)
            {
                buff.AccumulatedTime += (int)ticks;
            }
            else
            {
                buff.AccumulatedTime = 0;
            }

            // Uses strictly greater, so a sum equal to the interval waits for more ticks; with an
            // interval of 3600, a sum of 7250 runs twice and leaves 50.
            while (buff.AccumulatedTime > updateInterval)
            {
                buff.AccumulatedTime -= updateInterval;
                // Only a positive remainTime counts down, clamped at 0; zero or negative values
                // are left unchanged.
                if (buff.remainTime > 0)
                {
                    if (buff.remainTime < updateInterval)
                    {
                        buff.remainTime = 0;
                    }
                    else
                    {
                        buff.remainTime -= updateInterval;
                    }
                }
                var p = CharacterService.GetByMemberType(memberType);
                // The attribute change reports the HP read before and after RecoverHp rather than
                // the requested amount.
                if (p != null && !p.IsDying)
                {
                    var curHp = p.Hp;
                    p.RecoverHp(value);
                    var newHp = p.Hp;
                    CharacterService.HandleAttributeChange(memberType, "Hp", curHp, newHp, AttributeChangeType.Recover);
                }

                // The inform is shown for each interval even when no living character was healed.
                var sourceSymptom = buff.BuffSource;
                var level = AnlingService.GetBuffSourceLevel(buff);
                AnlingService.ShowIncreaseHpInform(sourceSymptom, level, value);
            }
        }

        private bool CheckNoThirst(MemberType memberType)
        {
            return GetAttributeValue(memberType, "Thirsty") > hpRecoverThresholdWhenNoThirst.Value;
        }

        private bool CheckSatiated(MemberType memberType)
        {
            return GetAttributeValue(memberType, "Hunger") > hpRecoverThresholdWhenSatiated.Value;
        }

        private float GetAttributeValue(MemberType memberType, string attributeId)
        {
            if (memberType == MemberType.Anling)
            {
                return AnlingService.GetAttributeValue(attributeId);
            }
            else if (memberType == MemberType.Cody)
            {
                return CodyService.GetAttributeValue(attributeId);
            }

            return 0;
        }
    }
}

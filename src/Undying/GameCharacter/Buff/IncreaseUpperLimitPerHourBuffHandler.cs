/*
 * Raises a player's hunger or thirst upper limit once per game hour while the matching attribute
 * stays above a configured threshold. The buff's id picks the check, the buff's AccumulatedTime
 * holds a game-time stamp, and once an hour has passed since the stamp a rounded symptom config
 * value is added to the upper-limit buff that AnlingService returns for that id, or a new one is
 * added through AnlingService, before an inform is shown. Timing comes from TimeService, not from
 * ticks.
 */
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = nameof(Undying) + "/Character/Buff/Handler/" + nameof(IncreaseUpperLimitPerHourBuffHandler))]
    public class IncreaseUpperLimitPerHourBuffHandler : BuffHandlerBase
    {
        [SerializeField] private FloatConstant hungerThreshold;
        [SerializeField] private FloatConstant thirstyThreshold;
        /// <summary>
        /// One game hour in seconds, compared against differences of TimeService game seconds.
        /// </summary>
        private const int UpdateInterval = 60 * 60;

        public override void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase buff, uint ticks)
        {
            var playerCharacter = buffOwner as PlayerCharacter;
            if (playerCharacter == null)
            {
                return;
            }

            var memberType = playerCharacter.MemberType;

            var needHandle = false;
            var condition = false;
            // Only the two per-hour ids are handled; any other buff id returns early without
            // touching AccumulatedTime.
            switch (buff.GetBuffId())
            {
                case "IncreaseUpperLimitPermanentlyPerHourWhenSatiated":
                {
                    needHandle = true;
                    condition = CheckSatiated(memberType);
                    break;
                }

                case "IncreaseUpperLimitPermanentlyPerHourWhenNoThirst":
                {
                    needHandle = true;
                    condition = CheckNoThirst(memberType);
                    break;
                }
            }

            if (!needHandle)
            {
                return;
            }

            // AccumulatedTime holds an absolute timestamp here, not a running sum; when the
            // condition fails the stamp moves to now, so the hour restarts once the player
            // qualifies again.
            var currentTime = (int)TimeService.GetGameTotalSeconds();
            if (!condition)
            {
                buff.AccumulatedTime = currentTime;
                return;
            }

            // Zero is treated as not yet stamped, so the first qualifying update starts the hour.
            if (buff.AccumulatedTime == 0)
            {
                buff.AccumulatedTime = currentTime;
            }

            // At most one increase per update: from a stamp of 1000, now 4600 triggers and
            // restamps to 4600, and now 8000 would also add only once and restamp to 8000.
            if ((currentTime - buff.AccumulatedTime) < UpdateInterval)
            {
                return;
            }

            buff.AccumulatedTime = currentTime;

            var sourceSymptom = buff.BuffSource;
            var level = AnlingService.GetBuffSourceLevel(buff);

            switch (buff.GetBuffId())
            {
                case "IncreaseUpperLimitPermanentlyPerHourWhenSatiated":
                {
                    var configValue = AnlingService.GetSymptomConfigFloat(buff.BuffSource, "每小时增加饥饿上限");
                    // Looking up by the same id that IncreaseHungerUpperLimitBuff returns keeps
                    // one growing instance; RoundToInt rounds halves to the even integer, so 2.5
                    // adds 2, while the inform gets the unrounded value.
                    if (AnlingService.GetBuff("IncreaseHungerUpperLimit") is IncreaseHungerUpperLimitBuff b)
                    {
                        b.value += Mathf.RoundToInt(configValue);
                    }
                    else
                    {
                        AnlingService.AddBuff(new IncreaseHungerUpperLimitBuff()
                        {
                            remainTime = -1,
                            value = Mathf.RoundToInt(configValue)
                        });
                    }
                    AnlingService.ShowIncreaseHungerUpperLimitInform(sourceSymptom, level, configValue);
                    break;
                }

                case "IncreaseUpperLimitPermanentlyPerHourWhenNoThirst":
                {
                    var configValue = AnlingService.GetSymptomConfigFloat(buff.BuffSource, "每小时增加口渴上限");
                    if (AnlingService.GetBuff("IncreaseThirstyUpperLimit") is IncreaseThirstyUpperLimitBuff b)
                    {
                        b.value += Mathf.RoundToInt(configValue);
                    }
                    else
                    {
                        AnlingService.AddBuff(new IncreaseThirstyUpperLimitBuff()
                        {
                            remainTime = -1,
                            value = Mathf.RoundToInt(configValue)
                        });
                    }
                    AnlingService.ShowIncreaseThirstyUpperLimitInform(sourceSymptom, level, configValue);
                    break;
                }
            }
        }

        private bool CheckNoThirst(MemberType memberType)
        {
            return GetAttributeValue(memberType, "Thirsty") > thirstyThreshold.Value;
        }

        private bool CheckSatiated(MemberType memberType)
        {
            return GetAttributeValue(memberType, "Hunger") > hungerThreshold.Value;
        }

        /// <summary>
        /// Member types other than Anling and Cody read as 0, so their checks pass only with a
        /// negative threshold.
        /// </summary>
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

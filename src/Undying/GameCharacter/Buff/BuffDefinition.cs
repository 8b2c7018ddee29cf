/*
 * Declares the serializable data classes for character buffs, each deriving from CharacterBuffBase
 * and returning a string id that handlers and service lookups match on, plus a ScriptableObject
 * define that builds fresh sneaking-damage buffs. Most classes only carry tuning fields such as a
 * value, percent or rate; PoisoningBuff also carries its damage mode, update interval and an
 * accumulated hit count that the poison and area-damage handlers consume and clear. Several ids
 * drop the class name's Buff suffix, so lookups must use the id string, not the type name.
 */
namespace Undying.GameCharacter.Buff
{
    using Cysharp.Threading.Tasks;
    using Undying;
    using System;
    using UnityAtoms.BaseAtoms;
    using UnityEngine;
    using UnityEngine.Serialization;

    #region 增加负重

    /// <summary>
    /// 增加负重
    /// </summary>
    [Serializable]
    public class IncreaseBagCapacityBuff : CharacterBuffBase
    {
        /// <summary>
        /// Holds no data of its own; adding or removing it makes BagCapacityBuffHandler refresh the
        /// inventory slot count.
        /// </summary>
        public override string GetBuffId() => "IncreaseBagCapacityBuff";
    }

    #endregion

    #region 增加伤害

    /// <summary>
    /// 增加伤害
    /// </summary>
    [Serializable]
    public class IncreaseDamageBuff : CharacterBuffBase
    {
        public float percent;

        public override string GetBuffId() => "IncreaseDamageBuff";
    }

    #endregion

    #region 增加防御

    /// <summary>
    /// 增加每天伤害防御
    /// </summary>
    [Serializable]
    public class IncreaseDamageDefensePerDay : CharacterBuffBase
    {
        public int passedDay;

        public override string GetBuffId() => "IncreaseDamageDefensePerDay";
    }

    #endregion

    #region 增加承受伤害

    /// <summary>
    /// 增加承受的伤害
    /// </summary>
    [Serializable]
    public class IncreaseDamageReceivedBuff : CharacterBuffBase
    {
        /// <summary>
        /// Defaults to 0.15 when the buff is created with new and the field is not set otherwise.
        /// </summary>
        public float rate = 0.15f;

        public override string GetBuffId() => "IncreaseDamageReceived";
    }
    #endregion

    #region 提高生命值上限

    /// <summary>
    /// 提高生命值上限
    /// </summary>
    [Serializable]
    public class IncreaseHpUpperLimitBuff : CharacterBuffBase
    {
        public int value;

        public override string GetBuffId() => "IncreaseHpUpperLimitBuff";
    }
    #endregion

    #region 提高饥饿上限

    /// <summary>
    /// 提高饥饿上限
    /// </summary>
    [Serializable]
    public class IncreaseHungerUpperLimitBuff : CharacterBuffBase
    {
        public int value;

        /// <summary>
        /// IncreaseUpperLimitPerHourBuffHandler finds this buff by exactly this id and grows its
        /// value; with a different id it would add a new buff each hour instead of growing one.
        /// </summary>
        public override string GetBuffId() => "IncreaseHungerUpperLimit";
    }

    #endregion

    #region 提高口渴上限

    /// <summary>
    /// 提高口渴上限
    /// </summary>
    [Serializable]
    public class IncreaseThirstyUpperLimitBuff : CharacterBuffBase
    {
        public int value;

        /// <summary>
        /// Matched by the same handler for the thirst limit, under the same rule as the hunger id.
        /// </summary>
        public override string GetBuffId() => "IncreaseThirstyUpperLimit";
    }
    #endregion

    #region 狂躁

    /// <summary>
    /// 狂躁Buff
    /// </summary>
    [Serializable]
    public class MadBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public override string GetBuffId() => "MadBuff";
    }

    #endregion

    #region 疯狂药水
    /// <summary>
    /// 狂躁Buff
    /// </summary>
    [Serializable]
    public class MadnessPotionBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public bool interrupted;

        public override string GetBuffId() => "MadnessPotionBuff";
    }

    #endregion

    #region 中毒

    [Serializable]
    public class PoisoningBuff : CharacterBuffBase, IIntervalBuff, IAutoRemoveBuff, IDamageSource
    {
        /// <summary>
        /// Constant is 0, so a buff created without a mode set deals flat damage, and the handlers'
        /// default branch treats any unlisted value like Constant.
        /// </summary>
        public enum DamageModeType
        {
            Constant = 0, // 固定伤害
            Percent = 1, // 百分比伤害
        }

        public string configId;

        public string buffId;

        /// <summary>
        /// Assets serialized with a field named Damage still load into this field; it is the flat
        /// per-hit amount and also the fallback for percent mode when the owner lacks ILife.
        /// </summary>
        [FormerlySerializedAs("Damage")]
        public float damage;

        /// <summary>
        /// Fraction of the owner's HP upper limit dealt per hit in percent mode, e.g. 0.05 of 200
        /// is 10.
        /// </summary>
        public float percent; // 百分比伤害

        public DamageModeType damageMode; // 伤害模式

        /// <summary>
        /// Returns the serialized field, so each configured poison instance supplies its own id
        /// rather than a fixed one.
        /// </summary>
        public override string GetBuffId()
        {
            return this.buffId;
        }

        public TimeUpdateModeType TimeUpdateMode => TimeUpdateModeType.UnscaleGameTime;

        public int updateInterval = 3600; // 游戏内一小时

        public int UpdateInterval => this.updateInterval;

        /// <summary>
        /// Changed only through the three methods below; the poison and area-damage handlers turn
        /// each unit into one hit and then reset it to zero.
        /// </summary>
        public int AccumulatedCount { get; private set; }

        public void AddOneAccumulatedCount()
        {
            this.AccumulatedCount += 1;
        }

        public void ClearAccumulatedCount()
        {
            this.AccumulatedCount = 0;
        }

        public void ReduceOneAccumulatedCount()
        {
            // Guards against going below zero, so extra calls on an empty count do nothing.
            if (this.AccumulatedCount > 0)
            {
                this.AccumulatedCount -= 1;
            }
        }
    }
    #endregion

    #region SafeHouseBuff

    /// <summary>
    /// 在家恢复生命
    /// </summary>
    [Serializable]
    public class RecoverHpInHomeBuff : CharacterBuffBase
    {
        /// <summary>
        /// RecoverHpBuffHandler matches this buff by type and heals only while LevelService reports
        /// the character at home.
        /// </summary>
        public override string GetBuffId() => "RecoverHpInHomeBuff";
    }
    #endregion

    #region 非口渴状态恢复生命

    /// <summary>
    /// 非口渴状态恢复生命
    /// </summary>
    [Serializable]
    public class RecoverHpWhenNoThirstBuff : CharacterBuffBase
    {
        /// <summary>
        /// Has its own id, distinct from RecoverHpWhenSatiatedBuff, so a lookup by id can tell the
        /// two apart.
        /// </summary>
        public override string GetBuffId() => "RecoverHpWhenNoThirstBuff";
    }
    #endregion

    #region 满足状态下恢复生命
    /// <summary>
    /// 满足状态下恢复生命
    /// </summary>
    [Serializable]
    public class RecoverHpWhenSatiatedBuff : CharacterBuffBase
    {
        /// <summary>
        /// Matched by type in RecoverHpBuffHandler, which heals a share of the HP upper limit while
        /// hunger stays above a threshold.
        /// </summary>
        public override string GetBuffId() => "RecoverHpWhenSatiatedBuff";
    }
    #endregion

    #region 减少好感事件选项

    /// <summary>
    /// 减少好感事件选项
    /// </summary>
    [Serializable]
    public class ReduceAffectionEventOptionBuff : CharacterBuffBase
    {
        public int value;

        public override string GetBuffId() => "ReduceAffectionEventOption";
    }

    #endregion

    #region Inventory

    #region 减少背包容量

    /// <summary>
    /// 减少负重
    /// </summary>
    [Serializable]
    public class ReduceBagCapacityBuff : CharacterBuffBase
    {
        /// <summary>
        /// BagCapacityBuffHandler refreshes the slot count when this buff is added or removed.
        /// </summary>
        public int reducedSlotCount;

        public override string GetBuffId() => "ReduceBagCapacityBuff";
    }
    #endregion

    #endregion

    #region 减少伤害

    /// <summary>
    /// 减少伤害
    /// </summary>
    [Serializable]
    public class ReduceDamageBuff : CharacterBuffBase
    {
        /// <summary>
        /// Defaults to 0.3 when constructed with new; ReduceDamageBuffHandler adds no update logic
        /// for it.
        /// </summary>
        public float percent = 0.3f;

        public override string GetBuffId() => "ReduceDamageBuff";
    }
    #endregion

    #region  潜行承受伤害减少

    [Serializable]
    public class ReduceDamageReceivedWhenSneakingBuff : CharacterBuffBase
    {
        /// <summary>
        /// 当前潜行伤害消减比例
        /// </summary>
        public float damageReduceRate = 0.13f;

        /// <summary>
        /// The define below returns the same id string, keeping the define and the buff it builds
        /// matched.
        /// </summary>
        public override string GetBuffId() => "ReduceDamageReceivedWhenSneaking";
    }

    /// <summary>
    /// ReduceDamageReceivedWhenSneaking的Define,便于实现累计计时
    /// </summary>
    [CreateAssetMenu(menuName = ("Undying/Character/Buff/" + ("ReduceDamageReceivedWhenSneakingBuffDefine")))]
    public class ReduceDamageReceivedWhenSneakingBuffDefine : CharacterBuffDefine<ReduceDamageReceivedWhenSneakingBuff>
    {
        /// <summary>
        /// Builds a new buff on each call, starting AccumulatedTime at 0 and remainTime at the
        /// define's duration; damageReduceRate keeps its 0.13 default.
        /// </summary>
        public override CharacterBuffBase GetBuff()
        {
            return new ReduceDamageReceivedWhenSneakingBuff
            {
                AccumulatedTime = 0,
                remainTime = this.duration
            };
        }

        public override string GetBuffId()
        {
            return "ReduceDamageReceivedWhenSneaking";
        }
    }

    #endregion

    #region 减少百分比伤害

    [Serializable]
    public class ReduceDamageTakenPercentBuff : CharacterBuffBase
    {
        public float value;

        /// <summary>
        /// The parameterless constructor lets serialization and object initializers create the
        /// buff; the other one sets value directly.
        /// </summary>
        public ReduceDamageTakenPercentBuff()
        {
        }

        public ReduceDamageTakenPercentBuff(float v)
        {
            value = v;
        }

        public override string GetBuffId() => "ReduceDamageTakenPercent";
    }
    #endregion

    #region 减少数值伤害
    /// <summary>
    /// 减少数值伤害Buff
    /// </summary>
    [Serializable]
    public class ReduceDamageTakenValueBuff : CharacterBuffBase
    {
        public int value;

        public ReduceDamageTakenValueBuff()
        {

        }

        public ReduceDamageTakenValueBuff(int v)
        {
            this.value = v;
        }

        public override string GetBuffId() => "ReduceDamageTakenValue";
    }
    #endregion

    #region 移除症状减少伤害

    [Serializable]
    public class ReduceDamageTakenWhenRemoveSymptomBuff : CharacterBuffBase
    {
        public int removeCount;

        public override string GetBuffId() => "ReduceDamageTakenWhenRemoveSymptom";
    }
    #endregion

    #region 降低生命值上限
    /// <summary>
    /// 降低生命值上限
    /// </summary>
    [Serializable]
    public class ReduceHpUpperLimitBuff : CharacterBuffBase
    {
        public int value;

        public ReduceHpUpperLimitBuff()
        {

        }

        public ReduceHpUpperLimitBuff(int v)
        {
            value = v;

        }

        public override string GetBuffId() => "ReduceHpUpperLimit";
    }

    #endregion

    #region 降低饥饿上限

    /// <summary>
    /// 降低饥饿上限
    /// </summary>
    public class ReduceHungerUpperLimitBuff : CharacterBuffBase
    {
        public int value;

        public override string GetBuffId() => "ReduceHungerUpperLimit";
    }

    #endregion

    #region 减少药效

    /// <summary>
    /// 减少药效
    /// </summary>
    [Serializable]
    public class ReduceMedicineEffectBuff : CharacterBuffBase
    {
        public int value;

        public override string GetBuffId() => "ReduceMedicineEffect";
    }

    #endregion

    #region 降低移动速度

    /// <summary>
    /// 降低移动速度
    /// </summary>
    [Serializable]
    public class ReduceMovementSpeedBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        /// <summary>
        /// The movement-speed recovery inform in ReduceMovementSpeedBuffHandler is keyed on this
        /// exact id.
        /// </summary>
        public override string GetBuffId() => "ReduceMovementSpeed";
        public int accumulateCount = 1;
    }

    #endregion

    #region 降低口渴上限

    /// <summary>
    /// 降低口渴上限
    /// </summary>
    [Serializable]
    public class ReduceThirstyUpperLimitBuff : CharacterBuffBase
    {
        public int value;

        public override string GetBuffId() => "ReduceThirstyUpperLimit";
    }
    #endregion

    #region 饥饿值归零 上限永久减少

    /// <summary>
    /// 饥饿值归零 上限永久减少
    /// </summary>
    [Serializable]
    public class ReduceUpperLimitPermanentlyWhenHungerReachZeroBuff : CharacterBuffBase
    {
        public int value;

        public override string GetBuffId() => "ReduceUpperLimitPermanentlyWhenHungerReachZero";
    }
    #endregion

    #region 口渴值归零 上限永久减少

    /// <summary>
    /// 口渴值归零 上限永久减少
    /// </summary>
    [Serializable]
    public class ReduceUpperLimitPermanentlyWhenThirstyReachZeroBuff : CharacterBuffBase
    {
        public int value;

        public override string GetBuffId() => "ReduceUpperLimitPermanentlyWhenThirstyReachZero";
    }
    #endregion

    #region 设定狂躁时间

    [Serializable]
    public class SetMadTimeBuff : CharacterBuffBase
    {
        public int hour;

        public override string GetBuffId() => "SetMadTime";
    }
    #endregion
}

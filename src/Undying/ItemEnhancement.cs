/*
 * Defines weapon enhancement options, each concrete class being one enhancement type. Its runtime
 * class name is its Key, which is used both to find the option in ItemUpgradeDatabase and to build
 * the translation key "Disassemble/Enhanced/" + Key. Most options derive from the generic base,
 * which holds an array of levels; each level pairs a typed value with the materials it requires.
 * The float and int bases turn a level's value into localized description text. ExplodeCutBody
 * derives directly from the non-generic base and has a single level. The classes are marked
 * Serializable, which lets the [SerializeReference] option arrays in ItemUpgradeDatabase store
 * them by reference.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace Undying
{
    /// <summary>
    /// 强化选项基类
    /// </summary>
    [System.Serializable]
    public abstract class ItemEnhanceOption<T> : ItemEnhanceOption
    {
        /// <summary>
        /// Zero-based: levels[0] is the first level.
        /// </summary>
        public ItemEnhanceOptionLevel<T>[] levels;
        /// <summary>
        /// Index of the last level, so three levels give 2 and an empty array gives -1.
        /// </summary>
        public override int MaxLevel => levels.Length-1;
        /// <summary>
        /// The concrete subclass name, such as "AntiSlip". Renaming a class changes its key, and
        /// with it both the database lookup key and the translation key.
        /// </summary>
        public override string Key => GetType().Name;

        public override ItemMaterial[] GetEnhanceMaterialsRequired(int levelIndex)
        {
            // The valid range is 0 to MaxLevel inclusive; anything outside it throws before the
            // array is indexed.
            if (levelIndex < 0 || levelIndex >= levels.Length)
            {
                throw new System.ArgumentOutOfRangeException("levelIndex",$"levelIndex :{levelIndex}超出了范围 {0} ~ {levels.Length-1}");
            }
            return levels[levelIndex].materialsRequired;
        }
        
        [System.Serializable]
        public class ItemEnhanceOptionLevel<TU>
        {
            /// <summary>
            /// The level's effect amount, which the description formatting below reads.
            /// </summary>
            public TU value;
            /// <summary>
            /// The materials listed as required for this level.
            /// </summary>
            public ItemMaterial[] materialsRequired;
        }

    }
    
    public abstract class ItemEnhanceOptionFloat : ItemEnhanceOption<float>
    {
        public override string GetDescription(int level)
        {
            // The value is multiplied by 100 before formatting, so a stored 0.15 prints as 15. The
            // level is not range-checked here, so a bad index throws IndexOutOfRangeException.
            return string.Format(Language.GetTheTranslation("Disassemble/Enhanced/" + Key), levels[level].value * 100);
        }
    }
    
    public abstract class ItemEnhanceOptionInt : ItemEnhanceOption<int>
    {
        public override string GetDescription(int level)
        {
            // Formats the integer value without scaling, so a stored 3 prints as 3.
            return string.Format(Language.GetTheTranslation("Disassemble/Enhanced/" + Key), levels[level].value);
        }
    }

    /// <summary>
    /// 配重(精锐精准攻击)
    /// </summary>
    [System.Serializable]
    public class PreciseAttackPushForceToZombie : ItemEnhanceOptionFloat
    {
        /// <summary>
        /// Label is a plain property, not an override, so it can't be reached through the base
        /// type. Descriptions shown through the base come from the translation key instead.
        /// </summary>
        public string Label => "配重(对僵尸精准攻击推力加大)";
    }
    /// <summary>
    /// 配重(连招最后一击)
    /// </summary>
    [System.Serializable]
    public class FinalComboAttackPushForce : ItemEnhanceOptionFloat
    {
        public string Label => "配重(连招最后一击推力加大)";
    }

    /// <summary>
    /// 配重(攻击推力加大)
    /// </summary>
    [System.Serializable]
    public class IncreasePushForce : ItemEnhanceOptionFloat
    {
        public string Label => "配重(攻击推力加大)";
    }
    
    /// <summary>
    /// 配重(对人类)
    /// </summary>
    [System.Serializable]
    public class IncreasePushForceToHuman : ItemEnhanceOptionFloat
    {
        public string Label => "配重(对人类攻击推力加大)";
    }

    /// <summary>
    /// 利器(连招最后一击)
    /// </summary>
    [System.Serializable]
    public class FinalComboAttackDamage : ItemEnhanceOptionFloat
    {
        public string Label => "利器(连招最后一击伤害加大)";
    }
    
    /// <summary>
    /// 利器(新增直接提升攻击伤害)
    /// </summary>
    [System.Serializable]
    public class IncreaseAllDamage: ItemEnhanceOptionFloat
    {
        public string Label => "利器(攻击伤害加大)";
    }

    /// <summary>
    /// 利器(加强潜行突刺)
    /// </summary>
    [System.Serializable]
    public class IncreaseAssaultDamage : ItemEnhanceOptionFloat
    {
        public string Label => "利器(潜行突刺伤害加大)";
    }

    /// <summary>
    /// 利器(加强钢弹)
    /// </summary>
    [System.Serializable]
    public class IncreaseIronAmmoDamage : ItemEnhanceOptionFloat
    {
        public string Label => "利器(钢弹伤害加大)";
    }
    
    /// <summary>
    /// 防滑
    /// </summary>
    [System.Serializable]
    public class AntiSlip : ItemEnhanceOptionFloat
    {
        public string Label => "防滑";
    }

    /// <summary>
    /// 轻盈
    /// </summary>
    [System.Serializable]
    public class Lightweight: ItemEnhanceOptionFloat
    {
        public string Label => "轻盈";
    }
    
    [System.Serializable]
    public class IncreasePreciseAttackDamage: ItemEnhanceOptionFloat
    {
        public string Label => "精准";
    }

    /// <summary>
    /// 增伤(精锐精准攻击)
    /// </summary>
    [System.Serializable]
    public class IncreasePreciseAttackDamageToZombie : ItemEnhanceOptionFloat
    {
        public string Label => "精准(对僵尸精准攻击伤害加大)";
    }

    [System.Serializable]
    public class Logging : ItemEnhanceOptionInt
    {
        public string Label => "伐木";
    }

    [System.Serializable]
    public class Execution : ItemEnhanceOptionFloat
    {
        public string Label => "终结";
    }

    [System.Serializable]
    public class Mining: ItemEnhanceOptionInt
    {
        public string Label => "挖矿";
    }
    
    [System.Serializable]
    public class Oscillation : ItemEnhanceOptionFloat
    {
        public string Label => "震荡";
    }

    /// <summary>
    /// 腐蝇药效延长
    /// </summary>
    [System.Serializable]
    public class DecelerationDuration : ItemEnhanceOptionFloat
    {
        public string Label => "长效";
    }

    /// <summary>
    /// 闪刃药效延长
    /// </summary>
    [System.Serializable]
    public class BlindingDuration : ItemEnhanceOptionFloat
    {
        public string Label => "持久";
    }

    /// <summary>
    /// 断肢
    /// </summary>
    [System.Serializable]
    public class CutBody : ItemEnhanceOptionFloat
    {
        public string Label => "断肢";
    }

    /// <summary>
    /// 爆炸断肢
    /// </summary>
    [System.Serializable]
    public class ExplodeCutBody : ItemEnhanceOption
    {
        public string Label => "断肢(爆炸)";
        public override string Key => GetType().Name;

        /// <summary>
        /// Single level: MaxLevel is 0 and the level arguments below are ignored, so every index
        /// returns the same materials.
        /// </summary>
        public override int MaxLevel => 0;
        public ItemMaterial[] materialsRequired;
        public override ItemMaterial[] GetEnhanceMaterialsRequired(int level)
        {
            return materialsRequired;
        }
        public override string GetDescription(int level)
        {
            // Uses LanguageService instead of Language and passes no format arguments, since there
            // is no per-level value to insert.
            return LanguageService.GetTranslation("Disassemble/Enhanced/" + Key);
        }
    }
    
    /// <summary>
    /// 耐久提升
    /// </summary>
    [System.Serializable]
    public class IncreaseDurability : ItemEnhanceOptionInt
    {
        public string Label => "耐久升级";
    }
}

/*
 * Defines where a world's settings come from, which endless-mode options exist, how the difficulty
 * page lists them, and the WorldSetting struct that stores each option as an int level.
 * GetSettingValue and SetSettingValue map a SettingType to its field, so callers can loop over
 * options by type instead of naming fields. Because WorldSetting is a value type, SetSettingValue
 * changes only the variable it is called on, while SetCodySkills returns a changed copy and leaves
 * the original alone.
 */
using System;

namespace Undying.World
{
    /// <summary>
    /// Where a world's settings come from: one of the difficulty presets, or the player's own.
    /// </summary>
    public enum WorldSettingSourceType
    {
        Preset,
        Custom,
        // The save list names custom settings, loaded from the player's choice, Loader.
        Loader = Custom,
        custom = Custom,
        Local = Custom
    }

    /// <summary>
    /// The endless-mode options a world is played with.
    /// </summary>
    public enum SettingType
    {
        DayTime,
        ResourceRegrowthSpeed,
        FoodDropSpeed,
        WaterDropSpeed,
        SymptomsDuration,
        StackCount,
        Endurance,
        FoodCorruptionSpeed,
        DamageTakenPercent,
        EnemyUpgradeSpeed,
        EnemyRespawnSpeed,
        EnemyToughness,
        CodyStartSkillCount,
        /// <summary>
        /// This alias holds CodyStartSkillCount's value, so Get and SetSettingValue send it to
        /// codyStartSkillCount through that case.
        /// </summary>
        RandomCodySKillStartOnNewGame = CodyStartSkillCount,
        Information
    }

    /// <summary>
    /// One selectable level of a setting: its term and its index.
    /// </summary>
    [Serializable]
    public struct SettingLevel
    {
        public string term;
        public int level;
    }

    /// <summary>
    /// A setting as the difficulty page shows it: its name, description and levels.
    /// </summary>
    public class SettingItem
    {
        public string term;
        public string descriptionTerm;
        public SettingLevel[] levels;
    }

    /// <summary>
    /// A world's settings: each is a level, an index into the difficulty system's values. A struct,
    /// so a change is made on a copy that must be stored back.
    /// </summary>
    [Serializable]
    public struct WorldSetting
    {
        public WorldSettingSourceType settingType;
        public int presetIndex;
        public int dayTimeLevel;
        public int resourceRegrowthSpeedLevel;
        public int foodDropSpeedLevel;
        public int waterDropSpeedLevel;
        public int symptomDurationLevel;
        public int stackCountLevel;
        public int enduranceLevel;
        public int foodCorruptionSpeedLevel;
        public int damageTakenLevel;
        public int enemyUpgradeSpeedLevel;
        public int enemyRespawnSpeedLevel;
        public int enemyToughnessLevel;
        public int codyStartSkillCount;
        public int informationLevel;
        /// <summary>
        /// Null by default, Default included, and nothing here keeps codyStartSkillCount in step
        /// with this array's length.
        /// </summary>
        public string[] codyStartSkills;

        /// <summary>
        /// Only settingType is set, and Preset is the enum's first member, so this equals
        /// default(WorldSetting): presetIndex 0, every level 0 and codyStartSkills null.
        /// </summary>
        public static WorldSetting Default => new WorldSetting { settingType = WorldSettingSourceType.Preset };

        /// <summary>
        /// Each enum value maps to exactly one field; for example SettingType.Endurance returns
        /// enduranceLevel. A cast int that names no member, such as (SettingType)99, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int GetSettingValue(SettingType type)
        {
            switch (type)
            {
                case SettingType.DayTime: return dayTimeLevel;
                case SettingType.ResourceRegrowthSpeed: return resourceRegrowthSpeedLevel;
                case SettingType.FoodDropSpeed: return foodDropSpeedLevel;
                case SettingType.WaterDropSpeed: return waterDropSpeedLevel;
                case SettingType.SymptomsDuration: return symptomDurationLevel;
                case SettingType.StackCount: return stackCountLevel;
                case SettingType.Endurance: return enduranceLevel;
                case SettingType.FoodCorruptionSpeed: return foodCorruptionSpeedLevel;
                case SettingType.DamageTakenPercent: return damageTakenLevel;
                case SettingType.EnemyUpgradeSpeed: return enemyUpgradeSpeedLevel;
                case SettingType.EnemyRespawnSpeed: return enemyRespawnSpeedLevel;
                case SettingType.EnemyToughness: return enemyToughnessLevel;
                case SettingType.CodyStartSkillCount: return codyStartSkillCount;
                case SettingType.Information: return informationLevel;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// This mutates the struct in place, so call it on the stored field or variable itself;
        /// called on a property's result or a readonly field, it changes a temporary copy and the
        /// change is lost. An unnamed SettingType throws, as in GetSettingValue.
        /// </summary>
        public void SetSettingValue(SettingType type, int value)
        {
            switch (type)
            {
                case SettingType.DayTime: dayTimeLevel = value; break;
                case SettingType.ResourceRegrowthSpeed: resourceRegrowthSpeedLevel = value; break;
                case SettingType.FoodDropSpeed: foodDropSpeedLevel = value; break;
                case SettingType.WaterDropSpeed: waterDropSpeedLevel = value; break;
                case SettingType.SymptomsDuration: symptomDurationLevel = value; break;
                case SettingType.StackCount: stackCountLevel = value; break;
                case SettingType.Endurance: enduranceLevel = value; break;
                case SettingType.FoodCorruptionSpeed: foodCorruptionSpeedLevel = value; break;
                case SettingType.DamageTakenPercent: damageTakenLevel = value; break;
                case SettingType.EnemyUpgradeSpeed: enemyUpgradeSpeedLevel = value; break;
                case SettingType.EnemyRespawnSpeed: enemyRespawnSpeedLevel = value; break;
                case SettingType.EnemyToughness: enemyToughnessLevel = value; break;
                case SettingType.CodyStartSkillCount: codyStartSkillCount = value; break;
                case SettingType.Information: informationLevel = value; break;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// A copy of these settings with Cody's start skills set.
        /// </summary>
        public WorldSetting SetCodySkills(string[] skills)
        {
            // The copy takes every field by value, but the array is stored by reference, so later
            // edits to the caller's skills array show up in the returned settings.
            var copy = this;
            copy.codyStartSkills = skills;
            return copy;
        }

        public override string ToString()
        {
            // codyStartSkills is left out; for Default this prints "Preset preset:0 dayTime:0
            // regrowth:0" and so on, with zero for every remaining level.
            return $"{settingType} preset:{presetIndex} dayTime:{dayTimeLevel} regrowth:{resourceRegrowthSpeedLevel} " +
                   $"foodDrop:{foodDropSpeedLevel} waterDrop:{waterDropSpeedLevel} symptom:{symptomDurationLevel} " +
                   $"stack:{stackCountLevel} endurance:{enduranceLevel} corruption:{foodCorruptionSpeedLevel} " +
                   $"damage:{damageTakenLevel} enemyUpgrade:{enemyUpgradeSpeedLevel} respawn:{enemyRespawnSpeedLevel} " +
                   $"toughness:{enemyToughnessLevel} codySkills:{codyStartSkillCount} information:{informationLevel}";
        }
    }
}

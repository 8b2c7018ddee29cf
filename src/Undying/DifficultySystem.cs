/*
 * Turns the chosen difficulty and the per-world setting levels into numeric scales for the rest of
 * the game. Each FloatValueConfigCollection is an array in which the index is a level, and a
 * WorldSetting stores one level index per setting, so most getters just index a collection with
 * the current world's level. OnLoad installs the getters as delegates on DifficultyService, which
 * is how other systems reach them. Five DifficultyConfig presets supply a starting WorldSetting
 * and a craft time scale for each DifficultyType. GetCurrentDifficulty maps the world's
 * presetIndex back to a DifficultyType, falling back to Normal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SF;
using Undying.GameSystem;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    /// <summary>
    /// One difficulty preset: the WorldSetting a new world starts from and the multiplier read by
    /// GetCraftTimeScale.
    /// </summary>
    [Serializable]
    public class DifficultyConfig
    {
        public WorldSetting worldSetting = WorldSetting.Default;
        public float craftTimeScale = 1f;
    }

    [Serializable]
    public class ValueConfig<T>
    {
        /// <summary>
        /// Text key for the option; GetSettingItem copies it into each SettingLevel.
        /// </summary>
        public string term;
    }

    /// <summary>
    /// One selectable level of a setting: its display term and the number returned for that level.
    /// </summary>
    [Serializable]
    public class FloatValueConfig : ValueConfig<string>
    {
        public float value = 1f;
    }

    [Serializable]
    public class FloatValueConfigCollection
    {
        /// <summary>
        /// Position in this array is the level number stored in a WorldSetting.
        /// </summary>
        public FloatValueConfig[] array;
        /// <summary>
        /// Returns the value for a level; a level outside the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float this[int index] => array[index].value;

        /// <summary>
        /// Highest valid level; -1 when the array is empty.
        /// </summary>
        public int Max => array.Length - 1;

        /// <summary>
        /// Yields lazily, one SettingLevel per entry, with level equal to the array index; e.g.
        /// three entries give levels 0, 1 and 2.
        /// </summary>
        public IEnumerable<SettingLevel> ToOptions()
        {
            for (int i = 0; i < array.Length; i++)
            {
                yield return new SettingLevel
                {
                    term = array[i].term,
                    level = i
                };
            }
        }
    }

    [CreateAssetMenu(menuName = "Undying/Systems/DifficultySystem")]
    public class DifficultySystem : GameSystemBase
    {
        [SerializeField]
        DifficultyConfig easy;
        [SerializeField]
        DifficultyConfig normal;
        [SerializeField]
        DifficultyConfig hard;
        [SerializeField]
        DifficultyConfig extremelyDifficult;
        [SerializeField]
        DifficultyConfig custom;

        [SerializeField]
        FloatValueConfigCollection dayTimeScale;
        [SerializeField]
        FloatValueConfigCollection resourceRegrowthSpeedScale;
        [SerializeField]
        FloatValueConfigCollection foodDropSpeedScale;
        [SerializeField]
        FloatValueConfigCollection waterDropSpeedScale;
        [SerializeField]
        FloatValueConfigCollection symptomDurationScale;
        [SerializeField]
        FloatValueConfigCollection stackCountScale;
        [SerializeField]
        FloatValueConfigCollection enduranceScale;
        [SerializeField]
        FloatValueConfigCollection foodCorruptionSpeedScale;
        [SerializeField]
        FloatValueConfigCollection damageTakenPercentScale;
        [SerializeField]
        FloatValueConfigCollection enemyUpgradeInterval;
        [SerializeField]
        FloatValueConfigCollection enemyRespawnSpeedScale;
        [SerializeField]
        FloatValueConfigCollection enemyToughnessScale;
        [SerializeField]
        FloatValueConfigCollection codySkillAmount;

        /// <summary>
        /// Binds this object's getters to the service's delegates. The public food, water,
        /// endurance, corruption and upgrade-interval getters are not bound here and are called on
        /// this object directly.
        /// </summary>
        protected override void OnLoad()
        {
            DifficultyService.GetCurrentDifficultyImpl = GetCurrentDifficulty;
            DifficultyService.GetDamageTakenRateImpl = GetDamageTakenRate;
            DifficultyService.GetGameDayRealTimeScaleImpl = GetGameTimeScale;
            DifficultyService.GetCraftTimeScaleImpl = GetCraftTimeScale;
            DifficultyService.GetSymptomDurationScaleImpl = GetSymptomDurationScale;
            DifficultyService.GetSymptomLevelRangeImpl = GetSymptomLevelRange;
            DifficultyService.GetToughValueScaleImpl = GetToughValueScale;
            DifficultyService.GetZombieGenerateSpeedScaleImpl = GetZombieGenerateSpeedScale;
            DifficultyService.GetResourceRegrowthSpeedScaleImpl = GetResourceRegrowthSpeedScale;
            DifficultyService.GetStackCountScaleImpl = GetStackCountScale;
            DifficultyService.GetStackCountScaleByDifficultyTypeImpl = GetStackCountScaleByDifficultyType;
            DifficultyService.GetSettingItemImpl = GetSettingItem;
            DifficultyService.GetSettingOfCurrentWorldImpl = GetSettingOfCurrentWorld;
            DifficultyService.GetPresetWorldSettingImpl = GetWorldSetting;
            DifficultyService.GetCodyStartSkillCountImpl = GetCodyStartSkillCount;
        }

        /// <summary>
        /// Uses the preset of GetCurrentDifficulty, so a world whose presetIndex is out of range
        /// reads Normal's craftTimeScale.
        /// </summary>
        private float GetCraftTimeScale()
        {
            return GetDifficultyConfig(GetCurrentDifficulty()).craftTimeScale;
        }

        /// <summary>
        /// Returns the preset's setting, tagged with where it came from. Custom is marked Local,
        /// and every other type is marked Preset with presetIndex set to the enum's integer value.
        /// When no config matches, an error is logged and WorldSetting.Default is returned.
        /// </summary>
        public WorldSetting GetWorldSetting(DifficultyType difficultyType)
        {
            DifficultyConfig config = GetDifficultyConfig(difficultyType);
            if(config == null)
            {
                Debug.LogError($"无法获取difficultyType为{difficultyType}的WorldSetting");
                return WorldSetting.Default;
            }

            WorldSetting worldSetting = config.worldSetting;
            //如果是自定义难度就从本地读取 不然就是预设难度
            worldSetting.settingType = difficultyType == DifficultyType.Custom ? WorldSettingSourceType.Local : WorldSettingSourceType.Preset;
            if(worldSetting.settingType == WorldSettingSourceType.Preset)
            {
                // Storing the enum value here is what lets GetCurrentDifficulty turn the world
                // back into a DifficultyType later.
                worldSetting.presetIndex = (int)difficultyType;
            }

            return worldSetting;
        }

        /// <summary>
        /// Picks the level list for the setting type and wraps it with its display terms. The type
        /// must be one of the listed cases; otherwise levels stays null and ToArray throws
        /// ArgumentNullException.
        /// </summary>
        public SettingItem GetSettingItem(SettingType type)
        {
            IEnumerable<SettingLevel> levels = null;
            switch (type)
            {
                case SettingType.DayTime:
                    levels = dayTimeScale.ToOptions();
                    break;
                case SettingType.ResourceRegrowthSpeed:
                    levels = resourceRegrowthSpeedScale.ToOptions();
                    break;
                case SettingType.FoodDropSpeed:
                    levels = foodDropSpeedScale.ToOptions();
                    break;
                case SettingType.WaterDropSpeed:
                    levels =  waterDropSpeedScale.ToOptions();
                    break;
                case SettingType.SymptomsDuration:
                    levels = symptomDurationScale.ToOptions();
                    break;
                case SettingType.StackCount:
                    levels = stackCountScale.ToOptions();
                    break;
                case SettingType.Endurance:
                    levels = enduranceScale.ToOptions();
                    break;
                case SettingType.FoodCorruptionSpeed:
                    levels = foodCorruptionSpeedScale.ToOptions();
                    break;
                case SettingType.DamageTakenPercent:
                    levels = damageTakenPercentScale.ToOptions();
                    break;
                case SettingType.EnemyUpgradeSpeed:
                    levels = enemyUpgradeInterval.ToOptions();
                    break;
                case SettingType.EnemyRespawnSpeed:
                    levels = enemyRespawnSpeedScale.ToOptions();
                    break;
                case SettingType.EnemyToughness:
                    levels = enemyToughnessScale.ToOptions();
                    break;
                case SettingType.CodyStartSkillCount:
                    levels = codySkillAmount.ToOptions();
                    break;
            }

            // The Cody skill count takes its terms from fixed keys instead of from the type name.
            if(type == SettingType.CodyStartSkillCount)
            {
                return new SettingItem
                {
                    term = "UI/NewGame/CodyOriginalSkill/Num",
                    descriptionTerm = "UI/MainMenu/EndlessMode/DiffiOption/CodyOriginalSkillDesc",
                    levels =  levels.ToArray()
                };
            }

            // Terms are built from the enum name; e.g. DayTime gives
            // "UI/MainMenu/EndlessMode/DiffiOption/DayTime" and ".../DayTimeDesc".
            return new SettingItem
            {
                term = $"UI/MainMenu/EndlessMode/DiffiOption/{type}",
                descriptionTerm = $"UI/MainMenu/EndlessMode/DiffiOption/{type}Desc",
                levels = levels.ToArray()
            };
        }

        WorldSetting GetSettingOfCurrentWorld()
        {
            return GameWorldBase.Instance.WorldSetting;
        }

        /// <summary>
        /// Returns Normal when no world exists or when presetIndex lies outside
        /// Easy..ExtremelyDifficult; e.g. presetIndex equal to (int)Hard returns Hard.
        /// </summary>
        DifficultyType GetCurrentDifficulty()
        {
            if (GameWorldBase.Instance == null)
            {
                return DifficultyType.Normal;
            }

            int presetId = GameWorldBase.Instance.WorldSetting.presetIndex;
            if (presetId >= ((int)DifficultyType.Easy) && presetId <= ((int)DifficultyType.ExtremelyDifficult))
            {
                return (DifficultyType)presetId;
            }

            return DifficultyType.Normal;
        }

        /// <summary>
        /// This getter and most of those below need GameWorldBase.Instance, and a level within the
        /// collection's array. Only GetCurrentDifficulty and GetResourceRegrowthSpeedScale handle a
        /// missing world.
        /// </summary>
        float GetDamageTakenRate()
        {
            float rate = damageTakenPercentScale[GameWorldBase.Instance.WorldSetting.damageTakenLevel];
            return rate;
        }

        float GetGameTimeScale()
        {
            float scale = dayTimeScale[GameWorldBase.Instance.WorldSetting.dayTimeLevel];
            return scale;
        }

        public float GetResourceRegrowthSpeedScale()
        {
            // With no world the neutral multiplier 1 is returned.
            if (GameWorldBase.Instance == null)
            {
                return 1;
            }
            var setting = GameWorldBase.Instance.WorldSetting;
            float scale = resourceRegrowthSpeedScale[setting.resourceRegrowthSpeedLevel];
            return scale;
        }

        public float GetFoodDropSpeedScale()
        {
            var setting = GameWorldBase.Instance.WorldSetting;
            float scale = foodDropSpeedScale[setting.foodDropSpeedLevel];
            return scale;
        }

        public float GetWaterDropSpeedScale()
        {
            var setting = GameWorldBase.Instance.WorldSetting;
            return waterDropSpeedScale[setting.waterDropSpeedLevel];
        }

        /// <summary>
        /// The stored level is cast to DifficultyType and then back to int, so the index equals
        /// stackCountLevel; e.g. level 2 reads stackCountScale[2].
        /// </summary>
        float GetStackCountScale()
        {
            int stackCountLevel = GameWorldBase.Instance.WorldSetting.stackCountLevel;
            return GetStackCountScaleByDifficultyType((DifficultyType)stackCountLevel);
        }

        /// <summary>
        /// Indexes by the enum's integer value, so the collection's order must follow
        /// DifficultyType's order.
        /// </summary>
        float GetStackCountScaleByDifficultyType(DifficultyType difficultyType)
        {
            float scale = stackCountScale[(int)difficultyType];
            return scale;
        }

        public float GetEnduranceScale()
        {
            float scale = enduranceScale[GameWorldBase.Instance.WorldSetting.enduranceLevel];
            return scale;
        }

        public float GetFoodCorruptionSpeedScale()
        {
            float scale = foodCorruptionSpeedScale[GameWorldBase.Instance.WorldSetting.foodCorruptionSpeedLevel];
            return scale;
        }

        /// <summary>
        /// Returns the configured number as-is; unlike the other getters, this value is not treated
        /// as a multiplier.
        /// </summary>
        public float GetEnemyUpgradeIntervalDay()
        {
            float value = enemyUpgradeInterval[GameWorldBase.Instance.WorldSetting.enemyUpgradeSpeedLevel];
            return value;
        }

        float GetSymptomDurationScale()
        {
            float scale = symptomDurationScale[GameWorldBase.Instance.WorldSetting.symptomDurationLevel];
            return scale;
        }

        /// <summary>
        /// Fixed range from 1 to 3, independent of any world setting.
        /// </summary>
        Vector2Int GetSymptomLevelRange()
        {
            return new Vector2Int(1, 3);
        }

        float GetToughValueScale()
        {
            float scale = enemyToughnessScale[GameWorldBase.Instance.WorldSetting.enemyToughnessLevel];
            return scale;
        }

        float GetZombieGenerateSpeedScale()
        {
            float scale = enemyRespawnSpeedScale[GameWorldBase.Instance.WorldSetting.enemyRespawnSpeedLevel];
            return scale;
        }

        /// <summary>
        /// The count comes from a float collection and is returned as a float, without rounding.
        /// </summary>
        float GetCodyStartSkillCount()
        {
            float count = codySkillAmount[GameWorldBase.Instance.WorldSetting.codyStartSkillCount];
            return count;
        }

        /// <summary>
        /// Returns null for any value that has no case; GetWorldSetting checks for that null.
        /// </summary>
        DifficultyConfig GetDifficultyConfig(DifficultyType difficultyType)
        {
            DifficultyConfig config = null;
            switch (difficultyType)
            {
                case DifficultyType.Easy:
                    config = easy;
                    break;
                case DifficultyType.Normal:
                    config = normal;
                    break;
                case DifficultyType.Hard:
                    config = hard;
                    break;
                case DifficultyType.ExtremelyDifficult:
                    config = extremelyDifficult;
                    break;
                case DifficultyType.Custom:
                    config = custom;
                    break;
            }

            return config;
        }
    }
}

/*
 * Holds configuration rows keyed by label, each with three level slots that are Unity Atoms
 * constants, and turns them into numbers or display strings. Rows are found either by label or by
 * mapping a symptom level to an array position. Unknown labels, levels outside 1–3 and slots
 * holding other asset types all give zero or an empty result instead of failing.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

public class LevelConfigContainer : MonoBehaviour
{
    [SerializeField]
    private LevelConfigItem[] configs;

    public LevelConfigItem[] Configs => configs;

    /// <summary>
    /// LEVEL_1 to LEVEL_3 map to configs[0] to configs[2], so the array must hold at least three
    /// rows in that order. Any other level type returns null.
    /// </summary>
    public LevelConfigItem GetLevelConfig(Undying.SymptomLevelType levelType)
    {
        switch (levelType)
        {
            case Undying.SymptomLevelType.LEVEL_1: return configs[0];
            case Undying.SymptomLevelType.LEVEL_2: return configs[1];
            case Undying.SymptomLevelType.LEVEL_3: return configs[2];
            default: return null;
        }
    }

    /// <summary>
    /// The first row whose label matches wins, and later rows with the same label are never read.
    /// No match returns 0, which looks the same as a configured zero.
    /// </summary>
    public float GetConfigFloat(string label, int level)
    {
        foreach (var config in configs)
        {
            if (config.label == label)
            {
                return config.GetConfigFloat(level);
            }
        }

        return 0;
    }

    public int GetConfigValueInt(string label, int level)
    {
        foreach (var config in configs)
        {
            if (config.label == label)
            {
                return config.GetConfigInt(level);
            }
        }

        return 0;
    }

    [System.Serializable]
    public class LevelConfigItem
    {
        public string label;
        public ScriptableObject level1;
        public StringReference termLevel1;
        public ScriptableObject level2;
        public StringReference termLevel2;
        public ScriptableObject level3;
        public StringReference termLevel3;

        public ConfigType configType;
        public ChangeType changeType;

        /// <summary>
        /// A level outside 1–3 leaves value null, so both type tests fail and 0 is returned. An
        /// IntConstant is widened to float, so 4 becomes 4f.
        /// </summary>
        public float GetConfigFloat(int level)
        {
            ScriptableObject value = null;
            switch (level)
            {
                case 1: value = level1; break;
                case 2: value = level2; break;
                case 3: value = level3; break;
            }

            if (value is FloatConstant floatContent)
            {
                return floatContent.Value;
            }
            else if (value is IntConstant intContent)
            {
                return intContent.Value;
            }

            return 0f;
        }

        /// <summary>
        /// A FloatConstant is cast to int, which truncates toward zero: 2.9 becomes 2 and -1.5
        /// becomes -1.
        /// </summary>
        public int GetConfigInt(int level)
        {
            ScriptableObject value = null;
            switch (level)
            {
                case 1: value = level1; break;
                case 2: value = level2; break;
                case 3: value = level3; break;
            }

            if (value is FloatConstant floatContent)
            {
                return (int)floatContent.Value;
            }
            else if (value is IntConstant intContent)
            {
                return intContent.Value;
            }
            return 0;
        }

        /// <summary>
        /// Term rows return the translation of the level's term. Value and Percent rows return the
        /// level's number with a sign from changeType, and any other config type gives an empty
        /// string.
        /// </summary>
        public string GetValueString(int level)
        {
            if (configType == ConfigType.Term)
            {
                string term = string.Empty;
                switch (level)
                {
                    case 1: term = termLevel1.Value; break;
                    case 2: term = termLevel2.Value; break;
                    case 3: term = termLevel3.Value; break;
                }
                return Undying.LanguageService.GetTranslation(term);
            }
            else
            {
                // Worked case: Percent with 0.5 and Up gives "+50%", and Value with 3 and Down
                // gives "-3". The sign is prepended to the stored number as it is.
                var value = GetConfigFloat(level);
                switch (configType)
                {
                    case ConfigType.Value:
                        return GetSign() + value.ToString();
                    case ConfigType.Percent:
                        return GetSign() + (value * 100f).ToString() + '%';
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// None and any unlisted change type both give no sign.
        /// </summary>
        private string GetSign()
        {
            switch (changeType)
            {
                case ChangeType.Up: return "+";
                case ChangeType.Down: return "-";
                case ChangeType.None: return string.Empty;
                default: return string.Empty;
            }
        }
    }
}

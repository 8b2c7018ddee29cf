/*
 * Holds a serialized list of labelled config entries on a GameObject and looks them up by label.
 * Each entry points at a FloatConstant or IntConstant asset. GetConfig scans the list and returns
 * the first entry whose label matches. The GetConfigValue methods build on that lookup and read
 * the asset's Value as an object, a float or an int. Each entry can also format its own value for
 * display as a signed number or a percentage. A separate randomWeight is kept on the component and
 * returned by GetRandomWeight.
 */
using System;
using UnityEngine;
using UnityAtoms.BaseAtoms;

public class ConfigContainer : MonoBehaviour
{
    /// <summary>
    /// Unsigned weight that GetRandomWeight returns unchanged; nothing here checks its range.
    /// </summary>
    public uint randomWeight = 1;
    /// <summary>
    /// Filled in the Unity inspector; GetConfig iterates this array directly.
    /// </summary>
    [SerializeField] private ConfigItem[] configs;
    public ConfigItem[] Configs
    {
        get => configs;
    }
    /// <summary>
    /// Serializable so that Unity can show and save each entry inside the configs array.
    /// </summary>
    [Serializable]
    public class ConfigItem
    {
        public string label;
        public ScriptableObject scriptableObject;
        public ConfigType configType;
        public ChangeType changeType;
        /// <summary>
        /// Reads the asset as a float, widening ints, and stays at 0 for any other asset type or a
        /// null asset. For example, Percent with 0.5 and Up gives "+50%", and Value with 3 and Down
        /// gives "-3". An unknown configType gives an empty string.
        /// </summary>
        public string GetValueString()
        {
            var value = 0f;

            switch (scriptableObject)
            {
                case FloatConstant floatConstant:
                    value = floatConstant.Value;
                    break;
                case IntConstant intConstant:
                    value = intConstant.Value;
                    break;
            }
            switch (configType)
            {
                case ConfigType.Value:
                    {
                        return GetSign() + value.ToString();
                    }

                case ConfigType.Percent:
                    {
                        return GetSign() + (value * 100).ToString() + "%";
                    }

                default:
                    {
                        return string.Empty;
                    }
            }
        }

        /// <summary>
        /// The sign is only a text prefix chosen by changeType: Up gives "+", Down gives "-", and
        /// None or any other value gives nothing.
        /// </summary>
        private string GetSign()
        {
            switch (changeType)
            {
                case ChangeType.Up:
                {
                    return "+";
                }
                case ChangeType.Down:
                {
                    return "-";
                }
                case ChangeType.None:
                {
                    return string.Empty;
                }
                default:
                {
                    return string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Linear search where the first match wins, so a duplicate label hides any later entry with
    /// the same label; returns null when no label matches.
    /// </summary>
    public ConfigItem GetConfig(string label)
    {
        foreach (var config in configs)
        {
            if (config.label == label)
            {
                return config;
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike the typed variants, this throws when the label is missing. It returns a boxed float
    /// or int, or null when the asset is neither constant type.
    /// </summary>
    public object GetConfigValue(string label)
    {
        var config = GetConfig(label);
        if (config == null)
        {
            throw new Exception(name + "无法获取配置" + label);
        }

        switch (config.scriptableObject)
        {
            case FloatConstant floatConstant:
                return floatConstant.Value;
            case IntConstant intConstant:
                return intConstant.Value;
        }

        return null;
    }

    /// <summary>
    /// Int constants are widened to float; any other asset type gives 0.
    /// </summary>
    public float GetConfigValueFloat(string label)
    {
        var config = GetConfig(label);
        switch (config.scriptableObject)
        {
            case FloatConstant floatConstant:
                return floatConstant.Value;
            case IntConstant intConstant:
                return intConstant.Value;
        }
        return 0;
    }
    /// <summary>
    /// The cast truncates a float constant toward zero, so 2.9 becomes 2 and -2.9 becomes -2; any
    /// other asset type gives 0.
    /// </summary>
    public int GetConfigValueInt(string label)
    {
        var config = GetConfig(label);
        switch (config.scriptableObject)
        {
            case FloatConstant floatConstant:
                return (int)floatConstant.Value;
            case IntConstant intConstant:
                return intConstant.Value;
        }
        return 0;
    }

    public uint GetRandomWeight()
    {
        return randomWeight;
    }
}

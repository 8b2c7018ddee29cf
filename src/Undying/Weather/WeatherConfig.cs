using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying.Weather
{
    /// <summary>
    /// What weather a day range brings: none, rain, or poison fog.
    /// </summary>
    public enum WeatherType
    {
        None,
        Rain,
        Endless = Rain,
        PoisonFog,
        Day = PoisonFog
    }

    /// <summary>
    /// A location's weather from a day on: its kind and rain level, the chances, how long it lasts
    /// (in seconds), the cooldown before the next rain (in seconds) and the temperature.
    /// </summary>
    [Serializable]
    public class RainConfigItem
    {
        public uint startDay;
        public WeatherType weatherType;
        public int rainLevel;
        public float rate;
        public float probability;
        public float duration;
        public uint interval;
        public float temperature;
    }

    /// <summary>
    /// The weather plan of one location, as day ranges, with the hours rain takes to build up and
    /// to fade.
    /// </summary>
    [Serializable]
    public class WeatherConfig
    {
        public string locationId;
        public float rainWarmUpDuration = 1f;
        public float rainFadeDuration = 1f;
        public List<RainConfigItem> rainConfigItems = new List<RainConfigItem>();

        /// <summary>
        /// The item of the latest range that has started by that day; before the first range,
        /// the first item. Null when the plan is empty.
        /// </summary>
        public RainConfigItem FindConfigItem(int day)
        {
            RainConfigItem found = null;
            foreach (var item in rainConfigItems)
            {
                if (item.startDay <= day && (found == null || item.startDay >= found.startDay))
                {
                    found = item;
                }
            }
            return found ?? (rainConfigItems.Count > 0 ? rainConfigItems[0] : null);
        }

        public WeatherType GetWeatherType(int day) => FindConfigItem(day)?.weatherType ?? WeatherType.None;

        public float GetRainRatePerUpdate(int day) => FindConfigItem(day)?.rate ?? 0f;

        public float GetProbability(int day) => FindConfigItem(day)?.probability ?? 0f;

        public float GetDuration(int day) => FindConfigItem(day)?.duration ?? 0f;

        public uint GetRainInterval(int day) => FindConfigItem(day)?.interval ?? 0u;

        public float GetTemperature(int day) => FindConfigItem(day)?.temperature ?? 0f;

        public int GetRainLevel(int day) => FindConfigItem(day)?.rainLevel ?? 0;

        public float GetRainWarmUpDuration() => rainWarmUpDuration;

        public float GetRainFadeDuration() => rainFadeDuration;
    }

    /// <summary>
    /// The weather plans of all locations; the plan with an empty location id is the default.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Weather/WeatherConfigTable")]
    public class WeatherConfigTable : ScriptableObject
    {
        [SerializeField] private List<WeatherConfig> configs = new List<WeatherConfig>();

        private Dictionary<string, WeatherConfig> _lookUp;

        public void InitLookUp()
        {
            _lookUp = new Dictionary<string, WeatherConfig>();
            foreach (var config in configs)
            {
                _lookUp[config.locationId ?? string.Empty] = config;
            }
        }

        /// <summary>
        /// The location's plan, or the default plan when it has none of its own.
        /// </summary>
        public WeatherConfig GetWeatherConfig(string locationId)
        {
            if (_lookUp == null)
            {
                InitLookUp();
            }
            if (_lookUp.TryGetValue(locationId ?? string.Empty, out var config))
            {
                return config;
            }
            _lookUp.TryGetValue(string.Empty, out config);
            return config;
        }
    }

    /// <summary>
    /// A location's current weather: its state, since when, for how long (seconds), and the
    /// cooldown left before it may rain again.
    /// </summary>
    [Serializable]
    public struct WeatherState
    {
        public WeatherStateType weatherStateType;
        public long startTimeStamp;
        public long updateTimeStamp;
        public float duration;
        public uint rainCooldown;
    }
}

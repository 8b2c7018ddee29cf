/*
 * Weather queries that other game code reaches through delegate hooks assigned elsewhere. A few
 * wrappers return fallbacks when their hook is unset (not raining, 25 and 35 degrees, a Sunny rain
 * state), while the rest call their hook directly and throw if it is null. The current weather
 * comes from the live LevelBase instance when there is one, and otherwise from the level-state
 * hook for the current level id. SetWeather forces a state through the same force-set hook used by
 * ForceSetLevelRainState.
 */
#nullable enable

using System;
using UnityEngine;
using UnityEngine.UI;
using Undying.Weather;
using Ludiq;
using Undying.Constants;
using UnityEngine.Rendering;

namespace Undying.Service
{
    public static class WeatherService
    {
        /// <summary>
        /// Runs the rain check again on every read and passes the bool to GameConstants.Wrap.
        /// </summary>
        public static object CurrentLevelIsRaining_Box => GameConstants.Wrap(CheckCurrentLevelIsRaining());
        public static Func<bool>? CheckRainingImpl;
        /// <summary>
        /// The null! initialiser only silences nullable warnings; the field stays null until it is
        /// assigned, and calling it before then throws.
        /// </summary>
        public static Func<bool> CheckWillRainImpl = null!;
        public static Func<float> GetTemperatureImpl = null!;
        public static Func<string, float> GetLevelTemperatureImpl = null!;
        public static Func<string, WeatherState> GetLevelWeatherStateImpl = null!;
        public static Func<string, WeatherStateType>? GetLevelRainStateImpl;
        public static Action<string, WeatherStateType>? ForceSetLevelRainStateImpl;

        private const string imgSunny = "SunnyIcon";
        private const string imgCloudy = "CloudyIcon";
        private const string imgRainy = "RainyIcon";

        public static bool CheckCurrentLevelIsRaining()
        {
            if (CheckRainingImpl == null) return false;
            return CheckRainingImpl(); 
        }

        public static bool CheckCurrentLevelIsGoingToRain()
        {
            return CheckWillRainImpl();
        }

        public static float GetCurrentTemperature()
        {
            // The null check still runs despite the null! initialiser, so 25 is returned while the
            // hook is unassigned.
            if (GetTemperatureImpl == null) return 25f;
            return GetTemperatureImpl(); 
        }

        public static float GetLevelTemperature(string levelId)
        {
            return GetLevelTemperatureImpl(levelId);
        }

        public static WeatherState GetLevelWeatherState(string levelId)
        {
            return GetLevelWeatherStateImpl(levelId);
        }

        public static WeatherStateType GetLevelRainState(string levelId)
        {
            // Treats an unassigned hook as Sunny.
            if (GetLevelRainStateImpl == null) return WeatherStateType.Sunny;
            return GetLevelRainStateImpl(levelId);
        }

        public static WeatherStateType GetCurrentWeatherState()
        {
            // The live level's own state takes priority over the per-level lookup.
            if (LevelBase.Instance != null)
            {
                return LevelBase.Instance.WeatherState;
            }
            else
            {
                // Fallback when no LevelBase exists: asks the level-state hook with the current
                // level id.
                return GetLevelWeatherState(LevelService.GetCurrentLevelId()).weatherStateType;
            }
        }

        public static Func<int> GetCurrentRainLevelImpl = null!;
        public static int GetCurrentRainLevel()
        {
            return GetCurrentRainLevelImpl();
        }

        public static void ForceSetLevelRainState(string levelId, WeatherStateType rainState)
        {
            // The ! only suppresses the compiler warning; a null hook throws here.
            ForceSetLevelRainStateImpl!(levelId, rainState);
        }

        public static string GetRainStateIconName(WeatherStateType _state)
        {
            // Thundery reuses the cloudy icon, and any unlisted value falls back to the sunny
            // icon.
            switch (_state)
            {
                case WeatherStateType.Sunny:
                    return imgSunny;
                case WeatherStateType.Cloudy:
                    return imgCloudy;
                case WeatherStateType.Rainy:
                    return imgRainy;
                case WeatherStateType.Thundery:
                    return imgCloudy;
                default:
                    return imgSunny;
            }
        }

        /// <summary>
        /// 获取晴天温度
        /// </summary>
        public static Func<float> GetSunnyTemperatureImpl = null!;
        public static float GetSunnyTemperature()
        {
            // Returns 35 while the hook is unassigned.
            if (GetSunnyTemperatureImpl == null) return 35f;
            return GetSunnyTemperatureImpl();
        }

        public static Func<float, uint> WillRainOnDayImpl = null!;
        public static uint WillRainOnDay(float percent)
        {
            return WillRainOnDayImpl(percent);
        }
        
        /// <summary>
        /// GM测试工具专用
        /// </summary>
        public static void SetWeather(WeatherStateType weatherState)
        {
            // Always targets the current level; it goes through ForceSetLevelRainState, so it
            // throws if that hook is unset.
            var levelId = LevelService.GetCurrentLevelId();
            ForceSetLevelRainState(levelId, weatherState);
            Debug.Log($"强制设置 Level:{levelId} 的天气为 {weatherState}");
        }
    }
}

/*
 * Weather provider returning a serialized weather type instead of querying world state;
 * SetWeatherStateType replaces that value at runtime.
 */
using Sirenix.OdinInspector;
using Undying.Service;
using Undying.Weather;
using UnityEngine;

namespace Undying
{
    public class OverrideLevelWeatherStateProvider : WeatherStateProviderBase
    {
        [SerializeField] private WeatherStateType weatherStateType;

        public override WeatherStateType GetWeatherState()
        {
            return weatherStateType;
        }

        public void SetWeatherStateType(WeatherStateType input)
        {
            weatherStateType = input;
        }
    }
}

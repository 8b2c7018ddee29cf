/*
 * Derives a normal level's weather from world state by mapping the LevelBase's level id to a
 * location id and returning that location's stored weather type.
 */
using Sirenix.OdinInspector;
using Undying.Service;
using Undying.Weather;
using UnityEngine;
using Undying.World;

namespace Undying
{
    public class NormalLevelWeatherStateProvider : WeatherStateProviderBase
    {
        private LevelBase _levelBase;
        private void Awake()
        {
            // Cached once in Awake, and GetWeatherState relies on a LevelBase being on this
            // object.
            _levelBase = GetComponent<LevelBase>();
        }

        public override WeatherStateType GetWeatherState()
        {
            var locId = GameLocationService.GetLocationIdByLevelId(_levelBase.Level.levelId);
            
            var worldLocations = GameWorldBase.Instance.locations;
            
            // Locations missing from the world's dictionary fall back to Default weather.
            if (worldLocations.TryGetValue(locId, out var locationData))
            {
                var weatherState = locationData.weatherState;
                return weatherState.weatherStateType;
            }
            return WeatherStateType.Default;
        }
    }
}

/*
 * Reports poison fog only when the current level is not indoor and the LevelBase on this object
 * has Toxicfog weather.
 */
using Sirenix.OdinInspector;
using Undying.Service;
using Undying.Weather;
using UnityEngine;
namespace Undying
{
    public class NormalLevelPoisonFogStateProvider : PoisonFogStateProvider
    {
        private LevelBase _levelBase;

        public override bool HavePoisonFog
        {
            get
            {
                // LevelBase is fetched on first read and cached; without one, no fog is reported.
                if (_levelBase == null)
                    _levelBase = GetComponent<LevelBase>();

                if (_levelBase == null)
                    return false;

                var isInDoor = LevelService.CurrentLevelIsInDoorLevel;
                return !isInDoor && _levelBase.WeatherState == WeatherStateType.Toxicfog;
            }
        }
    }
}

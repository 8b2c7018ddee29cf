/*
 * Reports the weather for a dungeon level. It resolves the world location named by a
 * DungeonBelongTo on the same object and reads that location's weather state, falling back to
 * Normal when no location can be found.
 */
using UnityEngine;
using WeatherStateType = Undying.Weather.WeatherStateType;

namespace Undying
{
    public class DungeonLevelWeatherStateProvider : WeatherStateProviderBase
    {
        DungeonBelongTo _dungeonBelongTo;
        World.WorldLocation _worldLocation;


        public World.WorldLocation WorldLocation
        {
            get
            {
                // Before a save is loaded it returns null without caching anything, so the lookup
                // is tried again once a save exists.
                if (!Service.SaveService.SaveLoaded)
                {
                    return null;
                }
            
                if (_worldLocation == null)
                {
                    _dungeonBelongTo = GetComponent<DungeonBelongTo>();
                    // A missing DungeonBelongTo or the id "Wild" leaves the cache null, so the
                    // component lookup repeats on every later access.
                    if (_dungeonBelongTo != null && _dungeonBelongTo.LocationId != "Wild")
                    {
                        _worldLocation = World.GameWorldBase.Instance.locations[_dungeonBelongTo.LocationId];
                    }
                }

                return _worldLocation;
            }
        }
    
        public override WeatherStateType GetWeatherState()
        {
            var worldLocation = WorldLocation;
            if (worldLocation == null)
                return WeatherStateType.Normal;

            return worldLocation.weatherState.weatherStateType;
        }
    }
}

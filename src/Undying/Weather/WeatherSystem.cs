/*
 * Runs the weather for every location in GameWorldBase.Instance.locations and serves the results
 * through WeatherService. OnLoad sets Instance, binds the service delegates, subscribes to
 * "WakeUp", builds the config lookups and maps sub-scenes to their location. Every sixty ticks it
 * works out the temperature and rain level for anling's current level, sets the "IsRaining" global
 * variable, then advances each location's rain cycle from game seconds: Sunny, RainGoingToStart,
 * Raining, RainFinishing, then Sunny again. Haze is started and ended only in the wake-up pass,
 * which also revives EvilVine actors. OnStartRunning runs one update at once so values are ready
 * before the first tick.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Serialization;
using Undying.Constants;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;

namespace Undying.Weather
{
    [CreateAssetMenu(menuName = "Undying/Systems/WeatherSystem")]
    public class WeatherSystem : GameSystemBase
    {
        /// <summary>
        /// Maps a sub-scene id to its location's sceneId. If a sub-scene appears in several
        /// locations, the first one in database order wins.
        /// </summary>
        private readonly Dictionary<string,string> _locationSubLevelMap = new Dictionary<string, string>();
        public static WeatherSystem Instance;
        [SerializeField] private LocationDatabase               locationDatabase;
        [FormerlySerializedAs("storyModeRainConfigTable")]
        [SerializeField] private WeatherConfigTable   storyModeWeatherConfigTable;
        [FormerlySerializedAs("endlessModeRainConfigTable")]
        [SerializeField] private WeatherConfigTable         endlessModeWeatherConfigTable;
        [SerializeField] private VoidEvent                      rainStartEvent;
        [SerializeField] private bool                           drawGUI;
        [SerializeField] private float                        sunnyTemperature = 25f;
        private                  bool                           _log;
        private                  float                          _temperature;
        private                  int                            _rainLevel;

        /// <summary>
        /// Clears the static Instance at startup so a play session does not keep the asset from a
        /// previous one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reload()
        {
            Instance = null;
        }

        public float SunnyTemperature => sunnyTemperature;

        protected override void OnLoad()
        {
            Instance = this;
            RegistServiceImpl();
            EventService.Register("WakeUp", OnWakeUp);
            storyModeWeatherConfigTable.InitLookUp();
            endlessModeWeatherConfigTable.InitLookUp();

            for (int i = 0; i < locationDatabase.Locations.Count; i++)
            {
                var locationDefine = locationDatabase.Locations[i];
                foreach (var subScene in locationDefine.subScenes)
                {
                    if (!_locationSubLevelMap.ContainsKey(subScene))
                    {
                        _locationSubLevelMap.Add(subScene,locationDefine.sceneId);
                    }
                }
            }
        }

        protected override void OnStartRunning()
        {
            OnUpdatePerSixtyTick();
        }

        protected override void OnUnload()
        {
            EventService.UnRegister("WakeUp", OnWakeUp);
        }

        protected override void OnUpdatePerSixtyTick()
        {
            // With no world loaded, nothing is updated, not even the rain cycle.
            if(GameWorldBase.Instance==null)
                return;
            
            if (LevelBase.Instance != null)
            {
                var currentLevelId = GameWorldBase.Instance.anling?.CurrentLevelId;
                // currentLevelId may be null here; the empty check just below stops the tick
                // before it is used.
                var mainLocationId = GameLocationService.GetLocationIdByLevelId(currentLevelId);
                if (string.IsNullOrEmpty(currentLevelId))
                {
                    return;
                }

                var weatherConfig = GetRainConfigTable().GetWeatherConfig(mainLocationId);
                
                var isDoorLevel = CheckIsInDoorLevel(currentLevelId);
                
                if (weatherConfig != null)
                {
                    var weatherState = WeatherService.GetCurrentWeatherState();
                    // Uses the config's temperature only when the level is outdoors and the
                    // current state is exactly Raining. Indoors, or during any other state,
                    // sunnyTemperature is used.
                    var inRainLevel  = !isDoorLevel &&  weatherState == WeatherStateType.Raining;
                    var inCurrentDay = TimeService.GetCurrentDay();
                    _temperature = inRainLevel
                                       ? weatherConfig.GetTemperature(inCurrentDay)
                                       : sunnyTemperature;
                    _rainLevel = weatherConfig.GetRainLevel(TimeService.GetCurrentDay());
                }
                GlobalVariables.Instance.SetVariableValue("IsRaining",
                                                          GameConstants.Wrap(WeatherService
                                                                                  .CheckCurrentLevelIsRaining()));
            }
            // Still runs when LevelBase.Instance is null, but not when the block above returned on
            // an empty level id.
            WeatherCalculate();
        }

        protected override void OnDrawGUI()
        {
            if (drawGUI)
            {
                if (GameWorldBase.Instance == null)
                    return;
                
                GUILayout.BeginArea(new Rect(0, 0, 300, 500));
                GUILayout.BeginVertical();
                // Lists one label per location in a 300x500 area at the top left: its id and
                // current state.
                foreach (var kv in GameWorldBase.Instance.locations)
                {
                    GUILayout.Label(string.Format("{0},{1}", kv.Value.locationId, kv.Value.weatherState.weatherStateType));
                }
                GUILayout.EndVertical();
                GUILayout.EndArea();
            }
        }

        private WeatherConfigTable GetRainConfigTable()
        {
            // Every mode other than Story uses the endless table.
            if (GameStateService.CurrentGameMode != GameModeType.Story)
                return endlessModeWeatherConfigTable;
            return storyModeWeatherConfigTable;
        }
        
        private void WeatherCalculate()
        {
            var nowTime = TimeService.GetGameTotalSeconds();
            foreach (var kv in GameWorldBase.Instance.locations)
            {
                var locationId = kv.Key;
                // A ref to the stored state, so changes made below persist on the location without
                // any copy being written back.
                ref var weatherState = ref kv.Value.weatherState;
                
                var rainConfig = GetRainConfigTable().GetWeatherConfig(locationId);
                
                // Elapsed game seconds since this location was last updated. A negative value,
                // when the clock is behind the stamp, is clamped to 0 and the stamp moved to now.
                var delta = nowTime - weatherState.updateTimeStamp;
                
                if (delta < 0)
                {
                    delta                          = 0;
                    weatherState.updateTimeStamp = nowTime;
                }

                var currentDay = TimeService.GetCurrentDay();

                switch (weatherState.weatherStateType)
                {
                    case WeatherStateType.Sunny:
                        // Rain can start only on days whose type is Endless, and the check runs
                        // only after more than 3600 game seconds since the last update. The stamp
                        // is reset either way, so at most one roll or cooldown step happens per
                        // elapsed hour.
                        if (rainConfig.GetWeatherType(currentDay) == WeatherType.Endless && delta > 60 * 60)
                        {
                            if (weatherState.rainCooldown <= 0)
                            {
                                float roll = UnityEngine.Random.Range(0f, 1f);

                                // Rain starts when the configured rate beats a uniform roll. For
                                // example, a rate of 0.3 starts rain on about 30% of the rolls.
                                // The warm-up hours are turned into seconds, and the cooldown is
                                // set from the rain interval.
                                if (rainConfig.GetRainRatePerUpdate(currentDay) > roll)
                                {
                                    var intensityTime = rainConfig.GetRainWarmUpDuration() * 3600;
                                    var rainDelay     = rainConfig.GetRainInterval(currentDay);
                                    weatherState.weatherStateType = WeatherStateType.RainGoingToStart;
                                    weatherState.duration         = intensityTime;
                                    weatherState.rainCooldown     = rainDelay;
                                }
                                Log(string.Format("[WeatherSystem]更新 Level: {0} 天气为 {1} Duration : {2}", kv.Key,
                                                  weatherState.weatherStateType, (weatherState.duration / 3600f).ToString("F1")));
                            }
                            else
                            {
                                // Reduces the cooldown by the elapsed seconds and stops at 0. For
                                // example, delta 5400 takes a cooldown of 7200 down to 1800, or
                                // one of 3600 down to 0.
                                if (weatherState.rainCooldown > delta)
                                {
                                    weatherState.rainCooldown -= (uint)delta;
                                }
                                else
                                {
                                    weatherState.rainCooldown = 0;
                                }
                                weatherState.updateTimeStamp = nowTime;
                            }
                            weatherState.updateTimeStamp = nowTime;
                        }
                        break;
                    case WeatherStateType.RainGoingToStart:
                        if (delta > weatherState.duration)
                        {
                            // Sets the rain length from GetDuration as it stands. The warm-up and
                            // fade lengths are given in hours and multiplied by 3600.
                            var nextDur = rainConfig.GetDuration(currentDay);
                            weatherState.weatherStateType = WeatherStateType.Raining;
                            weatherState.duration         = nextDur;
                            weatherState.updateTimeStamp = nowTime;
                            Log(string.Format("[WeatherSystem]更新 Level: {0} 天气为 : {1}", kv.Key,
                                              weatherState.weatherStateType));
                        }
                        break;
                    case WeatherStateType.Raining:
                        if (delta > weatherState.duration)
                        {
                            var nextDur = rainConfig.GetRainFadeDuration() * 3600;
                            weatherState.weatherStateType = WeatherStateType.RainFinishing;
                            weatherState.duration         = nextDur;
                            weatherState.updateTimeStamp = nowTime;
                            Log(string.Format("[WeatherSystem]更新 Level: {0} 天气为 : {1}", kv.Key,
                                              weatherState.weatherStateType));
                        }
                        break;
                    case WeatherStateType.RainFinishing:
                        if (delta > weatherState.duration)
                        {
                            weatherState.weatherStateType = WeatherStateType.Sunny;
                            weatherState.updateTimeStamp = nowTime;
                            Log(string.Format("[WeatherSystem]更新 Level: {0} 天气为 : {1}", kv.Key,
                                              weatherState.weatherStateType));
                        }
                        break;
                    // Haze is left alone here; only WakeUpWeatherCalculate ends it.
                    case WeatherStateType.Haze:
                        break;
                }
            }
        }

        private void WakeUpWeatherCalculate()
        {
            var now = TimeService.GetGameTotalSeconds();

            foreach (var kv in GameWorldBase.Instance.locations)
            {
                var      locationId         = kv.Value.locationId;
                var      rainConfig         = GetRainConfigTable().GetWeatherConfig(locationId);
                ref var weatherState = ref kv.Value.weatherState;

                switch (weatherState.weatherStateType)
                {
                    case WeatherStateType.Sunny:
                        var currentDay  = TimeService.GetCurrentDay();
                        var type        = rainConfig.GetWeatherType(currentDay);
                        var probability = rainConfig.GetProbability(currentDay);
                        // Haze can start only from Sunny, on a day whose type is Day, with the
                        // configured probability per wake-up.
                        if (type == WeatherType.Day && UnityEngine.Random.Range(0f, 1f) < probability)
                        {
                            weatherState.weatherStateType = WeatherStateType.Haze;
                            weatherState.startTimeStamp   = now;
                            weatherState.updateTimeStamp  = now;
                            weatherState.duration         = rainConfig.GetDuration(currentDay);
                            // Sets alive on every EvilVine actor in the loaded levels of this
                            // location. A level missing from GameWorldBase.Instance.levels is
                            // skipped.
                            foreach (var subLevel in GameLocationService.GetLevelsOfLocation(locationId))
                            {
                                if (GameWorldBase.Instance.levels.TryGetValue(subLevel, out var level))
                                {
                                    foreach (var kv1 in level.Actors)
                                    {
                                        if (kv1.Value is EvilVine vine)
                                        {
                                            vine.alive = true;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case WeatherStateType.Haze:
                        // Haze ends on the first wake-up at or after its start plus duration.
                        var endTime = weatherState.startTimeStamp + weatherState.duration;
                        if (now >= endTime)
                        {
                            weatherState.weatherStateType = WeatherStateType.Sunny;
                            weatherState.updateTimeStamp  = now;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Converts the level id to its location id. It returns the default state when there is no
        /// world, no location table or no entry for that location.
        /// </summary>
        private static WeatherState GetLevelWeatherState(string levelId)
        {
            if (GameWorldBase.Instance == null)
                return default;
            if(GameWorldBase.Instance.locations==null)
                return default;
            
            var mainSceneId = GameLocationService.GetLocationIdByLevelId(levelId);
            if (!GameWorldBase.Instance.locations.TryGetValue(mainSceneId, out var rainState))
            {
                return default;
            }

            return rainState.weatherState;
        }

        private WeatherStateType GetLevelRainState(string levelId)
        {
            return GetLevelWeatherState(levelId).weatherStateType;
        }

        public static WeatherStateType GetRainStateByLocationId(string locationId)
        {
            if (GameWorldBase.Instance == null)
                return default;
            if(GameWorldBase.Instance.locations==null)
                return default;
            
            // Unlike the level lookups, this one takes a location id directly.
            return GameWorldBase.Instance.locations.TryGetValue(locationId, out var rainState)
                       ? rainState.weatherState.weatherStateType
                       : default(WeatherState).weatherStateType;
        }

        public static bool GetIsRaining()
        {
            if (Instance == null) return false;
            var weatherState = WeatherService.GetCurrentWeatherState();
            // RainFinishing still counts as raining here, but RainGoingToStart does not.
            return weatherState == WeatherStateType.Raining || weatherState == WeatherStateType.RainFinishing;
        }

        private static bool GetIsGoingToRain()
        {
            var weatherState = WeatherService.GetCurrentWeatherState();
            return weatherState == WeatherStateType.RainGoingToStart;
        }

        private static void ForceSetLevelRainState(string          levelId,
                                                   WeatherStateType rainState)
        {
            var mainSceneId = GameLocationService.GetLocationIdByLevelId(levelId);
            if (GameWorldBase.Instance.locations.TryGetValue(mainSceneId, out var state))
            {
                // Copies the state, changes its type and duration, then assigns it back to the
                // location. The durations are in seconds: RainGoingToStart 2 h, Raining 24 h,
                // RainFinishing 2 h.
                var weatherState = state.weatherState;
                //根据天气状态改变持续时长
                weatherState.weatherStateType = rainState;
                switch (rainState)
                {
                    case WeatherStateType.Sunny:
                        weatherState.duration = 0;
                        break;
                    case WeatherStateType.RainGoingToStart:
                        weatherState.duration = 2 * 3600;
                        break;
                    case WeatherStateType.Raining:
                        weatherState.duration = 24 * 3600;
                        break;
                    case WeatherStateType.RainFinishing:
                        weatherState.duration = 2 * 3600;
                        break;
                    case WeatherStateType.Haze:
                        weatherState.duration = float.MaxValue;
                        break;
                }
                
                state.weatherState = weatherState;
                return;
            }

            // A level whose location has no weather entry throws instead of being ignored.
            throw new Exception("levelWeatherStateDic中不包含Level:" + levelId);
        }

        public static float GetCurrentTemperature()
        {
            // Falls back to 25 without an Instance. Otherwise it returns the value cached by the
            // last sixty-tick update, not a new calculation.
            if (Instance == null) return 25;
            return Instance._temperature;
        }

        private float GetLevelTemperature(string levelId)
        {
            // Only Raining counts here, so during RainFinishing a level reads as sunnyTemperature.
            bool isRaining = GetLevelWeatherState(levelId).weatherStateType == WeatherStateType.Raining;
            
            if (!isRaining) return sunnyTemperature;
            
            // The heater check comes before the indoor check, so this level returns 35 whenever it
            // is raining and its heater is on.
            if (levelId == "AnLing_House_L2"&&WorldService.CheckHeaterOn("AnLing_House_L2"))
            {
                return 35;
            }

            //室内不受天气影响
            if (LevelService.CheckIsInDoorLevel(levelId))
                return sunnyTemperature;

            var weatherConfig = GetRainConfigTable().GetWeatherConfig(GameLocationService.GetLocationIdByLevelId(levelId));
            if (weatherConfig != null)
            {
                var inCurrentDay = TimeService.GetCurrentDay();
                return weatherConfig.GetTemperature(inCurrentDay);
            }

            return sunnyTemperature;
        }

        public WeatherConfig GetWeatherConfigByLocation(string locationId)
        {
            return GetRainConfigTable().GetWeatherConfig(locationId);
        }

        public static float GetSunnyTemperature()
        {
            if (Instance == null) return 25;
            return Instance.sunnyTemperature;
        }

        private WeatherStateType GetCurrentLevelRainState()
        {
            if (GameWorldBase.Instance == null)
                return default;
            var levelId = GameWorldBase.Instance.anling.CurrentLevelId;
            if (string.IsNullOrEmpty(levelId))
                return WeatherStateType.Sunny;
            return GetLevelRainState(levelId);
        }

        public bool CheckIsInDoorLevel(string levelId)
        {
            return LevelService.CheckIsInDoorLevel(levelId);
        }

        private void RegistServiceImpl()
        {
            // GetIsRaining, GetIsGoingToRain, GetCurrentTemperature, GetSunnyTemperature,
            // GetLevelWeatherState and ForceSetLevelRainState are static. The other delegates are
            // bound to this instance, so they stay bound to whichever asset called OnLoad last.
            WeatherService.CheckRainingImpl            = GetIsRaining;
            WeatherService.CheckWillRainImpl           = GetIsGoingToRain;
            WeatherService.GetTemperatureImpl          =                 GetCurrentTemperature;
            WeatherService.GetLevelTemperatureImpl = GetLevelTemperature;
            WeatherService.GetSunnyTemperatureImpl =GetSunnyTemperature;
            WeatherService.GetLevelWeatherStateImpl    =                 GetLevelWeatherState;
            WeatherService.GetLevelRainStateImpl       =GetLevelRainState;
            WeatherService.ForceSetLevelRainStateImpl  = ForceSetLevelRainState;
            WeatherService.WillRainOnDayImpl           = WillRainOnDay;
            WeatherService.GetCurrentRainLevelImpl     = GetCurrentRainLevel;
        }

        private void Log(string str)
        {
            // _log is never set in this class, so these messages print only if something else
            // turns it on.
            if (!_log) return;
            Debug.Log(str);
        }

        private uint WillRainOnDay(float percentage)
        {
            // Scans the rainConfigItems of the config returned for string.Empty, in list order.
            var items  = GetRainConfigTable().GetWeatherConfig(string.Empty).rainConfigItems;
            var inGameDay = TimeService.GetCurrentDay();
            for (int i = 0; i < items.Count; i++)
            {
                var rainConfigItem = items[i];
                // The rate must equal percentage exactly, as floats, and startDay must be today or
                // later. The first such item's startDay is returned, and 0 is returned when none
                // matches.
                if (rainConfigItem.rate == percentage && rainConfigItem.startDay >= inGameDay)
                {
                    return rainConfigItem.startDay;
                }
            }

            return 0;
        }
        
        private int GetCurrentRainLevel()
        {
            // Holds the rain level taken from the current location's config at the last sixty-tick
            // update. It keeps its old value when that location has no config.
            return _rainLevel;
        }

        private void OnWakeUp(params object[] args)
        {
            WakeUpWeatherCalculate();
        }
    }
}

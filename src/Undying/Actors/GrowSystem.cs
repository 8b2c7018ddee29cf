/*
 * Advances the growth of world growables on each OnUpdatePerSixtyTick call. WorldService gathers
 * them into per-level lists once, when the system starts running. Each pass reads game time and
 * the difficulty regrowth scale once and sets a rain flag per level. It then gives every growable
 * whose GrowWhenRaining is true the seconds since its own last update. The pass values live in
 * fields because List.ForEach hands ForeachFunc only the growable.
 */
using System.Collections.Generic;
using Undying.Actor;
using Undying.GameSystem;
using Undying.Service;
using Undying.Weather;
using Undying.World;
using UnityEngine;

namespace Undying.Actors
{
    [CreateAssetMenu(menuName = "Undying/Systems/RainGrowSystem")]
    public class GrowSystem : GameSystemBase
    {
        private readonly Dictionary<Level, List<IGrowable>> _growableDic = new Dictionary<Level, List<IGrowable>>();
        [SerializeField] private DifficultySystem difficultySystem;
        
        #region System API

        protected override void OnStartRunning()
        {
            GatherGrowable();
        }

        protected override void OnUpdatePerSixtyTick()
        {
            _currentTimeStamp = TimeService.GetGameTotalSeconds();
            _growSpeedScale = difficultySystem.GetResourceRegrowthSpeedScale();
            
            foreach (var growables in _growableDic)
            {
                var levelRainState = WeatherService.GetLevelRainState(growables.Key.levelId);
                // Storm counts as rain too, and the flag is set again before each level's list
                // runs.
                _isRaining = levelRainState is WeatherStateType.Raining or WeatherStateType.Storm;
                
                growables.Value.ForEach(ForeachFunc);
            }
        }

        #endregion

        private uint _currentTimeStamp;
        private bool _isRaining;
        private float _growSpeedScale;

        /// <summary>
        /// 生长方法
        /// </summary>
        private void ForeachFunc(IGrowable growable)
        {
            if (growable.GrowWhenRaining)
            {
                uint deltaTime = _currentTimeStamp - growable.LastGrowUpdateTimeStamp;

                growable.Grow(deltaTime, _currentTimeStamp, _isRaining, _growSpeedScale);

                // The stamp is set after Grow, so a stamp of 1000 and a pass at 1600 give 600
                // seconds, and the next pass counts from 1600.
                growable.LastGrowUpdateTimeStamp = _currentTimeStamp;
            }
        }

        private void GatherGrowable()
        {
            WorldService.GatherActors(_growableDic);
        }
    }
}

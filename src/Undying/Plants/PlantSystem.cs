/*
 * Advances crop growth, soil water and reclaimed-plot expiry for the plant platform actors found
 * in the game world's levels when the system starts running. OnStartRunning builds a per-level
 * list of actors that implement IPlantPlatform. Every sixty ticks, OnUpdatePerSixtyTick reads the
 * game clock, the difficulty's regrowth scale and each level's rain state, and feeds them to
 * UpdatePlantPlatform for each platform. Plant lookup, the water drop rate, harvest-day estimates
 * and an on-demand update pass are exposed through PlantService delegates, which are assigned on
 * load.
 */
using Undying.Actor;
using Undying.GameSystem;
using Undying.GameData;
using Undying.Service;
using UnityEngine;
using System.Collections.Generic;
using Undying.Weather;
using Undying.World;

namespace Undying.Plants
{
    [CreateAssetMenu(menuName = "Undying/Systems/Plant/PlantSystem")]
    public class PlantSystem : GameSystemBase
    {
        [SerializeField] DifficultySystem difficultySystem;
        [SerializeField] PlantDatabase plantDatabase;
        [SerializeField] float waterDropRatePerHour = 4f;
        [SerializeField] int reclaimGrowWeedTotalHours = 24;

        /// <summary>
        /// Per-level snapshot of plant platforms. Only CollectPlantPlatforms fills it, so actors
        /// added to a level after OnStartRunning are not updated until it runs again.
        /// </summary>
        Dictionary<Level, List<IPlantPlatform>> _plantPlatforms;

        protected override void OnLoad()
        {
            RegisterServiceImpl();
        }

        protected override void OnStartRunning()
        {
            base.OnStartRunning();
            if (_plantPlatforms == null)
            {
                _plantPlatforms = new Dictionary<Level, List<IPlantPlatform>>();
            }

            CollectPlantPlatforms();
        }

        void CollectPlantPlatforms()
        {
            _plantPlatforms.Clear();
            GameWorldBase gameWorld = GameWorldBase.Instance;
            foreach (var levelKvp in gameWorld.levels)
            {
                Level level = levelKvp.Value;
                var plantPlatforms = new List<IPlantPlatform>();
                foreach (var actorKvp in level.Actors)
                {
                    IActor actor = actorKvp.Value;
                    IPlantPlatform plantPlatform = actor as IPlantPlatform;
                    if (plantPlatform != null)
                    {
                        plantPlatforms.Add(plantPlatform);
                    }
                }

                _plantPlatforms.Add(level, plantPlatforms);
            }
        }

        /// <summary>
        /// Plain assignment, not +=, so the most recently loaded PlantSystem owns each PlantService
        /// delegate.
        /// </summary>
        void RegisterServiceImpl()
        {
            PlantService.GetPlantDataImpl = GetPlantData;
            PlantService.GetWaterDropRatePerHourImpl = GetWaterDropRatePerHour;
            PlantService.UpdatePlantPlatformImmediatelyImpl = UpdatePlantPlatformImmediately;
            PlantService.GetHarvestRemainingDaysImpl = GetHarvestRemainingDays;
        }

        protected override void OnUpdatePerSixtyTick()
        {
            uint currentTimeStamp = TimeService.GetGameTotalSeconds();
            float growSpeedScale = difficultySystem.GetResourceRegrowthSpeedScale();
            foreach (KeyValuePair<Level, List<IPlantPlatform>> kvp in _plantPlatforms)
            {
                Level level = kvp.Key;

                WeatherStateType levelRainState = WeatherService.GetLevelRainState(level.levelId);
                // Only these two rain states count as rain; any other weather drains water instead
                // of refilling it.
                bool isRaining = levelRainState == WeatherStateType.Sprinkling || levelRainState == WeatherStateType.RainingHeavily;

                List<IPlantPlatform> plantPlatforms = kvp.Value;
                foreach (IPlantPlatform plantPlatform in plantPlatforms)
                {
                    UpdatePlantPlatform(plantPlatform, currentTimeStamp, isRaining, growSpeedScale);
                }
            }
        }

        /// <summary>
        /// Runs the whole periodic pass on demand through PlantService, so the time elapsed since
        /// each platform's last update is applied at once.
        /// </summary>
        void UpdatePlantPlatformImmediately()
        {
            OnUpdatePerSixtyTick();
        }

        float CalculateGrowSpeed(IPlantPlatform plantPlatform)
        {
            float waterQuantity = plantPlatform.QuantityOfWater;
            // A platform that needs watering and is dry grows at its drought rate; every other
            // case grows at the normal factor of 1, which the caller then multiplies by the
            // difficulty scale.
            if (plantPlatform.NeedWatering && waterQuantity <= 0)
            {
                return plantPlatform.GrowthRateOfDrought;
            }
            return 1;
        }

        /// <summary>
        /// Order matters. Unplanted platforms only track reclaim expiry, and a finished crop is
        /// skipped. A crop that has reached 1 is marked finished on this pass and left alone. Only
        /// after these checks does the growth and water bookkeeping run.
        /// </summary>
        void UpdatePlantPlatform(IPlantPlatform plantPlatform, float currentTimeStamp, bool isRaining, float growSpeedScale)
        {
            //判断是否播种了
            if (!plantPlatform.Planted)
            {
                // 没播种，开始判断是否已经开垦
                // 如果已经开垦，杂草成长周期为24小时

                if (plantPlatform.NeedReclaimed && plantPlatform.HasReclaimed)
                {
                    uint currentTotalHours = TimeService.GetGameTotalSeconds() / 3600;
                    // Counts whole hours since reclaiming. With the default of 24, a plot
                    // reclaimed at hour 100 resets at hour 124 and fires the ReclaimRefresh event.
                    if ((currentTotalHours - plantPlatform.ReclaimStartHour) >= reclaimGrowWeedTotalHours)
                    {
                        //重置状态
                        plantPlatform.HasReclaimed = false;

                        //刷新植物状态
                        EventService.Trigger("ReclaimRefresh");
                    }
                }
                return;
            }

            // 已经播种了，如果结束了，直接忽略
            if (plantPlatform.Finished)
            {
                return;
            }

            if (plantPlatform.Progress >= 1f && !plantPlatform.Finished)
            {
                //成长完毕
                plantPlatform.Finished = true;
                return;
            }

            if (plantPlatform.Progress < 1f)
            {
                // Seconds since the last progress update; the same delta drives both growth and
                // water drain below.
                float deltaTime = currentTimeStamp - plantPlatform.LastUpdateProgressTime;
                float speed = CalculateGrowSpeed(plantPlatform) * growSpeedScale;

                var plantData = plantDatabase.GetData(plantPlatform.PlantId);

                // The plant data's maturity field is treated as days. For a 2-day crop with speed
                // 1 and 3600 elapsed seconds, progress rises by 3600 / 172800, about 0.021.
                float deltaProgress = speed * deltaTime / (plantData.成熟时间天 * 60 * 60 * 24);

                plantPlatform.Progress += deltaProgress;
                plantPlatform.LastUpdateProgressTime = TimeService.GetGameTotalSeconds();
                if (plantPlatform.Progress > 1f)
                {
                    plantPlatform.Progress = 1f;
                }


                //有雨就会填充水量
                //否则消耗水量
                if (isRaining)
                {
                    // Growth above already used the water level from before this pass, so rain or
                    // drain here only affects the next pass's drought check.
                    plantPlatform.QuantityOfWater = 999f;
                }
                else
                {
                    if (plantPlatform.QuantityOfWater > 0)
                    {
                        // The hourly rate is spread per second. With the default of 4 per hour and
                        // 1800 elapsed seconds, 2 units are removed, and the result is floored at
                        // 0.
                        float waterDecrement = deltaTime * (waterDropRatePerHour / 3600);
                        float leftWaterQuantity = plantPlatform.QuantityOfWater - waterDecrement;
                        if (leftWaterQuantity < 0)
                        {
                            leftWaterQuantity = 0;
                        }
                        plantPlatform.QuantityOfWater = leftWaterQuantity;
                    }
                }
            }
        }

        int GetHarvestRemainingDays(string plantId, uint startTime, float progress)
        {
            float growSpeedScale = difficultySystem.GetResourceRegrowthSpeedScale();
            var plantData = plantDatabase.GetData(plantId);
            // Remaining growth time in seconds at the normal rate, without the drought rate. A
            // 4-day crop with scale 2 at progress 0.5 needs 4 / 2 * 0.5 = 1 day, or 86400 seconds.
            float totalNeedSeconds = (plantData.成熟时间天 / growSpeedScale) * (1 - progress) * 24 * 60 * 60;
            uint currentTimeStamp = TimeService.GetGameTotalSeconds();
            // Converts the finish time to fractional days. At a clock of 907200 seconds (10.5
            // days) plus 86400, this gives 11.5; if the current day is 10, the result is ceil(1.5)
            // = 2.
            float futureTime = (totalNeedSeconds + currentTimeStamp) / 60 / 60 / 24;
            int currentDay = TimeService.GetCurrentDay();
            int harvestRemainDays = Mathf.CeilToInt(futureTime - currentDay);
            return harvestRemainDays;
        }

        PlantData GetPlantData(string plantId)
        {
            return plantDatabase.GetData(plantId);
        }

        float GetWaterDropRatePerHour()
        {
            return waterDropRatePerHour;
        }
    }
}

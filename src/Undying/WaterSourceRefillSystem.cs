/*
 * A game system that advances water sources over time. When it starts running, it gathers each
 * level's sources through WorldService into a dictionary that is cleared on load. Every sixty
 * ticks it passes 60 ticks to the sources that are allowed to refill.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying.Service;
using Undying.GameSystem;
using Undying.Weather;
using Undying.World;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Water/WaterSourceRefillSystem")]
    public class WaterSourceRefillSystem : GameSystemBase
    {
        readonly Dictionary<Level, List<IWaterSource>> _waterSourceDic = new Dictionary<Level, List<IWaterSource>>();

        protected override void OnLoad()
        {
            _waterSourceDic.Clear();
        }

        protected override void OnStartRunning()
        {
            GatherWaterSources();
        }

        void GatherWaterSources()
        {
            WorldService.GatherActors(_waterSourceDic);
        }

        protected override void OnUpdatePerSixtyTick()
        {
            UpdateTicks(60);
        }

        void UpdateTicks(uint ticks)
        {
            foreach (var kv in _waterSourceDic)
            {
                var levelID = kv.Key.levelId;

                var sources = kv.Value;

                var weatherState = WeatherService.GetLevelRainState(levelID);

                // Both Rain and HeavyRain count as rain for refilling.
                bool rain = (weatherState == WeatherStateType.Rain) || (weatherState == WeatherStateType.HeavyRain);

                foreach (var source in sources)
                {
                    if (source == null)
                    {
                        continue;
                    }

                    // Sources with the condition None always refill, Rain sources refill only
                    // while their level has rain, and any other condition never refills here.
                    if (source.RefillCondition == WaterRefillCondition.None || (source.RefillCondition == WaterRefillCondition.Rain && rain))
                    {
                        source.PassTime(ticks);
                    }
                }
            }
        }
    }
}

/*
 * Drains the home power source for the powered devices in the house levels and publishes whether
 * the house has power. OnLoad points the World and Electricity service hooks at this system,
 * OnStartRunning waits for the save to load before caching devices, and each sixty-tick update
 * charges their summed cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using Undying.GameSystem;
using Undying.World;
using Undying.Service;
using UnityEngine;

namespace Undying.Actor
{
    [CreateAssetMenu(menuName = "Undying/Systems/Electricity/ElectricitySystem")]
    public class ElectricitySystem : GameSystemBase
    {
        [SerializeField] private BoolVariable houseHasPower;
        [SerializeField] HomePowerSource homePowerSource;

        private IDeviceActor[] _devicesCache;

        private float RemainPower => homePowerSource.RemainingPower;
        protected override void OnLoad()
        {
            WorldService.GetHomeRemainPowerImpl = GetHomeRemainPower;
            ElectricityService.GetRemainPowerImpl = GetHomeRemainPower;
            ElectricityService.GetInfinitePowerImpl = GetInfinitePower;
        }

        /// <summary>
        /// Device collection waits for SaveService.SaveLoaded, so the cache stays null until then,
        /// and devices added later are not picked up.
        /// </summary>
        protected override async void OnStartRunning()
        {
            while (SaveService.SaveLoaded == false)
            {
                await Task.Yield();
            }
            _devicesCache = CollectDevices();
        }

        protected override void OnUpdatePerSixtyTick()
        {
            // Charges once per sixty ticks. Example: devices costing 0.5 and 1.5 per tick sum to
            // 2, so 120 is drawn.
            const int NumOfTick = 60;
            // No charge is made while the source cannot provide power.
            if (homePowerSource.CanProvidePower)
            {
                float perTickCost = 0;
                foreach (var deviceActor in _devicesCache)
                {
                    perTickCost += deviceActor.PowerCostPerTick;
                }

                float aMinuteCost = perTickCost * NumOfTick;
                homePowerSource.CostPowerAsMuchAsPossible(aMinuteCost);
            }

            // Set on every update, including when nothing was charged.
            houseHasPower.Value = homePowerSource.CanProvidePower;
        }
        
        float GetHomeRemainPower()
        {
            return RemainPower;
        }

        bool GetInfinitePower()
        {
            return homePowerSource.InfinitePower;
        }

        /// <summary>
        /// Only the two named house levels are scanned, and only if the world currently contains
        /// them.
        /// </summary>
        IDeviceActor[] CollectDevices()
        {
            var devices = new List<IDeviceActor>();
            
            var levels = new List<ILevel>();
            if (GameWorldBase.Instance.ContainLevel("AnLing_House_L1"))
            {
                levels.Add(GameWorldBase.Instance.levels["AnLing_House_L1"]);
            }
            if (GameWorldBase.Instance.ContainLevel("AnLing_House_L2"))
            {
                levels.Add(GameWorldBase.Instance.levels["AnLing_House_L2"]);
            }
            
            foreach (var level in levels)
            {
                foreach (var kv in level.Actors)
                {
                    var actor = kv.Value;
                    if (actor is IDeviceActor deviceActor)
                    {
                        devices.Add(deviceActor);
                    }
                }
            }
            
            return devices.ToArray();
        }
    }
}

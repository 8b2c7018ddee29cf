/*
 * Static facade for plant queries. Most members forward to a delegate field that other code
 * assigns, so results depend entirely on that assignment. Calling a method before its delegate is
 * set throws a NullReferenceException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Undying.GameCharacter.Player;

namespace Undying.Actor
{
    public static class PlantService
    {
        /// <summary>
        /// Implementation slots that are plain public fields, so the last assignment replaces any
        /// earlier one.
        /// </summary>
        public static Func<string, PlantData> GetPlantDataImpl;
        public static Func<float> GetWaterDropRatePerHourImpl;
        public static List<PlantData> GetPlayerCanPlantList(IPlantPlatformBehaviour plantPlatform, IPlayer player)
        {
            return plantPlatform.PlantDatas.Where(v =>
            {
                var seed = v.种子;
                return true;
            }).ToList();
        }
        public static Action UpdatePlantPlatformImmediatelyImpl;
        public static void UpdatePlantPlatformImmediately() => UpdatePlantPlatformImmediatelyImpl();
        public static PlantData GetPlantData(string plantId)
        {
            return GetPlantDataImpl(plantId);
        }
        public static float GetWaterDropRatePerHour()
        {
            return GetWaterDropRatePerHourImpl();
        }
        public static Func<string, uint, float, int> GetHarvestRemainingDaysImpl;
        public static int GetHarvestRemainingDays(string plantId, uint startTime, float progress)
        {
            return GetHarvestRemainingDaysImpl(plantId, startTime, progress);
        }
    }
}

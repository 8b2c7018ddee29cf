/*
 * Holds the saved state of one farm plot: watering, drought growth modifier, reclaim status and
 * the plant task. Finished, Progress and LastUpdateProgressTime, plus the planted and plant-id
 * reads, pass through to task, so a task must be assigned before they are used. Breaking the plot
 * resets the task and gives back one seed of the planted crop.
 */
using System;
using Undying.Item;
using UnityEngine;
using UnityEngine.Events;

namespace Undying.Actor
{
    [Serializable]
    public class PlantPlatform : GameActor, IPlantPlatform, IFacility
    {
        public bool needWatering;
        
        //控制农田因为旱涝比率增加生长
        public float growthRateOfDrought;
        
        public float quantityOfWater = 0;
        public Plants.PlantTask task;
        public bool needReclaimed;
        public bool hasReclaimed = false;

        [SerializeField] private uint reclaimStartHour;//开始退化的小时

        public uint ReclaimStartHour
        {
            get => reclaimStartHour;
            set =>  reclaimStartHour = value;
        }

        public bool Finished
        {
            get => task.Finished;
            set => task.Finished = value;
        }

        public float Progress
        {
            get => task.Progress;
            set => task.Progress = value;
        }

        public uint LastUpdateProgressTime
        {
            get => task.LastUpdateProgressTime;
            set => task.LastUpdateProgressTime = value;
        }

        public float QuantityOfWater
        {
            get => quantityOfWater;
            set => quantityOfWater = value;
        }

        public string PlantId => task.PlantId;
        public bool NeedWatering => needWatering;

        public float GrowthRateOfDrought => growthRateOfDrought;

        public bool Planted => task.Planted;
        public bool NeedReclaimed => needReclaimed;

        public bool Breakable => true;
        /// <summary>
        /// Returns one seed of the current plant's species when something is planted. An empty plot
        /// returns nothing.
        /// </summary>
        public ItemInfo[] ReturnMaterialsWhenBroken
        {
            get
            {
                if (task.Planted)
                {
                    var plantData = PlantService.GetPlantData(task.PlantId);
                    return new []{Service.ItemService.CreateItemInfo(plantData.种子, 1)};
                }
                return Array.Empty<ItemInfo>();
            }
        }

        public bool Fine => task.Planted;
        public string FacilityNameTerm => facilityNameTerm;
        public string facilityNameTerm;

        /// <summary>
        /// Only the plant task is reset. Water, reclaim and drought fields keep their values.
        /// </summary>
        public void Break()
        {
            task.Reset();

        }

        public bool HasReclaimed
        {
            get => hasReclaimed;
            set
            {
                // Setting the same value again does nothing, so the reclaim start hour is not
                // overwritten by repeated true assignments.
                if (hasReclaimed == value) return;
                hasReclaimed = value;
                if (value)
                {
                    // Integer division stores whole game hours: 7250 total seconds gives hour 2.
                    ReclaimStartHour = Service.TimeService.GetGameTotalSeconds()/3600;
                }
            }
        }
    }
}

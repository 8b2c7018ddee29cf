/*
 * Serializable save record for a water facility: capacity, current water, broken state and refill
 * settings. PassTime adds refill progress in proportion to elapsed time while below capacity, and
 * resets it to zero once full. Turning progress into water is done by the bound behaviour.
 */
using System;
using Sirenix.OdinInspector;
using Undying.Actor;
using Undying.Entity;
using Undying.Item;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Undying.Service;

namespace Undying
{
    [Serializable]
    public class WaterSource : GameActor, IWaterSource, IFacility
    {
        public uint maxWaterCount;
        public bool broken;
        public uint waterCount;
        public float refillProgress;
        public WaterRefillCondition refillCondition;
        public float refillRate;
        public bool breakable;
        public ItemInfo[] returnMaterialsWhenBroken;
        public string facilityNameTerm;

        public bool Breakable => breakable;
        public ItemInfo[] ReturnMaterialsWhenBroken => returnMaterialsWhenBroken;
        public bool Fine => !broken;
        public string FacilityNameTerm => facilityNameTerm;

        public void Break()
        {
            broken = true;
        }

        public WaterRefillCondition RefillCondition => refillCondition;

        /// <summary>
        /// Example: rate 0.1 over 20 time units adds 2 progress.
        /// </summary>
        public void PassTime(uint time)
        {
            if (waterCount < maxWaterCount)
            {
                refillProgress += refillRate * time;
            }
            else
            {
                refillProgress = 0;
            }
        }
    }
}

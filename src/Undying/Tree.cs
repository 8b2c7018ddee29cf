/*
 * Holds a tree's saved health and regrowth data. Grow refills hp to maxHp and fires RegrowAction
 * only for a felled tree (hp at or below 0) once currentTime is past dontRespawnUntil, and only
 * when the tree grows in rain and it is raining.
 */
using System;
using Undying.Actor;
using UnityEngine;

namespace Undying
{

    [Serializable]
    public class Tree : GameActor, IGrowable
    {
        public int hp;
        public int maxHp;
        
        public bool growWhenRaining;
        public uint lastGrowUpdateTimeStamp;
        public uint dontRespawnUntil;

        public bool GrowWhenRaining => growWhenRaining;

        public uint LastGrowUpdateTimeStamp{
            get => lastGrowUpdateTimeStamp;
            set => lastGrowUpdateTimeStamp = value;
        }
        public event Action RegrowAction;
        
        public void Grow(uint deltaTime, uint currentTime, bool raining, float growSpeedScale){
            if(hp <= 0 && currentTime > dontRespawnUntil && (GrowWhenRaining & raining)){
                hp = maxHp;
                RegrowAction?.Invoke();
            }
        }
    }
}

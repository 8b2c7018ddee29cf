/*
 * Facility actor whose level acts as durability: it counts as fine while level is above zero, and
 * each Break lowers it by one.
 */
using System;
using UnityEngine;
using Undying.Actor;
using Undying.Item;
using Undying.Service;
using Object = UnityEngine.Object;

namespace Undying
{
    [Serializable]
    public class DisassmblePatform : GameActor, IFacility
    {
        public ItemInfo disassemblingItem;
        public ItemInfo mendingItem;
        public ItemInfo enhancingItem;
            
        public int level;
        public int efficiencyLevel;
            
        public ItemInfo[] returnMaterialsWhenBroken;

        public bool Breakable => true;
        public ItemInfo[] ReturnMaterialsWhenBroken => returnMaterialsWhenBroken;

        public bool Fine => level > 0;
        public void Break()
        {
            // No floor, so from level 1 one Break gives 0 and Fine turns false; further breaks go
            // negative.
            level--;
        }
            
        public string facilityNameTerm;
        public string FacilityNameTerm => facilityNameTerm;
    }
}

/*
 * Holds a cook platform's saved facility state: upgrade levels, power need and the materials
 * returned on breaking; Break lowers Level by one and Fine stays true while Level is above zero.
 */
using System;
using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    [Serializable]
    public class CookPlatform:GameActor,IFacility
    {
        public int Level;

        public int efficiencyLevel;

        public int utilizationLevel;
        
        public int subLevel;
        public int subLevelNew;
        public bool partInstalled;

        public bool needPower;

        public ItemInfo[] returnMaterialsWhenBroken;
        public string facilityNameTerm;
        
        public bool Breakable => true;
        
        public ItemInfo[] ReturnMaterialsWhenBroken => returnMaterialsWhenBroken;
        public bool Fine => Level > 0;
        
        public string FacilityNameTerm => facilityNameTerm;
        
        public void Break()
        {
            // Example: Level 1 becomes 0 and Fine turns false.
            Level--;
        }
        
        

    }
    
    [Serializable]
    public class UpgradeInfo
    {
        public UpgradeOption _option;
        
        public CraftPlatformData _upgradeData;
    }
    
    
}

/*
 * Holds a crafting platform's saved upgrade levels and flags and exposes them through the facility
 * interface as something that can break.
 */
using System;

namespace Undying.Actor
{
    [Serializable]
    public class CraftPlatform : GameActor, IFacility
    {
        public int level = 0;
        public int subLevel;
        public int efficiencyLevel;
        public int utilizationLevel;
        public bool partInstalled;
        public bool canCostPower;
        public Item.ItemInfo[] returnMaterialsWhenBroken;
        public string facilityNameTerm;

        public bool Breakable => true;

        public Item.ItemInfo[] ReturnMaterialsWhenBroken => returnMaterialsWhenBroken;

        /// <summary>
        /// Fine holds only while level is above zero; a level 1 platform stops being fine after one
        /// Break, which lowers level by one.
        /// </summary>
        public bool Fine => level > 0;

        public string FacilityNameTerm => facilityNameTerm;

        public void Break()
        {
            level--;
        }
    }
}

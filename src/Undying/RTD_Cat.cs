using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// The cat's saved state: where it is and where it is going, the food in its bowl, what it has
    /// been fed and given back, and today's petting.
    /// </summary>
    [Serializable]
    public class RTD_Cat
    {
        public string catAtLevel;
        public string tempMoveToLevel;
        public uint changeSceneTimeStamp;
        public bool firstPicked;
        public bool canTouchCatPerDay;
        public bool canReturnCatFood;
        public bool haveNewFoodInBowl;
        public string haveSleepReward;
        public string catFoodItemId;
        public int catFoodCount;
        public int catFoodFresh;
        public HashSet<string> foodRecipes = new HashSet<string>();
        public HashSet<string> triggerRewardFoodList = new HashSet<string>();
    }
}

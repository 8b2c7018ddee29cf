/*
 * Decides from an NPC's behavior data and a day number whether the NPC is outside its scheduled
 * time and whether it should go to rest. Both checks first branch on _alwaysStay, then hand each
 * _activeTimes entry to ActiveTeamDataService. CheckLostTime also returns false while
 * WeatherSystem reports rain.
 */
using Undying.Weather;
using UnityEngine;

namespace Undying
{
    public static class NPCData_BehaviorService
    {
        /// <summary>
        /// 是否丢失（强制生活剩余时间内，其他时间 回家，比如酒馆吧台后面的酒保，非自由走动的NPC，属于强制剩余时间内，其他时间 回家）
        /// </summary>
        public static bool CheckLostTime(int day, NPCData_Behavior timeData)
        {
            var loseResult = true;

            // Fixed-post NPCs ignore weather and active times. Lost is true only when day falls
            // outside the inclusive range _stayStartDay to _stayEndDay; for example, start 3 and
            // end 5 give false for days 3 to 5.
            if (timeData._alwaysStay)
            {
                if (day < timeData._stayStartDay || day > timeData._stayEndDay)
                {
                    return true;
                }
                
                return false;
            }

            if (WeatherSystem.GetIsRaining())
            {
                return false;
            }
            
            // One active time saying "not lost" is enough for false. There is no break, so every
            // entry is still checked. An empty array returns true.
            for (int i = 0; i < timeData._activeTimes.Length; ++i) 
            {
                var restTime = timeData._activeTimes[i];

                if (ActiveTeamDataService.CheckLostTime(day, restTime) == false)
                {
                    loseResult = false;
                }
            }

            return loseResult;
        }

        /// <summary>
        /// 是否需要投宿（自由行动，到时间后，回家）
        /// </summary>
        public static bool CheckRestTime(int day, uint gameTotalSeconds, NPCData_Behavior timeData)
        {
            var restResult = true;
 
            if (timeData._alwaysStay)
            {
                restResult = false;
                return restResult;
            }
 
            // Rest is needed only when every active time agrees. The first false ends the loop,
            // and an empty array returns true.
            for (int i = 0; i < timeData._activeTimes.Length; ++i)
            {
                var restTime = timeData._activeTimes[i];

                if (ActiveTeamDataService.CheckRestTime(day, gameTotalSeconds, restTime) == false)
                {
                    restResult = false;
                    break;
                }
            }

            return restResult;
        }
    }
}

/*
 * Decides from an NPC's ActiveTimeData whether it is active on a given day and hour. CheckLostTime
 * is the day-level gate. CheckRestTime and CheckActiveTimeData call it first and look at hours
 * only when it returns false. GetNextUpdateBagTime turns a day and an end hour into a timestamp in
 * seconds.
 */
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public static class ActiveTeamDataService
    {
        /// <summary>
        /// Returns false only when day lies in the window and, if _CD is positive, (day - start) is
        /// a multiple of _CD. The window includes start and excludes end, and a negative end leaves
        /// it open-ended. Any other day returns true.
        /// </summary>
        public static bool CheckLostTime(int day, NPCData_Behavior.ActiveTimeData timeData)
        {
            var start = timeData._startDay;
            var end = timeData._endDay;
            var cd = timeData._CD;
            var lostDateTime = false;
            
            //与当前日期比较，丢失时已过日期
            if (end >= 0)
            {
                lostDateTime = day >= start && day < end;
            }
            else
            {
                lostDateTime = day >= start;
            }

            if (!lostDateTime)
            {
                return true;
            }

            //已经是行动结算的日期后
            if (cd > 0)
            {
                // Example: start 2, end 10, CD 3. Day 5 gives 3 % 3 = 0, so the result is false.
                // Day 6 gives 1 and returns true. Day 10 is already outside the window and returns
                // true.
                var remain = (day - start) % cd;
                if (remain != 0)
                {
                    //与当前日期比较，丢失时冷却已结束，可以回来
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the day gate passes, or when the current hour from TimeService falls
        /// outside [startHour, endHour).
        /// </summary>
        public static bool CheckRestTime(int day, uint gameTotalSeconds, NPCData_Behavior.ActiveTimeData timeData)
        {
            if (CheckLostTime(day, timeData))
            {
                return true;
            }
            //与当前小时比较，丢失时回来时间已经结束
            var startHour = timeData._startHour;
            var endHour = timeData._endHour;
            var currentHour = TimeService.GetCurrentHour();
            var inActiveTime = false;
            var inDayPlus = (float)currentHour >= startHour && (float)currentHour < endHour;
            // Testing the hour plus 24 covers windows whose end hour runs past midnight. With
            // start 22 and end 26 at hour 1, the shifted hour 25 is inside, so the method returns
            // false.
            var inDayNextDay = (float)(currentHour + 24) >= startHour && (float)(currentHour + 24) < endHour;

            if (inDayPlus || inDayNextDay)
            {
                inActiveTime = true;
            }
            return !inActiveTime;
        }

        /// <summary>
        /// Days count from 1, so day 1 adds no offset. Example: day 3 with end hour 18 gives 2 *
        /// 86400 + 18 * 3600 = 237600 seconds.
        /// </summary>
        public static float GetNextUpdateBagTime(uint day, NPCData_Behavior.ActiveTimeData timeData)
        {
            var end = timeData._endHour * 3600;
            var startTime = (day - 1) * 24 * 3600;
            var result = end + startTime;
            Debug.Log("NextUpdateBag:" + result + " = DAY:" + day + ", HOUR:" + timeData._endHour);
            return result;
        }

        public static bool CheckActiveTimeData(int day, uint gameTotalSeconds, NPCData_Behavior.ActiveTimeData timeData)
        {
            if (CheckLostTime(day, timeData))
            {
                return false;
            }
            // Here the day offset is day * 86400 with no minus one. Both bounds of this window are
            // inclusive.
            var start = timeData._startHour * 3600 + day * 24 * 3600;
            var end = timeData._endHour * 3600 + day * 24 * 3600;

            // Outside that window, the same window one day earlier is tried with exclusive bounds.
            // This way a window like 22 to 26 still matches the early hours after midnight.
            if (gameTotalSeconds < start || gameTotalSeconds > end)
            {
                //跨24时的可以算在同一天
                if (gameTotalSeconds > start - 24 * 3600 && gameTotalSeconds < end - 24 * 3600)
                {
                    return true;
                }
                return false;
            }
            return true;
        }
    }
}

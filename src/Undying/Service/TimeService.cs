using System;

namespace Undying.Service
{
    /// <summary>
    /// Static facade over the game clock: the world's total game seconds (one tick a second),
    /// kept by the time systems through the *Impl delegates. Day 1 starts at second 0.
    /// </summary>
    public static class TimeService
    {
        public const uint SecondsPerDay = 86400;

        public static Func<bool> CheckIsPassingTimeImpl;
        public static Func<uint> GetGameTotalSecondsImpl;
        public static Action<uint> SetGameTotalSecondsImpl;
        public static Action<uint> PassTimeSecondsImpl;

        public static uint GetGameTotalSeconds()
        {
            return GetGameTotalSecondsImpl != null ? GetGameTotalSecondsImpl() : 0;
        }

        /// <summary>
        /// True while a time skip is being processed.
        /// </summary>
        public static bool CheckIsPassingTime()
        {
            return CheckIsPassingTimeImpl != null && CheckIsPassingTimeImpl();
        }

        public static int GetCurrentDay()
        {
            return (int)(GetGameTotalSeconds() / SecondsPerDay) + 1;
        }

        /// <summary>
        /// Seconds since the start of the current day.
        /// </summary>
        public static uint GetDayTotalSeconds()
        {
            return GetGameTotalSeconds() % SecondsPerDay;
        }

        public static uint GetDayTotalMinutes()
        {
            return GetDayTotalSeconds() / 60;
        }

        public static uint GetCurrentHour()
        {
            return GetDayTotalSeconds() / 3600;
        }

        public static uint GetCurrentMinutes()
        {
            return GetDayTotalSeconds() % 3600 / 60;
        }

        /// <summary>
        /// Game seconds that have passed since the given total.
        /// </summary>
        public static float GetTimeCountSeconds(uint startSeconds)
        {
            return (float)GetGameTotalSeconds() - startSeconds;
        }

        /// <summary>
        /// Lets the given game seconds pass, with everything that happens in them.
        /// </summary>
        public static void PassTime(uint seconds)
        {
            PassTimeSecondsImpl?.Invoke(seconds);
        }

        public static void PassTime_Hour(uint hours)
        {
            PassTime(hours * 3600);
        }

        /// <summary>
        /// Moves the clock to the given day, keeping the time of day.
        /// </summary>
        public static void SetCurrentDay(uint day)
        {
            uint dayStart = (day > 0 ? day - 1 : 0) * SecondsPerDay;
            SetGameTotalSecondsImpl?.Invoke(dayStart + GetDayTotalSeconds());
        }

        /// <summary>
        /// Moves the clock to the given second of the current day.
        /// </summary>
        public static void SetDayTime(uint daySeconds)
        {
            uint dayStart = GetGameTotalSeconds() - GetDayTotalSeconds();
            SetGameTotalSecondsImpl?.Invoke(dayStart + daySeconds % SecondsPerDay);
        }

        /// <summary>
        /// Splits a number of game seconds into whole days, hours, minutes and seconds.
        /// </summary>
        public static (int days, int hours, int minutes, int seconds) ConvertTicksToDateTime(int ticks)
        {
            int days = ticks / (int)SecondsPerDay;
            int rest = ticks % (int)SecondsPerDay;
            return (days, rest / 3600, rest % 3600 / 60, rest % 60);
        }
    }
}

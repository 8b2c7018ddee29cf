/*
 * Reports counts of the home's defenses and can ask for one to break at random, all through the
 * home system's delegates.
 */
using System;

namespace Undying.Service
{
    /// <summary>
    /// The home's defenses; the home system assigns the *Impl delegates.
    /// </summary>
    public static class HomeService
    {
        public static Func<int> GetCurrentBrokenCountImpl;
        public static Func<int> GetFixedDefenseCountImpl;
        public static Func<int> GetTotalDefenseCountImpl;
        public static Action RandomBreakOneDefenseImpl;

        /// <summary>
        /// The three count getters call their delegates directly, so they throw until assigned.
        /// Only RandomBreakOneDefense is skipped while its delegate is unset.
        /// </summary>
        public static int GetCurrentBrokenCount()
        {
            return GetCurrentBrokenCountImpl();
        }

        public static int GetFixedDefenseCount()
        {
            return GetFixedDefenseCountImpl();
        }

        public static int GetTotalDefenseCount()
        {
            return GetTotalDefenseCountImpl();
        }

        public static void RandomBreakOneDefense()
        {
            RandomBreakOneDefenseImpl?.Invoke();
        }
    }
}

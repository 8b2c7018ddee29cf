/*
 * Exposes the player car's move range, free move range, endurance, slot count, gasoline and level
 * as static getters. Each getter forwards to its own delegate field, so callers read these values
 * without holding a reference to whatever supplies them.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Undying
{
    public static class PlayerCarService
    {
        public static Func<int> GetMoveRangeImpl;
        public static Func<int> GetFreeMoveRangeImpl;
        public static Func<int> GetCurrentEnduranceImpl;
        public static Func<int> GetMaxEnduranceImpl;
        public static Func<int> GetCurrentSlotCountImpl;
        public static Func<int> GetCurrentGasolineCountImpl;
        public static Func<int> GetGasolineMaxCountImpl;
        public static Func<int> GetCurrentLevelImpl;

        public static int GetMoveRange()
        {
            // Invoking an unassigned delegate throws NullReferenceException, so each Impl field
            // must be assigned before its getter is called.
            return GetMoveRangeImpl.Invoke();
        }

        public static int GetFreeMoveRange()
        {
            return GetFreeMoveRangeImpl.Invoke();
        }

        public static int GetCurrentSlotCount()
        {
            return GetCurrentSlotCountImpl.Invoke();
        }

        public static int GetCurrentEndurance()
        {
            return GetCurrentEnduranceImpl.Invoke();
        }

        public static int GetMaxEndurance()
        {
            return GetMaxEnduranceImpl.Invoke();
        }

        public static int GetCurrentGasolineCount()
        {
            return GetCurrentGasolineCountImpl.Invoke();
        }

        public static int GetGasolineMaxCount()
        {
            return GetGasolineMaxCountImpl.Invoke();
        }

        public static int GetCurrentLevel()
        {
            return GetCurrentLevelImpl.Invoke();
        }
    }
}

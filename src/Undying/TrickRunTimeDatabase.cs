using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// A trick seen but not learned yet, with how many times it has been won towards learning it.
    /// </summary>
    [Serializable]
    public class LockedTrick
    {
        public int trickCounter;
    }

    /// <summary>
    /// A character's tricks as saved: the ones seen but locked, the ones learned, and of those the
    /// active and passive ones equipped or not.
    /// </summary>
    [Serializable]
    public class TrickRunTimeDatabase
    {
        public Dictionary<string, LockedTrick> lockedTrick = new Dictionary<string, LockedTrick>();
        public List<string> unlockedTrick = new List<string>();
        public List<string> equipedActiveTrick = new List<string>();
        public List<string> unEquipedActiveTrick = new List<string>();
        public List<string> equipedPassiveTrick = new List<string>();
        public List<string> unEquipedPassiveTrick = new List<string>();

        public bool TryGetLockedTrick(string trickId)
        {
            return lockedTrick.ContainsKey(trickId);
        }

        public bool TryGetUnLockedTrick(string trickId)
        {
            return unlockedTrick.Contains(trickId);
        }

        /// <summary>
        /// A trick already known, locked or learned, is left as it is.
        /// </summary>
        public void AddLockedTrick(string trickId)
        {
            if (TryGetLockedTrick(trickId) || TryGetUnLockedTrick(trickId))
            {
                return;
            }
            lockedTrick[trickId] = new LockedTrick();
        }

        public void UnlockTrick(string trickId)
        {
            lockedTrick.Remove(trickId);
            if (!unlockedTrick.Contains(trickId))
            {
                unlockedTrick.Add(trickId);
            }
        }

        public void AddUnEquipActiveTrick(string trickId)
        {
            AddOnce(unEquipedActiveTrick, equipedActiveTrick, trickId);
        }

        public void AddUnEquipPassiveTrick(string trickId)
        {
            AddOnce(unEquipedPassiveTrick, equipedPassiveTrick, trickId);
        }

        public void EquipActiveTrick(string trickId)
        {
            Move(unEquipedActiveTrick, equipedActiveTrick, trickId);
        }

        public void UnEquipActiveTrick(string trickId)
        {
            Move(equipedActiveTrick, unEquipedActiveTrick, trickId);
        }

        public void EquipPassiveTrick(string trickId)
        {
            Move(unEquipedPassiveTrick, equipedPassiveTrick, trickId);
        }

        public void UnEquipPassiveTrick(string trickId)
        {
            Move(equipedPassiveTrick, unEquipedPassiveTrick, trickId);
        }

        private static void AddOnce(List<string> target, List<string> other, string trickId)
        {
            if (!target.Contains(trickId) && !other.Contains(trickId))
            {
                target.Add(trickId);
            }
        }

        /// <summary>
        /// Only a trick in the source list moves; the order of the target list is kept.
        /// </summary>
        private static void Move(List<string> from, List<string> to, string trickId)
        {
            if (from.Remove(trickId) && !to.Contains(trickId))
            {
                to.Add(trickId);
            }
        }
    }
}

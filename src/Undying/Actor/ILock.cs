using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// Something locked that a worker opens over time, costing the item (or the item's endurance)
    /// that its config asks for.
    /// </summary>
    public interface ILock
    {
        GameObject GameObject { get; }

        GameObject LockedContent { get; }

        Transform AnlingAnchor { get; }

        Transform CodyAnchor { get; }

        string InteractId { get; }

        UnlockAnimationType AnimationType { get; }

        bool IsFix { get; }

        bool IsTwoPersonLock { get; }

        bool Unlocked { get; }

        bool Unlocking { get; }

        float UnLockTimeInMin { get; }

        bool NeedItemIsGroup { get; }

        string UnlockNeedItemIdOrGroupId { get; set; }

        int UnlockCostItemCount { get; }

        float UnlockCostItemEndurance { get; }

        bool WillCostItemCount { get; }

        bool WillCostItemEndurance { get; }

        void PlayerJoin(IWorker player, bool isHelp = false);

        void PlayerExit(IWorker player);

        void Unlock();

        bool GetJustUnlock();
    }

    public static class LockExtensions
    {
        /// <summary>
        /// The name a lock goes by in bubble talk: its object's name.
        /// </summary>
        public static string GetInteractLockName(this ILock theLock)
        {
            return theLock.GameObject.name;
        }
    }
}

using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// Something locked that a worker opens over time, costing the item (or the item's endurance)
    /// that its config asks for. A lock opened another way (a password box) keeps the defaults:
    /// no worker, no cost, anchored on itself.
    /// </summary>
    public interface ILock
    {
        GameObject GameObject { get; }

        GameObject LockedContent { get; }

        Transform AnlingAnchor => GameObject.transform;

        Transform CodyAnchor => GameObject.transform;

        string InteractId { get; }

        UnlockAnimationType AnimationType { get; }

        bool IsFix { get; }

        bool IsTwoPersonLock => false;

        bool Unlocked { get; }

        bool Unlocking { get; }

        float UnLockTimeInMin => 0f;

        bool NeedItemIsGroup => false;

        string UnlockNeedItemIdOrGroupId => string.Empty;

        int UnlockCostItemCount => 0;

        float UnlockCostItemEndurance { get; }

        bool WillCostItemCount => false;

        bool WillCostItemEndurance => false;

        void PlayerJoin(IWorker player, bool isHelp = false)
        {
        }

        void PlayerExit(IWorker player)
        {
        }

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

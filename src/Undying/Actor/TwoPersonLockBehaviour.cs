/*
 * Runs a lock that two workers open together, keeping its unlocked flag in the bound LockActor.
 * PlayerJoin records the main or helping worker, and StartUnlock marks the lock busy. EndUnlock
 * clears both workers and calls Unlock on success. Unlock saves the flag, raises OnUnLock and
 * plays the open timeline from its start; after a load with the flag already set, OnBind plays it
 * and jumps to its end instead.
 */
using System;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying.Actor
{
    /// <summary>
    /// A lock that takes two people: the main player joins from the front anchor, the partner as
    /// helper from the partner anchor, and it opens when the unlock ends with success.
    /// </summary>
    public class TwoPersonLockBehaviour : LockBehaviour, IInteractTarget, ILock, IProgressReader
    {
        [SerializeField] private string interactId = "InteractData_CoopUnlock_BarnDoor";
        [SerializeField] private string titleTerm = "Locked Door";
        [SerializeField] private UnlockAnimationType unlockAnimationType;
        [SerializeField] private float unlockTime = 5f;
        [SerializeField] private bool needItemIsGroup;
        [SerializeField] private string unlockNeedItemIdOrGroupId = string.Empty;
        [SerializeField] private bool willCostItemCount = true;
        [SerializeField] private int unlockCostItemCount = 1;
        [SerializeField] private bool willCostItemEndurance;
        [SerializeField] [Range(0, 100)] private float unlockCostItemEndurance = 100;
        [SerializeField] private Transform mainPlayerAnchor;
        [SerializeField] private Transform helperAnchor;
        [SerializeField] private PlayableDirector openAnimation;

        /// <summary>
        /// Set only by Unlock, so GetJustUnlock separates a lock opened in play from one loaded
        /// already open.
        /// </summary>
        private bool _justUnlocked;

        public event Action OnUnLock;

        public float _Progress { get; set; }

        public IWorker MainWorker { get; private set; }

        public IWorker HelpWorker { get; private set; }

        public GameObject GameObject => gameObject;

        public GameObject LockedContent { get; private set; }

        public Transform AnlingAnchor => mainPlayerAnchor != null ? mainPlayerAnchor : transform;

        public Transform CodyAnchor => helperAnchor != null ? helperAnchor : transform;

        public string InteractId => interactId;

        public UnlockAnimationType AnimationType => unlockAnimationType;

        /// <summary>
        /// Compares against one fixed interact id; any other id leaves IsFix false.
        /// </summary>
        public bool IsFix => InteractId == "InteractData_Repair_BrokenRamp";

        public bool IsTwoPersonLock => true;

        /// <summary>
        /// False while no actor is bound, so an unbound lock counts as locked.
        /// </summary>
        public bool Unlocked => lockActor != null && lockActor.unlocked;

        public bool Unlocking { get; private set; }

        public float UnLockTimeInMin => unlockTime;

        public bool NeedItemIsGroup => needItemIsGroup;

        public string UnlockNeedItemIdOrGroupId
        {
            get => unlockNeedItemIdOrGroupId;
            set => unlockNeedItemIdOrGroupId = value;
        }

        public int UnlockCostItemCount => unlockCostItemCount;

        public float UnlockCostItemEndurance => unlockCostItemEndurance;

        public bool WillCostItemCount => willCostItemCount;

        public bool WillCostItemEndurance => willCostItemEndurance;

        /// <summary>
        /// No interaction before the loader binds an actor, while unlocking, or once unlocked.
        /// </summary>
        public bool Available => lockActor != null && !Unlocked && !Unlocking;

        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = this as T;
            return target != null;
        }

        protected override void OnBind()
        {
            // Restores the opened look without Unlock, so OnUnLock is not raised and the
            // just-unlocked flag stays false.
            if (lockActor.unlocked)
            {
                SetOpenState(true);
            }
        }

        public void SetLockedContent(GameObject content)
        {
            LockedContent = content;
        }

        public Vector3 GetMainPlayerActionPosition()
        {
            return AnlingAnchor.position;
        }

        /// <summary>
        /// The main player faces the lock itself from its anchor.
        /// </summary>
        public Vector3 GetMainPlayerActionFaceToPosition()
        {
            return transform.position;
        }

        public void StartUnlock()
        {
            Unlocking = true;
        }

        /// <summary>
        /// Ends the work of both players; the lock opens only on success.
        /// </summary>
        public void EndUnlock(bool success)
        {
            if (success)
            {
                Unlock();
            }
            // Both workers are cleared even when the attempt fails.
            MainWorker = null;
            HelpWorker = null;
            Unlocking = false;
        }

        /// <summary>
        /// A second join on the same side replaces the earlier worker.
        /// </summary>
        public void PlayerJoin(IWorker player, bool isHelp)
        {
            if (isHelp)
            {
                HelpWorker = player;
            }
            else
            {
                MainWorker = player;
            }
        }

        public void PlayerExit(IWorker player)
        {
            // Checked separately, so a worker held in both slots leaves both.
            if (MainWorker == player)
            {
                MainWorker = null;
            }
            if (HelpWorker == player)
            {
                HelpWorker = null;
            }
        }

        public void Unlock()
        {
            // Writes to lockActor unchecked, so Bind must have run first.
            lockActor.unlocked = true;
            _justUnlocked = true;
            OnUnLock?.Invoke();
            SetOpenState(false);
        }

        public bool GetJustUnlock()
        {
            return _justUnlocked;
        }

        private void SetOpenState(bool jumpToEnd)
        {
            // Without a director or timeline asset, nothing plays, but the unlocked flag still
            // holds.
            if (openAnimation != null && openAnimation.playableAsset != null)
            {
                openAnimation.Play();
                if (jumpToEnd)
                {
                    // Setting time to the asset's duration shows the opened pose at once; for
                    // example, a 2-second timeline gets time 2.
                    openAnimation.time = openAnimation.playableAsset.duration;
                }
            }
        }
    }
}

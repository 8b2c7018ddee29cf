/*
 * Drives a three-number combination lock backed by a saved PasswordBox. Bind loads the correct
 * combination from the save service by pwdId, shows the opened pose if the box is already
 * unlocked, and fires onBind. TryPassword only compares a guess, so a caller must call Unlock
 * itself. Unlock marks the saved state open, plays the open animation from the start and fires
 * onUnlock. After that, interaction availability and the minimap proxy both turn off.
 */
using Undying;
using Undying.Actor;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Undying
{
    public class PasswordBoxBehaviour : MonoActorBehaviour<PasswordBox>, ILock, IWorkTarget, IInteractTarget, IMinimapActor
    {
        /// <summary>
        /// Key passed to SaveService.GetPassword to fetch this box's combination.
        /// </summary>
        [SerializeField]
        private string pwdId;

        [SerializeField]
        private PlayableDirector openAnimation;

        #region ILock

        public bool MinimapProxyActive => !Unlocked;

        private void Start()
        {
        }

        private void Update()
        {
        }

        #endregion

        private PasswordBox pBox;

        /// <summary>
        /// Expected combination, filled in Bind; each number stays zero until then.
        /// </summary>
        private int num1;
        private int num2;
        private int num3;

        [SerializeField]
        private UnityEvent onBind;

        [SerializeField]
        private UnityEvent onUnlock;


        public bool TryPassword(int num1, int num2, int num3)
        {
            // All three numbers must match in their positions.
            return this.num1 == num1
                    && this.num2 == num2
                    && this.num3 == num3;
        }

        public override void Bind(PasswordBox actor)
        {
            pBox = actor;
            if (pBox.unlocked)
            {
                // Setting time to the duration before Play shows the final opened pose instead of
                // replaying the opening.
                openAnimation.time = openAnimation.duration;
                openAnimation.Play();
            }

            (num1, num2, num3) = SaveService.GetPassword(pwdId);
            onBind?.Invoke();
        }

        public override PasswordBox Get_NewActor()
        {
            return new PasswordBox
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                unlocked = false
            };
        }

        /// <summary>
        /// Set only by Unlock and never read from the save, so a box loaded already unlocked
        /// reports false from GetJustUnlock.
        /// </summary>
        private bool justUnlock = false;

        #region IWorkTarget

        public float UnlockCostItemEndurance => 0;

        #endregion

        #region ILock

        /// <summary>
        /// Reports false until Bind has supplied the saved state.
        /// </summary>
        public bool Unlocked => pBox?.unlocked ?? false;

        public UnlockAnimationType AnimationType => UnlockAnimationType.WorkForward;

        public bool Unlocking => false;

        public string InteractTerm => null;

        public string InteractId => string.Empty;

        public bool CodyCanUnlock => false;

        public GameObject LockedContent => gameObject;

        public void Unlock()
        {
            justUnlock = true;
            // Dereferences pBox, so Bind must have run before Unlock.
            pBox.unlocked = true;
            openAnimation.time = 0;
            openAnimation.Play();
            onUnlock?.Invoke();
        }

        public bool GetJustUnlock()
        {
            return justUnlock;
        }

        #endregion

        public GameObject GameObject => gameObject;

        public bool IsFix => false;

        #region IInteractTarget

        public bool Available
        {
            get
            {
                if (pBox == null)
                {
                    return false;
                }

                return !pBox.unlocked;
            }
        }

        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            // Title is the translation of the coded lock term.
            return Language.GetTheTranslation("Interact_CodedLock_Title");
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }
        #endregion
    }
}

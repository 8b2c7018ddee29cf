/*
 * Drives the "being cared for" state of an HFSM character. CareContext pairs a carer with a care
 * target and holds a Caring flag. BeCareState receives that context through Setup and keeps the
 * state machine from leaving while the flag is set. On entry, the state plays an animation chosen
 * by its subclass against the partner. On each logic tick, it turns the partner player toward the
 * main player.
 */
using Undying.GameCharacter.Player;
using UnityEngine;
using Undying.Interaction;
using Undying.HFSM;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Shared between the carer and target for one care session; CanExit in BeCareState reads
    /// Caring, so the flag gates when the cared-for state may end.
    /// </summary>
    public class CareContext
    {
        private ICarer _carer;
        private ICareTarget _careTarget;

        public bool Caring { get; private set; }

        public CareContext(ICarer carer, ICareTarget careTarget)
        {
            _carer = carer;
            _careTarget = careTarget;
        }

        /// <summary>
        /// The flag is raised before the target is notified, so the target already sees Caring as
        /// true inside OnCareStart.
        /// </summary>
        public void CareStart()
        {
            Caring = true;
            _careTarget.OnCareStart(this);
        }

        /// <summary>
        /// Only clears the flag and does not notify the target; a BeCareState holding this context
        /// becomes exitable on its next CanExit check.
        /// </summary>
        public void CareEnd()
        {
            Caring = false;
        }
    }

    public abstract class BeCareState : GeneralState
    {
        [SerializeField]
        private GameObject partner;

        private CareContext _careContext;
        private IPartner _partner;
        private AnimationPlayer _usedAnimationPlayer;

        protected override bool NeedExitTime => true;

        protected override void Awake()
        {
            base.Awake();
            // Exit requests wait for CanExit instead of leaving at once, which is what lets an
            // active care session hold the state.
            this.State.needsExitTime = true;

            // The partner field must hold a GameObject with an IPartner component, or later Play
            // and Position calls fail.
            _partner = partner.GetComponent<IPartner>();
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            // OnStateEnter calls Play on the returned player, so a subclass override has to return
            // a non-null player.
            _usedAnimationPlayer = SelectAnimationPlayer();
            _usedAnimationPlayer.Play(default, _partner);
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);

            // Turns the partner player toward the main player at up to 360 degrees per second.
            // Zeroing y keeps the rotation on the horizontal plane.
            var codyTransform = CharacterService.GetPartnerPlayer().GetTransform();
            var codyPosition = CharacterService.GetMainPlayer().Position;
            var forward = codyPosition - _partner.Position;
            forward.y = 0;
            var targetRotation = Quaternion.LookRotation(forward);
            var direction = codyTransform.forward;
            direction.y = 0;
            codyTransform.rotation = Quaternion.RotateTowards(codyTransform.transform.rotation, targetRotation, Time.deltaTime * 360f);
            Vector3.Angle(direction, forward);
        }

        protected override bool CanExit(StateBase<string> state)
        {
            // With no context set, the state can always exit; with one, exit waits until CareEnd
            // clears Caring.
            return _careContext == null || !_careContext.Caring;
        }

        protected virtual AnimationPlayer SelectAnimationPlayer()
        {
            return null;
        }

        /// <summary>
        /// Call before entering, or CanExit ignores any care session.
        /// </summary>
        public void Setup(CareContext context)
        {
            _careContext = context;
        }
    }
}

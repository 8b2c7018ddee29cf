/*
 * Checks every physics step whether the main player and the partner may hold hands. Outside the
 * InGame state, or without both characters, it clears the shared forceHoldHands flag and
 * deactivates the controller. Otherwise it combines movie mode, distance (doubled while sneaking)
 * and both characters' CanHoldHands into _canInteract. That result produces _showTip, which
 * CheckInteract returns. When the hold-hands input is also pressed, it writes forceHoldHands.
 * OnInteract does nothing; the effect comes only through the flag.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Undying.Inventory;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying.Interaction
{
    public class ForceHoldHandsInteract : InteractOptionProvider
    {
        /// <summary>
        /// This is read as the current separation between the characters and compared against
        /// interactDistance.
        /// </summary>
        [SerializeField] private FloatReference distance = null;
        [SerializeField] private BoolReference forceHoldHands = null;
        [SerializeField] private HoldHandsController holdHandsController = null;
        [SerializeField] private StringVariable levelIdVariable = null;
        [SerializeField] private BoolVariable isMovieMode = null;
        [SerializeField] private float interactDistance = 2;
        [SerializeField] private float ikDistance = 1;
        /// <summary>
        /// When set, this bypasses reading the input, so the input counts as pressed on every
        /// check.
        /// </summary>
        [SerializeField] private bool alwaysInput = false;
        [SerializeField] private bool isRight = false;

        #region Private Field

        private bool _canInteract = false;

        private bool _holdHandsInput = false;

        private InteractTipGenerator _tipGenerator;
        private bool _showTip = false;

        public override string Description => _tipGenerator.Result;
        
        public override bool SneakCanInteract => true;

        #endregion

        private async void Start()
        {
            _tipGenerator = new InteractTipGenerator();
            // Polls once per frame until a main player exists. The generator is created first, so
            // Description can already be read while waiting.
            while (!CharacterService.MainPlayerExist)
            {
                await Task.Yield();
            }
            var mainPlayer = CharacterService.GetMainPlayer();
            // The tip names the other member: an AnLing player sees Cody, and any other player
            // sees AnLing.
            _tipGenerator.MemberType = mainPlayer.GetMemberType() == MemberType.AnLing
                ? MemberType.Cody
                : MemberType.AnLing;
            _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_HoldHand");
            _tipGenerator.IsHold = IsHold;
        }

        private void FixedUpdate()
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                forceHoldHands.Value = false;
                holdHandsController.HoldHandsActive = false;
                return;
            }
            var mainPlayer = CharacterService.GetMainPlayer();
            var anotherCharacter = CharacterService.GetPartnerPlayer();
            if (mainPlayer == null || anotherCharacter == null)
            {
                forceHoldHands.Value = false;
                holdHandsController.HoldHandsActive = false;
                _showTip = false;
                return;
            }
            bool mainPlayerSneak = mainPlayer.IsSneaking;
            // Interaction is blocked if any one of these holds: movie mode, being too far away, or
            // either character being unable to hold hands.
            if (isMovieMode.Value || !CheckInInteractDistance(mainPlayerSneak) || !mainPlayer.CanHoldHands || !anotherCharacter.CanHoldHands)
            {
                _canInteract = false;
            }
            else
            {
                _canInteract = true;
            }

            _showTip = false;
            if (_canInteract && !anotherCharacter.IsHoldHands)
            {
                _showTip = true;
            }
            else
            {
                _showTip = false;
            }
            // At home the tip is hidden unless the partner's current command exists, is running
            // and is interruptable. A null command also hides it.
            if (LevelService.CheckInHome() && anotherCharacter.CurrentCommand is not { Running: true } or not IInterruptableCommand)
            {
                _showTip = false;
            }
            // Because of short-circuiting, the input is read only while _canInteract is true.
            _holdHandsInput = _canInteract && CheckForceHoldHandsInput();
            forceHoldHands.Value = _holdHandsInput;
            
        }

        #region Private Method

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_HoldHand");
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return _showTip;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
        }

        private void OnDestroy()
        {
            // Clears the shared flag so it does not stay set after this component is removed.
            forceHoldHands.Value = false;
        }

        private bool CheckInInteractDistance(bool isSneaking)
        {
            // For example, with interactDistance 2, sneaking raises the limit to 4, so a
            // separation of 3 passes only while sneaking. The comparison is strict.
            if (distance.Value < interactDistance * (isSneaking ? 2 : 1))
            {
                return true;
            }

            return false;
        }

        public bool CheckForceHoldHandsInput()
        {
            if (alwaysInput) return true;
            // While the pointer hovers over the HUD, the input is treated as not pressed.
            if (InputService.CheckMouseHoverHud()) return false;
            return PlayerInputSystem.PlayerInput.MainPlayer.ForceHoldHands.ReadValue<float>() > 0;
        }

        private bool CheckAtHome()
        {
            return levelIdVariable.Value == "AnLing_House_L1" || levelIdVariable.Value == "AnLing_House_L2";
        }
        #endregion
    }
}

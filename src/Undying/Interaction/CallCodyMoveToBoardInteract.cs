/*
 * Toggles the partner between standing on a forklift board and leaving it. GetButtonString caches
 * the board and picks the Stand or Leave text from CodyOnBoard, and Description reads that cache
 * to pick the matching term. CheckInteract always returns false. OnCodyInteract makes a partner
 * already on board exit command mode. Otherwise it sends the partner to the board position in
 * command mode when that position is reachable, or shows a bubble when it is not.
 */
using System.Threading;
using Undying.GameCharacter.Player;
using Undying.Service;
using Vector3 = UnityEngine.Vector3;

namespace Undying.Interaction
{
    public class CallCodyMoveToBoardInteract : CallCodyInteractBase
    {
        /// <summary>
        /// Written only by GetButtonString. While it is still null, Description falls back to the
        /// Stand text.
        /// </summary>
        private ForkLiftBoardBehaviour _forkliftBoardCache;
        
        /// <summary>
        /// Reads the board cache, which is set when the button string is requested.
        /// </summary>
        public override string Description
        {
            get
            {
                var player = CharacterService.GetPartnerPlayer();
                return LanguageService.GetTranslation(
                    _forkliftBoardCache?.CodyOnBoard == true
                        ? InteractService.GetInteractDescriptionTerm("InteractData_Common_Forklift_Cody_Leave")
                        : InteractService.GetInteractDescriptionTerm("InteractData_Common_Forklift_Cody_Stand"));
            }
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is ForkLiftBoardBehaviour forklift)
            {
                _forkliftBoardCache = forklift;
                return InteractService.GetMainPlayerInteractButton(
                    forklift.CodyOnBoard
                    ? "InteractData_Common_Forklift_Cody_Leave"
                    : "InteractData_Common_Forklift_Cody_Stand");
            }
            
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is ForkLiftBoardBehaviour forklift)
            {
                if (forklift.CodyOnBoard)
                {
                    // Leaving the board is done by ending command mode, not by setting a new
                    // destination.
                    CharacterService.GetPartnerPlayer().ExitCommandMode();
                    return;
                }

                Vector3 boardPosition = forklift.ForkLift.BoardPosition;

                var partner = CharacterService.GetPartnerPlayer();
                // Reachability is checked first. An unreachable board leaves the partner's mode
                // unchanged and only shows the bubble.
                if (partner.CheckCanArrive(boardPosition))
                {
                    partner.EnterCommandMode();
                    partner.CommandDestination = boardPosition;
                }
                else
                {
                    // 说不能过去
                    DialogueService.ShowMemberDialogueBubble(partner.GetMemberType(), "UI_Forklift_NeedLiftLower");
                }
            }
        }
    }
}

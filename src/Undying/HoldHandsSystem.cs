/*
 * Game system asset for holding hands. On load it hands CheckAreHoldingHands to the hold-hand
 * service, so service queries are answered from the partner player's IsHoldHands flag. When it
 * starts running, it waits until the player has spawned and then caches both players'
 * HoldHandsController. If either player is missing, both controllers are cleared. TriggerHoldHands
 * asks Cody's AI to want to hold hands.
 */
using System.Threading.Tasks;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName="Undying/Systems/Character/HoldHandsSystem")]
    public class HoldHandsSystem : GameSystemBase
    {
        [SerializeField]
        private HoldHandService holdHandService;

        [SerializeField] 
        private bool updateHandTargetPosition = true;

        [SerializeField] 
        private bool drawGizmos;

        [SerializeField]
        private float mainPlayerHandIdleDistance = 0.5f;
        
        private Vector3 _mainPlayerHandTargetPos;

        private Vector3 _partnerHandTargetPos;
        
        private HoldHandsController _mainPlayerHHC;

        private HoldHandsController _partnerHHC;
        
        protected override void OnLoad()
        {
            holdHandService.CheckAreHoldingHandsImpl = CheckAreHoldingHands;
        }

        /// <summary>
        /// Async void: the caller does not wait, and the controllers stay null until spawning
        /// finishes and this method resumes.
        /// </summary>
        protected override async void OnStartRunning()
        {
            while (!Service.GameStateService.PlayerSpawned)
            {
                // Yields between checks instead of blocking, so the rest of the game keeps running
                // while it waits.
                await Task.Yield();
            }

            var mainPlayer = Service.CharacterService.GetMainPlayer();
            var partner = Service.CharacterService.GetPartnerPlayer();

            if (mainPlayer == null || partner == null)
            {
                _mainPlayerHHC = null;
                _partnerHHC = null;

                return;
            }
            
            _mainPlayerHHC = mainPlayer.GetTransform().GetComponent<HoldHandsController>();
            _partnerHHC = partner.GetTransform().GetComponent<HoldHandsController>();
        }
        
        protected override void OnUnload()
        {
            _mainPlayerHHC = null;
            _partnerHHC = null;
        }

        protected override void OnDrawGizmos()
        {
        }

        private bool CheckAreHoldingHands()
        {
            var partner = Service.CharacterService.GetPartnerPlayer();
            if (partner == null)
            {
                return false;
            }

            // With no partner player, hands are never reported as held.
            return partner.IsHoldHands;
        }

        public void TriggerHoldHands()
        {
            var cody = Service.CharacterService.GetCody();
            var codyAgent = cody.GetTransform().GetComponent<global::AIAgent>();
            // Setting the "WantHoldHands" state to 1 only raises the agent's desire. The AI
            // decides what to do with it.
            codyAgent.States.SetState("WantHoldHands", 1f);
        }
    }
}

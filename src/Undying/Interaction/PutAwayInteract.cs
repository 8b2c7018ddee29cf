/*
 * Picks a placed item back up: it checks that the main player can take the whole stack, plays the
 * put-away animation, then gives the player the item and removes the placement. A full bag shows a
 * bubble instead.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;

namespace Undying.Interaction
{
    public class PutAwayInteract : InteractOptionProvider
    {
        [SerializeField] private AnimationPlayer putAwayAnimationPlayer;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Pick");

        private InteractTipGenerator _tipGenerator;
        public override string Description => _tipGenerator.Result;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return false;
        }

        public override async void OnInteract(
            IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IPlacementInstance trapBehaviour)
            {
                var player = CharacterService.GetMainPlayer();
                var trapItem = trapBehaviour.PlacementItem;

                // The whole stack must fit; a player able to take 2 of a 3-item stack gets the
                // bag-full bubble and nothing moves.
                if (player.GetCanReceiveCount(trapItem.itemId) >= trapItem.count)
                {
                    var putAwayTask = putAwayAnimationPlayer.Play(default, player);
                    await putAwayTask;
                    // The item is given only after the animation finishes, and the placement is
                    // removed afterwards whatever TryReceiveItem reports.
                    player.TryReceiveItem(trapItem, out var _);
                    trapBehaviour.PutAway();
                }
                else
                {
                    DialogueService.ShowBagFullBubble(player.GetMemberType());
                }
            }
        }
    }
}

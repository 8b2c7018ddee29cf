/*
 * Main-player cook command that, after the shared completion, reports one interaction per output
 * item under the main player's member type and raises a Cody craft event with the output id and
 * count.
 */
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Service;
namespace Undying
{
    public class MainPlayerCodyCookCommand : MainPlayerCookCommand
    {
        public MainPlayerCodyCookCommand(IPlayer owner, UnityEngine.GameObject targetGameObject, bool isCleanWater, IMainPlayer mainPlayer, ICookPlatform cookPlatform, bool usePower, TimelineAnimationPlayerV2 animationPlayer)
            : base(owner, targetGameObject, isCleanWater, mainPlayer, cookPlatform, usePower, animationPlayer)
        {
        }
        protected override void OnComplete()
        {
            base.OnComplete();
            // The loop count equals the output count, so a yield of 2 means two interaction
            // events.
            for (int i = 0; i < output.count; i++)
            {
                EventService.TriggerInteract(CommandId, _mainPlayer.GetMemberType().ToString());
            }
            EventService.TriggerCodyCraftEvent(output.itemId, output.count);
        }
    }
}

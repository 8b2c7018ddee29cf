/*
 * Partner's cook command: after the shared completion, it reports one interaction per output item
 * under the owner's member type, then raises a Cody craft event with the output id and count.
 */
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Service;
namespace Undying
{
    public class PartnerCodyCookCommand : CookCommand
    {
        public PartnerCodyCookCommand(IPlayer owner, UnityEngine.GameObject targetGameObject, bool isCleanWater, ICookPlatform cookPlatform, bool usePower)
            : base(owner, targetGameObject, isCleanWater, cookPlatform, usePower)
        {
        }
        protected override void OnComplete()
        {
            base.OnComplete();
            for (int i = 0; i < output.count; i++)
            {
                EventService.TriggerInteract(CommandId, Owner.GetMemberType().ToString());
            }
            EventService.TriggerCodyCraftEvent(output.itemId, output.count);
        }
    }
}

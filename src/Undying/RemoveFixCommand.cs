/*
 * Player-owned command to remove the fix from an IFixableObjectBehaviour. It is learnable and
 * assistable, so a partner can join through OnPartnerJoin. Its command ID and assist anchor come
 * from the target. Accepting makes a Cody owner re-plan. Completing fires the target's interaction
 * event, tagged "Both" when a partner joined and otherwise with the main player's member type.
 */
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    public class RemoveFixCommand : LearnableGeneralCommand, IAssistableCommand
    {
        public IFixableObjectBehaviour Target { get; set; }
        public bool Assistable => true;

        public (Vector3, Vector3) AssistAnchor => (Target.Anchor.position, Target.Anchor.forward);
        public bool PartnerJoined { get; private set; }

        public void OnPartnerJoin()
        {
            PartnerJoined = true;
        }

        public string CommandId => Target.RemoveFixInteractId;

        public RemoveFixCommand(IPlayer owner, GameObject targetGameObject, IFixableObjectBehaviour fixableObject)
            : base(owner, targetGameObject)
        {
            Target = fixableObject;
        }
        
        public override GameObject TargetGameObject => Target.GameObject;

        protected override void BeforeAccept()
        {
            // The base BeforeAccept runs before the re-plan is requested.
            base.BeforeAccept();
            var codyPartner = Owner as CodyPartnerController;
            if (codyPartner != null)
            {
                codyPartner.ForceRePlan();
            }
        }

        protected override void OnComplete()
        {
            base.OnComplete();
            // The member type comes from the main player, not from Owner.
            EventService.TriggerInteract(Target.RemoveFixInteractId, PartnerJoined ? "Both": CharacterService.GetMainPlayer().GetMemberType().ToString());
        }
    }
}

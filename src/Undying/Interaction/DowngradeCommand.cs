/*
 * A general command for downgrading an IUpgradable target that a partner may assist. The partner
 * is placed at the target's anchor position and facing. When the command completes, it reports the
 * interaction as done by both players if the partner joined, and otherwise by the owner's member
 * type.
 */
namespace Undying.Interaction
{
    public class DowngradeCommand : LearnableInterruptableGeneralCommand, IAssistableCommand
    {
        private GameCharacter.Player.IPlayer _player;

        private IUpgradable _upgradeTarget;

        /// <summary>
        /// Set only through OnPartnerJoin and never cleared, so one join marks the whole command as
        /// shared.
        /// </summary>
        public bool PartnerJoined { get; private set; }
        
        public bool Assistable => true;

        public (UnityEngine.Vector3, UnityEngine.Vector3) AssistAnchor 
            => (_upgradeTarget.Anchor.position, _upgradeTarget.Anchor.forward);
        

        public void OnPartnerJoin()
        {
            PartnerJoined = true;
        }
        
        public DowngradeCommand(GameCharacter.Player.IPlayer owner, UnityEngine.GameObject targetGameObject,
            IUpgradable upgradeTarget) : base(owner, targetGameObject)
        {
            _player = owner;
            _upgradeTarget = upgradeTarget;
        }

        protected override void OnComplete()
        {
            base.OnComplete();
            
            // Reports "Both" when the partner joined; otherwise the owner's member type is the
            // reporter.
            Service.EventService.TriggerInteract(CommandId, PartnerJoined ? "Both" : _player.GetMemberType().ToString());
        }
        public string CommandId => "InteractData_Downgrade";
    }
}

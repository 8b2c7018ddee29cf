/*
 * Command for Cody to downgrade an IUpgradable. Callers set Target and Materials after
 * construction. On completion, each material entry is created as an item and offered to the team
 * inventory. Whatever does not fit is dropped near the owner, and then the downgrade interaction
 * event fires. Completed turns true after either completion or abort.
 */
using UnityEngine;
using Undying.GameCharacter;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    public class PartnerCodyDowngradeCommand : CharacterCommandBase
    {
        public IUpgradable Target;
        public ItemMaterial[] Materials;
        private bool _finished;

        public override bool Completed => _finished;

        /// <summary>
        /// Reads Target.Entity rather than the constructor's GameObject, so Target must be set
        /// before this is read.
        /// </summary>
        public override GameObject TargetGameObject => Target.Entity;
        
        public PartnerCodyDowngradeCommand(IPartner owner, GameObject targetGameObject) : base(owner, targetGameObject)
        {
        }

        protected override void BeforeAccept()
        {
            var codyPartner = Owner as CodyPartnerController;
            if (codyPartner != null)
            {
                codyPartner.ForceRePlan();
            }
        }

        protected override void OnComplete()
        {
            _finished = true;
            // Materials must be assigned by now; each entry becomes one item stack of its count.
            foreach (var itemMaterial in Materials)
            {
                var result = ItemService.CreateItemInfo(itemMaterial.itemId, itemMaterial.count);
                if (!InventoryService.TryReceiveTeamItem(result))
                {
                    // Items the team inventory refuses are scattered within a radius of 1 around
                    // the owner's position.
                    ItemService.DropItemAtCircleRandom(result, Owner.Position, 1.0f, true);
                }
            }
            
            EventService.TriggerInteract("InteractData_Downgrade", Owner.GetMemberType().ToString());
        }

        protected override void OnAbort()
        {
            _finished = true;
        }
    }
}

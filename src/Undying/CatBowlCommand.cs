/*
 * A partner command aimed at a cat bowl. Accepting it makes a CodyPartnerController owner replan,
 * and completing it returns food to the bowl under the owner's member type.
 */
using UnityEngine;

namespace Undying
{
    public class CatBowlCommand : CharacterCommandBase
    {
        /// <summary>
        /// Reports the bowl behaviour's own object rather than the targetGameObject handed to the
        /// base constructor.
        /// </summary>
        public override GameObject TargetGameObject => _target.gameObject;
        private readonly CatBowlBehaviour _target;

        public CatBowlCommand(IPartner owner, GameObject targetGameObject, CatBowlBehaviour target) : base(owner, targetGameObject)
        {
            _target = target;
        }

        protected override void BeforeAccept()
        {
            var partner = Owner as CodyPartnerController;
            partner?.ForceRePlan();
        }

        protected override void OnComplete()
        {
            _target.OnInteract_ReturnFood(Owner.GetMemberType());
        }
    }
}

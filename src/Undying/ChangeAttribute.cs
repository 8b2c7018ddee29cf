/*
 * Sets a player attribute or adds to it. OnStart takes the member type from targetObject's
 * AnlingMainCharacterController when targetObject is set, and from memberType otherwise. OnUpdate
 * then calls AnlingService for Anling and CodyService for any other member, using the attribute
 * enum's name as the key.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter;
using Undying.GameCharacter.Attribute;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [TaskCategory("Undying/Attribute")]
    public class ChangeAttribute : Action
    {
        [SerializeField]
        private GameObject targetObject;
        [SerializeField]
        private MemberType memberType;
        [SerializeField]
        private GameUserAttributesTypeEnumWarp attributeType;
        [SerializeField]
        private bool delta;
        [SerializeField]
        private float value;

        private MemberType targetMember;
        public override void OnStart()
        {
            if (targetObject != null)
            {
                var cmc = targetObject.GetComponent<AnlingMainCharacterController>();
                targetMember = cmc.GetMemberType();
            }
            else
            {
                targetMember = memberType;
            }
        }
        
        public override TaskStatus OnUpdate()
        {
            // With delta set, value is added to the current attribute, so a value of -10 lowers it
            // by 10; without delta, value replaces it.
            if (delta)
            {
                if (targetMember == MemberType.Anling)
                {
                    AnlingService.AddAttributeValue(attributeType.ToString(), value);

                }
                else
                {
                    // Every member other than Anling, not only Cody, lands in CodyService.
                    CodyService.AddAttributeValue(attributeType.ToString(), value);

                }
            }
            else
            {
                
                if (targetMember == MemberType.Anling)
                {
                    AnlingService.SetAttributeValue(attributeType.ToString(), value);

                }
                else
                {
                    CodyService.SetAttributeValue(attributeType.ToString(), value);

                }
            }
            
            return TaskStatus.Success;
        }
    }
}

/*
 * A base component for equipped items. Unity's Start forwards to the overridable OnStart hook, and
 * GetAnchorOffset returns the local pose of the child anchor that matches the character holding
 * the item.
 */
using Undying.GameCharacter;
using UnityEngine;

namespace Undying
{
    public abstract class EquipmentInstance : MonoBehaviour
    {
        private void Start()
        {
            OnStart();
        }

        protected virtual void OnStart()
        {
        }

        public virtual (Vector3 localPosition, Quaternion localRotation) GetAnchorOffset(MemberType memberType)
        {
            Transform anchor = null;

            // Anling and Cody each have a named child, and every other member type uses
            // NPC_Anchor. Find looks up direct children by name, so a missing child gives null.
            // The fallbacks below then try Anling_Anchor first and this object's own local pose
            // last.
            switch (memberType)
            {
                case MemberType.Anling:
                    anchor = transform.Find("Anling_Anchor");
                    break;

                case MemberType.Cody:
                    anchor = transform.Find("Cody_Anchor");
                    break;

                default:
                    anchor = transform.Find("NPC_Anchor");
                    break;
            }


            if (anchor is null)
            {
                anchor = anchor = transform.Find("Anling_Anchor");
            }

            if (anchor is null) // 返回自身的位置
            {
                anchor = transform;
            }

            return (anchor.localPosition, anchor.localRotation);
        }
    }
}

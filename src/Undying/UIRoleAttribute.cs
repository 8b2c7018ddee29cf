/*
 * Returns the attribute view for an attribute id: Hp, Hunger, Thirsty, Virus and Health each map
 * to one serialized view, and any other id falls back to the Hp view.
 */
using UnityEngine;

namespace Undying
{
    public class UIRoleAttribute : MonoBehaviour
    {
        [SerializeField] private AttributeViewBase hpAttributeView;

        [SerializeField] private AttributeViewBase hungerAttributeView;

        [SerializeField] private AttributeViewBase thirstyAttributeView;

        [SerializeField] private AttributeViewBase infectionAttributeView;

        [SerializeField] private AttributeViewBase healthAttributeView;

        public AttributeViewBase GetAttributeView(string attributeId)
        {
            switch (attributeId)
            {
                case "Hp":
                    return hpAttributeView;
                case "Hunger":
                    return hungerAttributeView;
                case "Thirsty":
                    return thirstyAttributeView;
                case "Virus":
                    return infectionAttributeView;
                case "Health":
                    return healthAttributeView;
            }

            return hpAttributeView;
        }
    }
}

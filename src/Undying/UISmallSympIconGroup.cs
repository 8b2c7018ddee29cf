/*
 * Moves a symptom icon and a buff icon under this group, placing each at the local position of its
 * marker transform.
 */
using UnityEngine;

namespace Undying
{
    public class UISmallSympIconGroup : MonoBehaviour
    {
        [SerializeField] Transform transSymp, transBuff;
        public void AddIcons(UISmallSympIcon iconSymp, UISmallSympIcon iconBuff)
        {
            iconSymp.transform.SetParent(transform);
            iconBuff.transform.SetParent(transform);

            iconSymp.transform.localPosition = transSymp.localPosition;
            iconBuff.transform.localPosition = transBuff.localPosition;
        }
    }
}

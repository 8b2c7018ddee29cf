/*
 * Component holding one float rate that is set in the inspector or through Rate.
 */
using UnityEngine;

namespace Undying
{
    public class DungeonRewardsRate : MonoBehaviour
    {
        [SerializeField] float rate;

        public float Rate
        {
            get => rate;
            set => rate = value;
        }
    }
}

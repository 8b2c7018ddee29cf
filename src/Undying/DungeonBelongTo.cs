/*
 * Component holding a location id string that is set in the inspector or through LocationId.
 */
using UnityEngine;

namespace Undying
{
    public class DungeonBelongTo : MonoBehaviour
    {
        [SerializeField] string locationId;

        public string LocationId
        {
            get => locationId;
            set => locationId = value;
        }
    }
}

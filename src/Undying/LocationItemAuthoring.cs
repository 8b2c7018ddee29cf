/*
 * On Awake, names the GameObject after its location id and passes the id to the sibling
 * LocationItemLevelSerializable, whose GetId returns that name.
 */
using UnityEngine;

namespace Undying {
    [DisallowMultipleComponent]
    public class LocationItemAuthoring : MonoBehaviour
    {
        public string LocationId => locationId;

        [SerializeField]
        private string locationId = string.Empty;

        private void Awake()
        {
            name = locationId;
            GetComponent<LocationItemLevelSerializable>()._locationId = locationId;
        }
    }
}

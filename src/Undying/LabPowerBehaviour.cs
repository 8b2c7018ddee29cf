using Undying.Actor;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The lab's power: it has power while its power source can provide it.
    /// </summary>
    public class LabPowerBehaviour : MonoBehaviour
    {
        [SerializeField] private PowerSourceAsset powerSource;

        public bool HasPower => powerSource != null && powerSource.CanProvidePower;
    }
}

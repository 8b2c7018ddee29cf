/*
 * Component holding the inspector-assigned hit handlers that ProjectileBase runs, in array order,
 * on each hit.
 */
using UnityEngine;

namespace Undying
{
    public class ProjectileHitHandlerContainer : MonoBehaviour
    {
        [SerializeField]
        private ProjectileHitHandlerBase[] hitHandlers;

        public ProjectileHitHandlerBase[] HitHandlers => hitHandlers;
    }
}

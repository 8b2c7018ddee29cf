/*
 * Exposes one scene-placed Pool through the static Instance, which each Awake overwrites with the
 * latest component.
 */
using SF;
using UnityEngine;

namespace Undying
{
    public class GlobalGameObjectPool : MonoBehaviour
    {
        [SerializeField]
        private Pool pool;

        public static GlobalGameObjectPool Instance;

        public Pool Pool => pool;

        private void Awake()
        {
            Instance = this;
        }
    }
}

/*
 * Exposes the hold-hands anchor transform and the WantHoldHands flag, which UpdateHoldHands sets
 * from the force-hold input.
 */
using UnityEngine;

namespace Undying
{
    partial class MainCharacterController<T>
    {

        /// <summary>
        /// 牵手锚点
        /// 主角站直站在举到头顶与祈比牵手
        /// </summary>
        public Transform GetHoldHandAnchor()
        {
            return holdHandAnchor;
        }

        public bool WantHoldHands { get; private set; }
    }
}

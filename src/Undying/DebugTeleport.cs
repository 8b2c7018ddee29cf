/*
 * Holds an inspector list of anchor transforms, each of which can move the main player to its own
 * world position.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class DebugTeleport : MonoBehaviour
    {
        [SerializeField] private TeleportAnchor[] anchors;

        [System.Serializable]
        public class TeleportAnchor
        {
            public Transform anchor;

            private void Teleport()
            {
                CharacterService.GetMainPlayer().SetPosition(anchor.position);
            }
        }
    }
}

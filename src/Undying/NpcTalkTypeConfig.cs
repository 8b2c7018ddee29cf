/*
 * An empty marker component; NpcGeneratorBehaviour checks for it to switch an NPC to bubble talk.
 */
using UnityEngine;

namespace Undying
{
    public class NpcTalkTypeConfig : MonoBehaviour
    {
    }
}

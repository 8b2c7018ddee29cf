/*
 * Scene component implementing INPCScenePoint that holds one NPC id string per instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Undying.NPC;

namespace Undying.NPC
{
    public class NPCSpawnPoint : MonoBehaviour, INPCScenePoint
    {
        public string NpcId;
    }
}

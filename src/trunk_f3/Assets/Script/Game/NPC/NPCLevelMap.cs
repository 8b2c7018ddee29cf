/*
 * Declares NPCLevelMap, a class with no members or behaviour.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace trunk_f3.Assets.Script.Game.NPC
{
    public class NPCLevelMap
    {
    }
}

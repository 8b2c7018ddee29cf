using Sirenix.OdinInspector;
using UnityEngine;
using Undying.Map;
using UnityEngine.Tilemaps;

namespace trunk_f3.Assets.Script.Game.NPC
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class NPCLevelMap
    {
    }
}

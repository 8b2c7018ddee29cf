using System;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A dungeon, offered only where all of its filters pass.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Dungeon/DungeonConfigAsset")]
    public class DungeonConfigAsset : ScriptableObject
    {
        [SerializeReference] private DungeonFilterCondition[] filters = Array.Empty<DungeonFilterCondition>();

        public DungeonFilterCondition[] Filters => filters;
    }

    /// <summary>
    /// One condition a dungeon puts on where and when it can be offered.
    /// </summary>
    [Serializable]
    public abstract class DungeonFilterCondition
    {
        public abstract bool Check(DungeonFilterContext context);
    }

    /// <summary>
    /// What the dungeon filters are checked against.
    /// </summary>
    public class DungeonFilterContext
    {
    }
}

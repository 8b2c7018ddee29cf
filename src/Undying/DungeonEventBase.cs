using System;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A dungeon event: its id, the description shown on the map, and the elements it places.
    /// </summary>
    public abstract class DungeonEventBase : ScriptableObject
    {
        public string eventId;

        [SerializeField] private string descriptionTerm;

        public string DescriptionTerm => descriptionTerm;

        public abstract DungeonElement[] Elements { get; }
    }

    /// <summary>
    /// One thing a dungeon event places in its level.
    /// </summary>
    [Serializable]
    public abstract class DungeonElement
    {
    }
}

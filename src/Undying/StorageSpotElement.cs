// StorageSpot.cs

using System;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Serializable dungeon element that adds an integer count to DungeonElement.
    /// </summary>
    [Serializable]
    public class StorageSpotElement : DungeonElement
    {
        public int count;
    }
}

// MapDungeon.cs

using System;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Serializable record of one placed dungeon: its map cell, dungeon id and owning location id,
    /// or "Wild".
    /// </summary>
    [Serializable]
    public class MapDungeon
    {
        public Vector2Int mapPos;
        public string dungeonId;
        public string belongTo;
    }
}

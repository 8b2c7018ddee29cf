using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// The world map's saved state: which map template the world uses and the levels reached.
    /// </summary>
    [Serializable]
    public class RTD_MapSaveData
    {
        public int currMapIndex;
        public List<string> reachedMapId = new List<string>();
    }
}

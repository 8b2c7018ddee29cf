using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// The saved record of Cody's affection events that have already happened (as event numbers).
    /// </summary>
    [Serializable]
    public class RTD_CodyAffectionEvent
    {
        public List<int> list_affectionEvent = new List<int>();
    }
}

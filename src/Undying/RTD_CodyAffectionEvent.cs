using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// The affection events between Anling and Cody that have happened, as saved.
    /// </summary>
    [Serializable]
    public class RTD_CodyAffectionEvent
    {
        public List<int> list_affectionEvent = new List<int>();
    }
}

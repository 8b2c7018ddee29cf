/*
 * Serializable table of NPC actors whose list starts empty.
 */
using System.Collections.Generic;

namespace Undying
{
    [System.Serializable]
    public class RTD_NPCTable
    {
        
        public List<NPCActor> npsList = new List<NPCActor>();
    }

}

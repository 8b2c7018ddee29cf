using System;
using System.Collections.Generic;
using Undying.Storyline;

namespace Undying
{
    /// <summary>
    /// A quest's saved state (a QuestState as a number) and its tasks' by task id.
    /// </summary>
    [Serializable]
    public class QuestSaveData
    {
        public int state;
        public Dictionary<string, TaskSaveData> tasks = new Dictionary<string, TaskSaveData>();
    }
}

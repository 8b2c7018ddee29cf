using System;
using System.Collections.Generic;

namespace Undying.World
{
    /// <summary>
    /// The storyline's state in a world: each quest's save data by quest id, and the tracked
    /// main task.
    /// </summary>
    [Serializable]
    public class StorylineSaveData
    {
        public Dictionary<string, QuestSaveData> quests = new Dictionary<string, QuestSaveData>();
        public string trackedMainId;
    }
}

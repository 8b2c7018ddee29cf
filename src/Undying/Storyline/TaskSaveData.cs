using System;

namespace Undying.Storyline
{
    /// <summary>
    /// A task's saved state (a QuestState as a number).
    /// </summary>
    [Serializable]
    public class TaskSaveData
    {
        public int state;
    }
}

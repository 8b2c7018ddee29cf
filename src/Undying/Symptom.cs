using System;

namespace Undying
{
    /// <summary>
    /// A symptom of the infection, at a level, for a remaining time. Once its buffs have been taken
    /// off (cured) it stays marked until it runs out.
    /// </summary>
    [Serializable]
    public class Symptom : Effect
    {
        public int RemainTime;

        public int level;

        public bool buffRemoved;

        public Symptom(Guid guid, string id) : base(guid, id)
        {
        }

        public SymptomLevelType SymptomLevel => (SymptomLevelType)level;
    }
}

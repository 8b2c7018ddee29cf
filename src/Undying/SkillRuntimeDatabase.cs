/*
 * Keeps each skill's level and named counters in a dictionary keyed by skill id. The readers,
 * GetSkillLevel and GetSkillCounter, return 0 for an unknown skill or counter and add no record.
 * The writers go through GetOrCreateSkillData, so a record exists before it is changed. CopyTo
 * gives another instance its own deep copy, so later changes to either database do not reach the
 * other. A null skill id makes the dictionary throw.
 */
using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// The saved skill progress of a character: per skill its level and the counters of its
    /// unlock conditions. Asking for a skill creates its record at level 0.
    /// </summary>
    [Serializable]
    public class SkillRuntimeDatabase
    {
        [Serializable]
        public class SkillCounter
        {
            public string counterId;
            public int counter;
        }

        [Serializable]
        public class SkillData
        {
            public int level;
            public List<SkillCounter> counters = new List<SkillCounter>();
        }

        public Dictionary<string, SkillData> skillDataDic = new Dictionary<string, SkillData>();

        public SkillData GetOrCreateSkillData(string skillId)
        {
            if (!skillDataDic.TryGetValue(skillId, out var data))
            {
                data = new SkillData();
                skillDataDic[skillId] = data;
            }
            return data;
        }

        public int GetSkillLevel(string skillId)
        {
            return skillDataDic.TryGetValue(skillId, out var data) ? data.level : 0;
        }

        public void SetSkillLevel(string skillId, int level)
        {
            GetOrCreateSkillData(skillId).level = level;
        }

        public int GetSkillCounter(string skillId, string counterId)
        {
            if (!skillDataDic.TryGetValue(skillId, out var data))
            {
                return 0;
            }
            // Find returns the first counter whose id matches, or null, which the next line turns
            // into 0.
            var counter = data.counters.Find(x => x.counterId == counterId);
            return counter?.counter ?? 0;
        }

        public void RecordSkillUnlockCounter(string skillId, string counterId)
        {
            var data = GetOrCreateSkillData(skillId);
            // Because Find stops at the first match, each counter id is only ever added once to a
            // skill's list.
            var counter = data.counters.Find(x => x.counterId == counterId);
            if (counter == null)
            {
                counter = new SkillCounter { counterId = counterId };
                data.counters.Add(counter);
            }
            // A new counter starts at 0, so it reads 1 after its first record; two calls with the
            // same ids give 2.
            counter.counter++;
        }

        /// <summary>
        /// Replaces the other database's records with copies of these.
        /// </summary>
        public void CopyTo(SkillRuntimeDatabase other)
        {
            // Clearing first drops any skills the other database had that this one lacks.
            other.skillDataDic.Clear();
            foreach (var pair in skillDataDic)
            {
                var copy = new SkillData { level = pair.Value.level };
                foreach (var counter in pair.Value.counters)
                {
                    copy.counters.Add(new SkillCounter { counterId = counter.counterId, counter = counter.counter });
                }
                other.skillDataDic[pair.Key] = copy;
            }
        }
    }
}

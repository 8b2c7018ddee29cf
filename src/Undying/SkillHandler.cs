/*
 * Describes one skill, whose id is its GameObject's name. It holds inspector data such as the
 * prerequisite, follow-up skills, max level, icon and unlock conditions, and reads and writes
 * level and counters through CodyService. Unlocking has two steps. RecordUnlockCounter hands a
 * counter id to CodyService. RefreshConditions checks every condition and calls
 * CodyService.LearnSkill when all pass. Condition checks and descriptions use an
 * ISkillConditionHandler on the same GameObject when one exists, and fall back to generic counter
 * logic otherwise. Skill descriptions come from a translated term or from an
 * ISkillDescriptionProvider, depending on getDescriptionFromGraph.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Ludiq;
using Bolt;
using Undying.GameCharacter;
using Undying.Service;
using Undying.World;

namespace Undying
{
    public class SkillHandler : MonoBehaviour, ISkill
    {
        [SerializeField]
        private string comment;

        [SerializeField]
        private string preSkill = string.Empty;

        [SerializeField]
        private string[] postSkill;

        [SerializeField]
        private bool isAssemble;

        /// <summary>
        /// Kept as uint in the inspector and cast to int in MaxLevel.
        /// </summary>
        [SerializeField]
        private uint maxLevel = 1;

        [SerializeField]
        private string descriptionTerm;

        [SerializeField]
        private bool getDescriptionFromGraph;

        [SerializeField]
        private bool enterPoolWhenCodyIsMainPlayer;

        [SerializeField]
        private SkillUnlockCondition[] conditions;

        [SerializeField]
        private Sprite icon;

        /// <summary>
        /// Stored as uint by CodyService and read back as int, so levels beyond int.MaxValue would
        /// wrap negative.
        /// </summary>
        private int CurrentLevel
        {
            get
            {
                return CodyService.GetSkillLevel(SkillId);
            }

            set
            {
                CodyService.SetSkillLevel(SkillId, value);
            }
        }

        /// <summary>
        /// Renaming the GameObject changes the id used for level, counter and unlock lookups.
        /// </summary>
        public string SkillId
        {
            get
            {
                return gameObject.name;
            }
        }

        public string SkillName
        {
            get
            {
                // The skill id doubles as the translation term for the name.
                return LanguageService.GetTranslation(SkillId);
            }
        }

        public Sprite Icon
        {
            get
            {
                return this.icon;
            }
        }

        public bool GetDescriptionFromGraph
        {
            get
            {
                return this.getDescriptionFromGraph;
            }
        }

        /// <summary>
        /// Turns off per-frame updates on an attached Bolt flow machine; the graph is still present
        /// for other calls.
        /// </summary>
        private void Start()
        {
            if (TryGetComponent(out FlowMachine flowMachine))
            {
                flowMachine.enableUpdate = false;
            }
        }

        public IEnumerable<ISkillCondition> GetSkillConditions()
        {
            return this.conditions;
        }

        /// <summary>
        /// Lazy iterator: the Cody check runs when enumeration starts, not when the method is
        /// called. When the skill enters the pool because Cody is the main player, a single fixed
        /// message replaces all per-condition text.
        /// </summary>
        public IEnumerable<string> GetConditionDescriptions()
        {
            if (enterPoolWhenCodyIsMainPlayer && WorldService.GetMainPlayerType() == MemberType.Cody)
            {
                yield return LanguageService.GetTranslation("Condition_Changed_CodyMain");
            }
            else
            {
                foreach (var c in conditions)
                {
                    yield return GetConditionDescription(c.DescriptionTerm, c.CounterId);
                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers can change the array without touching the inspector data;
        /// null becomes an empty array.
        /// </summary>
        public SkillUnlockCondition[] UnlockConditions
        {
            get
            {
                if (this.conditions != null)
                {
                    return this.conditions.ToArray();
                }
                else
                {
                    return Array.Empty<SkillUnlockCondition>();
                }
            }
        }

        public string PreSkill
        {
            get
            {
                return this.preSkill;
            }
        }

        public string[] PostSkill
        {
            get
            {
                return this.postSkill;
            }
        }

        public int MaxLevel
        {
            get
            {
                return (int)this.maxLevel;
            }
        }

        public bool Assemble
        {
            get
            {
                return this.isAssemble;
            }
        }

        public void RecordUnlockCounter(string counterId)
        {
            CodyService.SkillUnlockCounterAdd(this.SkillId, counterId);
        }

        public bool CheckSkillUnlocked()
        {
            return CodyService.CheckSkillUnlocked(this.SkillId);
        }

        /// <summary>
        /// Returns the first condition with this counter id, or 0 when none matches.
        /// </summary>
        public int GetConditionUnlockCount(string counterId)
        {
            foreach (var c in conditions)
            {
                if (c.CounterId == counterId)
                {
                    return c.UnlockCount;
                }
            }

            return 0;
        }

        /// <summary>
        /// The level argument is used only in the graph path; the term path returns the same text
        /// for every level.
        /// </summary>
        public string GetDescription(int level)
        {
            if (!this.getDescriptionFromGraph)
            {
                return LanguageService.GetTranslation(descriptionTerm);
            }

            if (TryGetComponent(out ISkillDescriptionProvider provider))
            {
                return provider.GetDescription(level);
            }
            else
            {
                // With graph descriptions enabled but no provider component, the description is
                // empty.
                return string.Empty;
            }
        }

        public bool EnterPoolWhenCodyIsMainPlayer
        {
            get
            {
                return enterPoolWhenCodyIsMainPlayer;
            }
        }

        /// <summary>
        /// A handler component, when present, fully replaces the generic text and counts.
        /// </summary>
        private string GetConditionDescription(string term, string counterId)
        {
            if (TryGetComponent(out ISkillConditionHandler handler))
            {
                return handler.GetDescription(counterId);
            }

            var totalCount = GetConditionUnlockCount(counterId);
            // Progress is read through CodyService here, while CheckConditionMeetGeneral reads the
            // skill database directly.
            var counter = CodyService.GetSingletonSkillCounter(SkillId, counterId);
            if (string.IsNullOrEmpty(term))
            {
                return $"没有条件描述 ({counter}/{totalCount})";
            }
            // The translated term is formatted with the total. For example, a term "Collect {0}
            // logs" with counter 3 and total 5 gives "Collect 5 logs (3/5)".
            return string.Format(LanguageService.GetTranslation(term), totalCount) + $" ({counter}/{totalCount})";
        }

        /// <summary>
        /// Stops at the first unmet condition. An empty conditions array counts as all met and
        /// learns the skill; a null array learns nothing.
        /// </summary>
        public void RefreshConditions()
        {
            if (this.conditions != null)
            {
                var pass = true;
                foreach (var item in this.conditions)
                {
                    var meet = this.CheckConditionMeet(item);
                    if (!meet)
                    {
                        pass = false;
                        break;
                    }
                }

                if (pass)
                {
                    CodyService.LearnSkill(this.SkillId);
                }
            }
        }

        /// <summary>
        /// A handler component takes precedence over the counter comparison for every condition.
        /// </summary>
        private bool CheckConditionMeet(SkillUnlockCondition condition)
        {
            if (TryGetComponent(out ISkillConditionHandler handler))
            {
                return handler.CheckConditionMeet(condition.CounterId);
            }

            return CheckConditionMeetGeneral(condition);
        }

        public bool CheckConditionMeetGeneral(SkillUnlockCondition condition)
        {
            // GetOrCreateSkillData creates data for a skill that has none yet, so this lookup can
            // add an entry.
            var counter = GameWorldBase.Instance.cody.skillDatabase.GetOrCreateSkillData(SkillId).counters.FirstOrDefault(x => x.counterId == condition.CounterId);
            // A missing counter counts as unmet. Otherwise the counter must reach the unlock
            // count: 5 of 5 passes, 4 of 5 fails.
            return counter != null && counter.counter >= condition.UnlockCount;
        }

    }

}

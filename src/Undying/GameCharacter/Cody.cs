/*
 * Cody is a PlayerCharacter that adds pre-learn counters for each ability area, a skill database,
 * experience counters and four extra attributes: health, pressure, affection and
 * pressureDirection. Pre-learn progress lives in three dictionaries keyed by action string, one
 * per BasicAbilityType. AddPreLearnProgress writes to them with a cap, and the two readers look
 * counters up either by action or by area. The overridden attribute methods send these extra ids
 * and Temperature to Cody's own fields. Other ids go on to PlayerCharacter, and the setters pass
 * every id on to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying.GameCharacter
{
    [Serializable]
    public class Cody : PlayerCharacter, ICodyCharacter
    {
        /// <summary>
        /// Pre-learn counters for craft actions, keyed by action string; each value is capped by
        /// the maxCount passed to AddPreLearnProgress. The survival and combat dictionaries below
        /// follow the same rule.
        /// </summary>
        public Dictionary<string, int> craftPreLearnProgress = new Dictionary<string, int>();
        public Dictionary<string, int> survivalPreLearnProgress = new Dictionary<string, int>();
        public Dictionary<string, int> combatPreLearnProgress = new Dictionary<string, int>();
        
        
        public List<string> hasCraftedFoodTypes = new List<string>();

        public SkillRuntimeDatabase skillDatabase = new SkillRuntimeDatabase();
        public TrickRunTimeDatabase trickRunTimeDatabase = new TrickRunTimeDatabase();
        
        [Obsolete]
        public Dictionary<string, bool> abilityLearnStateDic = new Dictionary<string, bool>();

        public GameUserAttribute health;

        public GameUserAttribute pressure;

        public GameUserAttribute affection;

        // pressureDirection用于压力系统展示特效，
        public GameUserAttribute pressureDirection;

        public int craftExp = 0;

        public int survivalExp = 0;

        public int combatExp = 0;

        public uint codyStayHomeTimeStamp;
        
        public uint codyStayHomeTime;
        
        public uint codyLeaveHomeTimeStamp;

        public uint baseBagSlotCount = 0;
        
        public int gatherWaterTimes = 0;

        public int todayGotExpFromTravel = 0;

        public int hasLearnAdvancedSkillTimes = 0;

        public bool hasLeave = false;

        public bool stayHome = false;

        /// <summary>
        /// Backing field shared by IsSickness and Sickness; Unity serializes it even though it is
        /// private.
        /// </summary>
        [SerializeField]
        bool sickness;
        /// <summary>
        /// Fixed to Cody, so PlayerCharacter.OnDamage sends this character's damage to CodyService
        /// rather than AnlingService.
        /// </summary>
        public override MemberType MemberType { get; } = MemberType.Cody;
        public bool IsSickness => sickness;

        public bool Sickness
        {
            get => sickness;
            set => sickness = value;
        }
        

        /// <summary>
        /// Looks the action up in craft, then survival, then combat, and returns the first hit, so
        /// an action stored in more than one area reports its craft count. An action found in none
        /// of them gives 0.
        /// </summary>
        public int GetPreLearnCount(string actionString)
        {
            if (craftPreLearnProgress.ContainsKey(actionString))
            {
                return craftPreLearnProgress[actionString];
            }

            if (survivalPreLearnProgress.ContainsKey(actionString))
            {
                return survivalPreLearnProgress[actionString];
            }

            if (combatPreLearnProgress.ContainsKey(actionString))
            {
                return combatPreLearnProgress[actionString];
            }

            return 0;
        }

        /// <summary>
        /// Returns a snapshot of one area's counters as (action, count) pairs in the dictionary's
        /// enumeration order; a type other than Craft, Survival or Combat gives an empty array.
        /// </summary>
        public (string action, int count)[] GetPreLearnProgressByBasicAbilityType(BasicAbilityType basicAbilityType)
        {
            Dictionary<string, int> selectedDict = null;
            switch (basicAbilityType)
            {
                case BasicAbilityType.Craft:
                    selectedDict = this.craftPreLearnProgress;
                    break;
                case BasicAbilityType.Survival:
                    selectedDict = this.survivalPreLearnProgress;
                    break;
                case BasicAbilityType.Combat:
                    selectedDict = this.combatPreLearnProgress;
                    break;
            }
            if (selectedDict == null) return Array.Empty<(string action, int count)>();
            return selectedDict.Select(x => (x.Key, x.Value)).ToArray();
        }

        /// <summary>
        ///     预学习行为+1
        /// </summary>
        /// <param name="maxCount">预学习上限</param>
        /// <returns>当前预学习数</returns>
        public int AddPreLearnProgress(string actionString, BasicAbilityType basicAbilityType, int maxCount)
        {
            Dictionary<string, int> selectedDict = null;
            switch (basicAbilityType)
            {
                case BasicAbilityType.Craft:
                    selectedDict = this.craftPreLearnProgress;
                    break;
                case BasicAbilityType.Survival:
                    selectedDict = this.survivalPreLearnProgress;
                    break;
                case BasicAbilityType.Combat:
                    selectedDict = this.combatPreLearnProgress;
                    break;
            }

            // A new action starts at 1, an existing one goes up by 1, and the result is then
            // clamped to maxCount. For example, with maxCount 3 a stored 3 becomes 4 and is cut
            // back to 3, and with maxCount 0 even a new action is stored as 0. An unmatched
            // ability type stores nothing and returns 0.
            if (selectedDict != null)
            {
                if (selectedDict.ContainsKey(actionString))
                {
                    selectedDict[actionString]++;
                }
                else
                {
                    selectedDict[actionString] = 1;
                }

                if (selectedDict[actionString] > maxCount)
                {
                    selectedDict[actionString] = maxCount;
                }

                return selectedDict[actionString];
            }

            return 0;
        }

        #region 技能系统

        public void SkillUnlockCounterAdd(string skillId, string counterId)
        {
            skillDatabase.RecordSkillUnlockCounter(skillId, counterId);
        }

        /// <summary>
        /// A level of 0 or less counts as Locked and any positive level as Unlocked; the lookup
        /// goes through GetOrCreateSkillData, the same call LearnSkill uses.
        /// </summary>
        public SkillStateType GetSkillStateType(string skillId)
        {
            var data = skillDatabase.GetOrCreateSkillData(skillId);
            if (data.level <= 0)
            {
                return SkillStateType.Locked;
            }
            else
            {
                return SkillStateType.Unlocked;
            }
        }

        /// <summary>
        /// Raises the stored level by one per call, with no upper bound here; the first call on a
        /// level-0 skill makes GetSkillStateType report Unlocked.
        /// </summary>
        public void LearnSkill(string skillId)
        {
            var data = skillDatabase.GetOrCreateSkillData(skillId);
            data.level = data.level + 1;
        }

        /// <summary>
        /// Adds one per call and does not touch skillDatabase.
        /// </summary>
        public void RecordLearnAdvancedSkill()
        {
            hasLearnAdvancedSkillTimes = hasLearnAdvancedSkillTimes + 1;
        }
        #endregion

        /// <summary>
        /// Serves Cody's four extra attributes from its own fields and sends other ids to
        /// PlayerCharacter, so the base's fixed 100 for "Health" is never returned for Cody.
        /// </summary>
        public override float GetAttributeValue(string attributeType)
        {
            switch (attributeType)
            {
                case "Health":
                    return health.CurrentValue;
                case "Pressure":
                    return pressure.CurrentValue;
                case "Affection":
                    return affection.CurrentValue;
                case "PressureDirection":
                    return pressureDirection.CurrentValue;
                default:
                    return base.GetAttributeValue(attributeType);
            }
        }

        /// <summary>
        /// The switch writes Cody's own attributes first, then the base call runs for every id, so
        /// base ids such as Hp and Hunger are written there; Temperature is written by both, with
        /// the same value.
        /// </summary>
        public override void SetAttributeValue(string attributeId, float value)
        {
            switch (attributeId)
            {
                case "Temperature":
                    TemperatureAttribute.CurrentValue = value;
                    break;
                case "Health":
                    health.CurrentValue = value;
                    break;
                case "Pressure":
                    pressure.CurrentValue = value;
                    break;
                case "Affection":
                    affection.CurrentValue = value;
                    break;
                case "PressureDirection":
                    pressureDirection.CurrentValue = value;
                    break;
            }

            base.SetAttributeValue(attributeId, value);
        }

        /// <summary>
        /// Temperature is handled here because PlayerCharacter.GetAttributeRange has no Temperature
        /// case and would return its default (0, 100) instead of the attribute's real bounds.
        /// </summary>
        public override Vector2 GetAttributeRange(string attributeId)
        {
            switch (attributeId)
            {
                case "Temperature":
                    return new Vector2(TemperatureAttribute.MinValue, this.TemperatureAttribute.MaxValue);
                case "Health":
                    return new Vector2(health.MinValue, health.MaxValue);
                case "Pressure":
                    return new Vector2(pressure.MinValue, pressure.MaxValue);
                case "Affection":
                    return new Vector2(affection.MinValue, affection.MaxValue);
                case "PressureDirection":
                    return new Vector2(pressureDirection.MinValue, pressureDirection.MaxValue);
                default:
                    return base.GetAttributeRange(attributeId);
            }
        }

        /// <summary>
        /// As in SetAttributeValue, the base call runs for every id. The Temperature case matters
        /// because the base version ignores Temperature and leaves its range unchanged.
        /// </summary>
        public override void SetAttributeRange(string attributeId, Vector2 range)
        {
            switch (attributeId)
            {
                case "Temperature":
                    this.TemperatureAttribute.SetRangeValue(range.x, range.y);
                    break;
                case "Health":
                    health.SetRangeValue(range.x, range.y);
                    break;
                case "Pressure":
                    pressure.SetRangeValue(range.x, range.y);
                    break;
                case "Affection":
                    affection.SetRangeValue(range.x, range.y);
                    break;
                case "PressureDirection":
                    pressureDirection.SetRangeValue(range.x, range.y);
                    break;
            }

            base.SetAttributeRange(attributeId, range);
        }
    }
}

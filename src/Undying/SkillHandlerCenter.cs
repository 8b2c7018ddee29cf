/*
 * Indexes the SkillHandler components under this object by skill id for lookup. It also builds
 * separate crafting, survival and combat indexes from three root objects, which classify skills by
 * type. It exposes inspector-set skill groups, the skill point count and the tip cooldown. The
 * indexes are built once in Awake, so handlers added or activated later are not seen. Lookups
 * return null, 1 or Crafting when an id is unknown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{

    public class SkillHandlerCenter : MonoBehaviour
    {
        [SerializeField]
        private int skillPtCount = 1;

        [SerializeField]
        private SkillGroup[] craftBasicSkillGroups;

        [SerializeField]
        private SkillGroup[] survivalBasicSkillGroups;

        [SerializeField]
        private SkillGroup[] combatBasicSkillGroups;

        [SerializeField]
        private GameObject craftSkillRoot;

        [SerializeField]
        private GameObject survivalSkillRoot;

        [SerializeField]
        private GameObject combatSkillRoot;

        [SerializeField]
        private int skillPtInfoTipCooldown;

        [SerializeField]
        private SkillHandler[] basicFinalSkillGroups;

        /// <summary>
        /// Master index from this object's children; the three type indexes below come from
        /// separate roots and may hold handlers missing here.
        /// </summary>
        private Dictionary<string, SkillHandler> _handlerDic;
        private Dictionary<string, SkillHandler> _craftDic;
        private Dictionary<string, SkillHandler> _survivalDic;
        private Dictionary<string, SkillHandler> _combatDic;

        /// <summary>
        /// Enumerates the live dictionary values, so each call sees the handlers indexed in Awake.
        /// </summary>
        public IEnumerable<SkillHandler> Skills => _handlerDic.Values;
        public IEnumerable<ISkillGroup> CraftBasicSkillGroups => this.craftBasicSkillGroups;
        public IEnumerable<ISkillGroup> SurvivalBasicSkillGroups => this.survivalBasicSkillGroups;
        public IEnumerable<ISkillGroup> CombatBasicSkillGroups => this.combatBasicSkillGroups;
        public IEnumerable<ISkill> CraftSkills => _craftDic.Values;
        public IEnumerable<ISkill> SurvivalSkills => _survivalDic.Values;
        public IEnumerable<ISkill> CombatSkills => _combatDic.Values;
        public int SkillPtInfoTipCooldown => this.skillPtInfoTipCooldown;
        /// <summary>
        /// Builds a new list on each access, so changes to it do not affect the inspector array.
        /// </summary>
        public List<SkillHandler> BasicFinalSkillGroups => basicFinalSkillGroups.ToList();

        private void Awake()
        {
            _handlerDic = new Dictionary<string, SkillHandler>();
            // GetComponentsInChildren without arguments skips inactive objects. The indexer
            // assignment means a duplicate GameObject name keeps the last handler found.
            foreach (var item in transform.GetComponentsInChildren<SkillHandler>())
            {
                _handlerDic[item.SkillId] = item;
            }

            _craftDic = new Dictionary<string, SkillHandler>();
            foreach (var item in craftSkillRoot.GetComponentsInChildren<SkillHandler>())
            {
                _craftDic[item.SkillId] = item;
            }

            _survivalDic = new Dictionary<string, SkillHandler>();
            foreach (var item in survivalSkillRoot.GetComponentsInChildren<SkillHandler>())
            {
                _survivalDic[item.SkillId] = item;
            }

            _combatDic = new Dictionary<string, SkillHandler>();
            foreach (var item in combatSkillRoot.GetComponentsInChildren<SkillHandler>())
            {
                _combatDic[item.SkillId] = item;
            }
        }

        /// <summary>
        /// Returns null for an unknown id, so callers must check for it.
        /// </summary>
        public SkillHandler GetSkillHandler(string skillId)
        {
            if (_handlerDic.TryGetValue(skillId, out SkillHandler handler))
            {
                return handler;
            }

            return null;
        }

        /// <summary>
        /// An unknown id gives null, while a known skill without conditions gives an empty array.
        /// </summary>
        public SkillUnlockCondition[] GetSkillUnlockConditions(string skillId)
        {
            if (_handlerDic.TryGetValue(skillId, out SkillHandler handler))
            {
                return handler.UnlockConditions;
            }

            return null;
        }

        public SkillHandler[] GetAllSkillHandlers()
        {
            return _handlerDic.Values.ToArray();
        }

        /// <summary>
        /// Unknown ids report a max level of 1, the same as the handler's default.
        /// </summary>
        public int GetSkillMaxLevel(string skillId)
        {
            if (_handlerDic.TryGetValue(skillId, out SkillHandler handler))
            {
                return handler.MaxLevel;
            }

            return 1;
        }

        /// <summary>
        /// Checked in order crafting, survival, combat, so a skill under several roots reports the
        /// first match.
        /// </summary>
        public BasicAbilityType GetSkillBasicType(string skillId)
        {
            if (_craftDic.ContainsKey(skillId))
            {
                return BasicAbilityType.Crafting;
            }

            if (_survivalDic.ContainsKey(skillId))
            {
                return BasicAbilityType.Survival;
            }

            if (_combatDic.ContainsKey(skillId))
            {
                return BasicAbilityType.Combat;
            }

            // Unknown ids also return Crafting, so a crafting skill and a missing id cannot be
            // told apart here.
            return BasicAbilityType.Crafting;
        }
    }

}

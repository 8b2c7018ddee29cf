/*
 * Implements Cody's skill rules and exposes them to the rest of the game by assigning its methods
 * to the delegate hooks on CodyService when the system loads. OnLoad instantiates a skill handler
 * center prefab under the current level; that component supplies skill definitions, groups,
 * categories and max levels, while learned levels, counters and experience are stored on
 * GameWorldBase.Instance.cody. Most speed scales follow 1 + level × per-level percent, and flat
 * bonuses follow level × per-level amount. OnFixedUpdate periodically shows a reminder while
 * unspent skill points remain. Delegates that read _skillHandlerCenter must only be called after
 * OnLoad has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Cody/CodySkillSystem")]
    public class CodySkillSystem : GameSystemBase
    {
        /// <summary>
        /// Shared per-level percent for every "Skilled" speed scale below, including the non-craft
        /// ones (storage spot, gather, farming, fishing); for example 0.1 at level 3 gives a scale
        /// of 1.3.
        /// </summary>
        [SerializeField] private FloatReference craftSpeedPercentPerSkillLevel;
        [SerializeField] private IntReference additionalAttackPowerPerLevel;
        [SerializeField] private FloatReference additionalAttackPowerPercentPerLevel;

        /// <summary>
        /// FormerlySerializedAs makes Unity load data saved under the listed name into this field,
        /// so existing assets keep their value.
        /// </summary>
        [SerializeField] [UnityEngine.Serialization.FormerlySerializedAs("codyCraftedFoodHungryThirstyAdditionalRecoverValuePerLevel")]
        
        private IntReference foodHungryThirstyAdditionalRecoverValuePerLevel;

        [SerializeField] private IntReference
            codyCraftedMedicineHpHealthAdditionalRecoverValuePerLevel;

        [SerializeField] private UnityAtoms.BaseAtoms.IntReference cookRecoverFoodThirstyValuePerLevel;
        [SerializeField] private UnityAtoms.BaseAtoms.IntReference craftMedicineRecoverHpHealthValuePerLevel;
        [SerializeField] private UnityAtoms.BaseAtoms.FloatReference autoWateringNeedWaterValue;
        [SerializeField] private AssetReferenceGameObject skillHandlerCenterPrefab;
        [SerializeField] private CodyService codyService;
        [SerializeField] private FloatReference rescueSpeedPercentPerSkillLevel;

        /// <summary>
        /// Game-time seconds at which the skill point reminder was last shown; it is seeded on
        /// load, so the first reminder waits a full cooldown.
        /// </summary>
        private int lastInfoTipTime;
        /// <summary>
        /// Component on the instantiated prefab; it is null before OnLoad and after OnUnload, and
        /// several delegates below dereference it without a null check.
        /// </summary>
        private SkillHandlerCenter _skillHandlerCenter;

        /// <summary>
        /// Returns null when there is no world or no Cody, so callers get null rather than an
        /// exception outside a running game.
        /// </summary>
        public SkillRuntimeDatabase DebugSkillDatabase
        {
            get
            {
                if (GameWorldBase.Instance == null || GameWorldBase.Instance.cody == null)
                {
                    return null;
                }

                return GameWorldBase.Instance.cody.skillDatabase;
            }
        }

        /// <summary>
        /// Delegates are registered before the prefab is created. WaitForCompletion blocks until
        /// the instance exists, so _skillHandlerCenter is set before OnLoad returns.
        /// LevelBase.Instance must already exist to act as the parent.
        /// </summary>
        protected override void OnLoad()
        {
            RegisterServiceImpl();
            var level = LevelBase.Instance;
            var skillHandlerObject = Addressables.InstantiateAsync(skillHandlerCenterPrefab, level.transform).WaitForCompletion();
            _skillHandlerCenter = skillHandlerObject.GetComponent<SkillHandlerCenter>();

            // Starting the cooldown clock here keeps the reminder from showing immediately after a
            // load.
            lastInfoTipTime = (int)TimeService.GetGameTotalSeconds();
        }




        protected override void OnStartRunning()
        {
            RefreshHandlerActive();
        }

        /// <summary>
        /// Only the reference is cleared here; this method does not release the instantiated
        /// object.
        /// </summary>
        protected override void OnUnload()
        {
            if (_skillHandlerCenter != null)
            {
                _skillHandlerCenter = null;
            }
        }

        /// <summary>
        /// The first group of hooks is assigned statically on CodyService; the last group is
        /// assigned on the codyService asset instance, so that field must be set in the inspector
        /// or these assignments throw.
        /// </summary>
        void RegisterServiceImpl()
        {
            CodyService.GetExpImpl = GetCodyExp;
            CodyService.SetExpImpl = SetCodyExp;
            CodyService.RecordGatherWaterImpl = RecordGatherWater;
            CodyService.GetGatherWaterTimesImpl = GetGatherWaterTimes;
            CodyService.GetTodayGotExpFromTravelImpl = GetTodayGotExpFromTravel;
            CodyService.RecordExpFromTravelImpl = RecordExpFromTravel;
            CodyService.GetSkillLevelImpl = GetSkillLevel;
            CodyService.SetSkillLevelImpl = SetSkillLevel;
            CodyService.GetToolCraftSpeedScaleImpl = GetCodyToolCraftSpeedScale;
            CodyService.GetMedicineCraftSpeedScaleImpl = GetCodyMedicineCraftSpeedScale;
            CodyService.GetCookSpeedScaleImpl = GetCodyCookSpeedScale;
            CodyService.GetDisassembleMendEnhanceSpeedScaleImpl = GetDisassembleMendEnhanceSpeedScale;
            CodyService.GetBuildSpeedScaleImpl = GetBuildSpeedScale;
            CodyService.GetAdditionalAttackPowerImpl = GetAdditionalAttackPower;
            CodyService.GetAdditionalAttackPowerPercentImpl = GetAdditionalAttackPowerPercent;
            CodyService.GetFoodHungryThirstyAdditionalRecoverValueImpl = GetFoodHungryThirstyAdditionalRecoverValue;
            CodyService.GetMedicineHpHealthAdditionalRecoverValueImpl = GetCodyCraftMedicineHpHealthAdditionalRecoverValue;
            CodyService.GetCookRecoverFoodThirstyValueImpl = GetCookRecoverFoodThirstyValue;
            CodyService.GetCraftMedicineRecoverHpHealthValueImpl = GetCraftMedicineRecoverHpHealthValue;
            CodyService.GetAutoWateringNeedWaterValueImpl = GetAutoWateringNeedWaterValue;
            CodyService.SkillUnlockCounterAddImpl = SkillUnlockCounterAdd;
            CodyService.CheckSkillUnlockedImpl = CheckSkillUnlocked;
            CodyService.CheckPreSkillUnlockedImpl = CheckPreSkillUnlocked;
            CodyService.LearnSkillImpl = LearnSkill;
            CodyService.UnlockAndLearnImpl = UnlockAndLearnAllSkills;
            CodyService.GetUnlockGetGearPossibilityImpl = GetUnlockGetGearPossibility;
            CodyService.GetOpenStorageSpotUnlockSpeedScaleImpl = GetOpenStorageSpotUnlockSpeedScale;
            CodyService.GetGatherSpeedScaleImpl = GetGatherSpeedScale;
            CodyService.GetFarmingSpeedScaleImpl = GetFarmingSpeedScale;
            CodyService.GetFishingSpeedScaleImpl = GetFishingSpeedScale;
            CodyService.CheckShootSkillImpl = CheckShootSkill;
            CodyService.GetRescueSpeedScaleImpl = GetRescueSpeedScale;
            CodyService.GetSkillImpl = GetSkill;
            CodyService.CheckIsFinalBasicSkillImpl = CheckIsFinalBasicSkill;
            CodyService.GetSkillBasicTypeImpl = GetSkillBasicType;
            codyService.GetSkillGroupsByTypeImpl = GetSkillGroupsByType;
            codyService.GetLearnedAdvancedSkillsImpl = GetLearnedAdvancedSkills;
            codyService.GetUnlearnedAdvancedSkillsImpl = GetUnlearnedAdvancedSkills;
            codyService.GetUnlearnedBasicSkillsImpl = GetUnlearnedBasicSkills;
            codyService.GetSkillCounterImpl = GetSkillCounter;
            codyService.GetSkillGroupBySkillIdImpl = GetSkillGroupBySkillId;
            codyService.GetSkillGroupByGroupIdImpl = GetSkillGroupByGroupId;
        }

        /// <summary>
        /// Remaining points are the points earned in PublicSave minus the points the world has
        /// spent. The method returns early when none remain, when every basic skill is already
        /// unlocked, or before the handler center exists.
        /// </summary>
        protected override void OnFixedUpdate()
        {
            if (GameWorldBase.Instance == null)
            {
                return;
            }

            var skillPt = PublicSave.Instance.skillPt - GameWorldBase.Instance.usedSkillPt;
            if (skillPt <= 0)
            {
                return;
            }
            
            if (CheckUnlockedAllBasicSkills())
            {
                return;
            }

            if (_skillHandlerCenter == null)
            {
                return;
            }
            // The cooldown is given in hours and converted to seconds; a cooldown of 2 needs more
            // than 7200 game seconds since the last reminder.
            if ((long)TimeService.GetGameTotalSeconds() - lastInfoTipTime >
                _skillHandlerCenter.SkillPtInfoTipCooldown * 3600)
            {
                UIService.ShowInform("SkillPt", skillPt.ToString());
                lastInfoTipTime = (int)TimeService.GetGameTotalSeconds();
            }
        }

        /// <summary>
        /// Ability types other than the three listed report 0 experience.
        /// </summary>
        int GetCodyExp(BasicAbilityType basicAbilityType)
        {
            return basicAbilityType switch
            {
                BasicAbilityType.Craft => GameWorldBase.Instance.cody.craftExp,
                BasicAbilityType.Survival => GameWorldBase.Instance.cody.survivalExp,
                BasicAbilityType.Combat => GameWorldBase.Instance.cody.combatExp,
                _ => 0
            };
        }

        void SetCodyExp(BasicAbilityType basicAbilityType, int value)
        {
            // The value is clamped before it is stored, so -5 is saved as 0 and 120000 as 99999;
            // unknown ability types are ignored.
            value = Mathf.Clamp(value, 0, 99999);
            switch (basicAbilityType)
            {
                case BasicAbilityType.Craft:
                    GameWorldBase.Instance.cody.craftExp = value;
                    break;
                case BasicAbilityType.Survival:
                    GameWorldBase.Instance.cody.survivalExp = value;
                    break;
                case BasicAbilityType.Combat:
                    GameWorldBase.Instance.cody.combatExp = value;
                    break;
            }
        }

        /// <summary>
        /// Does nothing until Survival_Gather_Converge has at least one level. After that, the
        /// counter resets to 0 whenever the no-cost flag is set, and otherwise counts up by one per
        /// gather.
        /// </summary>
        private void RecordGatherWater()
        {
            if (CodyService.GetSkillLevel("Survival_Gather_Converge") == 0)
            {
                return;
            }
            if (CodyService.GatherWaterDontCostWater)
            {
                GameWorldBase.Instance.cody.gatherWaterTimes = 0;
            }
            else
            {
                GameWorldBase.Instance.cody.gatherWaterTimes++;
            }
        }

        int GetGatherWaterTimes()
        {
            return GameWorldBase.Instance.cody.gatherWaterTimes;
        }

        int GetTodayGotExpFromTravel()
        {
            return GameWorldBase.Instance.cody.todayGotExpFromTravel;
        }

        /// <summary>
        /// Adds to the daily total without any clamp; nothing in this class resets it.
        /// </summary>
        void RecordExpFromTravel(int value)
        {
            GameWorldBase.Instance.cody.todayGotExpFromTravel += value;
        }

        /// <summary>
        /// Looks up the skill's handler and reports whether that handler appears in the center's
        /// final basic skill collection.
        /// </summary>
        bool CheckIsFinalBasicSkill(string skillId)
        {
            var skill = _skillHandlerCenter.GetSkillHandler(skillId);
            return _skillHandlerCenter.BasicFinalSkillGroups.Contains(skill);
        }

        /// <summary>
        /// A null world reports level 0 instead of throwing, so level checks are safe to make
        /// before the world exists.
        /// </summary>
        int GetSkillLevel(GameWorldBase world, string skillId)
        {
            if (world == null)
            {
                return 0;
            }

            return world.cody.skillDatabase.GetSkillLevel(skillId);
        }

        /// <summary>
        /// Writes the level as given with no range check; LearnSkill clamps before it calls this.
        /// The cargo skill triggers a recount of inventory slots after its level changes.
        /// </summary>
        void SetSkillLevel(string skillId, int level)
        {
            GameWorldBase.Instance.cody.skillDatabase.SetSkillLevel(skillId, level);
            
            if (skillId == "Survival_Discovery_Cargo")
            {
                InventoryService.RefreshInventorySlotCount();
            }
        }

        /// <summary>
        /// At level 0 the scale is exactly 1, so speed is unchanged until the skill is learned.
        /// </summary>
        float GetCodyToolCraftSpeedScale()
        {
            var level = CodyService.GetSkillLevel("Craft_Tool_Skilled");
            return 1 + level * craftSpeedPercentPerSkillLevel.Value;
        }

        float GetCodyMedicineCraftSpeedScale()
        {
            var level = CodyService.GetSkillLevel("Craft_Med_Skilled");
            return 1 + level * craftSpeedPercentPerSkillLevel.Value;
        }

        float GetCodyCookSpeedScale()
        {
            var level =
                CodyService.GetSkillLevel("Craft_Cook_Skilled");
            return 1 + level * craftSpeedPercentPerSkillLevel.Value;
        }

        float GetDisassembleMendEnhanceSpeedScale()
        {
            var level = CodyService.GetSkillLevel("Craft_Recycle_Skilled");
            return 1 + level * craftSpeedPercentPerSkillLevel.Value;
        }

        float GetBuildSpeedScale()
        {
            var level = CodyService.GetSkillLevel("Craft_Build_Skilled");
            return 1 + level * craftSpeedPercentPerSkillLevel.Value;
        }

        /// <summary>
        /// The flat bonus is the Workout level × the per-level amount plus the sum of every
        /// IncreaseAttackPowerValueBuff on Cody. For example, level 2 at 5 per level with one buff
        /// of 3 gives 13.
        /// </summary>
        int GetAdditionalAttackPower()
        {
            var skillPowerValue =
                CodyService.GetSkillLevel("Craft_Workout") * additionalAttackPowerPerLevel;
            var buffPowerValue = 0;
            foreach (var buff in GameWorldBase.Instance.cody.Buffs)
            {
                if (buff is GameCharacter.Buff.IncreaseAttackPowerValueBuff buff1)
                {
                    buffPowerValue += buff1.value;
                }
            }

            return skillPowerValue + buffPowerValue;
        }

        /// <summary>
        /// Unlike the speed scales there is no leading 1, so this is a bonus fraction that is 0
        /// when the skill is unlearned.
        /// </summary>
        float GetAdditionalAttackPowerPercent()
        {
            var level = CodyService.GetSkillLevel("Craft_Workout");
            return level * additionalAttackPowerPercentPerLevel.Value;
        }

        /// <summary>
        /// Flat extra recovery, for example Craft_Tasty level 2 at 4 per level gives 8.
        /// </summary>
        int GetFoodHungryThirstyAdditionalRecoverValue()
        {
            var level =
                CodyService.GetSkillLevel("Craft_Tasty");
            return level * foodHungryThirstyAdditionalRecoverValuePerLevel;
        }

        int GetCodyCraftMedicineHpHealthAdditionalRecoverValue()
        {
            var level =
                CodyService.GetSkillLevel("Craft_Efficacy");
            return level * codyCraftedMedicineHpHealthAdditionalRecoverValuePerLevel;
        }


        /// <summary>
        /// Flat recovery from Craft_Stealfood: the level times the cook per-level amount, and 0
        /// while the skill is unlearned.
        /// </summary>
        int GetCookRecoverFoodThirstyValue()
        {
            var level =
                CodyService.GetSkillLevel("Craft_Stealfood");
            return level * cookRecoverFoodThirstyValuePerLevel;
        }

        int GetCraftMedicineRecoverHpHealthValue()
        {
            var level =
                CodyService.GetSkillLevel("Craft_Germicidal");
            return level * craftMedicineRecoverHpHealthValuePerLevel;
        }

        /// <summary>
        /// Returns the configured threshold unchanged; no skill level affects it.
        /// </summary>
        float GetAutoWateringNeedWaterValue()
        {
            return autoWateringNeedWaterValue.Value;
        }

        /// <summary>
        /// Progress only counts while the skill is Locked, so counters stop once it is unlocked.
        /// After adding, the handler re-evaluates its conditions and an event tells listeners to
        /// refresh.
        /// </summary>
        void SkillUnlockCounterAdd(string skillId, string counterId)
        {
            if (GameWorldBase.Instance.cody.GetSkillStateType(skillId) != SkillStateType.Locked)
            {
                return;
            }
            
            GameWorldBase.Instance.cody.SkillUnlockCounterAdd(skillId, counterId);
            var handler = GetSkill(skillId) as SkillHandler;
            if (handler != null)
            {
                handler.RefreshConditions();
            }
            EventService.TriggerSkillConditionChangedEvent(skillId);
        }

        /// <summary>
        /// A null or empty id counts as unlocked, which lets skills without a prerequisite pass.
        /// Without a world the answer is false. GetOrCreateSkillData may add an entry, and
        /// "unlocked" here only means level &gt; 0.
        /// </summary>
        bool CheckSkillUnlocked(string skillId)
        {
            if (string.IsNullOrEmpty(skillId))
            {
                return true;
            }

            if (GameWorldBase.Instance == null)
            {
                return false;
            }
            
            var curData =
                GameWorldBase.Instance.cody.skillDatabase.GetOrCreateSkillData(skillId);
            return curData.level > 0;
        }

        /// <summary>
        /// A skill with no prerequisite counts as ready; otherwise the prerequisite must have level
        /// &gt; 0. The handler lookup is not null-checked.
        /// </summary>
        bool CheckPreSkillUnlocked(string skillId)
        {
            var curSkill = _skillHandlerCenter.GetSkillHandler(skillId);
            if (string.IsNullOrEmpty(curSkill.PreSkill))
            {
                return true;
            }

            return CheckSkillUnlocked(curSkill.PreSkill);
        }

        /// <summary>
        /// Raises the level by one, capped at MaxLevel. When the skill is already at max, nothing
        /// happens: no notice, no event and no achievement check. For example, currentLevel 3 with
        /// MaxLevel 3 gives nextLevel 3, which equals the current level, so the method exits.
        /// </summary>
        void LearnSkill(string skillId)
        {
            var currentLevel = CodyService.GetSkillLevel(skillId);

            if (GetSkill(skillId) == null)
            {
                Debug.LogError($"Skill not found: {skillId}");
                return;
            }
            
            var nextLevel = Mathf.Clamp(currentLevel + 1, 0, GetSkill(skillId).MaxLevel);
            if (nextLevel != currentLevel)
            {
                SetSkillLevel(skillId, nextLevel);
                // The notice adds " Lv.n" only for multi-level skills; single-level skills show
                // just the translated name.
                UIService.ShowInformWithSprite("CodySkill_Learned",
                    GetSkill(skillId).MaxLevel > 1 ? new[] { LanguageService.GetTranslation(skillId) + $" Lv.{nextLevel}" } : new[] { LanguageService.GetTranslation(skillId) },
                    GetSkill(skillId).Icon);
                EventService.TriggerLearnAbilityEvent(skillId);
                
                var skills = GameWorldBase.Instance.cody.skillDatabase.skillDataDic;
                // Scans every stored skill entry for the given ability type. The level check
                // matters because entries can exist at level 0, for example those created by
                // GetOrCreateSkillData.
                bool Check(BasicAbilityType abilityType)
                {
                    foreach (var skill in skills)
                    {
                        if (CodyService.GetSkillBasicType(skill.Key) == abilityType)
                        {
                            if (skill.Value.level > 0)
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }

                // The achievement fires once at least one skill in each of the three ability types
                // has a level above 0.
                if (Check(BasicAbilityType.Craft) && Check(BasicAbilityType.Survival) && Check(BasicAbilityType.Combat))
                {
                    AchievementService.TriggerAchievement("Ach_Cody_UnlockAllTalent");
                }
            }
        }

        /// <summary>
        /// Sets every handler to its max level through SetSkillLevel, so no learn notice, learn
        /// event or achievement check runs.
        /// </summary>
        void UnlockAndLearnAllSkills()
        {
            foreach (var skillHandler in _skillHandlerCenter.GetAllSkillHandlers())
            {
                SetSkillLevel(skillHandler.SkillId, skillHandler.MaxLevel);
            }
        }

        /// <summary>
        /// Returns true when every basic skill in all three categories is either unlocked or part
        /// of the final basic collection, which is exempt. Returns false while the center is
        /// missing. OnFixedUpdate uses this to stop the reminder.
        /// </summary>
        bool CheckUnlockedAllBasicSkills()
        {
            if (_skillHandlerCenter == null)
                return false;

            var allSkillGroups = _skillHandlerCenter.CraftBasicSkillGroups
                .Concat(_skillHandlerCenter.SurvivalBasicSkillGroups)
                .Concat(_skillHandlerCenter.CombatBasicSkillGroups);

            foreach (var skillGroup in allSkillGroups)
            {
                foreach (var skill in skillGroup.BasicSkills)
                {
                    if (!CodyService.CheckSkillUnlocked(skill.SkillId) &&
                        !_skillHandlerCenter.BasicFinalSkillGroups.Contains(skill))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Chance grows by 0.1 per level with no clamp; level 3 gives 0.3.
        /// </summary>
        float GetUnlockGetGearPossibility()
        {
            var level = CodyService.GetSkillLevel("Survival_Discovery_WasteUse");
            return level * 0.1f;
        }

        float GetOpenStorageSpotUnlockSpeedScale()
        {
            var level = CodyService.GetSkillLevel("Survival_Discovery_Skilled");
            return 1 + level * craftSpeedPercentPerSkillLevel.Value;
        }

        float GetGatherSpeedScale()
        {
            var level = CodyService.GetSkillLevel("Survival_Gather_Skilled");
            return 1 + level * craftSpeedPercentPerSkillLevel.Value;
        }

        float GetFarmingSpeedScale()
        {
            var level = CodyService.GetSkillLevel("Survival_Farming_Skilled");
            return 1 + level * craftSpeedPercentPerSkillLevel.Value;
        }

        float GetFishingSpeedScale()
        {
            var level = CodyService.GetSkillLevel("Survival_FishNHunt_Skilled");
            return 1 + level * craftSpeedPercentPerSkillLevel.Value;
        }

        /// <summary>
        /// Uses the separate rescue per-level percent with the level of the skill read here; level
        /// 0 gives a scale of 1.
        /// </summary>
        float GetRescueSpeedScale()
        {
            var level = CodyService.GetSkillLevel("Survival_FishNHunt_Skilled");
            return 1 + level * rescueSpeedPercentPerSkillLevel.Value;
        }

        /// <summary>
        /// The first matching case decides, so order matters for targets that match several types.
        /// For example, an enemy controller that is also IDestructible is judged only by
        /// CanShootAllTarget. Targets matching no case return false.
        /// </summary>
        bool CheckShootSkill(IAttackTarget attackTarget)
        {
            var result = false;
            switch (attackTarget)
            {
                case ShotTrainTargetBehaviour _:
                    if (CodyService.CanShootTrainTarget)
                    {
                        result = true;
                    }

                    break;
                case Animal.IAnimal _:
                    if (CodyService.CanShootAnimal)
                    {
                        result = true;
                    }

                    break;
                case EvilVineBehaviour _ or GameCharacter.Enemy.IEnemyController:
                    if (CodyService.CanShootAllTarget)
                    {
                        result = true;
                    }

                    break;
                case IDestructible _:
                    if (CodyService.CanShootDestroyable)
                    {
                        result = true;
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Unknown types return null rather than an empty sequence, so callers must check for null.
        /// </summary>
        IEnumerable<ISkillGroup> GetSkillGroupsByType(BasicAbilityType type)
        {
            return type switch
            {
                BasicAbilityType.Craft => _skillHandlerCenter.CraftBasicSkillGroups,
                BasicAbilityType.Survival => _skillHandlerCenter.SurvivalBasicSkillGroups,
                BasicAbilityType.Combat => _skillHandlerCenter.CombatBasicSkillGroups,
                _ => null
            };
        }

        /// <summary>
        /// Advanced means MaxLevel &gt; 1. A skill is yielded when it belongs to the requested type
        /// and has any level above 0. The iterator is lazy, so it runs only when the result is
        /// enumerated.
        /// </summary>
        IEnumerable<ISkill> GetLearnedAdvancedSkills(BasicAbilityType type)
        {
            foreach (var skill in _skillHandlerCenter.Skills)
            {
                
                if (skill.MaxLevel > 1 &&
                    _skillHandlerCenter.GetSkillBasicType(skill.SkillId) == type &&
                    CheckSkillUnlocked(skill.SkillId))
                {
                    yield return skill;
                }
            }
        }

        /// <summary>
        /// Yields multi-level skills that are below max, so partially learned skills are included.
        /// An unknown type yields nothing. The type switch runs on first enumeration, not at the
        /// call.
        /// </summary>
        IEnumerable<ISkill> GetUnlearnedAdvancedSkills(BasicAbilityType type)
        {
            IEnumerable<ISkill> skills = null;
            switch (type)
            {
                case BasicAbilityType.Craft:
                    skills = _skillHandlerCenter.CraftSkills;
                    break;
                case BasicAbilityType.Survival:
                    skills = _skillHandlerCenter.SurvivalSkills;
                    break;
                case BasicAbilityType.Combat:
                    skills = _skillHandlerCenter.CombatSkills;
                    break;
            }

            if (skills == null)
            {
                yield break;
            }
            
            foreach (var skill in skills)
            {
                if (skill.MaxLevel > 1 && CodyService.GetSkillLevel(skill.SkillId) < skill.MaxLevel)
                {
                    yield return skill;
                }
            }
        }

        /// <summary>
        /// Basic means MaxLevel == 1, so "unlearned" here is exactly level 0.
        /// </summary>
        IEnumerable<ISkill> GetUnlearnedBasicSkills(BasicAbilityType type)
        {
            IEnumerable<ISkill> skills = null;
            switch (type)
            {
                case BasicAbilityType.Craft:
                    skills = _skillHandlerCenter.CraftSkills;
                    break;
                case BasicAbilityType.Survival:
                    skills = _skillHandlerCenter.SurvivalSkills;
                    break;
                case BasicAbilityType.Combat:
                    skills = _skillHandlerCenter.CombatSkills;
                    break;
            }

            if (skills == null)
            {
                yield break;
            }
            
            foreach (var skill in skills)
            {
                if (skill.MaxLevel == 1 && CodyService.GetSkillLevel(skill.SkillId) < skill.MaxLevel)
                {
                    yield return skill;
                }
            }
        }

        /// <summary>
        /// Reads through the codyService asset and returns 0 when it does not hold a Cody.
        /// </summary>
        int GetSkillCounter(string skillId, string counterId)
        {
            if (codyService.GetCody() is GameCharacter.Cody cody)
            {
                return cody.skillDatabase.GetSkillCounter(skillId, counterId);
            }
            return 0;
        }

        /// <summary>
        /// Linear search through the basic and advanced skills of each group in all three
        /// categories; returns the first group containing the id, or null.
        /// </summary>
        ISkillGroup GetSkillGroupBySkillId(string skillId)
        {
            foreach (var skillGroup in _skillHandlerCenter.CraftBasicSkillGroups.Concat(_skillHandlerCenter.SurvivalBasicSkillGroups)
                         .Concat(_skillHandlerCenter.CombatBasicSkillGroups))
            {
                foreach (var skill in skillGroup.BasicSkills.Concat(skillGroup.AdvancedSkills))
                {
                    if (skill.SkillId == skillId)
                    {
                        return skillGroup;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first group in any category with this id, or null when none matches.
        /// </summary>
        ISkillGroup GetSkillGroupByGroupId(string groupId)
        {
            foreach (var skillGroup in _skillHandlerCenter.CraftBasicSkillGroups.Concat(_skillHandlerCenter.SurvivalBasicSkillGroups)
                         .Concat(_skillHandlerCenter.CombatBasicSkillGroups))
            {
                if (skillGroup.GroupId == groupId)
                {
                    return skillGroup;
                }
            }
            return null;
        }

        /// <summary>
        /// May return null for an unknown id; LearnSkill checks for that, while several other
        /// callers do not.
        /// </summary>
        ISkill GetSkill(string skillId)
        {
            return _skillHandlerCenter.GetSkillHandler(skillId);
        }

        private void RefreshHandlerActive()
        {
        }
        /// <summary>
        /// Forwards to the center, which decides the ability type of the skill id.
        /// </summary>
        private BasicAbilityType GetSkillBasicType(string skillId)
        {
            return _skillHandlerCenter.GetSkillBasicType(skillId);
        }
    }
}

/*
 * Serves as the single access point for the companion character Cody: skills, attributes, buffs,
 * experience, leaving and returning home, and effect buffs. Most members forward to delegate
 * fields named …Impl that other code must assign. Wrappers that invoke a hook directly throw
 * NullReferenceException while it is unassigned; a few check for null and return false, 0 or
 * default instead. Skill-driven bonuses and gates are derived from GetSkillLevel and
 * CheckSkillUnlocked. Queries about the character present in the level go through
 * CharacterService.GetCody, while buffs, bag slots and the stored level id use
 * World.GameWorldBase.Instance.cody. OnCodyLeaveTeam and Return move Cody out of and back into the
 * party, and GetEffects and AddEffectBuff manage effect buffs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SF;
using Undying.Constants;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Scripting;

namespace Undying.GameCharacter
{
    /// <summary>
    ///     Cody系统
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Services/CodyService")]
    public class CodyService : BaseService
    {
        /// <summary>
        /// Static handle read by GetSingletonSkillCounter, which returns 0 while it is null;
        /// nothing in this class assigns it.
        /// </summary>
        public static CodyService Instance;
        /// <summary>
        /// Written only by SetCody and returned unchanged by GetCody; no other member here reads
        /// it.
        /// </summary>
        private ICodyCharacter _cody;

        #region 技能获取

        // 获取所有技能组信息
        public Func<BasicAbilityType, IEnumerable<ISkillGroup>> GetSkillGroupsByTypeImpl;

        // 获取已学的所有高级技能
        public Func<BasicAbilityType, IEnumerable<ISkill>> GetLearnedAdvancedSkillsImpl;

        // 获取未学的所有高级技能
        public Func<BasicAbilityType, IEnumerable<ISkill>> GetUnlearnedAdvancedSkillsImpl;

        // 获取未学的所有基础技能
        public Func<BasicAbilityType, IEnumerable<ISkill>> GetUnlearnedBasicSkillsImpl;

        // 获取技能计数器值
        public Func<string, string, int> GetSkillCounterImpl;

        // 根据技能ID获取技能组
        public Func<string, ISkillGroup> GetSkillGroupBySkillIdImpl;

        // 根据技能组ID获取技能组
        public Func<string, ISkillGroup> GetSkillGroupByGroupIdImpl;

        #endregion

        /// <summary>
        /// Stores the reference as given, and a later call replaces it; null is accepted and
        /// GetCody then returns null.
        /// </summary>
        public void SetCody(ICodyCharacter codyCharacter)
        {
            _cody = codyCharacter;
        }

        public ICodyCharacter GetCody()
        {
            return _cody;
        }

        /// <summary>
        /// These instance wrappers call their hook with no null check, so each throws until the
        /// matching …Impl field on this asset is assigned.
        /// </summary>
        public IEnumerable<ISkillGroup> GetSkillGroupsByType(BasicAbilityType type)
        {
            return GetSkillGroupsByTypeImpl(type);
        }

        public IEnumerable<ISkill> GetLearnedAdvancedSkills(BasicAbilityType type)
        {
            return GetLearnedAdvancedSkillsImpl(type);
        }

        // 获取未学的所有高级技能
        public IEnumerable<ISkill> GetUnlearnedAdvancedSkills(BasicAbilityType type)
        {
            return GetUnlearnedAdvancedSkillsImpl(type);
        }

        // 获取未学的所有基础技能
        public IEnumerable<ISkill> GetUnlearnedBasicSkills(BasicAbilityType type)
        {
            return GetUnlearnedBasicSkillsImpl(type);
        }

        /// <summary>
        /// Instance path for skill counters; GetSingletonSkillCounter reaches it through Instance
        /// and guards only against a null Instance, not against an unassigned hook.
        /// </summary>
        public int GetSkillCounter(string skillId, string counterId)
        {
            return GetSkillCounterImpl(skillId, counterId);
        }


        // 根据技能ID获取技能组
        public ISkillGroup GetSkillGroupBySkillId(string skillId)
        {
            return GetSkillGroupBySkillIdImpl(skillId);
        }

        // 根据技能组ID获取技能组
        public ISkillGroup GetSkillGroupByGroupId(string groupId)
        {
            return GetSkillGroupByGroupIdImpl(groupId);
        }

        public const string HasLeaveKey = "CodyLeaveFlag";
        private const string StayHomeKey = "StayHome";
        public static ReduceHpReasonType LastReduceHpReason;
        /// <summary>
        /// The static hooks below are filled in by other code. Only GetBuff, ChangeCodyPressure,
        /// CheckCanCallCodyLearn, IsCloseToLeaveHome, GetAttributeValue, GetBuff&lt;T&gt;,
        /// GetSkillLevel and CheckSkillUnlocked tolerate an unassigned hook; all other wrappers
        /// throw.
        /// </summary>
        public static Func<string, Buff.ICharacterBuff> GetBuffImpl;
        public static Func<string, Buff.ICharacterBuff[]> GetBuffsImpl;
        public static Action<Buff.ICharacterBuff> RemoveBuffImpl;
        public static Action<string> RemoveBuffByBuffIdImpl;
        public static Func<bool> GetCodyIsSicknessImpl;
        public static Action<bool> SetCodyIsSicknessImpl;
        public static Func<bool> GetCodyIsMainPlayerImpl;
        public static Action<float> ChangeCodyPressureImpl;
        public static Func<float> GetCodyHealthImpl;
        public static Action<float> SetCodyHealthImpl;
        public static Action<bool> LeveHomeImpl;
        public static Func<bool> CheckOverLeaveHomeAffectionImpl;
        public static Func<bool> IsCloseToLeaveHomeImpl;
        public static Func<bool> IsNearCloseToLeaveHomeImpl;
        public static Action<float> ChangeCodyAffectionImpl;
        public static Func<bool> GetStayHomeImpl;
        public static Action<bool> SetStayHomeImpl;
        public static Func<uint> GetCodyStayHomeTimeStampImpl;
        public static Func<uint> GetLastLeaveHomeTimeStampImpl;
        public static Func<bool> CheckCanCallCodyLearnImpl;
        public static Action<Buff.ICharacterBuff> AddCodyBuffImpl;
        public static Func<int> GetLeaveHomeAffectionIndexImpl;
        public static Func<string, string> GetAbilityNameTermImpl;
        public static Func<EquipmentSlotType, ItemReference> GetEquipmentItemReferenceImpl;
        public static Func<string, float> GetAttributeValueImpl;
        public static Func<string, float> GetAttributeNormalizedValueImpl;
        public static Action<string, float> SetAttributeValueImpl;
        public static Func<string, Vector2> GetAttributeRangeImpl;
        public static Action<string, Vector2> SetAttributeRangeImpl;
        public static Action<ItemReference> UnEquipItemRefImpl;
        public static Func<BasicAbilityType, int> GetExpImpl;
        public static Action<BasicAbilityType, int> SetExpImpl;
        public static Func<string> GetCodyLevelIdImpl;
        public static Action<string> SetCodyLevelIdImpl;
        public static Action<ReduceHpReasonType> RecordReduceHpReasonImpl;
        public static Func<Type, Buff.ICharacterBuff> GetBuffByTypeImpl;
        public static Func<bool> AddSurroundingPressureImpl;
        public static Action RecordGatherWaterImpl;
        public static Func<int> GetGatherWaterTimesImpl;
        public static Func<int> GetTodayGotExpFromTravelImpl;
        public static Action<int> RecordExpFromTravelImpl;
        public static Func<World.GameWorldBase, string, int> GetSkillLevelImpl;
        public static Action<string, int> SetSkillLevelImpl;
        public static Func<float> GetToolCraftSpeedScaleImpl;
        public static Func<float> GetMedicineCraftSpeedScaleImpl;
        public static Func<float> GetCookSpeedScaleImpl;
        public static Func<float> GetDisassembleMendEnhanceSpeedScaleImpl;
        public static Func<float> GetBuildSpeedScaleImpl;
        public static Func<int> GetAdditionalAttackPowerImpl;
        public static Func<float> GetAdditionalAttackPowerPercentImpl;
        public static Func<int> GetFoodHungryThirstyAdditionalRecoverValueImpl;
        public static Func<int> GetMedicineHpHealthAdditionalRecoverValueImpl;
        public static Func<int> GetCookRecoverFoodThirstyValueImpl;
        public static Func<int> GetCraftMedicineRecoverHpHealthValueImpl;
        public static Func<float> GetAutoWateringNeedWaterValueImpl;
        public static Action<string, string> SkillUnlockCounterAddImpl;
        public static Func<string, bool> CheckSkillUnlockedImpl;
        public static Func<string, bool> CheckPreSkillUnlockedImpl;
        public static Action<string> LearnSkillImpl;
        public static Action UnlockAndLearnImpl;
        public static Func<float> GetUnlockGetGearPossibilityImpl;
        public static Func<float> GetOpenStorageSpotUnlockSpeedScaleImpl;
        public static Func<float> GetGatherSpeedScaleImpl;
        public static Func<float> GetFarmingSpeedScaleImpl;
        public static Func<float> GetFishingSpeedScaleImpl;
        public static Func<IAttackTarget, bool> CheckShootSkillImpl;
        public static Func<float> GetRescueSpeedScaleImpl;
        public static Func<bool> GetCodyHasLeaveImpl;
        public static Action<bool> SetCodyHasLeaveImpl;
        public static Func<string, ISkill> GetSkillImpl;
        public static Func<string, bool> CheckIsFinalBasicSkillImpl;
        public static Func<string, BasicAbilityType> GetSkillBasicTypeImpl;


        /// <summary>
        /// Forwards straight to GetSkillImpl, so it throws while that hook is unassigned.
        /// </summary>
        public static ISkill GetSkill(string skillId)
        {
            return GetSkillImpl(skillId);
        }

        public IEnumerable<ISkill> GetAllSkills()
        {
            return null;
        }

        /// <summary>
        /// Reads the character that is in the current level; HaveCody tells whether
        /// CharacterService.GetCody currently returns one.
        /// </summary>
        public static Vector3 Position => CharacterService.GetCody().Position;

        public static bool HaveCody => CharacterService.GetCody() != null;

        /// <summary>
        /// The type pattern yields false both when no Cody is present and when the character is not
        /// an IPartner.
        /// </summary>
        public static bool IsSitOnSofa => CharacterService.GetCody() is IPartner partner && partner.IsSitOnSofa;

        /// <summary>
        /// Gives the same bool as an object through GameConstants.Wrap, for callers that take
        /// object values; the other _Box properties follow the same pattern.
        /// </summary>
        public static object IsSitOnSofa_Box => GameConstants.Wrap(IsSitOnSofa);

        /// <summary>
        /// The ICody pattern makes this false when no Cody is present, so CheckInHidePoint runs
        /// only on a matched character.
        /// </summary>
        public static bool InHidePoint => CharacterService.GetCody() is ICody cody && cody.CheckInHidePoint();

        public static object InHidePoint_Box => GameConstants.Wrap(InHidePoint);

        /// <summary>
        /// Returns false when no Cody is in the level. An Hp of exactly 0, or any negative value,
        /// counts as dead.
        /// </summary>
        public static bool IsDie
        {
            get
            {
                var cody = CharacterService.GetCody();
                return cody != null && cody.GetAttributeValue("Hp") <= 0;
            }
        }

        public static bool IsIdle => CharacterService.GetCody().IsIdle;

        public static bool IsFollow => CharacterService.GetCody() is IPartner partner && partner.IsFollow;

        public static bool IsCrafting => CharacterService.GetCody().IsCrafting;

        /// <summary>
        /// True only when a Cody is present and the Hand slot holds something other than
        /// ItemReference.Null.
        /// </summary>
        public static bool CodyEquipWeapon
        {
            get
            {
                var cody = CharacterService.GetCody();
                return cody != null && cody.GetEquipment(EquipmentSlotType.Hand) != ItemReference.Null;
            }
        }

        public static float WeaponEndurance => CharacterService.GetCody().GetEquipment(EquipmentSlotType.Hand).Endurance;

        /// <summary>
        /// Both directions go through hooks, so the leave flag lives wherever those hooks keep it.
        /// Return relies on the setter to clear it.
        /// </summary>
        public static bool HasLeave
        {
            get => GetCodyHasLeaveImpl();
            set => SetCodyHasLeaveImpl(value);
        }

        public static object HasLeave_Box => GameConstants.Wrap(HasLeave);

        /// <summary>
        /// A stored timestamp of 0 means Cody has never left, so the cooldown counts as over.
        /// Otherwise more than one game day must have passed since the last departure. The
        /// comparison is strict: at last + SecondsPerDay it is still false, and one second later it
        /// is true.
        /// </summary>
        public static bool OverLeaveHomeCooldown
        {
            get
            {
                var lastLeaveHomeTimeStamp = GetLastLeaveHomeTimeStampImpl();
                if (lastLeaveHomeTimeStamp == 0)
                    return true;
                return TimeService.GetGameTotalSeconds() - lastLeaveHomeTimeStamp > TimeService.SecondsPerDay;
            }
        }

        public static bool StayHome
        {
            get => GetStayHomeImpl();
            set => SetStayHomeImpl(value);
        }

        public static string SceneId
        {
            get => GetCodyLevelIdImpl();
            set => SetCodyLevelIdImpl(value);
        }

        /// <summary>
        /// Overload means the "PressureDirection" attribute is at least 1. With no Cody present the
        /// result is false.
        /// </summary>
        public static bool PressureOverload
        {
            get
            {
                var cody = CharacterService.GetCody();
                return cody != null && cody.GetAttributeValue("PressureDirection") >= 1;
            }
        }

        public static object PressureOverload_Box => GameConstants.Wrap(PressureOverload);

        /// <summary>
        /// False when no Cody is present; otherwise the character's own InDanger value is returned.
        /// </summary>
        public static bool InDanger
        {
            get
            {
                var cody = CharacterService.GetCody();
                return cody != null && cody.InDanger;
            }
        }

        public static object InDanger_Box => GameConstants.Wrap(InDanger);

        public static bool BeHoldHands => CharacterService.GetCody() is IPartner partner && partner.IsHoldHands;

        public static object BeHoldHands_Box => GameConstants.Wrap(BeHoldHands);

        /// <summary>
        /// Sickness is kept behind hooks, so reading or writing it throws until both are assigned.
        /// </summary>
        public static bool IsSickness
        {
            get => GetCodyIsSicknessImpl();
            set => SetCodyIsSicknessImpl(value);
        }

        public static bool IsMainPlayer => GetCodyIsMainPlayerImpl();

        public static object IsMainPlayer_Box => GameConstants.Wrap(IsMainPlayer);

        /// <summary>
        /// GetBuff returns null when its hook is unassigned, so this reads false in that case
        /// instead of throwing.
        /// </summary>
        public static bool IsZombieWeak => GetBuff("ZombieWeakBuff") != null;

        /// <summary>
        /// Any one value under its threshold is enough. For example, Food 50, Water 50, Hp 50 and
        /// Health 44 gives true because 44 &lt; 45. Health comes from its own hook, while the other
        /// three are attributes.
        /// </summary>
        public static bool IsLowAttribute => Food < 20 || Water < 20 || Hp < 20 || Health < 45;

        public static object IsLowAttribute_Box => GameConstants.Wrap(IsLowAttribute);

        public static bool OverLeaveHomeAffection => CheckOverLeaveHomeAffectionImpl();

        public static uint StayHomeTimeStamp => GetCodyStayHomeTimeStampImpl();

        /// <summary>
        /// The …SkillLimit strings are skill ids exposed for gating checks elsewhere; some have a
        /// matching Can… property that passes the same id to CheckSkillUnlocked.
        /// </summary>
        public static string IndependentlyCraftToolSkillLimit => "Craft_Tool";

        public static bool CanCraftTool => CheckSkillUnlocked(IndependentlyCraftToolSkillLimit);

        public static string IndependentlyCraftMedicineSkillLimit => "Craft_Med";

        public static bool CanCraftMedicine => CheckSkillUnlocked(IndependentlyCraftMedicineSkillLimit);

        public static string IndependentlyCookSkillLimit => "Craft_Cook";

        public static string IndependentlyCleanWaterSkillLimit => "Craft_CleanWater";

        public static string FastReloadSkillLimit => "Combat_Ammo_Load";

        public static string IndependentlyRepairUpgradeSkillLimit => "Craft_FacilityRepair";

        public static bool CanIndependentlyRepairUpgrade => CheckSkillUnlocked(IndependentlyRepairUpgradeSkillLimit);

        public static string UnlockSkillLimit => "Survival_Discovery_Unlock";

        public static string IndependentlyDisassembleSkillLimit => "Craft_ItemDisassemble";

        public static bool CanIndependentlyExpansion => CheckSkillUnlocked("Craft_CoreExpansion");

        public static float Health
        {
            get => GetCodyHealthImpl();
            set => SetCodyHealthImpl(value);
        }

        /// <summary>
        /// Reads the stored total only; buffs influence experience only when it is added through
        /// ChangeCodyExp.
        /// </summary>
        public static int GetExp(BasicAbilityType basicAbilityType)
        {
            return GetExpImpl(basicAbilityType);
        }

        /// <summary>
        /// A skill book trains the ability it is about (INT, DEX or STR); a comic trains none.
        /// </summary>
        public static void ChangeCodyExp(SofaGame_BookType bookType, int deltaValue)
        {
            // Book types other than the three basic ones match no case, so the call changes
            // nothing.
            switch (bookType)
            {
                case SofaGame_BookType.Basic_INT:
                    ChangeCodyExp(BasicAbilityType.INT, deltaValue);
                    break;
                case SofaGame_BookType.Basic_DEX:
                    ChangeCodyExp(BasicAbilityType.DEX, deltaValue);
                    break;
                case SofaGame_BookType.Basic_STR:
                    ChangeCodyExp(BasicAbilityType.STR, deltaValue);
                    break;
            }
        }

        /// <summary>
        /// For a gain, the AdditionalExp of every AdditionalExpBuff on the world's Cody for this
        /// ability is added first. For example, a gain of 10 with Craft buffs of +3 and +2 stores
        /// 15 and shows "+15". Losses and zero bypass the buffs, and are stored without any
        /// message.
        /// </summary>
        public static void ChangeCodyExp(BasicAbilityType basicAbilityType, int deltaValue)
        {
            if (deltaValue > 0)
            {
                var additionalExp = 0;
                foreach (var buffInstance in World.GameWorldBase.Instance.cody.Buffs)
                    if (buffInstance is AdditionalExpBuff additionalExpBuff &&
                        additionalExpBuff.AbilityType == basicAbilityType)
                        additionalExp += additionalExpBuff.AdditionalExp;

                deltaValue += additionalExp;
            }

            // Read-modify-write through GetExp and SetExpImpl; any limit on the total is left to
            // the hook.
            SetExpImpl(basicAbilityType, GetExp(basicAbilityType) + deltaValue);

            if (deltaValue > 0)
            {
                // Only Survival, Combat and Craft get a label term; other ability types leave it
                // as string.Empty before translation.
                var type = string.Empty;
                switch (basicAbilityType)
                {
                    case BasicAbilityType.Survival:
                        type = "UI_SkillTree_SurvivalName";
                        break;
                    case BasicAbilityType.Combat:
                        type = "UI_SkillTree_CombatName";
                        break;
                    case BasicAbilityType.Craft:
                        type = "UI_SkillTree_CraftName";
                        break;
                }

                // This branch runs only for a positive delta, so the text comes out with a leading
                // plus, such as "+15".
                var deltaStr = deltaValue > 0 ? "+" + deltaValue : deltaValue.ToString();
                UIService.ShowInform("GainExp", new[] { LanguageService.GetTranslation(type), deltaStr });
            }
        }

        /// <summary>
        /// When the skill is locked, the not-learned message and Cody's no-ability bubble are both
        /// shown before returning false. Because CheckSkillUnlocked returns false while its hook is
        /// unassigned, the tip also shows in that case.
        /// </summary>
        public static bool CheckSkillUnlockedOrShowTip(string skillId)
        {
            var isUnlock = CheckSkillUnlocked(skillId);
            if (!isUnlock)
                ShowNoSkillInformAndBubble(skillId);
            return isUnlock;
        }

        public static bool CheckIsFinalBasicSkill(string skillId)
        {
            return CheckIsFinalBasicSkillImpl(skillId);
        }

        public static void ShowNoSkillInformAndBubble(string skillId)
        {
            UIService.ShowCodySkillNotLearnInform(skillId);
            DialogueService.ShowCodyNoAbilityBubble();
        }

        /// <summary>
        /// Uses ?.Invoke, so the pressure change is silently dropped while the hook is unassigned.
        /// </summary>
        public static void ChangeCodyPressure(float deltaValue)
        {
            ChangeCodyPressureImpl?.Invoke(deltaValue);
        }

        /// <summary>
        /// Any ammo id not listed here, including null, falls back to the small stone. The charged
        /// flag picks the "_Charged" variant in every case; for example, charged iron ammo gives
        /// "IronAmmo_Charged".
        /// </summary>
        public static string GetProjectileId(bool chargeShoot, string ammo)
        {
            var hitProjectileId = chargeShoot ? "SmallStone_Charged" : "SmallStone";
            if (ammo == "Item_Weapon_Ammo_Slingshot_IronAmmo")
                hitProjectileId = chargeShoot ? "IronAmmo_Charged" : "IronAmmo";
            else if (ammo == "Item_Weapon_Ammo_Slingshot_FlourAmmo")
                hitProjectileId = chargeShoot ? "FlourAmmo_Charged" : "FlourAmmo";
            else if (ammo == "Item_Material_Scrap_T01")
                hitProjectileId = chargeShoot ? "ScrapAmmo_Charged" : "ScrapAmmo";
            else if (ammo == "Item_Weapon_Ammo_Slingshot_Snowball")
                hitProjectileId = chargeShoot ? "Snowball_Charged" : "Snowball";
            return hitProjectileId;
        }


        public static Buff.ICharacterBuff GetBuff(string buffId)
        {
            return GetBuffImpl?.Invoke(buffId);
        }

        /// <summary>
        /// The default null buffId is passed to the hook unchanged; the hook decides what null
        /// selects.
        /// </summary>
        public static Buff.ICharacterBuff[] GetBuffs(string buffId = null)
        {
            return GetBuffsImpl(buffId);
        }

        public static void RemoveBuff(Buff.ICharacterBuff buff)
        {
            RemoveBuffImpl(buff);
        }

        public static void RemoveBuffByBuffId(string buffId)
        {
            RemoveBuffByBuffIdImpl(buffId);
        }

        public static void LeaveHome(bool toEmptyLevel)
        {
            LeveHomeImpl(toEmptyLevel);
        }

        /// <summary>
        /// Clears the leave flag and records the current level as Cody's level on the world data
        /// first. Only when no Cody exists in the level is one spawned as a partner at
        /// "SpawnPoint_1". OnCodyReturnTeam then refreshes the inventory slot count. If Cody is
        /// already present, only the flag and the level id change.
        /// </summary>
        public static void Return()
        {
            HasLeave = false;
            World.GameWorldBase.Instance.cody.CurrentLevelId =
                Service.LevelService.GetCurrentLevelId();
            if (CharacterService.GetCody() == null)
            {
                Systems.PlayerSpawnSystem.GetSpawnPosition("SpawnPoint_1",
                    out _, out _, out var position, out var eulerAngles);
                Systems.PlayerSpawnSystem.Instance.SpawnPartnerCody(position, eulerAngles);
                OnCodyReturnTeam();
            }
        }

        public static void ChangeCodyAffection(float changeValue)
        {
            ChangeCodyAffectionImpl(changeValue);
        }

        /// <summary>
        /// This overload routes through CodyAffectionEventService with an inform type, whereas the
        /// single-argument overload calls the hook directly.
        /// </summary>
        public static void ChangeCodyAffection(float changeValue, CodyChangeAffectionInformType type)
        {
            CodyAffectionEventService.ChangeCodyAffection(changeValue, type);
        }

        /// <summary>
        /// Reports false while the hook is unassigned instead of throwing.
        /// </summary>
        public static bool CheckCanCallCodyLearn()
        {
            if (CheckCanCallCodyLearnImpl == null)
                return false;
            return CheckCanCallCodyLearnImpl();
        }

        /// <summary>
        /// All three must hold: the character is an ICody, it is sneaking, and the
        /// "Combat_Tactics_ShadowAttack" skill is unlocked.
        /// </summary>
        public static bool IsSneakAndSilent()
        {
            var cody = CharacterService.GetCody();
            return cody is ICody && cody.IsSneaking && AttackNotBeDetectedByEnemyWhenSneaking;
        }

        /// <summary>
        /// Returns false while the hook is unassigned; IsNearCloseToLeaveHome below has no such
        /// guard.
        /// </summary>
        public static bool IsCloseToLeaveHome()
        {
            if (IsCloseToLeaveHomeImpl == null)
                return false;
            return IsCloseToLeaveHomeImpl();
        }

        public static bool IsNearCloseToLeaveHome()
        {
            return IsNearCloseToLeaveHomeImpl();
        }

        public static void AddBuff(Buff.ICharacterBuff buff)
        {
            AddCodyBuffImpl(buff);
        }

        /// <summary>
        /// Creates the instance through BuffService and throws a plain Exception naming the id when
        /// none is returned. On success it applies the buff through AddCodyBuffImpl and returns
        /// that same instance, so the caller can keep a handle to it.
        /// </summary>
        public static Buff.ICharacterBuff AddBuff(string buffId)
        {
            var buff = BuffService.GetBuffInstance(buffId);
            if (buff == null)
                throw new Exception("无法找到Buff" + buffId);
            AddBuff(buff);

            return buff;
        }

        public static int GetLeaveHomeAffectionIndex()
        {
            return GetLeaveHomeAffectionIndexImpl();
        }

        public static string GetAbilityNameTerm(string abilityEdgeId)
        {
            return GetAbilityNameTermImpl(abilityEdgeId);
        }

        /// <summary>
        /// Maps only three interaction categories to an ability; every other category yields null,
        /// so callers must handle the nullable result.
        /// </summary>
        public static BasicAbilityType? GetAbilityType(InteractCategory interactCategory)
        {
            switch (interactCategory)
            {
                case InteractCategory.Craft:
                    return BasicAbilityType.Craft;
                case InteractCategory.Combat:
                    return BasicAbilityType.Combat;
                case InteractCategory.Survival:
                    return BasicAbilityType.Survival;
                default:
                    return null;
            }
        }

        public static ItemReference GetEquipmentItemReference(EquipmentSlotType slotType)
        {
            return GetEquipmentItemReferenceImpl(slotType);
        }

        /// <summary>
        /// Returns 0 while the hook is unassigned, so Food, Water and Hp read 0 and IsLowAttribute
        /// reads true in that case.
        /// </summary>
        public static float GetAttributeValue(string attributeId)
        {
            if (GetAttributeValueImpl == null)
                return 0;
            return GetAttributeValueImpl(attributeId);
        }

        public static float GetAttributeNormalizedValue(string attributeId)
        {
            return GetAttributeNormalizedValueImpl(attributeId);
        }

        public static void SetAttributeValue(string attributeId, float value)
        {
            SetAttributeValueImpl(attributeId, value);
        }

        /// <summary>
        /// Adds by reading the current value, adding the delta and writing the sum back; any
        /// clamping to the attribute range is up to SetAttributeValueImpl.
        /// </summary>
        public static void AddAttributeValue(string attributeId, float deltaValue)
        {
            SetAttributeValue(attributeId, GetAttributeValue(attributeId) + deltaValue);
        }

        public static Vector2 GetAttributeRange(string attributeId)
        {
            return GetAttributeRangeImpl(attributeId);
        }

        public static void SetAttributeRange(string attribute, Vector2 range)
        {
            SetAttributeRangeImpl(attribute, range);
        }

        #region Yarn命令

        /// <summary>
        /// [Preserve] keeps these members from being stripped by Unity's linker, since callers can
        /// reach them without a direct code reference.
        /// </summary>
        [Preserve]
        public static bool CheckCodyLeaveHome()
        {
            return HasLeave;
        }

        public static string GetLevelId()
        {
            return GetCodyLevelIdImpl();
        }

        [Preserve]
        public static void SetCodyLevelId(string targetLevelId)
        {
            SetCodyLevelIdImpl(targetLevelId);
        }

        [Preserve]
        public static bool CheckCodyInCurrentLevel()
        {
            return CharacterService.GetCody() != null;
        }

        /// <summary>
        /// Cody counts as scared when a mad Anling is close by or when pressure is overloaded; the
        /// Anling check runs first.
        /// </summary>
        public static bool IsScared
        {
            get
            {
                if (CheckScareByAnling()) return true;

                if (PressureOverload) return true;

                return false;
            }
        }

        /// <summary>
        /// Needs both characters present, a distance strictly under 5 units, and an Anling that
        /// implements IAnling with IsMad set. For example, 4.9 units qualifies and 5.0 does not.
        /// </summary>
        public static bool CheckScareByAnling()
        {
            var anling = CharacterService.GetAnling();
            var cody = CharacterService.GetCody();
            if (anling == null || cody == null)
                return false;

            if (Vector3.Distance(anling.Position, cody.Position) < 5f)
                if (anling is IAnling anlingComp)
                    if (anlingComp.IsMad)
                        return true;

            return false;
        }

        /// <summary>
        /// A positive value lowers Hp; for example, 10 taken from 30 leaves 20. The reason is
        /// recorded after the change through RecordReduceHpReasonImpl.
        /// </summary>
        public static void ReduceHp(float value, ReduceHpReasonType reason)
        {
            AddAttributeValue("Hp", -value);
            RecordReduceHpReason(reason);
        }

        #endregion

        /// <summary>
        /// Returns default while the hook is unassigned. The hook's result is cast to T, so a null
        /// result stays null for reference types and a buff of another type raises
        /// InvalidCastException.
        /// </summary>
        public static T GetBuff<T>() where T : Buff.ICharacterBuff
        {
            if (GetBuffByTypeImpl == null)
                return default;
            var buff = GetBuffByTypeImpl(typeof(T));
            return (T)buff;
        }

        public static bool AddSurroundingPressure()
        {
            return AddSurroundingPressureImpl();
        }

        private static void RecordReduceHpReason(ReduceHpReasonType reason)
        {
            RecordReduceHpReasonImpl(reason);
        }

        #region   制作

        /// <summary>
        /// Only weapons are changed. The bonus is overwritten with the current "Craft_Durable"
        /// level rather than added to, and endurance is then refilled to the new maximum. The item
        /// is passed by ref so the changes land in the caller's variable.
        /// </summary>
        public static void AddAdditionalMaxEnduranceFromDurable(ref ItemInfo item)
        {
            if (ItemService.CheckIsWeapon(item.itemId))
            {
                item.SetMutablePropertyValue("AdditionalMaxEnduranceFromDurable",
                    (Property)CraftWeaponAdditionalMaxEndurance);
                item.SetEndurance(ItemService.GetMaxEndurance(item));
            }
        }

        /// <summary>
        /// Each call adds the "Craft_Reinforce" level to any existing bonus, clamped to 0..20. For
        /// example, 18 plus level 3 gives 20. When no bonus exists yet, the level is stored as is.
        /// Endurance is then refilled to the recomputed maximum.
        /// </summary>
        public static void AddAdditionalMaxEnduranceFromReinforce(ref ItemInfo item)
        {
            Property value = default;
            if (ItemService.CheckIsWeapon(item.itemId))
            {
                if (item.TryGetMutablePropertyValue("AdditionalMaxEnduranceFromReinforce", out value))
                    item.SetMutablePropertyValue("AdditionalMaxEnduranceFromReinforce",
                        (Property)Mathf.Clamp(value.AsInt() + MendWeaponAdditionalMaxEndurance, 0, 20));
                else
                    item.SetMutablePropertyValue("AdditionalMaxEnduranceFromReinforce",
                        (Property)MendWeaponAdditionalMaxEndurance);
                item.SetEndurance(ItemService.GetMaxEndurance(item));
            }
        }

        #endregion

        #region 分解

        /// <summary>
        /// Each "Craft_Powersaving" level cuts the cost by 5%. For example, level 2 turns a cost of
        /// 100 into 100 × 0.9 = 90.
        /// </summary>
        public static float ModifyDisassemblePowerCost(float powerCost)
        {
            // 节能天赋
            var powerBonus = GetSkillLevel("Craft_Powersaving") * 0.05f;
            return powerCost * (1 - powerBonus);
        }

        #endregion

        #region 强化

        /// <summary>
        /// One entry is picked at random and its count is lowered by one, never below 0. The array
        /// is shared, so the change through ref is visible to the caller even though it is passed
        /// with in. Unity's int Random.Range excludes the upper bound, so every index is reachable.
        /// An empty array still selects index 0 and throws IndexOutOfRangeException.
        /// </summary>
        public static void RandomReduceMendMaterial(in ItemMaterial[] costs)
        {
            // 强化材料消耗减少
            var index = UnityEngine.Random.Range(0, costs.Length);
            ref var cost = ref costs[index];
            if (cost.count > 0)
                cost.count--;
        }

        #endregion

        #region 采集

        public static void RecordGatherWater()
        {
            RecordGatherWaterImpl();
        }

        #endregion

        #region 旅行

        public static void RecordExpFromTravel(int value)
        {
            RecordExpFromTravelImpl(value);
        }


        /// <summary>
        /// The amount is the "Survival_Traveling_MilesRoad" level, and nothing happens at level 0.
        /// ChangeCodyExp may add buff bonuses to the stored experience, but the travel record
        /// receives the unboosted amount.
        /// </summary>
        public static void AddSurvivalExpFromTravel()
        {
            if (TravelSurvivalExp > 0)
            {
                ChangeCodyExp(BasicAbilityType.Survival, TravelSurvivalExp);
                RecordExpFromTravel(TravelSurvivalExp);
            }
        }

        #endregion

        #region 战斗

        /// <summary>
        /// Flour and iron ammo always count. Scrap counts only when CanEquipScrap holds, which
        /// requires "Combat_Ammo_Tribulus" at level 1 or more.
        /// </summary>
        public static bool CheckIsCodyMissile(string itemId)
        {
            if (itemId is "Item_Weapon_Ammo_Slingshot_FlourAmmo"
                    or "Item_Weapon_Ammo_Slingshot_IronAmmo"
                || itemId == "Item_Material_Scrap_T01" && CanEquipScrap)
                return true;
            return false;
        }


        private static int GetMissileAdditionalStackCount(World.GameWorldBase world)
        {
            return GetSkillLevel(world, "Combat_Ammo_Tribulus");
        }

        /// <summary>
        /// Cody's ammo stacks grow by the "Combat_Ammo_Tribulus" level; for example, a base of 20
        /// at level 2 becomes 22. Other items keep their base count. This overload reads the
        /// current world instance, while the next one takes the world explicitly.
        /// </summary>
        public static int ModifyStackCount(string itemId, int baseStackCount)
        {
            if (CheckIsCodyMissile(itemId))
            {
                var additionalCount = GetMissileAdditionalStackCount(World.GameWorldBase.Instance);
                return baseStackCount + additionalCount;
            }

            return baseStackCount;
        }

        public static int ModifyStackCount(World.GameWorldBase world, string itemId, int baseStackCount)
        {
            if (CheckIsCodyMissile(itemId))
            {
                var additionalCount = GetMissileAdditionalStackCount(world);
                return baseStackCount + additionalCount;
            }

            return baseStackCount;
        }

        #endregion

        /// <summary>
        /// Shorthand for the current world; through the next overload it returns 0 while
        /// GetSkillLevelImpl is unassigned, so every level-based bonus reads zero then.
        /// </summary>
        public static int GetSkillLevel(string skillId)
        {
            return GetSkillLevel(World.GameWorldBase.Instance, skillId);
        }

        public static int GetSkillLevel(World.GameWorldBase world, string skillId)
        {
            if (GetSkillLevelImpl == null)
                return 0;
            return GetSkillLevelImpl(world, skillId);
        }

        public static void SetSkillLevel(string skillId, int level)
        {
            SetSkillLevelImpl(skillId, level);
        }

        #region 技能发现

        public static void SkillUnlockCounterAdd(string skillId, string counterId)
        {
            SkillUnlockCounterAddImpl(skillId, counterId);
        }

        /// <summary>
        /// Returns false while the hook is unassigned, so every Can… gate in this class is closed
        /// until it is set.
        /// </summary>
        public static bool CheckSkillUnlocked(string skillId)
        {
            if (CheckSkillUnlockedImpl == null)
                return false;
            return CheckSkillUnlockedImpl(skillId);
        }

        public static bool CheckPreSkillUnlocked(string skillId)
        {
            return CheckPreSkillUnlockedImpl(skillId);
        }

        #endregion

        /// <summary>
        /// The range keeps the minimum in x and the maximum in y; only y is returned.
        /// </summary>
        public static float GetAttributeUpperLimit(string attributeId)
        {
            return GetAttributeRange(attributeId).y;
        }


        public static void LearnSkill(string skillId)
        {
            LearnSkillImpl(skillId);
        }

        public static void UnlockAndLearnAllSkills()
        {
            UnlockAndLearnImpl();
        }

        #region 技能

        public static bool CheckShootSkill(IAttackTarget target)
        {
            return CheckShootSkillImpl(target);
        }

        #endregion

        /// <summary>
        /// Starts from a radius of 2. Sneaking removes 20% of it, and each "Combat_Tactics_Quietly"
        /// level removes another 7%. For example, sneaking at level 2 gives 2 × (1 − 0.2 − 0.14) =
        /// 1.32. Results below zero are raised to 0.
        /// </summary>
        public static float CalculateScentRadius(bool isSneaking)
        {
            var scentRadius = 0f;
            var sneakingScale = 0f;
            // 潜伏时风阻更小
            if (isSneaking) sneakingScale = 0.2f;
            // 技能
            var sneakSkillScale = ReduceFoundDistancePercentWhenSneaking;

            scentRadius = 2 * (1 - sneakingScale - sneakSkillScale);

            if (scentRadius < 0)
                scentRadius = 0;

            return scentRadius;
        }

        #region 探索检查

        /// <summary>
        /// Each listed type needs its discovery skill. Well uses the same gate as HiddenItem,
        /// Autograph is always refused, and types with no case are allowed.
        /// </summary>
        public static bool CheckCanDiscoverSearchPoint(SearchPointType type)
        {
            switch (type)
            {
                case SearchPointType.Herb:
                    if (!CanDiscoverHerb)
                        return false;
                    break;
                case SearchPointType.RabbitHole:
                    if (!CanDiscoverRabbitHole)
                        return false;
                    break;
                case SearchPointType.HiddenItem:
                    if (!CanDiscoverHiddenItem)
                        return false;
                    break;
                case SearchPointType.Well:
                    if (!CanDiscoverHiddenItem)
                        return false;
                    break;
                case SearchPointType.DeadBodyHiddenItem:
                    if (!CanDiscoverDeadBodyHiddenItem) return false;
                    break;
                case SearchPointType.Autograph:
                    return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Queries CharacterService.GetPartnerPlayer rather than GetCody, and is false when that
        /// character is not an ICody.
        /// </summary>
        public static bool CheckCodyInHidePoint()
        {
            return CharacterService.GetPartnerPlayer() is ICody cody && cody.CheckInHidePoint();
        }

        public static bool CheckCodySneaking()
        {
            var cody = CharacterService.GetCody();
            return cody != null && cody.IsSneaking;
        }

        #region Bubble

        /// <summary>
        /// Reaches the instance-level counter through the static Instance and gives 0 while no
        /// instance is set.
        /// </summary>
        public static int GetSingletonSkillCounter(string skillId, string counterId)
        {
            if (Instance == null)
                return 0;
            return Instance.GetSkillCounter(skillId, counterId);
        }

        public static void ShowRefuseAttackNpcBubble()
        {
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.BeInBattleRefuse,
                "InBattleTalkCodyRefuse");
        }

        #endregion

        /// <summary>
        /// Counts all inventory items whose id matches the equipped ammo; it does not check the
        /// reference for validity first, unlike GetBulletItemId.
        /// </summary>
        public static int GetBulletCount()
        {
            var itemId = GetEquipmentItemReference(EquipmentSlotType.Ammo).ItemId;
            return InventoryService.GetInventoryItemCount(itemId);
        }

        /// <summary>
        /// An invalid Ammo reference gives string.Empty rather than the reference's ItemId.
        /// </summary>
        public static string GetBulletItemId()
        {
            var itemRef = GetEquipmentItemReference(EquipmentSlotType.Ammo);
            if (!itemRef.IsValid())
                return string.Empty;

            return itemRef.ItemId;
        }

        #region 生存

        /// <summary>
        /// Needs "Survival_Gather_Converge" at level 1 or more, and at least 13 − level recorded
        /// water gatherings. For example, level 3 needs 10 gatherings.
        /// </summary>
        public static bool GatherWaterDontCostWater
        {
            get
            {
                if (GetSkillLevel("Survival_Gather_Converge") == 0)
                    return false;
                return GatherWaterNumberOfTimes >= GatherWaterDontCostWaterNeedGatherNumberOfTimes;
            }
        }

        private static int GatherWaterNumberOfTimes => GetGatherWaterTimesImpl();

        private static int GatherWaterDontCostWaterNeedGatherNumberOfTimes =>
            13 - GetSkillLevel("Survival_Gather_Converge");

        // 工具额外最大耐久
        public static float CraftWeaponAdditionalMaxEndurance => GetSkillLevel("Craft_Durable");

        // 修理后额外最大耐久
        public static float MendWeaponAdditionalMaxEndurance => GetSkillLevel("Craft_Reinforce");

        // 战斗额外攻击
        public static int AdditionalAttackPower => GetAdditionalAttackPowerImpl();

        /// <summary>
        /// The hook's value is returned as is, with no skill level applied in this class.
        /// </summary>
        public static float AdditionalAttackPowerPercent => GetAdditionalAttackPowerPercentImpl();

        // 很多烹饪额外回复饥饿和口渴
        public static float CookRecoverFoodValue => GetCookRecoverFoodThirstyValueImpl();

        /// <summary>
        /// Food and water recovery share one hook, so both always report the same value; the
        /// medicine Hp and Health pair below works the same way.
        /// </summary>
        public static float CookRecoverWaterValue => GetCookRecoverFoodThirstyValueImpl();

        /// <summary>
        /// The chance rises by 10% per "Craft_Refined" level, so level 3 gives 0.3. The level-based
        /// chances here are not capped at 1.
        /// </summary>
        public static float DisassembleExtraItemPossibility => GetSkillLevel("Craft_Refined") * 0.1f;

        public static float ReduceMendMaterialPossibility => GetSkillLevel("Craft_Saving") * 0.1f;

        /// <summary>
        /// Five percent per "Survival_Discovery_Careful" level; for example, level 4 gives 0.2.
        /// </summary>
        public static float OpenLockNotCostItemPossibility =>
            GetSkillLevel("Survival_Discovery_Careful") * 0.05f;

        public static float FoodHungryThirstyAdditionalRecoverValue =>
            GetFoodHungryThirstyAdditionalRecoverValueImpl();

        public static float MedicineHpHealthAdditionalRecoverValue =>
            GetMedicineHpHealthAdditionalRecoverValueImpl();

        // 制药回复生命和健康值
        public static float CraftMedicineRecoverHpValue => GetCraftMedicineRecoverHpHealthValueImpl();

        public static float CraftMedicineRecoverHealthValue => GetCraftMedicineRecoverHpHealthValueImpl();

        // 移动回复生命值
        public static float TravelRecoverHp => GetSkillLevel("Survival_Traveling_Scabbing") * 1;

        // 旅行给的生存经验
        public static int TravelSurvivalExp => GetSkillLevel("Survival_Traveling_MilesRoad");

        /// <summary>
        /// Allows travel experience only while today's total stays under 100; a total of exactly
        /// 100 closes it.
        /// </summary>
        public static bool CanGetExpFromTravel => TodayGotExpFromTravel < 100;

        public static int TodayGotExpFromTravel => GetTodayGotExpFromTravelImpl();

        public static float GatherAdditionalOutputPossibility =>
            GetSkillLevel("Survival_Gather_RootProtection") * 0.1f;

        // 自动浇水的资源消耗百分比
        public static float AutoWateringNeedWaterValue => GetAutoWateringNeedWaterValueImpl();

        /// <summary>
        /// Five percent per level, so "Survival_Farming_PeeWatering" at level 2 gives 0.1.
        /// </summary>
        public static float AutoWateringPossibility => GetSkillLevel("Survival_Farming_PeeWatering") * 0.05f;

        public static float PlantTwoSeedPossibility =>
            GetSkillLevel("Survival_Farming_Multiseeding") * 0.1f;

        public static float FishingTwoFishPossibility => GetSkillLevel("Survival_FishNHunt_Pisces") * 0.1f;

        // 不消耗耐久概率
        public static float ShootAnimalNotCostEndurancePossibility =>
            GetSkillLevel("Survival_FishNHunt_EasyShot") * 0.1f;

        /// <summary>
        /// Seven percent per level. This value feeds CalculateScentRadius as a direct reduction of
        /// the radius fraction.
        /// </summary>
        public static float ReduceFoundDistancePercentWhenSneaking =>
            GetSkillLevel("Combat_Tactics_Quietly") * 0.07f;

        // 潜伏时攻击晕眩概率
        public static float AttackStunPossibilityWhenSneaking =>
            GetSkillLevel("Combat_Tactics_Dirtyhands") * 0.05f;

        // 攻击时减速敌人概率
        public static float AttackSlowEnemyPossibility => GetSkillLevel("Combat_Shooting_Stumble") * 0.1f;

        // 射击不消耗弹药概率
        public static float NotCostAmmoPossibility => GetSkillLevel("Combat_Ammo_Boomerang") * 0.04f;

        /// <summary>
        /// The same "Combat_Ammo_Tribulus" skill also sets the extra ammo stack count, so scrap
        /// becomes usable from its first level.
        /// </summary>
        public static bool CanEquipScrap => GetSkillLevel("Combat_Ammo_Tribulus") > 0;

        // 制作工具速度倍率
        public static float ToolCraftSpeedScale => GetToolCraftSpeedScaleImpl();

        /// <summary>
        /// The speed scales here are computed entirely by their hooks; this class only passes them
        /// on.
        /// </summary>
        public static float MedicineCraftSpeedScale => GetMedicineCraftSpeedScaleImpl();

        public static float CookSpeedScale => GetCookSpeedScaleImpl();

        public static float DisassembleMendEnhanceSpeedScale => GetDisassembleMendEnhanceSpeedScaleImpl();

        public static float BuildSpeedScale => GetBuildSpeedScaleImpl();

        #region 时间倍率

        // 解锁仓库点速度倍率
        public static float OpenStorageSpotUnlockSpeedScale => GetOpenStorageSpotUnlockSpeedScaleImpl();

        // 采集速度
        public static float GatherSpeedScale => GetGatherSpeedScaleImpl();

        // 农耕速度
        public static float FarmingSpeedScale => GetFarmingSpeedScaleImpl();

        // 钓鱼速度
        public static float FishingSpeedScale => GetFishingSpeedScaleImpl();

        // 急救速度提速
        public static float RescueSpeedScale => GetRescueSpeedScaleImpl();

        #endregion

        /// <summary>
        /// The assist gates differ from the independent …SkillLimit ids by the "_Assist" suffix,
        /// and each is checked separately.
        /// </summary>
        public static bool CanAssistCraftTool => CheckSkillUnlocked("Craft_Tool_Assist");

        public static bool CanAssistCraftMedicine => CheckSkillUnlocked("Craft_Med_Assist");

        public static bool CanAssistCook => CheckSkillUnlocked("Craft_Cook_Assist");

        public static bool CanAssistCleanWater => CheckSkillUnlocked("Craft_CleanWater_Assist");

        public static string AssistDisassembleSkillLimit => "Craft_ItemDisassemble_Assist";

        public static bool CanAssistDisassemble => CheckSkillUnlocked(AssistDisassembleSkillLimit);

        public static bool CanAssistFixItem => CheckSkillUnlocked("Craft_ItemFix_Assist");

        public static bool CanAssistEnhanceItem => CheckSkillUnlocked("Craft_ItemEnhance_Assist");

        public static string AssistRepairSkillLimit => "Craft_FacilityRepair_Assist";

        public static bool CanAssistRepair => CheckSkillUnlocked(AssistRepairSkillLimit);

        public static string AssistDowngradeSkillLimit => "Craft_FacilityDemolition_Assist";

        public static bool CanAssistDowngrade => CheckSkillUnlocked(AssistDowngradeSkillLimit);

        public static bool CanRepairTogether => CheckSkillUnlocked("Craft_RepairTogether");

        public static bool CanAssistDemolition => CheckSkillUnlocked("Craft_FacilityDemolition_Assist");

        public static string IndependentlyPrepareBoatSkillLimit => "Craft_ShipRepair";

        public static bool CanPrepareBoat => CheckSkillUnlocked(IndependentlyPrepareBoatSkillLimit);

        public static string DowngradeSkillLimit => "Craft_FacilityDemolition";

        public static bool CanDowngrade => CheckSkillUnlocked(DowngradeSkillLimit);

        // 解锁仓库
        public static string IndependentlyOpenStorageSpotSkillLimit => "Survival_Discovery_Open";

        public static bool CanOpenStorageSpot => CheckSkillUnlocked(IndependentlyOpenStorageSpotSkillLimit);
        public static bool CanDiscoverHiddenItem => CheckSkillUnlocked("Survival_Discovery_Search");
        public static bool CanDiscoverDeadBodyHiddenItem => CheckSkillUnlocked("Survival_Discovery_Loot");

        public static bool CanDiscoverHerb => CheckSkillUnlocked("Survival_Discovery_Herb");

        public static bool CanDiscoverRabbitHole => CheckSkillUnlocked("Survival_FishNHunt_RabbitHole");

        /// <summary>
        /// Always true, with no skill check.
        /// </summary>
        public static bool CanOpenLockTogether => true;

        public static string IndependentlyGatherPlantSkillLimit => "Survival_Gather_Plants";


        public static string IndependentlyGatherWoodAndMiningSkillLimit => "Survival_Gather_Trees";

        public static string IndependentlyGatherWaterSkillLimit => "Survival_Gather_Water";

        public static string IndependentlyGatherGasolineSkillLimit => "Survival_Gather_Gasoline";

        public static string IndependentlyGatherBrokenCarSkillLimit => "Survival_Gather_Car";

        public static string IndependentlyPeelingSkillLimit => "Survival_FishNHunt_Peeling";

        public static string IndependentlyReclaimSkillLimit => "Survival_Farming_Lose";

        public static bool CanReclaim => CheckSkillUnlocked(IndependentlyReclaimSkillLimit);


        public static string IndependentlyPlantSkillLimit => "Survival_Farming_Planting";

        public static bool CanPlant => CheckSkillUnlocked(IndependentlyPlantSkillLimit);

        public static bool CanWatering => CheckSkillUnlocked("Survival_Farming_Watering");

        public static bool CanHarvest => CheckSkillUnlocked("Survival_Farming_Harvest");

        public static string IndependentlyPlaceBaitSkillLimit => "Survival_FishNHunt_Bait";

        public static bool CanPlaceBait => CheckSkillUnlocked(IndependentlyPlaceBaitSkillLimit);

        public static string FishingSkillLimit => "Survival_FishNHunt_Fishing";

        public static bool CanFishing => CheckSkillUnlocked(FishingSkillLimit);

        public static bool CanPlaceTrap => CheckSkillUnlocked("Survival_FishNHunt_Trap");

        public static bool CanPeel => CheckSkillUnlocked(IndependentlyPeelingSkillLimit);

        public static string WateringNestSkillLimit => "Survival_FishNHunt_Flushing";

        /// <summary>
        /// Uses the same id that WateringNestSkillLimit returns, written out as a literal.
        /// </summary>
        public static bool CanWateringNest => CheckSkillUnlocked("Survival_FishNHunt_Flushing");

        #endregion

        #region 搜索

        /// <summary>
        /// Unlocking "Survival_Traveling_ShortCut" is the whole condition; any halving is applied
        /// by callers.
        /// </summary>
        public static bool TravelCostHalfTime => CheckSkillUnlocked("Survival_Traveling_ShortCut");

        // 开启锁箱可能性
        public static float OpenLockGetGearPossibility => GetUnlockGetGearPossibilityImpl();

        // 额外背包格子
        public static int AdditionalBagSlotCount => GetSkillLevel("Survival_Discovery_Cargo");

        // 搜索时减少旅行时间
        public static float TravelReduceTimePercent => GetSkillLevel("Survival_Traveling_Skilled") * 0.05f;

        #endregion


        #region 战斗

        public static string SneakingSkillLimit => "Combat_Tactics_Sneak";

        public static bool CanSneaking => CheckSkillUnlocked(SneakingSkillLimit);

        public static bool AttackNotBeDetectedByEnemyWhenSneaking =>
            CheckSkillUnlocked("Combat_Tactics_ShadowAttack");

        public static bool StealthAttackCauseStun => CheckSkillUnlocked("Combat_Tactics_SneakAttack");

        public static bool CanCauseWeakPoint => CheckSkillUnlocked("Combat_Tactics_WeakPoint");

        // 能积攒压力
        public static bool IncreasePressureUpperLimit => CheckSkillUnlocked("Combat_Pressure_Endure");

        // 不被发现不积攒压力
        public static bool DontIncreasePressureWhenNotBeDetectedByEnemy =>
            CheckSkillUnlocked("Combat_Pressure_Calm");

        public static string ShoutSkillLimit => "Combat_Pressure_Shout";

        public static bool CanShout => CheckSkillUnlocked(ShoutSkillLimit);

        #region 射击

        /// <summary>
        /// Always true, with no skill check.
        /// </summary>
        public static bool CanShootTrainTarget => true;

        public static bool CanShootDestroyable => CheckSkillUnlocked("Combat_Shooting_Destroy");

        public static bool CanShootAnimal => CheckSkillUnlocked("Combat_Shooting_Hunt");

        public static bool CanShootAllTarget => CheckSkillUnlocked("Combat_Shooting_Captured");

        /// <summary>
        /// "Combat_Shooting_Accurate" takes priority and gives a certain charge. Otherwise
        /// "Combat_Shooting_Aim" gives 0.3, and with neither skill the chance is 0.
        /// </summary>
        public static float ChargePossibility
        {
            get
            {
                if (CheckSkillUnlocked("Combat_Shooting_Accurate"))
                    return 1f;
                if (CheckSkillUnlocked("Combat_Shooting_Aim"))
                    return 0.3f;
                return 0;
            }
        }

        public static bool CanRapidShoot => CheckSkillUnlocked("Combat_Shooting_Rapid");

        public static bool CanEquipMissile => CheckSkillUnlocked("Combat_Ammo_Equip");

        public static bool CanFastReload => CheckSkillUnlocked("Combat_Ammo_Load");

        #endregion

        #endregion

        #region 制作

        public static string IndependentlyDisassembleItemSkillLimit => "Craft_ItemDisassemble";
        public static string IndependentlyMendItemSkillLimit => "Craft_ItemFix";
        public static string IndependentlyEnhanceItemSkillLimit => "Craft_ItemEnhance";

        /// <summary>
        /// Gated by a Combat skill id even though it sits in this region.
        /// </summary>
        public static bool CanRescue => CheckSkillUnlocked("Combat_Pressure_FirstAid");

        #endregion

        #region 属性

        /// <summary>
        /// Food and Water read the "Hunger" and "Thirsty" attributes, so the names differ from the
        /// ids; all three return 0 while the attribute hook is unassigned.
        /// </summary>
        public static float Food => GetAttributeValue("Hunger");

        public static float Water => GetAttributeValue("Thirsty");

        public static float Hp => GetAttributeValue("Hp");

        #endregion

        // 携带角色处理
        public static void OnCodyLeaveTeam()
        {
            // The number of slots moved is Cody's bag size from CalculateCodyBagSlotCount.
            var slotCount = CalculateCodyBagSlotCount();
            // Slots are taken from the end of the common inventory. For example, with 10 slots and
            // a count of 3, indices 9, 8 and 7 are collected and emptied. A count larger than the
            // slot total gives a negative index and throws.
            var itemInventorySlotReferences =
                InventoryService.CommonInventory.GetAllSlotReference().ToArray();
            var removeSlots = new List<InventoryItemSlot>();
            for (var i = 0; i < slotCount; i++)
            {
                var inventorySlotReference = itemInventorySlotReferences[itemInventorySlotReferences.Length - 1 - i];
                removeSlots.Add((InventoryItemSlot)inventorySlotReference.GetItemSlot());
                inventorySlotReference.SetItem(ItemInfo.Null);
            }

            // Collection ran back to front, so reversing restores inventory order (7, 8, 9) before
            // the slots are handed to the world's Cody. The slot count is refreshed afterwards.
            removeSlots.Reverse();
            World.GameWorldBase.Instance.cody.StoreSlots(removeSlots.Cast<IItemSlot>().ToArray());
            InventoryService.RefreshInventorySlotCount();
        }

        /// <summary>
        /// Only refreshes the slot count; unlike OnCodyLeaveTeam, it moves no items itself.
        /// </summary>
        public static void OnCodyReturnTeam()
        {
            InventoryService.RefreshInventorySlotCount();
        }

        /// <summary>
        /// Base bag size plus the "Survival_Discovery_Cargo" level; for example, a base of 4 at
        /// level 2 gives 6. The result is 0 when the world has no Cody.
        /// </summary>
        public static int CalculateCodyBagSlotCount()
        {
            var slotCount = 0;
            var cody = World.GameWorldBase.Instance.cody;
            if (cody != null) slotCount = (int)cody.baseBagSlotCount + AdditionalBagSlotCount;
            return slotCount;
        }

        public static CodyEffectBase[] GetEffects()
        {
            // Keyed by buff source, so a later buff with the same source replaces an earlier one
            // and each effect appears once.
            var buffDic = new Dictionary<string, ICharacterBuff>();

            foreach (var buffInstance in World.GameWorldBase.Instance.cody.Buffs)
                if (buffInstance.BuffSourceType == BuffSourceType.Effect)
                {
                    var source = buffInstance.BuffSource;
                    buffDic[source] = buffInstance;
                }

            var effectList = new List<CodyEffectBase>();
            foreach (var keyValuePair in buffDic)
            {
                // Each source string is treated as a full effect id; a source that does not parse
                // makes the conversion throw and aborts the whole call.
                var codyEffectBase = ConvertFullEffectIdToEffectInstance(keyValuePair.Key);
                codyEffectBase.Buff = keyValuePair.Value;
                effectList.Add(codyEffectBase);
            }

            return effectList.ToArray();
        }

        public static CodyEffectBase ConvertFullEffectIdToEffectInstance(string fullEffectId)
        {
            // The first part names the effect type, and a multi-part id takes its level from the
            // last part. For example, "Inspiration_3" gives level 3 and "Enlightenment_Craft_2"
            // gives level 2 with ability Craft. A single-part id defaults to level 1. Enum.Parse
            // throws on unknown names, and int.Parse throws when the last part is not a number.
            var splitResults = fullEffectId.Split(new[] { '_' });
            var type = (CodyEffectType)Enum.Parse(typeof(CodyEffectType), splitResults[0]);
            var level = 1;
            if (splitResults.Length > 1) level = int.Parse(splitResults.Last());

            CodyEffectBase codyEffectBase = null;
            switch (type)
            {
                case CodyEffectType.TakeOn:
                    codyEffectBase = new TakeOnEffect();
                    break;
                case CodyEffectType.Inspiration:
                    codyEffectBase = new InspirationEffect(level);
                    break;
                case CodyEffectType.Enlightenment:
                    // Enlightenment is the only type that uses the second part, parsed as a
                    // BasicAbilityType; the type needs at least two parts.
                    var basicAbilityType = (BasicAbilityType)Enum.Parse(typeof(BasicAbilityType), splitResults[1]);
                    codyEffectBase = new EnlightenmentEffect(level, basicAbilityType);
                    break;
                case CodyEffectType.Socialization:
                    codyEffectBase = new SocializationEffect(level);
                    break;
                case CodyEffectType.Navigation:
                    codyEffectBase = new NavigationEffect(level);
                    break;
                case CodyEffectType.OneHeart:
                    codyEffectBase = new OneHeartEffect(level);
                    break;

                default:
                    // Reached only for an enum value with no case above; unknown names already
                    // fail in Enum.Parse.
                    throw new ArgumentOutOfRangeException();
            }


            return codyEffectBase;
        }

        public static BasicAbilityType GetSkillBasicType(string skillId)
        {
            return GetSkillBasicTypeImpl(skillId);
        }


        /// <summary>
        /// Any buff from the same effect is removed first, so reapplying an effect replaces it
        /// instead of stacking. ToList takes a snapshot, so buffs are not removed from the
        /// collection being enumerated. After removal, if 4 or more effect buffs remain, a warning
        /// is logged and nothing is added. Otherwise the buff is added, its icon is loaded
        /// synchronously from the atlas, and an inform is shown.
        /// </summary>
        public static void AddEffectBuff(CodyEffectBase effect,
            ICharacterBuff buffInstance)
        {
            var alreadyBuffList = World.GameWorldBase.Instance.cody.Buffs
                .Where(x => x.BuffSource == effect.EffectId).ToList();
            foreach (var characterBuff in alreadyBuffList)
                RemoveBuff(characterBuff);

            alreadyBuffList.Clear();
            // The cap is checked after the removal. With 4 effects active, reapplying one of them
            // drops the count to 3 and succeeds, while a fifth distinct effect is refused.
            if (World.GameWorldBase.Instance.cody.Buffs
                    .Count(x => x.BuffSourceType == BuffSourceType.Effect) >= 4)
            {
                Debug.LogWarning("已存在4个buff,跳过新添加buff");
                return;
            }

            AddBuff(buffInstance);

            // WaitForCompletion blocks until the sprite is loaded, so the inform below always
            // receives the loaded icon.
            var icon = SAssetsManager.Instance.LoadAsset<Sprite>($"BookEffectsIcon/BookEffects.spriteatlas[{effect.IconName}]")
                .WaitForCompletion();

            UIService.ShowInformWithSprite("SofaGameBuff_Activated", new[] { effect.Name }, icon);
        }
    }
}

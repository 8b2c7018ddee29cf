using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Ludiq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Scripting;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Constants;
using Undying.World;

namespace Undying.Service
{
    /// <summary>
    /// Keeps references that were serialized under the old type name working.
    /// </summary>
    [RenamedFrom("Undying.GameCharacter.AnlingService")]
    public static class AnlingService
    {
        public static bool AnlingExist => CharacterService.GetAnling() != null;

        /// <summary>
        /// The boxed form exists for callers that need an object, such as visual scripting graphs.
        /// </summary>
        public static object AnlingExist_Box => GameConstants.Wrap(AnlingExist);
        
        #region Anling
        
        
        /// <summary>
        /// Optional hook. IsLookingAtCody reads it with a null check and treats a missing handler
        /// as false.
        /// </summary>
        public static Func<bool>                                                                       CheckAnlingIsLookingAtCodyImpl;

        /// <summary>
        /// This is false when there is no anling or when it does not implement IAnling.
        /// </summary>
        public static bool IsCrazy
        {
            get
            {
                if (CharacterService.GetAnling() is IAnling anling)
                {
                    return anling.IsMad;
                }
                return false;
            }
        }
        
        public static bool IsDie
        {
            get
            {
                var anling = CharacterService.GetAnling();
                if (anling == null)
                {
                    return false;
                }
                // The anling counts as dead when Hp is at or below zero. A missing anling counts
                // as not dead.
                return anling.GetAttributeValue("Hp") <= 0;
            }
        }

        
        #endregion
        

        /// <summary>
        /// Returns Vector3.zero when no anling exists, so callers cannot tell that case apart from
        /// a real origin position.
        /// </summary>
        public static Vector3 Position => CharacterService.GetAnling() == null
            ? Vector3.zero
            : CharacterService.GetAnling().Position; 

        public static bool    IsIdle        => CharacterService.GetAnling() != null && CharacterService.GetAnling().IsIdle;

        public static bool    IsRunning     => CharacterService.GetAnling() != null && CharacterService.GetAnling().IsRunning;

        public static bool    IsCrafting    => CharacterService.GetAnling() != null && CharacterService.GetAnling().IsCrafting;

        public static bool    IsLookingAtCody       => CheckAnlingIsLookingAtCodyImpl?.Invoke() ?? false;

        public static bool    IsSickness
        {
            // The sickness state is defined entirely by whether a buff with id "SicknessBuff"
            // exists, so the getter and the setter must use the same id.
            get => GetBuff("SicknessBuff") != null;
            set
            {
                // Reads IsWeak before the sickness buff is added, so any work done by that getter
                // happens while the buff is still absent. This assumes an anling exists, because
                // GetAnling is not null-checked here.
                if (value)
                {
                    var _ = CharacterService.GetAnling().IsWeak;
                    AddBuff(CharacterService.CreateBuff("SicknessBuff"));
                }
                else
                    RemoveBuff(GetBuff("SicknessBuff"));
            }
        }

        /// <summary>
        /// This is always false. No handler is consulted.
        /// </summary>
        public static bool    CanRecover    => false;

        public static bool InDanger
        {
            get
            {
                var anling = CharacterService.GetAnling();
                if (anling == null)
                {
                    return false;
                }

                return anling.InDanger;
            }
        }

        /// <summary>
        /// The boxed form exists for callers that need an object, such as visual scripting graphs.
        /// </summary>
        public static object InDanger_Box => GameConstants.Wrap(InDanger);

        public static void Applause()
        {
            if (CharacterService.GetAnling() is IAnling anling)
            {
                anling.Applause();
            }
        }
        
        #region Buff

        #region 属性变化
        
        
        public static Func<string, ICharacterBuff>     GetBuffImpl;

        /// <summary>
        /// Returns null when no handler is registered, so a missing handler and a missing buff look
        /// the same.
        /// </summary>
        public static ICharacterBuff GetBuff(string buffId)
        {
            if (GetBuffImpl == null)
            {
                return null;
            }

            return GetBuffImpl(buffId);
        }

        public static Func<Type, ICharacterBuff> GetBuffByTypeImpl;

        /// <summary>
        /// Returns default when no handler is registered. The cast throws if the handler returns a
        /// buff that is not a T.
        /// </summary>
        public static T GetBuff<T>() where T : ICharacterBuff
        {
            if (GetBuffByTypeImpl == null)
            {
                return default;
            }

            return (T)GetBuffByTypeImpl(typeof(T));
        }

        public static Func<string, ICharacterBuff[]> GetBuffsImpl;

        /// <summary>
        /// A null buffId is passed through to the handler unchanged. Unlike the getters with a
        /// fallback, this throws when no handler is registered.
        /// </summary>
        public static ICharacterBuff[] GetBuffs(string buffId = null)
        {
            return GetBuffsImpl(buffId);
        }
        
        
        public static Action<ICharacterBuff>   AddBuffImpl;
        
        /// <summary>
        /// This has no null guard, so the handler must be registered before any buff is added.
        /// </summary>
        public static void AddBuff(ICharacterBuff buff)
        {
            AddBuffImpl(buff);
        }

        /// <summary>
        /// Builds the buff from BuffService and adds it. An unknown id throws instead of failing
        /// silently, and on success the same instance that was added is returned.
        /// </summary>
        public static ICharacterBuff AddBuff2(string buffId)
        {
            var buff = BuffService.GetBuffInstance(buffId);
            if (buff == null)
            {
                throw new Exception("无法找到Buff" + buffId);
            }
            
            AddBuff(buff);

            return buff;
        }
        
        public static Action<ICharacterBuff> RemoveBuffImpl;

        public static void RemoveBuff(ICharacterBuff buff)
        {
            RemoveBuffImpl(buff);
        }

        public static Action<IWorld, ICharacterBuff> RemoveBuffFromWorldImpl;

        public static void RemoveBuffFromWorld(IWorld world, ICharacterBuff buff)
        {
            RemoveBuffFromWorldImpl(world, buff);
        }
        
        public static Action<string> RemoveBuffByBuffIdImpl;

        public static void RemoveBuffByBuffId(string buffId)
        {
            RemoveBuffByBuffIdImpl(buffId);
        }
        
        public static Action<string> AddDeclineImpl;

        public static void AddDecline(string declineId)
        {
            AddDeclineImpl(declineId);
        }

        public static Func<string, SymptomLevelType, Symptom> AddSymptomImpl;
        
        
        public static Symptom AddSymptom(string symptomId, SymptomLevelType level)
        {
            return AddSymptomImpl(symptomId, level);
        }

        
        public static Action<string, SerializableGuid> AddAdditionalEffectImpl;

        public static void AddAdditionalEffect(string additionalEffectId, SerializableGuid ownerGuid)
        {
            AddAdditionalEffectImpl(additionalEffectId, ownerGuid);
        }
        
        
        public static Action<Symptom> AddSymptomDirectionalImpl;

        public static void AddSymptomDirectional(Symptom symptom)
        {
            AddSymptomDirectionalImpl(symptom);
        }

        public static Action<Symptom> RemoveSymptomImpl;

        public static void RemoveSymptom(Symptom symptom)
        {
            RemoveSymptomImpl(symptom);
        }
        
        
        public static Action<Decline> RemoveDeclineImpl;

        public static void RemoveDecline(Decline decline)
        {
            RemoveDeclineImpl(decline);
        }

        public static Func<string, SymptomLevelType, string> GetSymptomTitleImpl;

        /// <summary>
        /// 将symptomId与level构成的查询字符串输出到Csv映射到的结果.
        /// </summary>
        public static string GetSymptomTitle(string symptomId, SymptomLevelType levelType)
        {
            return GetSymptomTitleImpl(symptomId, levelType);
        }

        public static Func<string, SymptomLevelType, string> GetPlainSymptomTitleImpl;

        /// <summary>
        /// 将symptomId与level构成的查询字符串输出到Csv映射到的结果.
        /// </summary>
        public static string GetSymptomPlainTitle(string symptomId, SymptomLevelType levelType)
        {
            return GetPlainSymptomTitleImpl(symptomId, levelType);
        }

        public static Func<string, SymptomLevelType, string> GetSymptomDescriptionImpl;

        /// <summary>
        /// 将symptomId与level构成的查询字符串输出到Csv映射到的结果.
        /// </summary>
        public static string GetSymptomDescription(string symptomId, SymptomLevelType level)
        {
            return GetSymptomDescriptionImpl(symptomId, level);
        }
        
        public static Func<string, Sprite> GetSymptomIconImpl;

        public static Sprite GetSymptomIcon(string symptomId)
        {
            return GetSymptomIconImpl(symptomId);
        }
        
        public static Func<string[]> GetAllPositiveSymptomsImpl;

        public static string[] GetPositiveSymptoms()
        {
            return GetAllPositiveSymptomsImpl();
        }
        
        public static Func<string[]> GetAllNegativeSymptomsImpl;

        /// <summary>
        /// 获取所有的负面症状.
        /// </summary>
        public static string[] GetSymptoms()
        {
            return GetAllNegativeSymptomsImpl();
        }
        
        public static Func<string, SymptomEffectType> GetSymptomEffectTypeImpl;

        public static SymptomEffectType GetSymptomEffectType(string symptomId)
        {
            return GetSymptomEffectTypeImpl(symptomId);
        }
        
        public static Predicate<string> CheckSymptomRemovableImpl;

        public static bool CheckSymptomRemovable(string symptomId)
        {
            return CheckSymptomRemovableImpl(symptomId);
        }
        
        public static Func<AdditionalEffect[]> GetCurrentAdditionalEffectsImpl;

        /// <summary>
        /// Returns an empty array when no handler is registered, so callers can always enumerate
        /// the result.
        /// </summary>
        public static AdditionalEffect[] GetCurrentAdditionalEffects()
        {
            return GetCurrentAdditionalEffectsImpl == null ? Array.Empty<AdditionalEffect>() : GetCurrentAdditionalEffectsImpl();
        }
        
        
        public static Func<Symptom[]> GetCurrentSymptomsImpl;

        /// <summary>
        /// Returns an empty array when no handler is registered, so callers can always enumerate
        /// the result.
        /// </summary>
        public static Symptom[] GetCurrentSymptoms()
        {
            return GetCurrentSymptomsImpl == null ? Array.Empty<Symptom>() : GetCurrentSymptomsImpl();
        }
        
        public static Func<Decline[]> GetCurrentDeclineImpl;

        /// <summary>
        /// Returns an empty array when no handler is registered, so callers can always enumerate
        /// the result.
        /// </summary>
        public static Decline[] GetCurrentDeclines()
        {
            return GetCurrentDeclineImpl == null ? Array.Empty<Decline>() : GetCurrentDeclineImpl();
        }
        public static Func<float> GetDamageTakenAdjustPercentImpl;

        public static Func<float> GetCauseDamageAdjustValueImpl;

        /// <summary>
        /// 获取攻击伤害的值类型修正. <br />
        /// 当症状中存在此修正时, 该方法将只会返回一种类型的修正.
        /// </summary>
        public static float GetCauseDamageAdjustValue()
        {
            // This falls back to 0 when no handler is registered, which means no adjustment.
            return GetCauseDamageAdjustValueImpl == null ? 0 : GetCauseDamageAdjustValueImpl();
        }

        public static Func<float> GetCauseDamageAdjustPercentImpl;

        public static Func<bool> CheckCanUnarmedAttackImpl;

        public static bool CheckCanUnarmedAttack()
        {
            // This is false unless a handler is registered and allows it.
            return CheckCanUnarmedAttackImpl == null ? false : CheckCanUnarmedAttackImpl();
        }

        public static Func<string, bool> ApplyAnlingFoodEffectImpl;

        public static bool ApplyAnlingFoodEffect(string itemId)
        {
            return ApplyAnlingFoodEffectImpl(itemId);
        }

        public static Func<string, string, float> GetFoodEffectAdjustValueImpl;

        public static float GetFoodEffectAdjustValue(string itemId, string attributeId)
        {
            return GetFoodEffectAdjustValueImpl(itemId, attributeId);
        }

        public static Func<string, string, float> GetFoodEffectAdjustPercentImpl;

        public static float GetFoodEffectAdjustPercent(string itemId, string attributeId)
        {
            return GetFoodEffectAdjustPercentImpl(itemId, attributeId);
        }

        public static Func<string, Effect, ICharacterBuff> AddSymptomBuffImpl;

        
        /// <summary>
        /// Keeps references that were serialized under the old method name working.
        /// </summary>
        [RenamedFrom("AddSymptomBuff")]
        public static ICharacterBuff AddEffectBuff(string buffId, Effect effect)
        {
            return AddSymptomBuffImpl(buffId, effect);
        }

        
        public static Action<ICharacterBuff, Effect> AddSymptomBuff2Impl;
        
        public static void AddEffectBuff(ICharacterBuff buff, Effect effect)
        {
            AddSymptomBuff2Impl(buff, effect);
        }
        
        public static Func<string, bool> CheckPreConditionImpl;
        
        public static bool CheckPreCondition(string effectId)
        {
            return CheckPreConditionImpl(effectId);
        }
        
        
        public static Predicate<string> HasEffectImpl;

        public static bool HasEffect(string effectId)
        {
            return HasEffectImpl(effectId);
        }
        
        public static Func<NightMadStateType> GetNightMadStateImpl;

        /// <summary>
        /// Reports Close when no handler is registered.
        /// </summary>
        public static NightMadStateType GetNightMadState()
        {
            if(GetNightMadStateImpl == null)
                return NightMadStateType.Close;
            
            return GetNightMadStateImpl();
        }

        public static Action EnterStateChangeMadImpl;

        public static void EnterStateChangeMad()
        {
            EnterStateChangeMadImpl();
        }

        /// <summary>
        /// Only a main-player anling is affected. For other anlings this does nothing.
        /// </summary>
        public static void EnsureNoEquipment()
        {
            if (CharacterService.GetAnling() is IMainPlayerAnling mainPlayerAnling)
            {
                mainPlayerAnling.EnsureNoEquipment();
            }
        }

        public static Func<float> GetDamageTakenAdjustValueImpl;

        /// <summary>
        /// Unlike the percent variant below, this has no fallback and throws when no handler is
        /// registered.
        /// </summary>
        public static float GetDamageTakenAdjustValue()
        {
            return GetDamageTakenAdjustValueImpl();
        }

        /// <summary>
        /// This falls back to 0 when no handler is registered.
        /// </summary>
        public static float GetDamageTakenAdjustPercent()
        {
            return GetDamageTakenAdjustPercentImpl == null ? 0 : GetDamageTakenAdjustPercentImpl();
        }
        
        public static Func<string, SymptomCategoryType> GetSymptomCategoryImpl;

        public static SymptomCategoryType GetSymptomCategory(string symptomId)
        {
            return GetSymptomCategoryImpl(symptomId);
        }
        
        public static Action RefreshAttributeUpperLimitImpl;

        public static void RefreshAttributeUpperLimit()
        {
            RefreshAttributeUpperLimitImpl();
        }

        public static Func<int> GetDeclineNumberImpl;

        public static int GetDeclineNumber()
        {
            return GetDeclineNumberImpl();
        }
        
        
        public static Func<int> GetCurrentSymptomCountImpl;

        /// <summary>
        /// Keeps references that were serialized under the old method name working.
        /// </summary>
        [RenamedFrom("GetCurrentNegativeSymptomCount")]
        public static int GetCurrentSymptomCount()
        {
            return GetCurrentSymptomCountImpl();
        }

        public static Func<int> GetCurrentAvailableSymptomCountImpl;

        public static int GetCurrentAvailableSymptomCount()
        {
            return GetCurrentAvailableSymptomCountImpl();
        }
        
        public static Func<int> GetCurrentRemovableSymptomCountImpl;

        public static int GetCurrentRemovableSymptomCount()
        {
            return GetCurrentRemovableSymptomCountImpl();
        }
        
        public static Action<string[], SymptomLevelType> ChangeAllSymptomLevelImpl;

        /// <summary>
        /// Keeps references that were serialized under the old method name working.
        /// </summary>
        [RenamedFrom("TurnAllSymptomSevere")]
        public static void ChangeAllSymptomLevel(string[] excludeSymptoms, SymptomLevelType level)
        {
            ChangeAllSymptomLevelImpl(excludeSymptoms, level);
        }
        
        public static Action<string[]> TurnAllWillSymptomSevereImpl;

        public static void TurnAllWillSymptomSevere(params string[] excludeSymptoms)
        {
            TurnAllWillSymptomSevereImpl(excludeSymptoms);
        }
        
        public static Action ReplaceAllSymptomRandomlyImpl;

        public static void ReplaceAllSymptomRandomly()
        {
            ReplaceAllSymptomRandomlyImpl();
        }
        
        public static Func<HashSet<string>, string> GetRandomSymptomImpl;
        
        public static string GetRandomSymptom(HashSet<string> exclusiveSet)
        {
            return GetRandomSymptomImpl(exclusiveSet);
        }

        public static Action<float> ReduceDurationOfCurrentSymptomsImpl;

        public static void ReduceDurationOfCurrentSymptoms(float percent)
        {
            ReduceDurationOfCurrentSymptomsImpl(percent);
        }

        /// <summary>
        /// Each current symptom adds 1 percent as a fraction. With 7 symptoms the result is 0.07.
        /// This needs GetCurrentSymptomCountImpl to be registered.
        /// </summary>
        public static float GetIncreaseMovementSpeedPerSymptomRate()
        {
            var symptomsCount = GetCurrentSymptomCount();
            return symptomsCount * 0.01f;
        }
        

        #region ShowInform

        /// <summary>
        /// Shows a notice only when the anling is the main player. The title and the value string
        /// fill the format arguments in that order, and the symptom icon is attached.
        /// </summary>
        private static void ShowSymptomInform(string informType, string symptomId, SymptomLevelType levelType, string valueStr)
        {
            if(!(CharacterService.GetAnling() is IMainPlayer))
                return;
            
            var symptomTitle = GetSymptomTitle(symptomId, levelType);
            var itemSprite = GetSymptomIcon(symptomId);
            UIService.ShowInformWithSprite(informType, new[] {symptomTitle, valueStr}, itemSprite);
        }

        /// <summary>
        /// 提示攻击力发生数值类型修正变化
        /// </summary>
        /// <param name="value">具体修正点数可正可负</param>
        public static void ShowIncreaseAttackPowerValueInform(string symptomId, SymptomLevelType levelType, int value)
        {
            // The value is formatted with one decimal place. For example, 3 becomes "+3.0".
            var valueStr = GetValueString(value);
            ShowSymptomInform("BuffCauseAttributeChange_Atk", symptomId, levelType, valueStr);
        }

        /// <summary>
        /// 提示攻击力发生百分比类型修正变化
        /// </summary>
        /// <param name="value">具体修正百分比可正可负</param>
        public static void ShowIncreaseAttackPowerPercentInform(string symptomId, SymptomLevelType levelType, float value)
        {
            // The value is treated as a fraction. For example, 0.25 becomes "+25%".
            var valueStr = GetPercentString(value);
            ShowSymptomInform("BuffCauseAttributeChange_Atk", symptomId, levelType, valueStr);
        }

        public static void ShowIncreaseAttackSpeedInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetPercentString(value);
            ShowSymptomInform("BuffCauseAttributeChange_AtkSpeed", symptomId, levelType, valueStr);
        }

        public static void ShowReduceHpUpperLimitValueInform(string symptomId, SymptomLevelType levelType, float value)
        {
            // The value is negated, so a positive reduction of 5 is shown as "-5.0".
            var valueStr = GetValueString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_HP_UpperLimit", symptomId, levelType, valueStr);
        }

        public static void ShowReduceHpUpperLimitPercentInform(string symptomId, SymptomLevelType levelType,float value)
        {
            // The value is negated, so a reduction of 0.1 is shown as "-10%".
            var valueStr = GetPercentString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_HP_UpperLimit", symptomId, levelType, valueStr);
        }

        /// <summary>
        /// This has no main-player check, unlike the thirst recovery notice below.
        /// </summary>
        public static void ShowRecoverHpUpperLimitInform(float upperLimit)
        {
            UIService.ShowInform("BuffCauseAttributeChange_HP_UpperLimit_Recover", new[] { $"{upperLimit}" });
        }


        public static void ShowReduceHungerUpperLimitInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_Hunger_UpperLimit", symptomId, 
                levelType, valueStr);
        }

        /// <summary>
        /// This has no main-player check, unlike the thirst recovery notice below.
        /// </summary>
        public static void ShowRecoverHungerUpperLimitInform(float upperLimit)
        {
            UIService.ShowInform("BuffCauseAttributeChange_Hunger_UpperLimit_Recover", new[] { $"{upperLimit}" });
        }

        public static void ShowReduceThirstyUpperLimitInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_Thirsty_UpperLimit", symptomId, levelType
                , valueStr);
        }

        /// <summary>
        /// Shown only to the main player.
        /// </summary>
        public static void ShowRecoverThirstyUpperLimitInform(float upperLimit)
        {
            if(!(CharacterService.GetAnling() is IMainPlayer))
                return;
            
            UIService.ShowInform("BuffCauseAttributeChange_Thirsty_UpperLimit_Recover", new[] { $"{upperLimit}" });
        }

        public static void ShowIncreaseHungerInform(string symptomId, SymptomLevelType symptomLevelType, float value)
        {
            var valueStr = GetValueString(value);
            ShowSymptomInform("BuffCauseAttributeChange_Hunger", symptomId, symptomLevelType, valueStr);
        }

        public static void ShowIncreaseThirstyInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(value);
            ShowSymptomInform("BuffCauseAttributeChange_Thirsty", symptomId, levelType, valueStr);
        }

        public static void ShowIncreaseHpInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(value);
            ShowSymptomInform("BuffCauseAttributeChange_HP", symptomId, levelType, valueStr);
        }

        public static void ShowReduceHpInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_HP", symptomId, levelType, valueStr);
        }

        public static void ShowReduceAttackPowerPercentInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetPercentString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_Atk", symptomId, levelType, valueStr);
        }

        /// <summary>
        /// Shown only to the main player.
        /// </summary>
        public static void ShowAttackPowerRecoverInform()
        {
            if(!(CharacterService.GetAnling() is IMainPlayer))
                return;
            
            UIService.ShowInform("BuffCauseAttributeChange_Atk_Recover");
        }


        public static void ShowReduceCodyHealthInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_CodyHealth", symptomId, levelType, valueStr);
        }

        public static void ShowIncreaseDamageTakenPercentInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetPercentString(value);
            ShowSymptomInform("BuffCauseAttributeChange_AvoidDmg", symptomId, levelType, valueStr);
        }
        
        public static void ShowReduceMovementSpeedPercentInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetPercentString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_MoveSpeed", symptomId, levelType, valueStr);
        }

        public static void ShowIncreaseHpUpperLimitInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(value);
            ShowSymptomInform("BuffCauseAttributeChange_HP_UpperLimit", symptomId, levelType, valueStr);
        }

        public static void ShowReduceDamageTakenValueInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_AvoidDmg", symptomId, levelType, valueStr);
        }


        public static void ShowReduceDamageTakenPercentInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetPercentString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_AvoidDmg", symptomId, levelType, valueStr);
        }


        public static void ShowIncreaseHungerUpperLimitInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(value);
            ShowSymptomInform("BuffCauseAttributeChange_Hunger_UpperLimit", symptomId, 
                levelType, valueStr);
            
        }

        public static void ShowIncreaseThirstyUpperLimitInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(value);
            ShowSymptomInform("BuffCauseAttributeChange_Thirsty_UpperLimit", symptomId, levelType
                , valueStr);
        }

        public static void ShowIncreaseMovementSpeedPercentInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetPercentString(value);
            ShowSymptomInform("BuffCauseAttributeChange_MoveSpeed", symptomId, levelType, valueStr);
        }


        /// <summary>
        /// Shown only to the main player. It uses its own notice key with the title as the only
        /// argument.
        /// </summary>
        public static void ShowBanBehaviourInform(string symptomId, SymptomLevelType levelType)
        {
            if(!(CharacterService.GetAnling() is IMainPlayer))
                return;
            
            var symptomSprite = GetSymptomIcon(symptomId);
            var title = GetSymptomTitle(symptomId, levelType);
            UIService.ShowInformWithSprite("BuffBanBehavior", new[] { title }, symptomSprite);
        }

        /// <summary>
        /// The effect id is used as a symptom id for both the icon and the title lookups.
        /// </summary>
        public static void ShowEffectActiveInform(string effectId, SymptomLevelType levelType)
        {
            if(!(CharacterService.GetAnling() is IMainPlayer))
                return;
            
            var symptomSprite = GetSymptomIcon(effectId);
            var title = GetSymptomTitle(effectId, levelType);
            UIService.ShowInformWithSprite("BuffIsActive", new[] { title }, symptomSprite);
        }

        /// <summary>
        /// The effect id is used as a symptom id for both the icon and the title lookups.
        /// </summary>
        public static void ShowEffectRemoveInform(string effectId, SymptomLevelType levelType)
        {
            if(!(CharacterService.GetAnling() is IMainPlayer))
                return;
            
            var symptomSprite = GetSymptomIcon(effectId);
            var title = GetSymptomTitle(effectId, levelType);
            UIService.ShowInformWithSprite("BuffIsInactive", new[] { title }, symptomSprite);
        }

        public static void ShowReduceSymptomDurationPercentInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetPercentString(-value);
            ShowSymptomInform("BuffCauseSymptoms_Current_LastTime_Reduce", symptomId, levelType, valueStr);
        }

        public static void ShowReduceHungerInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_Hunger", symptomId, levelType, valueStr);
        }

        public static void ShowReduceThirstyInform(string symptomId, SymptomLevelType levelType, float value)
        {
            var valueStr = GetValueString(-value);
            ShowSymptomInform("BuffCauseAttributeChange_Thirsty", symptomId, levelType, valueStr);
        }
        

        #endregion

        #region Get


        public static Func<SymptomCategoryType, int> GetCurrentAvailableSymptomCountByCategoryImpl;

        /// <summary>
        /// Keeps references that were serialized under the old method name working.
        /// </summary>
        [RenamedFrom("GetCurrentSymptomCountByCategory")]
        public static int GetCurrenAvailableSymptomCountByCategory(SymptomCategoryType categoryType)
        {
            return GetCurrentAvailableSymptomCountByCategoryImpl(categoryType);
        }

        /// <summary>
        /// The sign is written separately and the absolute value gets one decimal place. For
        /// example, -2.34 becomes "-2.3" and 0 becomes "0.0" with no sign.
        /// </summary>
        public static string GetValueString(float value)
        {
            return $"{GetSign(value)}{Mathf.Abs(value):F1}";
        }

        /// <summary>
        /// The value is a fraction that is rounded to a whole percent. For example, -0.126 becomes
        /// "-13%", and 0.004 becomes "+0%" because the sign comes from the value before rounding.
        /// </summary>
        public static string GetPercentString(float value)
        {
            return $"{GetSign(value)}{Mathf.RoundToInt(Mathf.Abs(value) * 100)}%";
        }

        /// <summary>
        /// Zero gets no sign. Values of negative zero and NaN also return an empty string.
        /// </summary>
        public static string GetSign(float value)
        {
            if (value > 0)
            {
                return "+";
            }
            
            if (value < 0)
            {
                return "-";
            }

            return string.Empty;
        }
        public static Func<string, string, object> GetSymptomConfigValueImpl;

        public static object GetSymptomConfigValue(string symptomId, string label)
        {
            return GetSymptomConfigValueImpl(symptomId, label);
        }

        public static Func<string, string, float> GetSymptomConfigFloatImpl;

        public static float GetSymptomConfigFloat(string symptomId, string label)
        {
            // This falls back to 0 when no handler is registered.
            return GetSymptomConfigFloatImpl == null ? 0 : GetSymptomConfigFloatImpl(symptomId, label);
        }

        public static Func<string, string, int> GetSymptomConfigIntImpl;

        public static int GetSymptomConfigInt(string symptomId, string label)
        {
            // This falls back to 0 when no handler is registered.
            return GetSymptomConfigIntImpl == null ? 0 : GetSymptomConfigIntImpl(symptomId, label);
        }

        public static Func<string, string, SymptomLevelType, float> GetSymptomLevelConfigFloatImpl;

        public static float GetSymptomLevelConfigFloat(string symptomId, string label, SymptomLevelType level)
        {
            return GetSymptomLevelConfigFloatImpl(symptomId, label, level);
        }

        public static Func<string, int> GetBuffCountImpl;

        public static int GetBuffCount(string buffId)
        {
            return GetBuffCountImpl(buffId);
        }


        public static Func<string, bool> CheckIsDeclineImpl;

        public static bool CheckIsDecline(string symptomId)
        {
            return CheckIsDeclineImpl(symptomId);
        }

        public static Func<float> GetAttackSpeedImpl;

        public static float GetAttackSpeed()
        {
            return GetAttackSpeedImpl();
        }

        public static Func<float> GetBaseAttackPowerImpl;

        public static float GetAttackPower()
        {
            return GetBaseAttackPowerImpl();
        }

        public static Func<DeclineCategoryType, string[]> GetAllDeclineByCategoryImpl;

        public static string[] GetAllDeclineByCategory(DeclineCategoryType categoryType)
        {
            return GetAllDeclineByCategoryImpl(categoryType);
        }

        public static float GetCauseDamageAdjustPercent()
        {
            return GetCauseDamageAdjustPercentImpl == null ? 0 : GetCauseDamageAdjustPercentImpl();
        }

        public static Func<string, DeclineCategoryType> GetDeclineCategoryImpl;

        public static Func<HashSet<string>, string> GetRandomAdditionalEffectImpl;

        public static string GetRandomAdditionalEffect(HashSet<string> exclusiveSymptoms)
        {
            return GetRandomAdditionalEffectImpl(exclusiveSymptoms);
        }

        public static Func<(string, string)> GetRandomDeclinePairImpl;

        public static (string, string) GetRandomDeclinePair()
        {
            return GetRandomDeclinePairImpl();
        }

        public static Func<int, SymptomOption[]> GetRandomSymptomOptionsImpl;

        public static SymptomOption[] GetRandomSymptomOptions(int count)
        {
            return GetRandomSymptomOptionsImpl(count);
        }

        public static Func<string, Symptom> GetSymptomImpl;

        public static Symptom GetSymptom(string symptomId)
        {
            return GetSymptomImpl(symptomId);
        }

        public static Action<string, HashSet<string>> AddExclusiveImpl;

        public static void AddExclusive(string effectId, HashSet<string> exclusiveSet)
        {
            AddExclusiveImpl(effectId, exclusiveSet);
        }

        public static Func<Guid, Symptom> FindSymptomImpl;

        public static Symptom FindSymptom(Guid uniqueGuid)
        {
            return FindSymptomImpl(uniqueGuid);
        }

        public static Func<SerializableGuid, Effect> FindEffectImpl;

        public static Effect FindEffect(SerializableGuid uniqueGuid)
        {
            return FindEffectImpl(uniqueGuid);
        }

        public static Func<ICharacterBuff, SymptomLevelType> GetBuffSourceLevelImpl;

        public static SymptomLevelType GetBuffSourceLevel(ICharacterBuff buff)
        {
            return GetBuffSourceLevelImpl(buff);
        }

        public static Action<SerializableGuid> RemoveEffectRelatedBuffsImpl;

        public static void RemoveEffectRelatedBuffs(SerializableGuid serializableGuid)
        {
            RemoveEffectRelatedBuffsImpl(serializableGuid);
        }

        public static Func<string, SymptomLevelType, int> GetSymptomDefaultDurationImpl;

        public static int GetSymptomDefaultDuration(string symptomId, SymptomLevelType level)
        {
            return GetSymptomDefaultDurationImpl(symptomId, level);
        }

        public static Action<int> AddBaseSlotCountImpl;

        public static void AddBaseSlotCount(int count)
        {
            AddBaseSlotCountImpl(count);
        }

        public static Func<int> GetSymptomOptionCountImpl;

        public static int GetSymptomOptionCount()
        {
            return GetSymptomOptionCountImpl();
        }

        public static Func<int> GetMandatoryChoicesCountImpl;

        public static int GetMandatoryChoicesCount()
        {
            return GetMandatoryChoicesCountImpl();
        }

        public static Action<SerializableGuid> RemoveEffectImpl;

        public static void RemoveEffect(SerializableGuid uniqueId)
        {
            RemoveEffectImpl(uniqueId);
        }

        public static Action<IWorld, Guid> RemoveEffectFromWorldImpl;

        /// <summary>
        /// The serializable id is passed where the handler expects a Guid, which relies on a
        /// conversion from SerializableGuid.
        /// </summary>
        public static void RemoveEffectFromWorld(IWorld gameWorld, SerializableGuid uniqueId)
        {
            RemoveEffectFromWorldImpl(gameWorld, uniqueId);
        }

        public static Func<string, ImmunityData> GetImmunityDataImpl;

        public static ImmunityData GetImmunityData(string symptomId)
        {
            return GetImmunityDataImpl(symptomId);
        }

        public static Func<int> GetNextMadTimeImpl;

        public static int GetNextMadTime()
        {
            return GetNextMadTimeImpl();
        }


        public static DeclineCategoryType GetDeclineCategoryType(string declineId)
        {
            return GetDeclineCategoryImpl(declineId);
        }

        public static Func<SerializableGuid, bool> CheckSymptomEffectRemovedImpl;

        public static bool CheckSymptomEffectRemoved(SerializableGuid uniqueId)
        {
            return CheckSymptomEffectRemovedImpl(uniqueId);
        }

        public static Func<int> CalculateAnlingBagSlotCountImpl;

        public static int CalculateAnlingBagSlotCount()
        {
            return CalculateAnlingBagSlotCountImpl();
        }

        public static Func<bool> CheckIsStateChangeMadImpl;

        public static bool CheckIsStateChangeMad()
        {
            return CheckIsStateChangeMadImpl();
        }

        public static Action<MotherState> ChangeMotherStateImpl;

        public static void ChangeState(MotherState targetState)
        {
            ChangeMotherStateImpl(targetState);
        }

        public static Func<EffectOperationBase, CancellationToken, UniTask> WaitSelectSymptomAsyncImpl;

        public static UniTask WaitSelectEffectAsync(EffectOperationBase operation, CancellationToken token)
        {
            // Completes immediately when no handler is registered, so awaiting callers do not
            // hang.
            return WaitSelectSymptomAsyncImpl == null ? UniTask.CompletedTask : WaitSelectSymptomAsyncImpl(operation, token);
        }

        public static Func<EquipmentSlotType, ItemReference> GetEquipmentItemReferenceImpl;

        public static ItemReference GetEquipmentItemReference(EquipmentSlotType slotType)
        {
            return GetEquipmentItemReferenceImpl(slotType);
        }
        
        #endregion

        public static Func<string, float> GetAttributeValueImpl;

        public static float GetAttributeValue(string attributeId)
        {
            return GetAttributeValueImpl(attributeId);
        }

        public static Func<string, float> GetAttributeNormalizedValueImpl;

        public static float GetAttributeNormalizedValue(string attributeId)
        {
            return GetAttributeNormalizedValueImpl(attributeId);
        }

        public static Action<string, float> SetAttributeValueImpl;

        public static void SetAttributeValue(string attributeId, float value)
        {
            SetAttributeValueImpl(attributeId, value);
        }

        public static void AddAttributeValue(string attributeId, float deltaValue)
        {
            // This is a read-modify-write through two separate handlers. Both
            // GetAttributeValueImpl and SetAttributeValueImpl must be registered. With Hunger 40
            // and delta -5, it writes 35.
            SetAttributeValue(attributeId, GetAttributeValue(attributeId) + deltaValue);
        }

        public static Func<uint> GetZombieAnlingCareCodyTimeImpl;

        public static uint GetZombieAnlingCareCodyTime()
        {
            return GetZombieAnlingCareCodyTimeImpl();
        }

        public static Action<uint> SetZombieAnlingCareCodyTimeImpl;

        public static void SetZombieAnlingCareCodyTime(uint timeStamp)
        {
            SetZombieAnlingCareCodyTimeImpl(timeStamp);
        }
        
        public static Func<string, Vector2> GetAttributeRangeImpl;
        
        public static Vector2 GetAttributeRange(string attributeId)
        {
            return GetAttributeRangeImpl(attributeId);
        }
        
        public static Action<string, Vector2> SetAttributeRangeImpl;
        
        public static void SetAttributeRange(string attribute, Vector2 range)
        {
            SetAttributeRangeImpl(attribute, range);
        }


        public static Func<string, HealingTargetType> GetHealingTargetTypeImpl;

        public static HealingTargetType GetHealingTargetType(string itemId)
        {
            return GetHealingTargetTypeImpl(itemId);
        }

        public static Func<string, HealingEffectType> GetHealingEffectTypeImpl;

        public static HealingEffectType GetHealingEffectType(string itemId)
        {
            return GetHealingEffectTypeImpl(itemId);
        }

        public static Func<string, uint> GetProlongedDurationTimeInHourImpl;

        public static uint GetProlongedDurationTimeInHour(string itemId)
        {
            return GetProlongedDurationTimeInHourImpl(itemId);
        }

        public static Func<EffectOperationBase, uint, CancellationToken, Task<HealResultType>>
            HealSymptomAsyncImpl;

        public static Task<HealResultType> HealSymptomAsync(EffectOperationBase operationBase
            , uint prolongedDurationTimeInHour
            , CancellationToken token)
        {
            return HealSymptomAsyncImpl(operationBase, prolongedDurationTimeInHour, token);
        }

        public static Func<bool> CheckShouldDeclineImpl;

        public static bool CheckShouldDecline()
        {
            return CheckShouldDeclineImpl();
        }

        public static Func<int> GetCurrentDeclineCountImpl;

        public static int GetCurrentDeclineCount()
        {
            return GetCurrentDeclineCountImpl();
        }

        public static Func<string> GetAnlingLevelIdImpl;

        public static string GetLevelId()
        {
            return GetAnlingLevelIdImpl();
        }

        /// <summary>
        /// This compares the anling's level id with the current level id by string equality.
        /// </summary>
        public static bool CheckAnlingInCurrentLevel()
        {
            return GetLevelId() == LevelService.GetCurrentLevelId();
        }

        public static Action<ReduceHpReasonType> RecordReduceHpReasonImpl;

        /// <summary>
        /// Subtracts the value from the current "Hp" through the attribute handlers and then
        /// records the reason on the world's anling. A reason is stored even when the value is zero
        /// or negative. With Hp 30 and value 12, Hp becomes 18. The attribute change and the reason
        /// write are separate steps, so a handler that throws leaves the reason unchanged.
        /// </summary>
        public static void ReduceHp(float value, ReduceHpReasonType reason)
        {
            // A negative value raises Hp. Any clamping to the attribute's range happens only
            // inside SetAttributeValueImpl.
            AddAttributeValue("Hp", -value);
            // This reads the world instance directly instead of using CharacterService.GetAnling,
            // so it has no null guard like the properties above.
            var anling = GameWorldBase.Instance.anling;
            anling.LastReduceHpReason = reason;
        }

        /// <summary>
        /// This reads the "Hunger" attribute, so it needs GetAttributeValueImpl to be registered.
        /// </summary>
        public static float Food => GetAttributeValue("Hunger");
        /// <summary>
        /// This reads the "Thirsty" attribute, so it needs GetAttributeValueImpl to be registered.
        /// </summary>
        public static float Water => GetAttributeValue("Thirsty");


        /// <summary>
        /// Maps the equipped gun to its ammo item id. It returns an empty string when no gun is
        /// equipped or the gun is neither a hand gun nor a shotgun. The ids here must stay the same
        /// as the ones used in GetBulletCount.
        /// </summary>
        public static string GetBulletItemId()
        {
            // 玩家当前未装备武器.
            var equipmentItemRef = GetEquipmentItemReference(EquipmentSlotType.Gun);
            if (!equipmentItemRef.IsValid())
            {
                return string.Empty;
            }
            
            // 获取玩家当前武器的类型.
            var weaponItemId = equipmentItemRef.ItemId;
            // The hand gun check runs first. A weapon id that passes both checks therefore
            // resolves to hand gun ammo.
            if (ItemService.CheckIsHandGun(weaponItemId))
            {
                return "Item_Weapon_Ammo_Bullet_T01";
            }

            if (ItemService.CheckIsShotGun(weaponItemId))
            {
                return "Item_Weapon_Ammo_Shotgun_Bullet_T01";
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Counts the inventory ammo for the equipped gun. It returns 0 when no gun is equipped or
        /// the gun type is not recognized, and it follows the same branch order as GetBulletItemId.
        /// </summary>
        public static int GetBulletCount()
        {
            // 玩家当前未装备武器.
            var equipmentItemRef = GetEquipmentItemReference(EquipmentSlotType.Gun);
            if (!equipmentItemRef.IsValid())
            {
                return 0;
            }
            
            // 获取玩家当前武器的类型.
            var weaponItemId = equipmentItemRef.ItemId;
            if (ItemService.CheckIsHandGun(weaponItemId))
            {
                return InventoryService.GetInventoryItemCount("Item_Weapon_Ammo_Bullet_T01");
            }

            if (ItemService.CheckIsShotGun(weaponItemId))
            {
                return InventoryService.GetInventoryItemCount("Item_Weapon_Ammo_Shotgun_Bullet_T01");
            } 

            return 0;
        }

        public static Func<ZombieConversionInfo> GetZombieConversionInfoImpl;

        public static ZombieConversionInfo GetZombieConversionInfo()
        {
            return GetZombieConversionInfoImpl();
        }

        public static Func<ItemList> GetWildnessUnleashedItemListImpl;

        public static ItemList GetWildnessUnleashedItemList()
        {
            return GetWildnessUnleashedItemListImpl();
        }

        public static Func<string, string> GetSymptomIconSpriteAddressImpl;

        /// <summary>
        /// Preserve keeps this member from being stripped when it is only reached by reflection or
        /// visual scripting.
        /// </summary>
        [Preserve]
        public static string GetSymptomIconSpriteAddress(string symptomId)
        {
            return GetSymptomIconSpriteAddressImpl(symptomId);
        }

        public static Func<string, SymptomLevelType, Symptom> CreateSymptomImpl;

        public static Symptom CreateSymptom(string symptomId, SymptomLevelType level)
        {
            return CreateSymptomImpl(symptomId, level);
        }

        /// <summary>
        /// Preserve keeps this member from being stripped when it is only reached by reflection or
        /// visual scripting.
        /// </summary>
        [Preserve]
        public static Sprite GetSymptomSprite(string symptomId)
        {
            // Resolves the address through the registered handler and then blocks until
            // Addressables finishes loading. The call stalls the calling frame until the sprite is
            // ready.
            var spriteAddress = GetSymptomIconSpriteAddress(symptomId);

            var handle = Addressables.LoadAssetAsync<Sprite>(spriteAddress);
            return handle.WaitForCompletion();
        }

        /// <summary>
        /// The decline comes off the active effects and its related buffs come off the buff list.
        /// Both are then stored together with the time in PausedEffects, so they can later be
        /// restored as a group.
        /// </summary>
        public static void PauseDecline(Decline decline, int time)
        {
            // 获取主安灵.
            var anling = GameWorldBase.Instance.anling;
            // 所有相关的Buff.
            var allBuffs = anling.FindRelatedBuffs(decline.Guid);
            // 移除.
            anling.Effects.Remove(decline);
            // Each buff is removed one at a time. The same collection is then reused to build the
            // paused record, so it must not be changed in between.
            foreach (var buff in allBuffs)
            {
                anling.Buffs.Remove(buff);
            }
            // 记录暂停.
            anling.PausedEffects.Add(new Anling.PausedEffect(decline, allBuffs.Cast<ICharacterBuff>().ToArray(), time));
        }
        
        //绑定近战武器到攻击时间轨道
        public static void BindWeaponToAttackTimeline(WeaponBehaviour weapon, GameObject timelineGo)
        {
            //绑定近战武器
            var weaponBinder = timelineGo.GetOrAddComponent<TimelineWeaponBinder>();
            weaponBinder.SetWeapon(weapon);
        }

        /// <summary>
        /// Returns the first additional effect whose owner is the given symptom, or null if there
        /// is none.
        /// </summary>
        public static AdditionalEffect GetSymptomRelatedAdditionEffect(Symptom symptom)
        {
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
            {
                if (effect is AdditionalEffect additionalEffect && additionalEffect.OwnerGuid == symptom.Guid)
                {
                    return additionalEffect;
                }
            }

            return null;
        }

        #endregion

        #endregion
    }
}

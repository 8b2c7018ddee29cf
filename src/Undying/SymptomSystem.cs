/*
 * Runs the anling's list of symptoms, declines and additional effects, and plugs its private
 * methods into AnlingService and UIService delegates so other code reaches it through those
 * services. On load it waits for the save, instantiates a prefab chosen by game mode and indexes
 * that prefab's SymptomHandler children by id in _symptomHandlerDic, which the lookups here read.
 * Every sixty ticks it counts down symptom and paused-effect timers, removing expired symptoms and
 * restoring paused ones. Symptoms are added through AddSymptomDirectional, which settles the final
 * level, tracks immunity and shows informs. Effects are removed through RemoveEffect, which strips
 * related buffs before dropping the effect, and owned additional effects go after their symptom.
 * Random draws for daily options, replacements and decline pairs filter candidates through
 * exclusive sets from AddExclusive, through immunity counts and through preconditions.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Ludiq;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Symptom;
using Undying.GameData;
using Undying.GameSystem;
using Undying.Service;
using Undying.Utils;
using Undying.World;
using Random = UnityEngine.Random;

#endregion

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Character/SymptomSystem")]
    public class SymptomSystem : GameSystemBase
    {
        /// <summary>
        /// When false, the per-sixty-tick update does no countdown at all, so symptoms and paused
        /// effects never expire on their own.
        /// </summary>
        [SerializeField] private bool updateSymptoms = true;
        /// <summary>
        /// These four configs are read only by the string helpers further down, which format them
        /// for display.
        /// </summary>
        [SerializeField] private SymptomValueConfigConstant madIncreaseAttackPowerConfig;
        [SerializeField] private FloatReference hpUpperLimitReducePercentConfig;
        [SerializeField] private SymptomValueConfigConstant reduceDamageTakenPerRemovedSymptomConfig;
        [SerializeField] private SymptomValueConfigConstant reduceAttackPowerWhenMadConfig;
        /// <summary>
        /// Inclusive upper bound for the random number of gains a symptom needs under the
        /// SymptomImmunity buff before the random draws skip it; see AddSymptomDirectional.
        /// </summary>
        [SerializeField] private IntReference immunityCount;
        /// <summary>
        /// In each group, any member pulls every member of the group into an exclusive set through
        /// AddExclusive; AddAllExclusive can append one more group at run time.
        /// </summary>
        [SerializeField] private MutuallyExclusiveConfig[] mutuallyExclusiveConfigs;
        /// <summary>
        /// One-way rules: an id in effectGroupA excludes all of effectGroupB, but an id in B does
        /// not exclude A.
        /// </summary>
        [SerializeField] private OneWayExclusiveConfig[] oneWayExclusiveConfigs;
        /// <summary>
        /// Same A-to-B shape, but applied only by AddRandomSymptomExclusive while daily options are
        /// drawn, not by AddExclusive.
        /// </summary>
        [SerializeField] private OneWayExclusiveConfig[] randomSymptomExclusiveConfigs;
        /// <summary>
        /// Handler prefab instantiated in TimeCat mode; the next field serves Endless mode. Other
        /// modes instantiate neither.
        /// </summary>
        [SerializeField] private AssetReferenceGameObject symptomInfoPrefab;
        [SerializeField] private AssetReferenceGameObject endlessModeSymptomInfoPrefab;
        /// <summary>
        /// Endless-mode level weighting by day: the first entry with dayMin &lt;= day &lt; dayMax
        /// decides how many Slight, Normal and Severe slots the level pool gets.
        /// </summary>
        [SerializeField] private EndlessModeSymptomLevelConfig[] symptomLevelConfigs;
        /// <summary>
        /// Endless-mode base option count and mandatory pick count; buffs can still shift both in
        /// the Calculate methods.
        /// </summary>
        [SerializeField] private int endlessModeSymptomOptionCount = 3;
        [SerializeField] private int endlessModeSymptomChoiceCount = 2;
        /// <summary>
        /// In Endless mode a decline is called for once this many symptoms with intact buffs are
        /// held; see CheckShouldDecline.
        /// </summary>
        [SerializeField] private int declineNeedSymptomCount = 5;

        /// <summary>
        /// Reused buffer: expired symptoms are gathered here while anling.Effects is enumerated and
        /// removed afterwards, because removing from the list inside the foreach would invalidate
        /// the enumerator.
        /// </summary>
        private readonly List<Symptom> _symptomsToRemove = new List<Symptom>();
        /// <summary>
        /// Root of the instantiated handler prefab; destroyed on unload.
        /// </summary>
        private GameObject                               _symptomInfoInstance;
        /// <summary>
        /// Keyed by SymptomId; when two handlers share an id, the one found later overwrites the
        /// earlier one. Symptoms, declines and additional effects are all looked up here by effect
        /// id.
        /// </summary>
        private Dictionary<string, SymptomHandler> _symptomHandlerDic;

        #region DebugOption

        /// <summary>
        /// When set, OpenSymptomSelectWindow shows debugSymptomInfo as it stands instead of drawing
        /// options; the decline switch below works the same way for the decline window.
        /// </summary>
        [SerializeField] private bool useDebugSymptomOptions;
        [SerializeField] private SymptomSelectInfo debugSymptomInfo;
        [SerializeField] private bool useDebugDeclineOptions;
        [SerializeField] private DeclineSelectInfo debugDeclineInfo;

        public bool DebugDecline => useDebugDeclineOptions;
        public bool DebugSymptom => useDebugSymptomOptions;

        #endregion

        /// <summary>
        /// Delegates are registered before the wait, so service calls can reach this system at
        /// once, but anything that reads _symptomHandlerDic needs the dictionary that is built at
        /// the end of this method. Being async void, it returns no task a caller could await.
        /// </summary>
        protected override async void OnLoad()
        {
            RegisterServiceImpl();

            // Polls once per Task.Yield until the save has loaded; if play mode stops during the
            // wait, the method returns and neither a prefab nor a dictionary is made.
            while (!SaveService.SaveLoaded)
            {
                if (!Application.isPlaying) return;
                await System.Threading.Tasks.Task.Yield();
            }

            var level = LevelBase.Instance;
            // WaitForCompletion blocks until the Addressables instantiate finishes, so the handler
            // objects exist before the dictionary is filled below.
            if (GameStateService.CurrentGameMode == GameModeType.TimeCat)
            {
                _symptomInfoInstance = Addressables.InstantiateAsync(symptomInfoPrefab, level.transform, false)
                                                   .WaitForCompletion();
            }
            else if (GameStateService.CurrentGameMode == GameModeType.Endless)
            {
                _symptomInfoInstance =
                    Addressables.InstantiateAsync(endlessModeSymptomInfoPrefab,
                                                  level.transform, false)
                                .WaitForCompletion();
            }
            _symptomHandlerDic = new Dictionary<string, SymptomHandler>();
            // GetComponentsInChildren with no arguments skips inactive objects, so handlers on
            // disabled objects are not indexed.
            var symptoms = _symptomInfoInstance.GetComponentsInChildren<SymptomHandler>();
            foreach (var symptom in symptoms)
                _symptomHandlerDic[symptom.SymptomId] = symptom;
        }

        /// <summary>
        /// The dictionary is cleared only together with a live instance.
        /// </summary>
        protected override void OnUnload()
        {
            if (_symptomInfoInstance != null)
            {
                Destroy(_symptomInfoInstance);
                _symptomInfoInstance = null;
                _symptomHandlerDic.Clear();
            }
        }

        /// <summary>
        /// Each call stands for sixty ticks, and UpdateSymptom subtracts 60 from every timer to
        /// match. While TimeService reports time passing, the whole countdown is skipped.
        /// </summary>
        protected override void OnUpdatePerSixtyTick()
        {
            if (updateSymptoms)
            {
                var passTime = TimeService.CheckIsPassingTime();
                if (passTime) return;
                UpdateSymptom();
            }
        }

        /// <summary>
        /// Each service delegate is pointed at a private method of this class.
        /// AddSymptomDirectional is exposed directly, so a caller that uses it skips the
        /// OnSymptomAdd notification that AddAnlingSymptom sends.
        /// </summary>
        private void RegisterServiceImpl()
        {
            AnlingService.AddDeclineImpl                  = AddAnlingDecline;
            AnlingService.AddSymptomImpl                  = AddAnlingSymptom;
            AnlingService.AddAdditionalEffectImpl         = AddAnlingAdditionalEffect;
            AnlingService.AddSymptomDirectionalImpl       = AddSymptomDirectional;
            AnlingService.RemoveSymptomImpl               = RemoveAnlingSymptom;
            AnlingService.RemoveDeclineImpl               = RemoveAnlingDecline;
            AnlingService.GetSymptomTitleImpl             = GetSymptomTitle;
            AnlingService.GetSymptomDescriptionImpl       = GetSymptomDescription;
            AnlingService.GetSymptomIconSpriteAddressImpl = GetSymptomIconSpriteAddress;
            AnlingService.GetSymptomIconImpl              = GetSymptomIcon;
            AnlingService.GetSymptomDefaultDurationImpl   = GetSymptomDefaultDuration;
            AnlingService.GetPlainSymptomTitleImpl        = GetPlainSymptomTitle;
            AnlingService.GetAllPositiveSymptomsImpl      = GetAllPositiveSymptoms;
            AnlingService.GetAllNegativeSymptomsImpl      = GetAllNegativeSymptoms;
            AnlingService.GetSymptomEffectTypeImpl        = GetSymptomEffectType;
            AnlingService.CheckSymptomRemovableImpl       = CheckSymptomRemovable;
            AnlingService.GetCurrentAdditionalEffectsImpl = GetCurrentAdditionalEffects;
            AnlingService.GetCurrentSymptomsImpl          = GetCurrentSymptoms;
            AnlingService.GetCurrentSymptomCountImpl      = GetCurrentSymptomCount;
            AnlingService.GetCurrentAvailableSymptomCountImpl
                 = GetCurrentAvailableSymptomCount;
            AnlingService.GetCurrentRemovableSymptomCountImpl
                 = GetCurrentRemovableSymptomCount;
            AnlingService.GetCurrentDeclineImpl      = GetCurrentDecline;
            AnlingService.AddSymptomBuffImpl         = AddSymptomBuff;
            AnlingService.AddSymptomBuff2Impl        = AddSymptomBuff2;
            AnlingService.CheckPreConditionImpl      = CheckPreCondition;
            AnlingService.HasEffectImpl              = GetAnlingHasEffect;
            AnlingService.GetDeclineNumberImpl       = GetDeclineNumber;
            AnlingService.ChangeAllSymptomLevelImpl  = ChangeAllSymptomLevel;
            AnlingService.TurnAllWillSymptomSevereImpl = TurnAllSymptomSevere;
            AnlingService.GetSymptomCategoryImpl     = GetSymptomCategory;
            AnlingService.ReplaceAllSymptomRandomlyImpl =
                ReplaceAllSymptomRandomly;
            AnlingService.ReduceDurationOfCurrentSymptomsImpl =
                ReduceDurationOfCurrentSymptoms;
            AnlingService.GetRandomSymptomImpl = GetRandomSymptom;
            AnlingService.GetCurrentAvailableSymptomCountByCategoryImpl =
                GetCurrentAvailableSymptomCountByCategory;
            AnlingService.GetSymptomConfigValueImpl = GetSymptomConfigValue;
            AnlingService.GetSymptomConfigFloatImpl = GetSymptomConfigFloat;
            AnlingService.GetSymptomConfigIntImpl   = GetSymptomConfigInt;
            AnlingService.GetSymptomLevelConfigFloatImpl
                = GetSymptomLevelConfigFloat;
            AnlingService.CheckIsDeclineImpl = CheckIsDecline;
            AnlingService.GetAttackSpeedImpl = GetAttackSpeed;
            AnlingService.GetAllDeclineByCategoryImpl
                = GetAllDeclineByCategory;
            AnlingService.GetDeclineCategoryImpl       = GetDeclineCategory;
            AnlingService.GetRandomAdditionalEffectImpl = GetRandomAdditionalEffect;
            AnlingService.GetRandomDeclinePairImpl      = GetRandomDeclinePair;
            AnlingService.GetRandomSymptomOptionsImpl   = GetRandomSymptomOptions;
            AnlingService.GetSymptomImpl                = GetAnlingSymptom;
            AnlingService.AddExclusiveImpl              = AddExclusive;

            AnlingService.RemoveEffectRelatedBuffsImpl = RemoveRelatedBuffs;

            AnlingService.FindSymptomImpl = FindSymptom;

            AnlingService.FindEffectImpl = FindEffect;

            AnlingService.GetSymptomOptionCountImpl = CalculateSymptomOptionCount;

            AnlingService.GetMandatoryChoicesCountImpl =
                CalculateMandatoryChoicesCount;

            AnlingService.RemoveEffectImpl = RemoveEffect;

            AnlingService.RemoveEffectFromWorldImpl = RemoveEffectFromWorld;

            AnlingService.GetImmunityDataImpl = GetImmunityData;

            AnlingService.CheckSymptomEffectRemovedImpl
                = CheckSymptomEffectRemoved;

            AnlingService.CheckShouldDeclineImpl   = CheckShouldDecline;
            AnlingService.GetCurrentDeclineCountImpl = GetCurrentDeclineCount;
            AnlingService.GetBuffSourceLevelImpl     = GetBuffSourceLevel;
            AnlingService.CreateSymptomImpl          = CreateSymptom;
            UIService.OpenSymptomSelectWindowImpl    = OpenSymptomSelectWindow;
            UIService.OpenDeclineSelectWindowImpl    = OpenDeclineSelectWindow;
        }

        #region 更新症状时间

        /// <summary>
        /// Scans backward for the last SymptomActivation symptom whose buffs are intact. If there
        /// is one, only that symptom counts down this tick and every other symptom's timer stays
        /// where it is.
        /// </summary>
        private void UpdateSymptom()
        {
            var anling = GameWorldBase.Instance.anling;
            if (anling == null) return;
            var                                 effectCount      = anling.Effects.Count;
            Symptom                      symptomActivationEffect = null;
            for (var i = effectCount - 1; i >= 0; i--)
            {
                var effect = anling.Effects[i];
                if (effect is Symptom symptom1 && symptom1.id == "SymptomActivation" &&
                    !symptom1.buffRemoved)
                {
                    symptomActivationEffect = symptom1;
                    break;
                }
            }

            // A negative RemainTime is never decremented, so such a symptom never expires here.
            // Example: 100 becomes 40, then -20, which is clamped to 0 and queued; a timer already
            // at 0 also gets queued on its next pass.
            foreach (var effect in anling.Effects)
                if (effect is Symptom symptom && (symptomActivationEffect == null ||
                                                          symptom == symptomActivationEffect) &&
                    symptom.RemainTime >= 0)
                {
                    symptom.RemainTime -= 60;
                    if (symptom.RemainTime < 0) symptom.RemainTime = 0;
                    if (symptom.RemainTime == 0) _symptomsToRemove.Add(symptom);
                }

            if (_symptomsToRemove.Count > 0)
            {
                // Each removal also drops related buffs and owned additional effects, through
                // RemoveAnlingSymptomFromWorld.
                foreach (var remove in _symptomsToRemove) RemoveAnlingSymptom(remove);
            }

            _symptomsToRemove.Clear();

            // Walked backward so RemoveAt does not shift entries not yet visited. A paused effect
            // at 0 or below is restored on this pass, with its effect and saved buffs appended to
            // the end of the anling's lists; 50 drops to -10 and is restored the same tick.
            if (anling.PausedEffects.Count > 0)
                for (var i = anling.PausedEffects.Count - 1; i >= 0; i--)
                {
                    var pausedEffect = anling.PausedEffects[i];
                    if (pausedEffect.remainTime > 0) pausedEffect.remainTime -= 60;
                    if (pausedEffect.remainTime <= 0)
                    {
                        anling.PausedEffects.RemoveAt(i);
                        anling.Effects.Add(pausedEffect.effect);
                        anling.Buffs.AddRange(pausedEffect.buffs);
                    }
                }
        }

        #endregion

        /// <summary>
        /// Returns the first matching symptom's time, or 0 when none is held, which reads the same
        /// as an expired timer.
        /// </summary>
        private int GetSymptomRemainTime(string symptomId)
        {
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect is Symptom symptom && symptom.id == symptomId)
                    return symptom.RemainTime;
            return 0;
        }

        /// <summary>
        /// Counts every Symptom, including those whose buffs were already removed.
        /// </summary>
        private int GetCurrentSymptomCount()
        {
            var count = 0;
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect is Symptom)
                    count++;
            return count;
        }

        /// <summary>
        /// Leaves out symptoms flagged buffRemoved, which stay in Effects after their buffs are
        /// stripped.
        /// </summary>
        private int GetCurrentAvailableSymptomCount()
        {
            var count = 0;
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect is Symptom symptom && !symptom.buffRemoved)
                    count++;
            return count;
        }

        /// <summary>
        /// Symptoms that have no handler are not counted.
        /// </summary>
        private int GetCurrentRemovableSymptomCount()
        {
            var count = 0;
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect is Symptom symptom && _symptomHandlerDic.TryGetValue(symptom.id, out var symptomHandler) &&
                    symptomHandler.Removable)
                    count++;
            return count;
        }

        private Decline[] GetCurrentDecline()
        {
            return GameWorldBase.Instance.anling.Effects.OfType<Decline>().ToArray();
        }

        /// <summary>
        /// Each call makes a new Guid, so adding the same id twice gives two separate declines.
        /// Without an anling nothing happens, and declineTimes rises only when the decline is
        /// actually added.
        /// </summary>
        private void AddAnlingDecline(string declineId)
        {
            var decline = new Decline(Guid.NewGuid(), declineId);
            var anling  = GameWorldBase.Instance.anling;
            if (anling != null)
            {
                anling.Effects.Add(decline);
                anling.declineTimes++;
                if (_symptomHandlerDic.TryGetValue(declineId, out var symptomHandler)) symptomHandler.OnEffectAdd(decline);
                // The handler callback runs first and the main player notification after it, the
                // same order as for additional effects.
                if (CharacterService.GetAnling() is IMainPlayerAnling mainPlayerAnling)
                    mainPlayerAnling.OnDeclineAdd(decline);
            }
        }

        /// <summary>
        /// Creates the symptom with the default duration for the requested level, adds it (where
        /// the level may be raised), then tells the main player anling.
        /// </summary>
        private Symptom AddAnlingSymptom(string symptomId, SymptomLevelType level)
        {
            var symptom = CreateSymptom(symptomId, level);
            AddSymptomDirectional(symptom);
            if (CharacterService.GetAnling() is IMainPlayerAnling mainPlayerAnling)
                mainPlayerAnling.OnSymptomAdd(symptom);
            return symptom;
        }

        /// <summary>
        /// Builds a symptom without adding it anywhere. RemainTime comes from the requested level,
        /// even if AddSymptomDirectional later raises that level.
        /// </summary>
        private Symptom CreateSymptom(string symptomId, SymptomLevelType level)
        {
            var symptom = new Symptom(Guid.NewGuid(), symptomId)
                          {
                              RemainTime = GetSymptomDefaultDuration(symptomId, level),
                              level      = (int)level
                          };
            return symptom;
        }

        /// <param name="ownerId">如果这个附加效果是某个症状类型Effect拥有的,那么Owner代表对应症状Effect的Guid</param>
        private void AddAnlingAdditionalEffect(string additionalEffectId, SerializableGuid ownerId)
        {
            // OwnerGuid ties this effect to its symptom: RemoveRelatedAdditionalEffects and
            // FindAdditionalEffect both match on it.
            var additionalEffect = new AdditionalEffect(Guid.NewGuid(), additionalEffectId)
                                   {
                                       OwnerGuid = ownerId
                                   };
            var anling = GameWorldBase.Instance.anling;
            if (anling != null)
            {
                anling.Effects.Add(additionalEffect);
                if (_symptomHandlerDic.TryGetValue(additionalEffectId, out var symptomHandler))
                    symptomHandler.OnEffectAdd(additionalEffect);
                if (CharacterService.GetAnling() is IMainPlayerAnling mainPlayerAnling)
                    mainPlayerAnling.OnAdditionalEffectAdd(additionalEffect);
            }
        }

        /// <summary>
        /// Adds an already built symptom, new or re-added, and runs every on-gain step: level
        /// override, handler callback, immunity counting, buff informs and the get-symptom event.
        /// </summary>
        private void AddSymptomDirectional(Symptom symptom)
        {
            var symptomId = symptom.id;
            var levelType = (SymptomLevelType)symptom.level;
            // levelType can be raised to Severe below, and the symptom stores that level before
            // it is added.
            var anlingWill = GetSymptomCategory(symptomId) == SymptomCategoryType.Will;
            // WillSymptomSevere only affects symptoms whose handler carries a SymptomCategory of
            // Will.
            if (anlingWill && AnlingService.GetBuff("WillSymptomSevere")
                                           != null)
                levelType = SymptomLevelType.Severe;
            //如果具有症状加重buff,获得的症状必定是重度
            if (AnlingService.GetBuff("SymptomSevere")
                != null)
                levelType = SymptomLevelType.Severe;
            symptom.level = (int)levelType;
            var anling = GameWorldBase.Instance.anling;
            // Added before the informs below, so the symptom counts read further down already
            // include it.
            anling.Effects.Add(symptom);
            if (_symptomHandlerDic.TryGetValue(symptomId, out var symptomHandler))
            {
                symptomHandler.OnEffectAdd(symptom);
                // Immunity is tracked only when a handler exists. The first gain under the buff
                // sets needCount to Random.Range(1, immunityCount + 1), which is 1 to
                // immunityCount inclusive because the int maximum is exclusive; with immunityCount
                // 3 it is 1, 2 or 3. Later gains raise currentCount, and once it reaches needCount
                // the random draws skip this id.
                if (AnlingService.GetBuff("SymptomImmunity")
                    != null)
                {
                    if (anling.SymptomImmunity.TryGetValue(symptomId, out var immunityData))
                        immunityData.currentCount++;
                    else
                        anling.SymptomImmunity[symptomId] = new ImmunityData
                                                            {
                                                                needCount =
                                                                    Random.Range(1,
                                                                                 immunityCount +
                                                                                 1),
                                                                currentCount = 1
                                                            };
                }
            }

            //自身精神症候群发作
            var increaseMadCharacter =
                AnlingService.GetBuff("IncreaseAttackPowerValueWhenGetSymptom")
                    as IncreaseAttackPowerValueWhenGetSymptomBuff;
            if (increaseMadCharacter != null)
            {
                ++increaseMadCharacter.getSymptomCount;

                AnlingService.ShowIncreaseAttackPowerValueInform(
                    symptomId, levelType, increaseMadCharacter.value);
            }

            var increaseDamageTakenPercentPerSymptomBuff =
                    AnlingService
                        .GetBuff("IncreaseDamageTakenPerSymptom")
                as ICharacterBuff;
            if (increaseDamageTakenPercentPerSymptomBuff
                != null)
            {
                var buffSource = increaseDamageTakenPercentPerSymptomBuff.BuffSource;
                // The count includes the symptom just added: a value of 0.05 with 4 symptoms held
                // shows 0.2.
                var value      = AnlingService.GetSymptomConfigFloat(buffSource, "每个症状增加的受到伤害百分比");
                var count      = AnlingService.GetCurrentSymptomCount();
                var percent    = value * count;
                AnlingService.ShowIncreaseDamageTakenPercentInform(buffSource,
                                                                   levelType, percent);
            }

            var increaseAttackSpeedPerSymptomBuff =
                AnlingService.GetBuff("IncreaseAttackSpeedPerSymptom") as ICharacterBuff;
            if (increaseAttackSpeedPerSymptomBuff != null)
            {
                // The cast unboxes, so the stored config value has to be a float.
                var value = (float)AnlingService
                                  .GetSymptomConfigValue(increaseAttackSpeedPerSymptomBuff.BuffSource, "每个症状增加的攻击速度百分比");
                AnlingService.ShowIncreaseAttackSpeedInform(symptomId, levelType, value);
            }

            // Runs for every added symptom, including the ones the level-change methods re-add.
            AnlingService.ShowEffectActiveInform(symptomId, levelType);

            EventService.TriggerGetSymptomEvent();
        }

        private void RemoveAnlingSymptom(Symptom symptom)
        {
            RemoveAnlingSymptomFromWorld(GameWorldBase.Instance, symptom);
        }

        /// <summary>
        /// A decline gets no handler callback and no player notification here; only its buffs and
        /// its list entry are removed.
        /// </summary>
        private void RemoveAnlingDecline(Decline decline)
        {
            if (decline == null) return;
            var gameWorld = GameWorldBase.Instance;
            if (gameWorld.anling == null) return;
            RemoveEffect(gameWorld, decline);
        }

        /// <summary>
        /// Order matters. RemoveEffect strips buffs while the effect can still be found, then the
        /// listeners are told, and then the additional effects owned by this symptom's Guid are
        /// removed.
        /// </summary>
        private void RemoveAnlingSymptomFromWorld(GameWorldBase gameWorld, Symptom symptom)
        {
            if (symptom == null) return;
            if (gameWorld.anling == null) return;

            RemoveEffect(gameWorld, symptom);

            if (CharacterService.GetAnling() is IMainPlayerAnling mainPlayerAnling)
                mainPlayerAnling.OnSymptomRemove(symptom);
            if (_symptomHandlerDic.TryGetValue(symptom.id, out var symptomHandler))
                symptomHandler.OnSymptomRemove();

            RemoveRelatedAdditionalEffects(gameWorld, symptom);
        }

        /// <summary>
        /// The same as full removal, except that owned additional effects are kept. The
        /// level-change methods can then re-add the same symptom object, whose unchanged Guid still
        /// matches those effects' OwnerGuid.
        /// </summary>
        private void RemoveAnlingSymptomButRetainsAdditionalEffects(GameWorldBase gameWorld, Symptom symptom)
        {
            if (symptom == null) return;
            if (gameWorld.anling == null) return;
            RemoveEffect(gameWorld, symptom);

            if (CharacterService.GetAnling() is IMainPlayerAnling mainPlayerAnling)
                mainPlayerAnling.OnSymptomRemove(symptom);
            if (_symptomHandlerDic.TryGetValue(symptom.id, out var symptomHandler))
                symptomHandler.OnSymptomRemove();
        }

        private void RemoveRelatedBuffs(SerializableGuid uniqueId)
        {
            RemoveRelatedBuffsFromWorld(GameWorldBase.Instance, uniqueId);
        }

        /// <summary>
        /// Buffs are removed only while an effect with that Guid is still in Effects, which is why
        /// RemoveEffect calls this before it removes the effect.
        /// </summary>
        private void RemoveRelatedBuffsFromWorld(GameWorldBase gameWorld, SerializableGuid uniqueId)
        {
            var anling = gameWorld.anling;
            if (anling != null)
            {
                var effect = FindEffectFromWorld(gameWorld, uniqueId);
                if (effect != null)
                {
                    var buffs = anling.FindRelatedBuffs(uniqueId);
                    foreach (var buff in buffs) AnlingService.RemoveBuffFromWorld(gameWorld, buff);
                }
            }
        }

        /// <summary>
        /// Matches symptoms only; FindEffect matches an effect of any type.
        /// </summary>
        private Symptom FindSymptom(Guid guid)
        {
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect is Symptom symptom && symptom.Guid == guid)
                    return symptom;
            return null;
        }

        private Effect FindEffect(SerializableGuid serializableGuid)
        {
            return FindEffectFromWorld(GameWorldBase.Instance, serializableGuid);
        }

        /// <summary>
        /// Returns the first effect of any type with that Guid, or null.
        /// </summary>
        private Effect FindEffectFromWorld(GameWorldBase gameWorld, Guid guid)
        {
            foreach (var effect in gameWorld.anling.Effects)
                if (effect.Guid == guid)
                    return effect;
            return null;
        }

        /// <summary>
        /// Removes every Symptom in Effects, whatever its effect type, working from a snapshot
        /// array because each removal edits Effects. Returns true when at least one was removed.
        /// </summary>
        private bool RemoveAnlingAllNegativeSymptom()
        {
            var removeSuccess = false;
            var anling        = GameWorldBase.Instance.anling;
            if (anling != null)
            {
                var currentSymptoms = anling.Effects.Where(x => x is Symptom)
                                            .Cast<Symptom>()
                                            .ToArray();
                foreach (var symptom in currentSymptoms)
                {
                    RemoveAnlingSymptom(symptom);
                    removeSuccess = true;
                }
            }

            return removeSuccess;
        }

        private bool RemoveOneSymptomRandomly()
        {
            // Uniform pick among the held symptoms, including ones whose buffs were already
            // removed.
            bool RemoveFunc(Anling anling)
            {
                var currentSymptoms = anling.Effects.Where(x => x is Symptom)
                                            .Cast<Symptom>()
                                            .ToArray();
                if (currentSymptoms.Length > 0)
                {
                    var symptom = currentSymptoms[Random.Range(0, currentSymptoms.Length)];
                    RemoveAnlingSymptom(symptom);
                    return true;
                }

                return false;
            }

            var removeSuccess = false;
            var anling        = GameWorldBase.Instance.anling;
            if (anling != null)
                if (RemoveFunc(anling))
                    removeSuccess = true;
            return removeSuccess;
        }

        /// <summary>
        /// These handler lookups fall back to an empty string, null, Positive or removable when no
        /// handler has the id.
        /// </summary>
        private string GetSymptomTitle(string symptomId, SymptomLevelType levelType)
        {
            if (!_symptomHandlerDic.TryGetValue(symptomId, out var symptom)) return string.Empty;
            return symptom.GetTitle(levelType);
        }

        private string GetSymptomDescription(string symptomId, SymptomLevelType levelType)
        {
            if (!_symptomHandlerDic.TryGetValue(symptomId, out var symptom)) return string.Empty;
            return symptom.GetDescription(levelType);
        }

        private string GetSymptomIconSpriteAddress(string symptomId)
        {
            if (!_symptomHandlerDic.TryGetValue(symptomId, out var symptom)) return string.Empty;
            return symptom.IconSpriteAddress;
        }

        private Sprite GetSymptomIcon(string symptomId)
        {
            if (!_symptomHandlerDic.TryGetValue(symptomId, out var symptom)) return null;
            return symptom.IconSprite;
        }

        /// <summary>
        /// Takes the handler's duration for the level, or 24 without a handler, multiplies it by
        /// the difficulty scale and truncates: 1200 at scale 1.5 gives 1800, and 25 at 0.5 gives
        /// 12.
        /// </summary>
        private int GetSymptomDefaultDuration(string symptomId, SymptomLevelType levelType)
        {
            return (int)((
                (_symptomHandlerDic.TryGetValue(symptomId, out var symptom) ? symptom.GetDuration(levelType) : 24)
              * DifficultyService.GetSymptomDurationScale()));
        }

        private string GetPlainSymptomTitle(string symptomId, SymptomLevelType levelType)
        {
            if (!_symptomHandlerDic.TryGetValue(symptomId, out var symptom)) return string.Empty;
            return symptom.GetPlainTitle(levelType);
        }

        /// <summary>
        /// Only handlers flagged IncludeInRandomPool are listed; the negative list below uses the
        /// same filter.
        /// </summary>
        private string[] GetAllPositiveSymptoms()
        {
            return _symptomHandlerDic.Values.Where(x => x.IncludeInRandomPool)
                                     .Where(x => x.EffectType == SymptomEffectType.Positive)
                                     .Select(x => x.SymptomId).ToArray();
        }

        private string[] GetAllNegativeSymptoms()
        {
            return _symptomHandlerDic.Values.Where(x => x.IncludeInRandomPool)
                                     .Where(x => x.EffectType == SymptomEffectType.Negative)
                                     .Select(x => x.SymptomId).ToArray();
        }

        private SymptomEffectType GetSymptomEffectType(string symptomId)
        {
            if (!_symptomHandlerDic.TryGetValue(symptomId, out var symptom))
                return SymptomEffectType.Positive;
            return symptom.EffectType;
        }

        private bool CheckSymptomRemovable(string symptomId)
        {
            if (!_symptomHandlerDic.TryGetValue(symptomId, out var symptom)) return true;
            return symptom.Removable;
        }

        /// <summary>
        /// Returns an empty array when there is no anling, so callers can enumerate the result
        /// without a null check.
        /// </summary>
        private Symptom[] GetCurrentSymptoms()
        {
            var effects = (GameWorldBase.Instance.anling)?.Effects;
            if (effects == null) return Array.Empty<Symptom>();
            var                    symptoms = new List<Symptom>();
            foreach (var effect in effects)
                if (effect is Symptom symptom)
                    symptoms.Add(symptom);

            return symptoms.ToArray();
        }

        /// <summary>
        /// Throws when BuffService has no such buff; otherwise tags and adds the buff and returns
        /// the instance.
        /// </summary>
        private ICharacterBuff AddSymptomBuff(string buffId, Effect effect)
        {
            var buffInstance = BuffService.GetBuffInstance(buffId);
            if (buffInstance == null) throw new Exception("无法找到Buff" + buffId);
            AddSymptomBuff2(buffInstance, effect);
            return buffInstance;
        }

        /// <summary>
        /// Tags the buff with the effect's id and Guid so RemoveRelatedBuffsFromWorld and
        /// GetBuffSourceLevel can trace it back to its source. A buff not derived from
        /// CharacterBuffBase is not added at all.
        /// </summary>
        private void AddSymptomBuff2(ICharacterBuff buff, Effect effect)
        {
            if (buff is CharacterBuffBase buffBase)
            {
                buffBase.BuffSourceType       = BuffSourceType.Symptom;
                buffBase.BuffSource           = effect.id;
                buffBase.BuffSourceUniqueId   = effect.Guid;
                AnlingService.AddBuff(buff);
            }
        }

        /// <summary>
        /// Ids listed on the handler's PreConditional, or an empty array.
        /// </summary>
        private string[] GetPreSymptom(string symptomId)
        {
            if (_symptomHandlerDic.TryGetValue(symptomId, out var symptomHandler)
             && symptomHandler.TryGetComponent<PreConditional>(out var preConditional))
                return preConditional.EffectIds;
            return Array.Empty<string>();
        }

        /// <summary>
        /// With no handler or no PreConditional there is no condition, so the result is true. All
        /// is true on an empty list and Any is false on one; any other condition type falls through
        /// to true.
        /// </summary>
        private bool CheckPreCondition(string effectId)
        {
            if (_symptomHandlerDic.TryGetValue(effectId, out var symptomHandler)
             && symptomHandler.TryGetComponent<PreConditional>(out var preConditional))
                switch (preConditional.conditionType)
                {
                    case ConditionType.All:
                        foreach (var id in preConditional.EffectIds)
                            if (!GetAnlingHasEffect(id))
                                return false;
                        return true;
                    case ConditionType.Any:
                        foreach (var id in preConditional.EffectIds)
                            if (GetAnlingHasEffect(id))
                                return true;
                        return false;
                }

            return true;
        }

        /// <summary>
        /// Matches effects of any type by id, so declines and additional effects count too.
        /// </summary>
        private bool GetAnlingHasEffect(string effectId)
        {
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect.id == effectId)
                    return true;
            return false;
        }

        private string GetAttackPowerIncreaseStringWhenMad()
        {
            return madIncreaseAttackPowerConfig.Value.GetValueString();
        }

        private string GetHpUpperLimitReduceStringWhenMad()
        {
            // A config of 0.2 is shown as 20%.
            return (hpUpperLimitReducePercentConfig.Value * 100).ToString() + "%";
        }

        private string GetDamageTakenReduceStringPerSymptomRemove()
        {
            return reduceDamageTakenPerRemovedSymptomConfig.Value.GetValueString();
        }

        private string GetAttackPowerReduceStringWhenMad()
        {
            return reduceAttackPowerWhenMadConfig.Value.GetValueString();
        }

        /// <summary>
        /// Counts held effects of any type whose handler is left out of the random pool; effects
        /// without a handler are not counted.
        /// </summary>
        private int GetDeclineNumber()
        {
            var count = 0;
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (_symptomHandlerDic.TryGetValue(effect.id, out var symptomHandler)
                 && !symptomHandler.IncludeInRandomPool)
                    count++;
            return count;
        }

        /// <summary>
        /// Expects at least one excluded id, since the log reads excludeSymptoms[0]. All affected
        /// symptoms are removed first and then the same objects are re-added at Severe, so they
        /// keep their Guid and RemainTime and move to the end of Effects.
        /// </summary>
        private void TurnAllSymptomSevere(string[] excludeSymptoms)
        {
            Debug.Log(
                $"[Test]{GetSymptomTitle(excludeSymptoms[0], SymptomLevelType.Normal)}触发所有症状变为{SymptomLevelType.Severe}");
            var gameWorld               = GameWorldBase.Instance;
            // Only symptoms with intact buffs whose id is not excluded are changed.
            var symptoms = gameWorld.anling.Effects.Where(x => x is Symptom symptom && !symptom.buffRemoved)
                                         .Cast<Symptom>()
                                         .Where(x => !excludeSymptoms.Contains(x.id)).ToArray();
            
            // Removal keeps the additional effects, whose OwnerGuid still matches because the
            // symptom objects are reused.
            foreach (var symptom in symptoms)
            {
                RemoveAnlingSymptomButRetainsAdditionalEffects(gameWorld, symptom);
            }
            

            //修改症状等级
            foreach (var symptom in symptoms)
            {
                // The level is set before the re-add; AddSymptomDirectional then repeats every
                // on-gain step: handler OnEffectAdd, immunity counting, informs and the
                // get-symptom event.
                symptom.level = (int)SymptomLevelType.Severe;

                //添加修改后的症状
                AddSymptomDirectional(symptom);

                if (symptom.buffRemoved)
                {
                    RemoveRelatedBuffs(symptom.Guid);
                    symptom.buffRemoved = true;
                }

                var additionalEffect = FindAdditionalEffect(symptom);
                if (additionalEffect != null)
                    additionalEffect.OwnerGuid = symptom.Guid;
            }
        }

        private void ChangeAllSymptomLevel(string[] excludeSymptoms, SymptomLevelType level)
        {
            var gameWorld               = GameWorldBase.Instance;
            // This works like TurnAllSymptomSevere but sets the given level. AddSymptomDirectional
            // can still raise the level to Severe.
            var symptoms = gameWorld.anling.Effects.Where(x => x is Symptom symptom && !symptom.buffRemoved)
                                         .Cast<Symptom>()
                                         .Where(x => !excludeSymptoms.Contains(x.id)).ToArray();

            // Same two-pass order as TurnAllSymptomSevere: every symptom is removed before any is
            // re-added.
            foreach (var symptom in symptoms)
            {
                RemoveAnlingSymptomButRetainsAdditionalEffects(gameWorld, symptom);
            }
            //修改症状等级
            foreach (var symptom in symptoms)
            {
                symptom.level = (int)level;

                //添加修改后的症状
                AddSymptomDirectional(symptom);

                if (symptom.buffRemoved)
                {
                    RemoveRelatedBuffs(symptom.Guid);
                    symptom.buffRemoved = true;
                }

                var additionalEffect = FindAdditionalEffect(symptom);
                if (additionalEffect != null)
                    additionalEffect.OwnerGuid = symptom.Guid;
            }
        }

        /// <summary>
        /// None when there is no handler or the handler has no SymptomCategory.
        /// </summary>
        private SymptomCategoryType GetSymptomCategory(string symptomId)
        {
            if (_symptomHandlerDic.TryGetValue(symptomId, out var symptomHandler) &&
                symptomHandler.TryGetComponent<SymptomCategory>(out var symptomCategory))
                return symptomCategory.Type;
            return SymptomCategoryType.None;
        }

        /// <summary>
        /// Swaps each held symptom, apart from DeadlyGambling and those whose buffs were removed,
        /// for a random one at the same stored level. DeadlyGambling is never drawn as a
        /// replacement. The exclusive set grows with every draw, so replacements avoid the
        /// exclusive groups of held effects and of earlier draws.
        /// </summary>
        private void ReplaceAllSymptomRandomly()
        {
            var exclusiveSet = new HashSet<string>
                               {
                                   "DeadlyGambling"
                               };

            foreach (var effect in GameWorldBase.Instance.anling.Effects)
            {
                AddExclusive(effect.id, exclusiveSet);
            }
            var currentSymptoms = GetCurrentSymptoms().Where(x => x.id != "DeadlyGambling" &&
                                                                  !x.buffRemoved).ToList();

            var generateSymptoms = new List<(string symptomId, string additionalEffectId)>();
            // One draw for each symptom to replace; a draw that returns null is skipped, so there
            // can be fewer replacements than symptoms.
            for (var i = 0; i < currentSymptoms.Count; i++)
            {
                var symptomId = GetRandomSymptom(exclusiveSet);
                if (!string.IsNullOrEmpty(symptomId))
                {
                    AddExclusive(symptomId, exclusiveSet);
                    // This returns null when no positive symptom is left, and then no additional
                    // effect is moved.
                    var additionalEffectId = GetRandomAdditionalEffect(exclusiveSet);

                    AddExclusive(additionalEffectId, exclusiveSet);
                    generateSymptoms.Add((symptomId, additionalEffectId));
                }
            }

            // Each replacement uses up the last remaining old symptom: with three old symptoms and
            // two successful draws, the last two are replaced and the first stays.
            for (var i = 0; i < generateSymptoms.Count; i++)
            {
                if (currentSymptoms.Count > 0)
                {
                    //先替换症状,再把症状附带的Effect转移到新症状上去
                    var removedSymptom = currentSymptoms.Last();
                    // Looked up before removal, because RemoveAnlingSymptom deletes the additional
                    // effects that this symptom owns.
                    var additionalEffect = FindAdditionalEffect(removedSymptom);
                    //先删
                    RemoveAnlingSymptom(removedSymptom);
                    currentSymptoms.Remove(removedSymptom);
                    //后加
                    var generateSymptom = generateSymptoms[i].symptomId;
                    var generateAdditionalEffect = generateSymptoms[i].additionalEffectId;
                    // The new symptom gets the removed one's stored level, though
                    // AddSymptomDirectional may still raise it.
                    var levelType       = (SymptomLevelType)removedSymptom.level;
                    var symptom         = AddAnlingSymptom(generateSymptom,
                                                           levelType);
                    // A new additional effect owned by the new symptom's Guid is added only when
                    // the old symptom had one and a replacement id was drawn; the old effect's id
                    // is not reused.
                    if (additionalEffect != null && generateAdditionalEffect != null)
                        AddAnlingAdditionalEffect(generateAdditionalEffect, symptom.Guid);
                    var beforeTitle = GetSymptomTitle(removedSymptom.id, levelType);
                    var afterTitle  = GetSymptomTitle(generateSymptom, levelType);
                    UIService.ShowInform("BuffCauseSymptoms_Replaced",
                                         beforeTitle,
                                         afterTitle);
                    LogService.Log($"{beforeTitle}替换为{afterTitle},当前症状数量:{GetCurrentSymptomCount()}", LogLabelType.SymptomSystem);
                }
            }
        }

        /// <summary>
        /// Only positive timers shrink, with truncation: percent 0.25 turns 1000 into 750. Timers
        /// at 0 or below are left as they are.
        /// </summary>
        private void ReduceDurationOfCurrentSymptoms(float percent)
        {
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect is Symptom symptom && symptom.RemainTime > 0)
                    symptom.RemainTime = (int)(symptom.RemainTime * (1 - percent));
        }

        /// <summary>
        /// Candidates are dropped when excluded, immune (currentCount &gt;= needCount) or failing
        /// their precondition; returns null when none are left, otherwise a uniform pick.
        /// </summary>
        private string GetRandomSymptom(HashSet<string> exclusiveSet)
        {
            var symptoms = AnlingService.GetSymptoms();
            symptoms = symptoms.Where(x =>
            {
                if (exclusiveSet != null && exclusiveSet.Contains(x))
                    return false;
                var immunityData = AnlingService.GetImmunityData(x);
                if (immunityData != null && immunityData.currentCount >= immunityData.needCount) return false;
                if (!AnlingService.CheckPreCondition(x)) return false;
                return true;
            }).ToArray();
            if (symptoms.Length == 0) return null;
            var index = Random.Range(0, symptoms.Length);
            return symptoms[index];
        }

        private int GetCurrentAvailableSymptomCountByCategory(SymptomCategoryType categoryType)
        {
            var count = 0;
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect is Symptom symptom
                    && !symptom.buffRemoved
                    && _symptomHandlerDic.TryGetValue(symptom.id, out var symptomHandler)
                    && symptomHandler.TryGetComponent<SymptomCategory>(out var symptomCategory)
                    && symptomCategory.Type == categoryType)
                    count++;

            return count;
        }

        /// <summary>
        /// Returns the raw config object, or null when there is no handler or ConfigContainer;
        /// callers that cast it need the value to be present and of the cast type.
        /// </summary>
        private object GetSymptomConfigValue(string symptomId, string label)
        {
            if (_symptomHandlerDic.TryGetValue(symptomId, out var symptomHandler)
             && symptomHandler.TryGetComponent<ConfigContainer>(out var configContainer))
                return configContainer.GetConfigValue(label);

            return null;
        }

        /// <summary>
        /// A flat ConfigContainer wins; otherwise a LevelConfigContainer is read at the Normal
        /// level. Returns 0 when neither exists or there is no handler; the int version below
        /// follows the same order.
        /// </summary>
        private float GetSymptomConfigFloat(string symptomId, string label)
        {
            if (_symptomHandlerDic.TryGetValue(symptomId, out var symptomHandler))
            {
                if (symptomHandler.TryGetComponent<ConfigContainer>(out var configContainer))
                    return configContainer.GetConfigValueFloat(label);
                if (symptomHandler.TryGetComponent<LevelConfigContainer>(out var levelConfigContainer))
                    return levelConfigContainer.GetConfigFloat(label, (int)SymptomLevelType.Normal);
            }

            return 0;
        }

        private int GetSymptomConfigInt(string symptomId, string label)
        {
            if (_symptomHandlerDic.TryGetValue(symptomId, out var symptomHandler))
            {
                if (symptomHandler.TryGetComponent<ConfigContainer>(out var configContainer))
                    return configContainer.GetConfigValueInt(label);
                if (symptomHandler.TryGetComponent<LevelConfigContainer>(out var levelConfigContainer))
                    return levelConfigContainer.GetConfigValueInt(label, (int)SymptomLevelType.Normal);
            }

            return 0;
        }

        /// <summary>
        /// Uses the level-specific value when a LevelConfigContainer exists, otherwise the flat
        /// value from GetSymptomConfigFloat.
        /// </summary>
        private float GetSymptomLevelConfigFloat(string symptomId, string label, SymptomLevelType level)
        {
            if (_symptomHandlerDic.TryGetValue(symptomId, out var symptomHandler))
            {
                if (symptomHandler.TryGetComponent<LevelConfigContainer>(out var levelConfig))
                {
                    return levelConfig.GetConfigFloat(label, (int)level);
                }
                return GetSymptomConfigFloat(symptomId,label);
            }

            return 0;
        }

        /// <summary>
        /// An id counts as a decline exactly when its handler carries a DeclineConfig.
        /// </summary>
        private bool CheckIsDecline(string symptomId)
        {
            if (_symptomHandlerDic.TryGetValue(symptomId, out var symptomHandler)
             && symptomHandler.TryGetComponent<DeclineConfig>(out var config))
                return true;

            return false;
        }

        /// <summary>
        /// Starts at 1 and adds symptom count times percent for each IncreaseAttackSpeedPerSymptom
        /// buff; the count includes symptoms whose buffs were removed. Four symptoms at 0.05 give
        /// 1.2.
        /// </summary>
        private float GetAttackSpeed()
        {
            var speed = 1f;
            foreach (var characterBuff in GameWorldBase.Instance.anling.Buffs)
            {
                if (((IBuff)characterBuff).GetBuffId() == "IncreaseAttackSpeedPerSymptom")
                {
                    var value   = GetCurrentSymptomCount();
                    var percent = (float)GetSymptomConfigValue(characterBuff.BuffSource, "每个症状增加的攻击速度百分比");
                    speed += value * percent;
                }
            }

            // Stacks of IncreaseAttackSpeed add stack count times KillingFever's per-kill value,
            // so 3 stacks at 0.1 add 0.3. That value is read before the stack count is checked,
            // and the cast unboxes, so it has to be a float.
            var buffCount = AnlingService.GetBuffCount("IncreaseAttackSpeed");
            var configValue =
                (float)GetSymptomConfigValue("KillingFever", "每次击杀增加的攻击速度百分比");
            if (buffCount > 0) speed += buffCount * configValue;
            return speed;
        }

        /// <summary>
        /// Scans every handler, held or not, and returns the ids whose DeclineConfig has the
        /// requested category.
        /// </summary>
        private string[] GetAllDeclineByCategory(DeclineCategoryType categoryType)
        {
            var list = new List<string>();
            foreach (var handler in _symptomHandlerDic)
                if (handler.Value.TryGetComponent<DeclineConfig>(out var declineConfig)
                 && declineConfig.CategoryType == categoryType)
                    list.Add(handler.Key);

            return list.ToArray();
        }

        /// <summary>
        /// Heist is returned when the id has no DeclineConfig.
        /// </summary>
        private DeclineCategoryType GetDeclineCategory(string symptomId)
        {
            if (_symptomHandlerDic.TryGetValue(symptomId, out var symptomHandler)
             && symptomHandler.TryGetComponent<DeclineConfig>(out var config))
                return config.CategoryType;
            return DeclineCategoryType.Heist;
        }

        private AdditionalEffect[] GetCurrentAdditionalEffects()
        {
            var                          additionals = new List<AdditionalEffect>();
            var                                  effects     = (GameWorldBase.Instance.anling)?.Effects;
            if (effects == null) return Array.Empty<AdditionalEffect>();
            
            foreach (var effect in effects)
            {
                if (effect is AdditionalEffect additionalEffect) additionals.Add(additionalEffect);
            }

            return additionals.ToArray();
        }

        /// <summary>
        /// Draws from positive symptoms only and, unlike GetRandomSymptom, does no immunity check.
        /// </summary>
        private string GetRandomAdditionalEffect(HashSet<string> exclusiveSymptoms)
        {
            var symptoms = AnlingService.GetPositiveSymptoms();
            symptoms = symptoms.Where(x =>
            {
                if (exclusiveSymptoms != null && exclusiveSymptoms.Contains(x))
                    return false;
                if (!AnlingService.CheckPreCondition(x)) return false;
                return true;
            }).ToArray();
            // Like GetRandomSymptom, an empty list returns null.
            if (symptoms.Length == 0) return null;
            var index = Random.Range(0, symptoms.Length);
            return symptoms[index];
        }

        /// <summary>
        /// Builds up to count options, each a symptom at a level plus one positive additional
        /// effect. It gathers exclusive groups of held effects, builds a level pool by mode,
        /// expands available symptoms into weighted (id, level) entries and positive symptoms into
        /// a weighted additional-effect pool, then draws while widening the exclusive set after
        /// each pick.
        /// </summary>
        private SymptomOption[] GetRandomSymptomOptions(int count)
        {
            var exclusiveSet = new HashSet<string>();
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
            {
                AddExclusive(effect.id, exclusiveSet);
            }
            
            //症状程度的随机范围,在一定范围内随机
            var symptomLevelRange = DifficultyService.GetSymptomLevelRange();
            //有几个等级的症状会出现在池子
            var levelPool = new List<SymptomLevelType>();
            var fillNormal = false; //困难程度如果为第一阶段,那么如果抽取选项没有中症状,强制改为中等症状
            var fillSevere = false; //困难程度如果为第二阶段,那么如果抽取选项没有重症,强制改为重症

            //标准模式
            if (GameStateService.CurrentGameMode == GameModeType.TimeCat)
            {
                var motherState = MotherStateService.GetMotherState();
                // Mother states other than these three leave the pool empty, and the fallback
                // further down then fills it.
                switch (motherState)
                {
                    case MotherState.Common:
                    case MotherState.StandbyAndFirstTime:
                        levelPool.Add(SymptomLevelType.Slight);
                        levelPool.Add(SymptomLevelType.Normal);
                        fillNormal = true;
                        break;
                    case MotherState.StandbyForSecondTime:
                        levelPool.Add(SymptomLevelType.Normal);
                        levelPool.Add(SymptomLevelType.Severe);
                        fillSevere = true;
                        break;
                }

                // Keeps only levels inside the difficulty range, compared by enum int value and
                // inclusive at both ends.
                levelPool.RemoveAll(x => (int)x < symptomLevelRange.x
                                      || (int)x > symptomLevelRange.y);
            }
            //无限火力
            else if (GameStateService.CurrentGameMode == GameModeType.Endless)
            {
                var currentDay      = TimeService.GetCurrentDay();
                // The first config with dayMin <= day < dayMax wins, and repeated levels weight
                // the draw: slight 1 and normal 2 give [Slight, Normal, Normal]. No match leaves
                // the pool empty. This mode does not apply the difficulty range.
                var symptomPoolInfo = symptomLevelConfigs.FirstOrDefault(x => currentDay >= x.dayMin && currentDay < x.dayMax);
                if (symptomPoolInfo != null)
                {
                    for (var i = 0; i < symptomPoolInfo.slightCount; i++) levelPool.Add(SymptomLevelType.Slight);
                    for (var i = 0; i < symptomPoolInfo.normalCount; i++) levelPool.Add(SymptomLevelType.Normal);
                    for (var i = 0; i < symptomPoolInfo.serveCount; i++) levelPool.Add(SymptomLevelType.Severe);
                }
            }

            if (levelPool.Count == 0)
            {
                // Fallback: the lowest level of the difficulty range, cast from its int.
                levelPool.Add((SymptomLevelType)symptomLevelRange.x);
                LogService.Log("症状程度池中没有难度,补充一个范围中最低程度", default(LogLabelType));
            }


            //由可用症状和其对应的可选难度组成Pair作为池子.
            var result   = new List<SymptomOption>();
            var symptomPool    = new List<(string, SymptomLevelType)>();
            var effectPool     = new List<string>();
            var availableSymptoms = AnlingService.GetSymptoms();
            // Symptoms are filtered by held-effect exclusives, immunity and preconditions before
            // weighting.
            availableSymptoms = availableSymptoms.Where(x =>
                                                    {
                                                        if (exclusiveSet.Contains(x)) return false;
                                                        var immunityData = AnlingService.GetImmunityData(x);
                                                        if (immunityData != null && 
                                                            immunityData.currentCount >= immunityData.needCount)
                                                            return false;
                                                        if (!AnlingService.CheckPreCondition(x)) return false;
                                                        return true;
                                                    })
                                                    .ToArray();
            
            FillSymptomPool(availableSymptoms, levelPool, symptomPool);
            
            var positiveSymptoms                          = AnlingService.GetPositiveSymptoms();
            // The additional-effect candidates skip the immunity check that symptoms get.
            positiveSymptoms = positiveSymptoms.Where(x =>
                                               {
                                                   if (exclusiveSet.Contains(x)) return false;
                                                   if (!AnlingService.CheckPreCondition(x)) return false;
                                                   return true;
                                               })
                                               .ToArray();

            foreach (var positiveSymptom in positiveSymptoms)
            {
                if (_symptomHandlerDic.TryGetValue(positiveSymptom, out var symptomHandler))
                {
                    if (symptomHandler.TryGetComponent<GradedRandomWeightConfig>(out var gradedRandomWeightConfig))
                    {
                        // A graded weight is added once per level-pool entry, so a repeated level
                        // counts twice; the level itself is not kept for additional effects.
                        foreach (var slightType in levelPool)
                        {
                            var weight = gradedRandomWeightConfig.GetRandomWeight(slightType);
                            for (var i = 0; i < weight; i++) 
                                effectPool.Add(positiveSymptom);
                        }
                    }
                    else if (symptomHandler.TryGetComponent<RandomWeightConfig>(out var randomWeightConfig))
                    {
                        var weight = randomWeightConfig.GetRandomWeight();
                        for (var i = 0; i < weight; i++) 
                            effectPool.Add(positiveSymptom);
                    }
                    else
                    {
                        effectPool.Add(positiveSymptom);
                    }
                }
            }

            
            //每一组都是一个选项
            for (var i = 0; i < count; i++)
            {
                // Each round draws one weighted (id, level) entry and removes every copy of that
                // exact pair, so the same pair cannot be offered twice.
                var option = new SymptomOption();
                // Drawing stops early once symptomPool is empty, so fewer options can come back.
                if (symptomPool.Count == 0) break;
                var index          = Random.Range(0, symptomPool.Count);
                var symptomConfig  = symptomPool[index];
                symptomPool.RemoveAll(x => x.Item1 == symptomConfig.Item1
                                        && x.Item2 == symptomConfig.Item2);
                var symptomId      = symptomConfig.Item1;
                option.symptomId = symptomId;
                option.level       = symptomConfig.Item2;
                result.Add(option);

                //排除掉和本次选中的症状冲突的
                AddExclusive(option.symptomId, exclusiveSet);
                
                // Random-symptom exclusives are added only for the chosen symptom, not for
                // additional effects or held effects.
                AddRandomSymptomExclusive(option.symptomId,exclusiveSet);
                // The additional-effect pool is filtered against everything excluded so far; if
                // nothing is left, the half-built option is dropped and drawing ends.
                effectPool.RemoveAll(x => exclusiveSet.Contains(x));
                //然后随机抽取一个症状附加效果,同时附加效果不能与症状相冲突,
                if (effectPool.Count == 0)
                {
                    result.Remove(option);
                    break;
                }
                var positiveSymptom = effectPool[Random.Range(0, effectPool.Count)];
                option.additionalEffectId = positiveSymptom;
                // The chosen additional effect's exclusives also narrow the symptoms and
                // additional effects drawn later.
                AddExclusive(positiveSymptom, exclusiveSet);
                // Symptoms already drawn stay in the pool at their other levels.
                symptomPool.RemoveAll(x => exclusiveSet.Contains(x.Item1) && result.All(o => o.symptomId != x.Item1));
            }

            // When no option ended up at Normal, one random option is forced to Normal: [Slight,
            // Slight, Slight] becomes two Slight and one Normal. The Severe check below works the
            // same way.
            if (fillNormal)
            {
                var normalCount = result.Count(x => x.level == SymptomLevelType.Normal);
                if (normalCount == 0 && result.Count > 0) result[Random.Range(0, result.Count)].level = SymptomLevelType.Normal;
            }

            if (fillSevere)
            {
                var severCount = result.Count(x => x.level == SymptomLevelType.Severe);
                if (severCount == 0 && result.Count > 0) result[Random.Range(0, result.Count)].level = SymptomLevelType.Severe;
            }

            return result.ToArray();
        }

        /// <summary>
        /// Weighting rules: a GradedRandomWeightConfig adds weight copies for each level in
        /// levelPool, so pool [Slight, Normal, Normal] with weights 2 and 3 gives 2 Slight and 6
        /// Normal entries. A RandomWeightConfig adds its weight as Normal entries, and a handler
        /// with neither adds one Normal entry. Ids without a handler are dropped, and only the
        /// graded case follows the level pool.
        /// </summary>
        private void FillSymptomPool(string[] availableSymptoms,
                                     List<SymptomLevelType>     levelPool,
                                     List<(string,SymptomLevelType)>   symptomPool)
        {
            foreach (var availableSymptom in availableSymptoms)
            {
                if (_symptomHandlerDic.TryGetValue(availableSymptom, out var symptomHandler))
                {
                    if (symptomHandler.TryGetComponent<GradedRandomWeightConfig>(out var gradedRandomWeightConfig))
                    {
                        foreach (var slightType in levelPool)
                        {
                            var weight = gradedRandomWeightConfig.GetRandomWeight(slightType);
                            for (var i = 0; i < weight; i++) symptomPool.Add((availableSymptom, slightType));
                        }
                    }
                    else if (symptomHandler.TryGetComponent<RandomWeightConfig>(out var randomWeightConfig))
                    {
                        var weight = randomWeightConfig.GetRandomWeight();
                        for (var i = 0; i < weight; i++) 
                            symptomPool.Add((availableSymptom, SymptomLevelType.Normal));
                    }
                    else
                    {
                        symptomPool.Add((availableSymptom, SymptomLevelType.Normal));
                    }
                }
            }
        }

        /// <summary>
        /// First held symptom with that id, or null.
        /// </summary>
        private Symptom GetAnlingSymptom(string symptomId)
        {
            return GameWorldBase.Instance.anling.Effects.Find(x => x is Symptom && x.id == symptomId)
                       as Symptom;
        }

        //添加效果之间的互斥性
        private void AddExclusive(string    id,
                                  ICollection<string> exclusiveSet)
        {
            // A mutually exclusive group adds all its members, including id itself; a one-way rule
            // adds only group B when id is in group A. Callers here pass HashSets, which ignore
            // duplicates.
            foreach (var mutuallyExclusiveConfig in mutuallyExclusiveConfigs)
            {
                if (mutuallyExclusiveConfig.effects.Contains(id))
                {
                    exclusiveSet.AddRange(mutuallyExclusiveConfig.effects);
                }
            }

            foreach (var config in oneWayExclusiveConfigs)
            {
                if (config.effectGroupA.Contains(id)) exclusiveSet.AddRange(config.effectGroupB);
            }
        }

        //代价症状的排斥效果由于受到随机性影响,不能选定一对一关系
        private void AddRandomSymptomExclusive(string    id,
                                  ICollection<string> exclusiveSet)
        {
            foreach (var config in randomSymptomExclusiveConfigs)
            {
                if (config.effectGroupA.Contains(id)) exclusiveSet.AddRange(config.effectGroupB);
            }
        }

        /// <summary>
        /// Held effect ids themselves are excluded along with their exclusive groups, so a decline
        /// already held is not offered again. One Propulsion and one Heist decline are then picked
        /// uniformly from what passes the filter.
        /// </summary>
        private (string, string) GetRandomDeclinePair()
        {
            var exclusiveEffects = new HashSet<string>();
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
            {
                exclusiveEffects.Add(effect.id);
                AddExclusive(effect.id, exclusiveEffects);
            }
                
            var allPropulsionDecline = AnlingService.GetAllDeclineByCategory(DeclineCategoryType.Propulsion);
            var allHeistDecline      = AnlingService.GetAllDeclineByCategory(DeclineCategoryType.Heist);
            var filteredPropulsionDecline = allPropulsionDecline
                .Where(symptomId =>
                {
                    if (exclusiveEffects.Contains(symptomId))
                        return false;
                    if (!AnlingService.CheckPreCondition(symptomId))
                        return false;
                    return true;
                })
                .ToArray();
            var filterHeistDecline = allHeistDecline
                .Where(symptomId =>
                {
                    if (exclusiveEffects.Contains(symptomId))
                        return false;
                    if (!AnlingService.CheckPreCondition(symptomId))
                        return false;
                    return true;
                })
                .ToArray();
            var firstChoice  = filteredPropulsionDecline[Random.Range(0, filteredPropulsionDecline.Length)];
            var secondChoice = filterHeistDecline[Random.Range(0, filterHeistDecline.Length)];
            return (firstChoice, secondChoice);
        }

        /// <summary>
        /// Collected first and removed afterwards, because each removal edits anling.Effects.
        /// Handlers get no OnSymptomRemove for these effects; only the main player anling is told.
        /// </summary>
        private void RemoveRelatedAdditionalEffects(GameWorldBase gameWorld, Symptom symptom)
        {
            var anling = gameWorld.anling;
            if (anling == null) return;

            var removeList = new List<AdditionalEffect>();

            foreach (var effect in anling.Effects)
                if (effect is AdditionalEffect additionalEffect && additionalEffect.OwnerGuid == symptom.Guid)
                    removeList.Add(additionalEffect);
            foreach (var effect in removeList)
            {
                RemoveEffect(gameWorld, effect);

                if (CharacterService.GetAnling() is IMainPlayerAnling mainPlayerAnling)
                    mainPlayerAnling.OnAdditionalEffectRemove(effect);
            }

            removeList.Clear();
        }

        /// <summary>
        /// Returns the first additional effect owned by the symptom, or null.
        /// </summary>
        private AdditionalEffect FindAdditionalEffect(Symptom symptom)
        {
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect is AdditionalEffect additionalEffect &&
                    additionalEffect.OwnerGuid == symptom.Guid)
                    return additionalEffect;
            return null;
        }


        /// <summary>
        /// TimeCat returns 0 through day 3, before any buff is considered; other modes start from a
        /// base, add and subtract buff values, and floor the result at 0. Endless base 3 with +1
        /// and -2 gives 2.
        /// </summary>
        private int CalculateSymptomOptionCount()
        {
            //根据天数,如果是第三天也出发不会有任何选项
            var optionCount = 3;
            if (GameStateService.CurrentGameMode == GameModeType.TimeCat)
            {
                var day = TimeService.GetCurrentDay();
                if (day <= 3) return 0;
                optionCount = 3;
            }
            else if (GameStateService.CurrentGameMode == GameModeType.Endless)
            {
                optionCount = endlessModeSymptomOptionCount;
            }

            if (AnlingService.GetBuff("IncreaseSymptomOptionCount") is { } buff)
            {
                var count = (int)AnlingService.GetSymptomConfigValue(buff.BuffSource, "每日症状增加数量");
                optionCount += count;
            }

            if (AnlingService.GetBuff("ReduceSymptomOptionCount") is { } reduceBuff)
            {
                var count = (int)AnlingService.GetSymptomConfigValue(reduceBuff.BuffSource, "每日症状减少数量");
                optionCount -= count;
            }

            if (optionCount < 0) optionCount = 0;
            return optionCount;
        }

        /// <summary>
        /// Base 1, or 2 at StandbyForSecondTime in TimeCat, or endlessModeSymptomChoiceCount in
        /// Endless; buffs then shift it and the result is floored at 0.
        /// </summary>
        private int CalculateMandatoryChoicesCount()
        {
            //默认每天选一个症状
            var choiceCount = 1;
            if (GameStateService.CurrentGameMode == GameModeType.TimeCat)
            {
                var motherState = MotherStateService.GetMotherState();
                switch (motherState)
                {
                    case MotherState.Common:
                    case MotherState.StandbyAndFirstTime:
                        choiceCount = 1;
                        break;
                    case MotherState.StandbyForSecondTime:
                        choiceCount = 2;
                        break;
                }
            }
            else if (GameStateService.CurrentGameMode == GameModeType.Endless)
            {
                choiceCount = endlessModeSymptomChoiceCount;
            }

            if (AnlingService.GetBuff("IncreaseMandatoryChoiceCount") is
                { } increaseMandatoryChoiceCountBuff)
            {
                var count = (int)AnlingService
                                 .GetSymptomConfigValue(increaseMandatoryChoiceCountBuff.BuffSource, "每日必选症状增加数量");
                choiceCount += count;
            }

            if (AnlingService.GetBuff("ReduceMandatoryChoiceCount") is
                { } reduceMandatoryChoiceCountBuff)
            {
                var count = (int)AnlingService
                                 .GetSymptomConfigValue(reduceMandatoryChoiceCountBuff.BuffSource, "每日必选症状减少数量");
                choiceCount -= count;
            }

            if (choiceCount < 0) choiceCount = 0;
            return choiceCount;
        }

        /// <summary>
        /// Buffs go before the effect leaves the list, because RemoveRelatedBuffsFromWorld only
        /// acts while it can still find the effect by Guid. The log uses the symptom's level, or
        /// Normal for other effect types.
        /// </summary>
        private void RemoveEffect(GameWorldBase gameWorld, Effect effect)
        {
            var anling = gameWorld.anling;
            RemoveRelatedBuffsFromWorld(gameWorld, effect.Guid);
            anling.Effects.Remove(effect);
            SymptomLevelType level = SymptomLevelType.Normal;
            if (effect is Symptom symptom)
            {
                level = (SymptomLevelType)symptom.level;
            }
            LogService.Log("[Test]移除Effect" + GetSymptomTitle(effect.id,level), LogLabelType.SymptomSystem);
        }

        private void RemoveEffect(SerializableGuid uniqueId)
        {
            RemoveEffectFromWorld(GameWorldBase.Instance, uniqueId);
        }

        /// <summary>
        /// Works on a snapshot array because removal edits Effects. Symptoms take the full path
        /// with notifications and owned additional effects, while declines and additional effects
        /// only lose their buffs and list entry. Worlds that are not GameWorldBase are ignored.
        /// </summary>
        private void RemoveEffectFromWorld(IWorld world, Guid uniqueId)
        {
            if (world is not GameWorldBase gameWorld) return;

            var gameWorldAnlingEffects = gameWorld.anling.Effects.ToArray();
            foreach (var effect in gameWorldAnlingEffects)
                if (effect.Guid == uniqueId)
                    switch (effect)
                    {
                        case Decline decline:
                            RemoveEffect(gameWorld, decline);
                            break;
                        case Symptom symptom:
                            RemoveAnlingSymptomFromWorld(gameWorld, symptom);
                            break;
                        case AdditionalEffect additionalEffect:
                            RemoveEffect(gameWorld,additionalEffect);
                            break;
                    }
        }

        /// <summary>
        /// Debug info skips both counts and the draw; otherwise a count of 0 for either opens
        /// nothing.
        /// </summary>
        private void OpenSymptomSelectWindow()
        {
            SymptomSelectInfo info = null;
            if (useDebugSymptomOptions)
            {
                info = debugSymptomInfo;
            }
            else
            {
                var optionCount = CalculateSymptomOptionCount();
                var mandatoryChoicesCount = CalculateMandatoryChoicesCount();
                if (optionCount == 0 || mandatoryChoicesCount == 0) return;
                // A dry pool gives fewer options: none opens no window, and no more are to be
                // picked than there are.
                var options = AnlingService.GetRandomSymptomOptions(optionCount);
                if (options.Length == 0) return;
                info = new SymptomSelectInfo
                {
                    options = options,
                    mandatoryChoicesCount = Mathf.Min(mandatoryChoicesCount, options.Length)
                };
            }
            
            if(info == null) return;
            OpenSymptomSelectWindow(info);
        }

        private void OpenSymptomSelectWindow(SymptomSelectInfo info)
        {
            GameUI.Instance.Dialog.Show("Dialog_SymptomSelect")
                  .SendData(info);
        }

        /// <summary>
        /// Debug info replaces the random pair; otherwise one Propulsion and one Heist decline are
        /// offered.
        /// </summary>
        private void OpenDeclineSelectWindow()
        {
            DeclineSelectInfo info = null;
            if (useDebugDeclineOptions)
            {
                info = debugDeclineInfo;
            }
            else
            {
                var (firstChoice, secondChoice) = AnlingService.GetRandomDeclinePair();
                info = new DeclineSelectInfo
                {
                    option1 = firstChoice,
                    option2 = secondChoice
                };
            }
            OpenDeclineSelectWindow(info);
        }

        private void OpenDeclineSelectWindow(DeclineSelectInfo info)
        {
            GameUI.Instance.Dialog.Show("Dialog_DeclineSelect")
                  .SendData(info);
        }

        /// <summary>
        /// Returns a new ImmunityData with copies of the counts, so changing the result leaves the
        /// stored entry as it is; null when the symptom has no entry yet.
        /// </summary>
        private ImmunityData GetImmunityData(string symptomId)
        {
            if (GameWorldBase.Instance.anling.SymptomImmunity.TryGetValue(symptomId, out var data))
                return new ImmunityData
                       {
                           currentCount = data.currentCount,
                           needCount    = data.needCount
                       };
            return null;
        }

        /// <summary>
        /// False when no held symptom has that Guid.
        /// </summary>
        private bool CheckSymptomEffectRemoved(SerializableGuid uniqueId)
        {
            var symptom = FindSymptom(uniqueId);
            return symptom != null && symptom.buffRemoved;
        }

        /// <summary>
        /// Expands the filtered symptoms across levelPool into every (id, level) option, drops
        /// pairs already in currentOptions (null entries are ignored) and returns a uniform pick,
        /// or null when none remain. No weights are used here.
        /// </summary>
        private SymptomOption GetRandomSymptomOption(HashSet<string>        exclusiveSet,
                                                     List<SymptomLevelType> levelPool,
                                                     List<SymptomOption>    currentOptions)
        {
            var filteredSymptoms = AnlingService.GetSymptoms().Where(
                x =>
                {
                    if (exclusiveSet != null && exclusiveSet.Contains(x)) return false;
                    var immunityData = AnlingService.GetImmunityData(x);
                    if (immunityData != null && immunityData.currentCount >= immunityData.needCount) return false;
                    if (!AnlingService.CheckPreCondition(x)) return false;
                    return true;
                }).ToArray();

            var allSymptomWithLevel = filteredSymptoms.SelectMany(x => levelPool.Select(y => new SymptomOption
                                                {
                                                    symptomId = x,
                                                    level     = y
                                                }))
                                                      .ToArray();
            allSymptomWithLevel = allSymptomWithLevel
                                 .Where(x => !currentOptions.Any(y =>
                                                 {
                                                     if (y == null) return false;
                                                     return x.symptomId == y.symptomId
                                                         && x.level == y.level;
                                                 }))
                                 .ToArray();
            if (allSymptomWithLevel.Length == 0) return null;
            return allSymptomWithLevel[Random.Range(0, allSymptomWithLevel.Length)];
        }

        /// <summary>
        /// TimeCat: true only on the listed days. Endless: true once symptoms with intact buffs
        /// reach declineNeedSymptomCount, so 5 held with 5 needed is enough. Other modes never call
        /// for a decline.
        /// </summary>
        private bool CheckShouldDecline()
        {
            var currentGameMode = GameStateService.CurrentGameMode;
            switch (currentGameMode)
            {
                case GameModeType.TimeCat:
                    var declineDay = new[] { 20, 24, 27, 30, 33, 36, 39, 42 };
                    foreach (var day in declineDay)
                        if (TimeService.GetCurrentDay() == day)
                            return true;

                    break;
                case GameModeType.Endless:
                    var symptomCount = AnlingService.GetCurrentAvailableSymptomCount();
                    if (symptomCount >= declineNeedSymptomCount)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        private int GetCurrentDeclineCount()
        {
            var count = 0;
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
                if (effect is Decline)
                    count++;
            return count;
        }

        /// <summary>
        /// Throws on null and on buffs not derived from CharacterBuffBase; returns Normal when the
        /// source symptom is no longer held.
        /// </summary>
        private SymptomLevelType GetBuffSourceLevel(ICharacterBuff buff)
        {
            if (buff == null) throw new Exception("buff不能为空");
            if (buff is CharacterBuffBase characterBuffBase)
            {
                var symptom = FindSymptom(characterBuffBase.BuffSourceUniqueId);
                if (symptom == null)
                    return SymptomLevelType.Normal;
                return (SymptomLevelType)symptom.level;
            }

            throw new Exception($"Buff Type :{buff.GetType()} 不是CharacterBuffBase");
        }

        /// <summary>
        /// Appends one group with every random-pool negative symptom, so once any of them enters an
        /// exclusive set all of them do. Each call appends another copy of that group.
        /// </summary>
        private void AddAllExclusive()
        {
            var configs = new List<MutuallyExclusiveConfig>();
            configs.AddRange(mutuallyExclusiveConfigs);
            configs.Add(new MutuallyExclusiveConfig
                        {
                            effects = GetAllNegativeSymptoms()
                        });
            mutuallyExclusiveConfigs = configs.ToArray();
        }
    }
}

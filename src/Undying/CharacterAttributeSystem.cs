/*
 * Runs the two party members' survival attributes and points many static service hooks at its own
 * methods. On load it registers those hooks, the eat-food and experience events and a small set of
 * world states; on start running it groups the attribute-edge data per member. Each sixty-tick
 * update refreshes the world states, applies the matching edges to Anling and then Cody, runs the
 * dying countdowns and passes the tick on to the main and partner players, while each fixed update
 * checks Hp for entering the dying or dead state. Switching control to Cody turns Anling's current
 * effects into permanent buffs and then removes them. An optional static sampling mode records
 * every applied edge per tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using SGoap;
using Undying.GameCharacter;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using Buff = Undying.GameCharacter.Buff;
using Player = Undying.GameCharacter.Player;

namespace Undying
{
    //管理数值变化，执行规定的逻辑
    [CreateAssetMenu(menuName = "Undying/Systems/CharacterAttributeSystem")]
    public class CharacterAttributeSystem : GameSystemBase
    {
        /// <summary>
        /// Set in OnLoad and cleared by Reload; the static helper GeItemMainAttribute reads it, so
        /// it only works after OnLoad has run.
        /// </summary>
        public static CharacterAttributeSystem Instance;

        /// <summary>
        /// Game seconds per tick. It is taken off dying time, added to the night-outside and
        /// separation counters, and used to turn seconds into ticks; with the divide by 60 in
        /// ApplyAttributeAndRecord, sixty ticks apply one hour of an edge's rate.
        /// </summary>
        private const int TimePerTick = 60;
        /// <summary>
        /// Source of item attributes; GetMainAttributeInstanced treats the first one listed for an
        /// item as its main attribute.
        /// </summary>
        [SerializeField]
        Item.ItemAttributeHandleCenter attributeHandleCenter;

        /// <summary>
        /// When false, the sixty-tick update applies no attribute edges, while the dying countdowns
        /// and time counters still run.
        /// </summary>
        [SerializeField]
        bool updateCharacterAttribute;
        /// <summary>
        /// Raised with an item id and a member-type name; OnEatFood parses the second string into
        /// MemberType.
        /// </summary>
        [SerializeField]
        UnityAtoms.BaseAtoms.StringPairEvent eatFoodEvent;
        /// <summary>
        /// Every filter must accept an edge before it is applied; one rejection skips that edge for
        /// the tick.
        /// </summary>
        [SerializeField]
        List<HitAttributeEdgeFilterBase> filters;
        /// <summary>
        /// Its value names the EventService event that OnCodyExpChange listens to from OnLoad until
        /// OnUnload.
        /// </summary>
        [SerializeField]
        StringConstant codyExpChangeEvent;
        /// <summary>
        /// Used to create buffs by id and to read AttributeChangeBuff definitions in
        /// GetLowAttributes.
        /// </summary>
        [SerializeField]
        Undying.GameCharacter.Buff.CharacterBuffDatabase buffDatabase;

        [SerializeField]
        float _radius = 1;
        /// <summary>
        /// Each entry is cast to IAttributeEdge in OnLoad; these edges are added for Cody only on
        /// ticks where they report themselves available.
        /// </summary>
        [SerializeField]
        ScriptableObject[] codyDynamicAttributeEdgeSOs;
        /// <summary>
        /// Item id lists checked with Contains by the food-effect methods: the original-function
        /// and wildness lists gate percent boosts, fresh food gates a boost and Hp recovery, and
        /// decay food gates the extra negative effect.
        /// </summary>
        [SerializeField]
        Item.ItemList originalFunctionFoodList;
        [SerializeField]
        Item.ItemList wildnessUnleashedItemList;
        [SerializeField]
        Item.ItemList freshFoodList;
        [SerializeField]
        Item.ItemList decayFoodList;
        /// <summary>
        /// Percent added once per matching buff instance in GetAnlingFoodEffectAdjustPercent.
        /// </summary>
        [SerializeField]
        FloatReference originalFunctionEffectRate;
        [SerializeField]
        FloatReference wildnessUnleashedEffectRate;
        [SerializeField]
        FloatReference enhancedRecoveryEffectRate;
        /// <summary>
        /// Per-count multipliers that SwitchCharacter applies when it turns Anling's effects into
        /// OriginEffect buffs; see the worked example there.
        /// </summary>
        [SerializeField]
        int reduceHpUpperLimitPerSymptom = 1;
        [SerializeField]
        int recoverHpPerHourPerAdditionalEffect = 1;
        [SerializeField]
        int increaseAttackPowerValuePerBerserkSymptom = 1;
        [SerializeField]
        float increaseAttackPowerPercentPerBerserkAdditionalEffect = 0.1f;
        [SerializeField]
        int reduceDamageTakenValuePerWillSymptom = 1;
        [SerializeField]
        float reduceDamageTakenPercentPerWillAdditionEffect = 0.1f;
        [SerializeField]
        int extendMadTimePerBerserkDecline = 1;
        [SerializeField]
        int earlyMadTimePerWillDecline = 1;
        /// <summary>
        /// Spawns the impact effect in CommonOnDamage.
        /// </summary>
        [SerializeField]
        FXHandlerBase fxHandler;
        /// <summary>
        /// Searched by medicineItemId; the first match wins, and no match gives None or zero from
        /// the lookup methods.
        /// </summary>
        [SerializeField]
        MedicineEffectConfig[] medicineEffectConfigs;
        [SerializeField]
        Undying.GameCharacter.Ability.AbilityEdgeDatabase abilityEdgeDatabase;
        /// <summary>
        /// Skill ids learned automatically, when not yet unlocked, as Cody becomes the main
        /// character.
        /// </summary>
        [SerializeField]
        StringValueList autoLearnSkillList;
        /// <summary>
        /// Serialized instance used only for GetUnlearnedBasicSkills; the other Cody calls go
        /// through the static CodyService.
        /// </summary>
        [SerializeField]
        Undying.GameCharacter.CodyService codyService;
        /// <summary>
        /// Supplies the hunger and thirst drop-speed scales applied to negative per-tick changes.
        /// </summary>
        [SerializeField]
        DifficultySystem difficultySystem;
        /// <summary>
        /// All edge data is read on start running and split per member by an exact match on the
        /// member's enum name.
        /// </summary>
        [SerializeField]
        AttributeEdgeDatabase attributeEdgeDatabase;
        [SerializeField]
        Item.FoodDatabase foodDatabase;
        [SerializeField]
        private WeaponDatabase weaponDatabase;

        /// <summary>
        /// Named world values (NightTime, Outdoor, Difficulty) that CheckCondition reads before
        /// falling back to the character's attributes, so these ids hide any character attribute
        /// with the same name.
        /// </summary>
        private States _states;
        /// <summary>
        /// Static edges per member, rebuilt in OnStartRunning and set to null in OnUnload.
        /// </summary>
        private Dictionary<MemberType, CharacterAttributeChangeItem> _attributeEdgesDic = new();

        /// <summary>
        /// Experience gained per ability since the last learn-skill tip; reset to zero each time it
        /// reaches 5.
        /// </summary>
        private readonly Dictionary<BasicAbilityType, float> _expCumulativeDic =
            new Dictionary<BasicAbilityType, float>();

        /// <summary>
        /// Per-attribute thresholds for GetLowAttributes; only Hp is listed, and any other
        /// attribute falls back to the same 50.
        /// </summary>
        private Dictionary<string, float> _lowAttributeThresholdDic;

        /// <summary>
        /// Edges that passed conditions and filters in the latest HandleCharacterAttribute call;
        /// cleared at the start of each call.
        /// </summary>
        private List<IAttributeEdge> _hitEdges;

        /// <summary>
        /// Reused buffer that GetCharacterAttributeEdges refills for each member tick, so its
        /// contents are overwritten on every call.
        /// </summary>
        private List<IAttributeEdge> _edgesContainer;

        private IAttributeEdge[] _codyDynamicAttributeEdges;
        /// <summary>
        /// Created on start running, then cancelled and disposed on unload.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        /// <summary>
        /// One sampling session: game-time stamps at begin and end plus one TickData for each
        /// member tick taken while sampling.
        /// </summary>
        [System.Serializable]
        public class SampleData
        {
            public uint beginTimeStamp;
            public uint endTimeStamp;
            public uint remainTime;
            public List<TickData> tickDatas = new List<TickData>();
        }

        /// <summary>
        /// Applied edges for one member tick, keyed by character id; only the Anling and Cody keys
        /// are created, and HandleCharacterAttribute appends under the key given by the edge's
        /// CharacterId.
        /// </summary>
        public class TickData
        {
            public Dictionary<string, List<PerTickHitEdgeData>> edgeHitDatasMap = new Dictionary<string, List<PerTickHitEdgeData>>()
            {
                [MemberType.Anling.ToString()] = new List<PerTickHitEdgeData>(),
                [MemberType.Cody.ToString()] = new List<PerTickHitEdgeData>(),
            };
        }

        /// <summary>
        /// Snapshot of one applied edge. DeltaValue is after minus before, so a drop from 80 to
        /// 79.9 gives -0.1.
        /// </summary>
        public struct PerTickHitEdgeData
        {
            public string edgeId;
            public string attributeId;

            public float beforeValue;
            public float afterValue;
            public AttributeEdgeMarkType mark;

            public float DeltaValue => afterValue - beforeValue;
        }

        /// <summary>
        /// Pairs a member with its static edges from the database.
        /// </summary>
        private struct CharacterAttributeChangeItem
        {
            public MemberType MemberType;
            public AttributeEdgeData[] Edges;
        }

        /// <summary>
        /// Runs at Unity's subsystem-registration stage and clears the static reference, so a
        /// system from an earlier play session is not picked up.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reload()
        {
            Instance = null;
        }


        /// <summary>
        /// Attributes scanned by GetLowAttributes for Anling; a new array is built on every read.
        /// </summary>
        private string[] AnlingCheckAttributes => new[]
        {
            "Hp", "Hunger", "Thirsty",
        };

        /// <summary>
        /// Cody's scan adds Health to Anling's three attributes.
        /// </summary>
        private string[] CodyCheckAttributes => new[]
        {
            "Hp", "Hunger", "Thirsty",
            "Health",
        };

        /// <summary>
        /// Forwards to CharacterService and holds no value of its own.
        /// </summary>
        private float MoveSpeedScale
        {
            get => CharacterService.MoveSpeedScale;
            set => CharacterService.MoveSpeedScale = value;
        }

        /// <summary>
        /// Prepares buffers, publishes the instance, hooks services and events, and seeds the world
        /// states. Instance is set before RegisterServiceImpl, so the static helper that goes
        /// through Instance can already find this system.
        /// </summary>
        protected override void OnLoad()
        {
            _hitEdges = new List<IAttributeEdge>();
            _edgesContainer = new List<IAttributeEdge>();
            // The dynamic edge array mirrors the serialized list index by index; an entry that
            // does not implement IAttributeEdge becomes null.
            _codyDynamicAttributeEdges = new IAttributeEdge[codyDynamicAttributeEdgeSOs.Length];
            for (int i = 0; i < _codyDynamicAttributeEdges.Length; i++)
            {
                _codyDynamicAttributeEdges[i] = codyDynamicAttributeEdgeSOs[i] as IAttributeEdge;
            }

            Instance = this;
            RegisterServiceImpl();
            eatFoodEvent.Register(OnEatFood);
            // Only Hp gets an explicit threshold; its 50 equals the default used in
            // GetLowAttributes.
            _lowAttributeThresholdDic = new Dictionary<string, float>
            {
                ["Hp"] = 50f,
            };

            EventService.Register(codyExpChangeEvent.Value, OnCodyExpChange);

            // Starting values until the first sixty-tick update in Normal state overwrites them;
            // Difficulty starts at 2.
            _states = new States();
            _states.AddState("NightTime", 0f);
            _states.AddState("Outdoor", 0f);
            _states.AddState("Difficulty", 2f);
        }

        /// <summary>
        /// Builds the per-member edge table. It relies on the fresh dictionary created here,
        /// because AddAttributeChangeItem uses Dictionary.Add, which throws on a key that is
        /// already present.
        /// </summary>
        protected override void OnStartRunning()
        {
            _tokenSource = new CancellationTokenSource();
            _attributeEdgesDic = new Dictionary<MemberType, CharacterAttributeChangeItem>();
            AttributeEdgeData[] anlingEdges = FindCharacterAttributeEdges(MemberType.Anling);
            AddAttributeChangeItem(MemberType.Anling, anlingEdges);
            AttributeEdgeData[] codyEdges = FindCharacterAttributeEdges(MemberType.Cody);
            AddAttributeChangeItem(MemberType.Cody, codyEdges);
        }

        /// <summary>
        /// Cancels the token, drops the edge table, closes any open sample (its data is discarded)
        /// and unhooks both events registered in OnLoad.
        /// </summary>
        protected override void OnUnload()
        {
            _tokenSource?.Cancel();
            _tokenSource?.Dispose();
            _attributeEdgesDic = null;
            if (sampling)
            {
                EndSample();
            }

            eatFoodEvent.Unregister(OnEatFood);
            EventService.UnRegister(codyExpChangeEvent.Value, OnCodyExpChange);
            _states = null;
        }

        /// <summary>
        /// Per fixed update: settle Anling's Hp-zero state, then Cody's, then record the main
        /// player's position.
        /// </summary>
        protected override void OnFixedUpdate()
        {
            Anling anling = GameWorldBase.Instance.anling;
            Cody cody = GameWorldBase.Instance.cody;

            UpdateDie(anling, cody);
            //角色1逻辑
            if (cody.HpAttribute.CurrentValue <= 0) //主角的Hp扣成0了
            {
                // If Anling is already dying when Cody's Hp hits zero, Cody dies at once and the
                // rest of this update, including the position record, is skipped.
                if (anling.isDying)
                {
                    //Cody连带死亡
                    cody.dead = true;
                    return;
                }
                else
                {
                    // A dying window of 3600 seconds starts only once; a Cody already dying or
                    // dead keeps its current state. At 60 seconds per sixty-tick update, a full
                    // countdown takes 60 updates.
                    if (!cody.isDying && !cody.dead)
                    {
                        cody.isDying = true;
                        cody.dyingRemainTime = 3600;
                        cody.dyingTotalTime = 3600;
                    }
                }
            }

            // The last position is only written when a main player exists, so it keeps its
            // previous value otherwise.
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();

            if (mainPlayer != null)
            {
                CharacterService.MainPlayerLastPosition = mainPlayer.Position;
            }
        }

        /// <summary>
        /// Runs the per-tick game logic. The night-outside and separation counters advance before
        /// the game-state check, so they keep counting outside Normal state, while everything after
        /// the check waits for Normal.
        /// </summary>
        protected override void OnUpdatePerSixtyTick()
        {
            //持续更新数据
            UpdateNightOutsideTime();
            UpdateSeparationTime();
            if (GameStateService.CurrentGameState != GameState.Normal)
            {
                return;
            }

            // Refreshes the states CheckCondition reads, so this tick's edge conditions see the
            // current night, level and difficulty.
            _states.SetState("NightTime", WorldService.IsNight ? 1 : 0);
            string currentLevel = LevelService.GetCurrentLevelId();
            // Outdoor is 0 only for these two level ids; any other level, including an unknown
            // one, counts as 1.
            bool isOutsideLevel =
                currentLevel != "AnLing_House_L1" &&
                currentLevel != "AnLing_House_L2";
            _states.SetState("Outdoor", isOutsideLevel ? 1 : 0);
            // Difficulty is stored as the enum's numeric value, so edge conditions compare against
            // those numbers.
            _states.SetState("Difficulty", (float)DifficultyService.GetCurrentDifficulty());

            //角色2逻辑
            if (!GameSetting.CheatMode && !TimeService.CheckIsPassingTime() && updateCharacterAttribute)
            {
                // GetElapseTick always returns 1, so each update advances exactly one attribute
                // tick; cheat mode, passing time and the serialized switch each suspend it.
                uint elapseMinutes = GetElapseTick();
                if (elapseMinutes > 0)
                {
                    UpdateAllMemberTicks(elapseMinutes);
                }
            }

            // Anling's dying countdown. Being on a different level from Cody forces the remaining
            // time to 0; unless she is being rescued, the time then drops by one tick and death
            // follows at 0. Example: with 120 seconds left and no rescue, 60 remain after this
            // update and Anling dies on the next.
            if (!GameWorldBase.Instance.anling.Dead && GameWorldBase.Instance.anling.isDying)
            {
                if (GameWorldBase.Instance.anling.CurrentLevelId !=
                    GameWorldBase.Instance.cody.CurrentLevelId)
                {
                    GameWorldBase.Instance.anling.dyingRemainTime = 0;
                }

                // While BeRescuing is true the timer is frozen, even at 0, so death waits until
                // the rescue ends.
                if (!GameWorldBase.Instance.anling.BeRescuing)
                {
                    GameWorldBase.Instance.anling.dyingRemainTime =
                        Mathf.Max(GameWorldBase.Instance.anling.dyingRemainTime - TimePerTick, 0);
                    if (GameWorldBase.Instance.anling.dyingRemainTime == 0)
                    {
                        GameWorldBase.Instance.anling.dead = true;
                    }
                }
            }

            // Same countdown for Cody, except that reaching 0 also shows the dying-to-death
            // notice, which Anling's branch does not.
            if (!GameWorldBase.Instance.cody.Dead && GameWorldBase.Instance.cody.isDying)
            {
                if (GameWorldBase.Instance.anling.CurrentLevelId !=
                    GameWorldBase.Instance.cody.CurrentLevelId)
                {
                    GameWorldBase.Instance.cody.dyingRemainTime = 0;
                }

                if (!GameWorldBase.Instance.cody.BeRescuing)
                {
                    GameWorldBase.Instance.cody.dyingRemainTime =
                        Mathf.Max(GameWorldBase.Instance.cody.dyingRemainTime - TimePerTick, 0);
                    if (GameWorldBase.Instance.cody.dyingRemainTime == 0)
                    {
                        GameWorldBase.Instance.cody.dead = true;
                        UIService.ShowDyingToDeadInform(MemberType.Cody);
                    }
                }
            }

            // Forwards the tick to the main and partner players when they implement IUpdater;
            // other player types are skipped.
            IUpdater mainPlayerUpdater = CharacterService.GetMainPlayer() as IUpdater;

            if (mainPlayerUpdater != null)
            {
                mainPlayerUpdater.PerSixtyTick();
            }

            IUpdater partnerUpdater = CharacterService.GetPartnerPlayer() as IUpdater;

            if (partnerUpdater != null)
            {
                partnerUpdater.PerSixtyTick();
            }
        }

        /// <summary>
        /// Points the static service delegates at this instance's methods, so calls through
        /// AnlingService, CharacterService, DamageService, CodyService and ItemService reach this
        /// system once this has run.
        /// </summary>
        private void RegisterServiceImpl()
        {
            AnlingService.ApplyAnlingFoodEffectImpl = ApplyAnlingFoodEffect;
            AnlingService.GetFoodEffectAdjustValueImpl = GetAnlingFoodEffectAdjustValue;
            AnlingService.GetFoodEffectAdjustPercentImpl = GetAnlingFoodEffectAdjustPercent;
            AnlingService.GetBaseAttackPowerImpl = GetAnlingBaseAttackPower;
            AnlingService.GetAttributeValueImpl = GetAnlingAttributeValue;
            AnlingService.GetAttributeNormalizedValueImpl = GetAnlingAttributeNormalizedValue;
            AnlingService.SetAttributeValueImpl = SetAnlingAttributeValue;
            AnlingService.GetZombieAnlingCareCodyTimeImpl = GetZombieAnlingCareCodyTime;
            AnlingService.SetZombieAnlingCareCodyTimeImpl = SetZombieAnlingCareCodyTime;
            AnlingService.GetAttributeRangeImpl = GetAnlingAttributeRange;
            AnlingService.SetAttributeRangeImpl = SetAnlingAttributeRange;
            AnlingService.GetHealingTargetTypeImpl = GetHealingTargetType;
            AnlingService.GetHealingEffectTypeImpl = GetHealingEffectType;
            AnlingService.GetProlongedDurationTimeInHourImpl = GetProlongedDurationTimeInHour;
            AnlingService.HealSymptomAsyncImpl = HealSymptomAsync;
            AnlingService.GetZombieConversionInfoImpl = GetZombieConversionInfo;
            AnlingService.GetWildnessUnleashedItemListImpl = GetWildnessUnleashedItemList;

            CharacterService.SwitchCharacterImpl = SwitchCharacter;
            CharacterService.CreateBuffImpl = GetBuff;

            DamageService.CauseDamageImpl = CauseDamage;
            DamageService.GetAttackTargetImpl = GetAttackTarget;
            DamageService.CommonOnDamageImpl = CommonOnDamage;

            CodyService.GetCodyIsSicknessImpl = GetCodyIsSickness;
            CodyService.SetCodyIsSicknessImpl = SetCodyIsSickness;
            CodyService.GetCodyIsMainPlayerImpl = GetCodyIsMainPlayer;
            CodyService.ChangeCodyPressureImpl = ChangeCodyPressure;
            CodyService.ChangeCodyAffectionImpl = ChangeCodyAffection;
            CodyService.GetCodyHealthImpl = GetCodyHealth;
            CodyService.SetCodyHealthImpl = SetCodyHealth; //以底层概念设置健康
            CodyService.GetStayHomeImpl = GetCodyStayHome;
            CodyService.SetStayHomeImpl = SetCodyStayHome;
            CodyService.GetCodyStayHomeTimeStampImpl = GetCodyStayHomeTimeStamp;
            CodyService.GetLastLeaveHomeTimeStampImpl = GetLastLeaveHomeTimeStamp;
            CodyService.GetAbilityNameTermImpl = GetAbilityNameTerm;
            CodyService.GetAttributeValueImpl = GetCodyAttributeValue;
            CodyService.GetAttributeNormalizedValueImpl = GetCodyAttributeNormalizedValue;
            CodyService.SetAttributeValueImpl = SetCodyAttributeValue;
            CodyService.GetAttributeRangeImpl = GetCodyAttributeRange;
            CodyService.SetAttributeRangeImpl = SetCodyAttributeRange;
            CodyService.RecordReduceHpReasonImpl = RecordCodyReduceHpReason;
            CodyService.GetCodyHasLeaveImpl = GetCodyHasLeave;
            CodyService.SetCodyHasLeaveImpl = SetCodyHasLeave;
            ItemService.CheckIsSymptomMedicineImpl = CheckIsSymptomMedicine;
        }

        /// <summary>
        /// Handles an experience event whose args are a BasicAbilityType and a float. Because
        /// args[1] is unboxed straight to float, a boxed int or double there throws
        /// InvalidCastException.
        /// </summary>
        private void OnCodyExpChange(object[] args)
        {
            BasicAbilityType abilityType = (BasicAbilityType)args[0];
            float expValue = (float)args[1];
            // Accumulates per ability; at 5 or more it shows the learn-skill tip over Cody and
            // resets to 0, dropping any surplus. Example: 3 then 2.5 gives 5.5, the tip shows and
            // the total becomes 0, not 0.5.
            if (!_expCumulativeDic.ContainsKey(abilityType))
            {
                _expCumulativeDic[abilityType] = expValue;
            }
            else
            {
                _expCumulativeDic[abilityType] += expValue;
            }

            if (_expCumulativeDic[abilityType] >= 5)
            {
                GameCharacter.Player.IPlayer cody = CharacterService.GetByMemberType(MemberType.Cody);
                HUD_CodyTip.Instance.Show(CodyTip.LearnSkill, cody.GetTransform());
                _expCumulativeDic[abilityType] = 0;
            }
        }


        /// <summary>
        /// Applies buff reactions to Anling eating itemId and always returns true. Each matching
        /// buff instance reacts separately, so two copies of a buff apply twice.
        /// </summary>
        bool ApplyAnlingFoodEffect(string itemId)
        {
            GameCharacter.Player.IPlayer anling = CharacterService.GetAnling();
            bool isMedication = ItemService.CheckIsSymptomMedication(itemId);
            foreach (GameCharacter.Buff.ICharacterBuff buff in (GameWorldBase.Instance.anling.Buffs))
            {
                string sourceId = buff.BuffSource;
                // For medication, each RandomRecoverWhenUseMedication buff adds its configured
                // amount to Hunger or Thirsty with even odds: a roll below 0.5 picks Hunger.
                if (isMedication && buff.GetBuffId() == "RandomRecoverWhenUseMedication")
                {
                    float randomVal = AnlingService.GetSymptomConfigFloat(sourceId, "恢复值");
                    float rand = UnityEngine.Random.Range(0, 1.0f);
                    SymptomLevelType level = AnlingService.GetBuffSourceLevel(buff);
                    if (rand < 0.5)
                    {
                        anling.AddAttributeValue("Hunger", randomVal);
                        AnlingService.ShowIncreaseHungerInform(sourceId, level, randomVal);
                    }
                    else
                    {
                        anling.AddAttributeValue("Thirsty", randomVal);
                        AnlingService.ShowIncreaseThirstyInform(sourceId, level, randomVal);
                    }
                }

                //应用事件
                if (freshFoodList.List.Contains(itemId) && buff.GetBuffId() == "RecoverHpWhenUseFreshFood")
                {
                    // Fresh food with a RecoverHpWhenUseFreshFood buff heals by the amount
                    // configured for the buff's source symptom and shows the matching inform.
                    var recoverHp = AnlingService.GetSymptomConfigFloat(sourceId,
                        "恢复的生命值");
                    anling.AddAttributeValue("Hp", recoverHp);
                    SymptomLevelType level = AnlingService.GetBuffSourceLevel(buff);
                    AnlingService.ShowIncreaseHpInform(sourceId, level, recoverHp);
                }
            }

            return true;
        }

        /// <summary>
        /// Picks uniformly among Anling's removable current symptoms; when includeRemovedSymptom is
        /// false, symptoms whose buffs were already stripped are left out. Returns null if none
        /// qualify.
        /// </summary>
        public static Symptom GetRandomRemovableSymptom(bool includeRemovedSymptom = true)
        {
            Symptom[] symptoms = AnlingService.GetCurrentSymptoms()
                .Where(x => AnlingService.CheckSymptomRemovable(x.id))
                .Where(x => includeRemovedSymptom || !x.buffRemoved)
                .ToArray();
            if (symptoms.Length == 0)
            {
                return null;
            }

            // Random.Range with int arguments excludes the upper bound, so the index stays inside
            // the array.
            return symptoms[UnityEngine.Random.Range(0, symptoms.Length)];
        }

        /// <summary>
        /// Either removes the symptom entirely or, with preserveAdditionEffect, strips only the
        /// buffs tied to its Guid and marks it buffRemoved so it stays among the current symptoms.
        /// Both paths then run the buff reactions and show the subtitle.
        /// </summary>
        public static void RemoveSymptom(Symptom removeTarget, bool preserveAdditionEffect)
        {
            if (!preserveAdditionEffect)
            {
                AnlingService.RemoveSymptom(removeTarget);
            }
            else
            {
                AnlingService.RemoveEffectRelatedBuffs(removeTarget.Guid);
                AnlingService.ShowEffectRemoveInform(removeTarget.id, (SymptomLevelType)removeTarget.level);
                removeTarget.buffRemoved = true;
            }

            //Special Behavior
            List<CharacterBuffBase> buffList = new List<CharacterBuffBase>();
            // The buffs are copied first, so AddBuff inside the loop cannot change the sequence
            // being walked, and buffs added here are not visited in this pass.
            buffList.AddRange(GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>());
            foreach (CharacterBuffBase buff in buffList)
            {
                string sourceId = buff.BuffSource;
                if (buff is GameCharacter.Buff.ReduceDamageTakenWhenRemoveSymptomBuff reduceDamageTakenBuff)
                {
                    // The inform shows only while the reduction before this removal is under 40.
                    // Example: 10 per removal and removeCount 3 gives 30, the count becomes 4 and
                    // 40 is shown; on the next removal 40 is not under 40, so the count still
                    // rises but nothing is shown.
                    float oneReduceAmount =
                        AnlingService.GetSymptomConfigFloat(sourceId, "每次移除症状降低受到的伤害值");
                    float remainReduceAmount = oneReduceAmount * reduceDamageTakenBuff.removeCount;
                    reduceDamageTakenBuff.removeCount++;
                    if (remainReduceAmount < 40f)
                    {
                        float newTotalValue = oneReduceAmount * reduceDamageTakenBuff.removeCount;
                        SymptomLevelType level = AnlingService.GetBuffSourceLevel(buff);
                        AnlingService.ShowReduceDamageTakenValueInform(sourceId, level, newTotalValue);
                    }
                }

                // Each such buff adds a permanent (remainTime -1) Hp upper-limit buff of its
                // configured amount, truncated to int.
                if (buff.GetBuffId() == "IncreaseHpUpperLimitWhenCureSymptom")
                {
                    float upperLimit = AnlingService.GetSymptomConfigFloat(sourceId,
                        "每治愈一个症状增加的生命上限");
                    AnlingService.AddBuff(new GameCharacter.Buff.IncreaseHpUpperLimitBuff
                        { remainTime = -1, value = (int)upperLimit });
                    SymptomLevelType level = AnlingService.GetBuffSourceLevel(buff);
                    AnlingService.ShowIncreaseHpUpperLimitInform(sourceId, level, upperLimit);
                }
            }

            ShowSubtitleDebuffEliminate();
        }

        /// <summary>
        /// Shows the eliminate subtitle, then a coroutine on GameRuntime hides the subtitle HUD
        /// after 5 seconds of scaled time.
        /// </summary>
        static void ShowSubtitleDebuffEliminate()
        {
            string text = Language.GetTheTranslation("UI_Debuff_Eliminate");
            UIService.ShowSubtitle(text);

            GameRuntime.Instance.StartCoroutine(IE_TempRemoveSub(5f));
        }

        static IEnumerator IE_TempRemoveSub(float t)
        {
            yield return new WaitForSeconds(t);
            HUD_Subtitle.Instance.Hide();
        }

        /// <summary>
        /// Flat correction to a food's change of attributeId. It only applies when both the food's
        /// Hp change and its attributeId change are positive; each ReduceMedicineEffectBuff then
        /// subtracts its value, and the total is capped so the change cannot fall below 0. Example:
        /// change 10 with buffs of 4 and 8 gives -12, capped to -10.
        /// </summary>
        private float GetAnlingFoodEffectAdjustValue(string itemId, string attributeId)
        {
            float adjust = 0;
            float changeValue = GetFoodAttributeChangeValue(itemId, attributeId);
            bool hasRemainValue = changeValue > 0;
            bool beAdjusted = GetFoodAttributeChangeValue(itemId, "Hp") > 0;
            foreach (GameCharacter.Buff.ICharacterBuff buff in GameWorldBase.Instance.anling.Buffs)
            {
                if (buff is GameCharacter.Buff.ReduceMedicineEffectBuff reduceMedicineEffectBuff)
                {
                    if (beAdjusted)
                    {
                        if (hasRemainValue)
                        {
                            adjust -= reduceMedicineEffectBuff.value;
                        }
                    }
                }
            }

            if (hasRemainValue && changeValue + adjust < 0)
            {
                adjust = -changeValue;
            }

            return adjust;
        }

        /// <summary>
        /// Sum of percent boosts for a food's attributeId, one term per matching buff instance.
        /// Boosts need a positive change; IncreaseDecayFoodNegativeEffect instead adds 1 for a
        /// decay food whose change is zero or negative. Example: fresh food with a positive change,
        /// EnhanceFreshFoodEffect configured at 0.2 and EnhancedRecoveryEffect at 0.1 gives 0.3.
        /// </summary>
        private float GetAnlingFoodEffectAdjustPercent(string itemId, string attributeId)
        {
            float adjust = 0;
            bool hasRemainValue = GetFoodAttributeChangeValue(itemId, attributeId) > 0;
            foreach (GameCharacter.Buff.ICharacterBuff buff in GameWorldBase.Instance.anling.Buffs)
            {
                if (buff.GetBuffId() == "OriginalFunctionEnhanceRecoverEffect")
                {
                    if (hasRemainValue && originalFunctionFoodList.List.Contains(itemId))
                    {
                        adjust += originalFunctionEffectRate;
                    }
                }
                else if (buff.GetBuffId() == "WildnessUnleashedEnhanceRecoverEffect")
                {
                    if (hasRemainValue && wildnessUnleashedItemList.List.Contains(itemId))
                    {
                        adjust += wildnessUnleashedEffectRate;
                    }
                }
                else if (buff.GetBuffId() == "EnhanceFreshFoodEffect")
                {
                    string sourceId = buff.BuffSource;
                    if (hasRemainValue && freshFoodList.List.Contains(itemId))
                    {
                        float rate = AnlingService.GetSymptomConfigFloat(sourceId, "属性恢复提升百分比");
                        adjust += rate;
                    }
                }
                else if (buff.GetBuffId() == "EnhancedRecoveryEffect")
                {
                    if (hasRemainValue)
                    {
                        adjust += enhancedRecoveryEffectRate;
                    }
                }
                else if (buff.GetBuffId() == "IncreaseDecayFoodNegativeEffect")
                {
                    if (!hasRemainValue)
                    {
                        if (decayFoodList.List.Contains(itemId))
                        {
                            adjust += 1;
                        }
                    }
                }
            }

            return adjust;
        }

        private Item.ItemList GetWildnessUnleashedItemList() => wildnessUnleashedItemList;

        private bool GetCodyIsSickness() => GameWorldBase.Instance.cody.Sickness;

        /// <summary>
        /// Only a change has any effect: becoming sick also makes Cody leave the team and triggers
        /// the sickness achievement, while recovering just clears the flag.
        /// </summary>
        private void SetCodyIsSickness(bool value)
        {
            //1只调用数值，2逻辑端会读数值触发记住的内容
            if (GetCodyIsSickness() == value)
            {
                return;
            }

            GameWorldBase.Instance.cody.Sickness = value;
            if (value)
            {
                CodyService.OnCodyLeaveTeam();
                AchievementService.TriggerAchievement("Ach_Cody_Sick");
            }
        }

        private float GetCodyHealth()
        {
            return CodyService.GetAttributeValue("Health");
        }

        private void SetCodyHealth(float value)
        {
            CodyService.SetAttributeValue("Health", value);
        }

        private bool GetCodyIsMainPlayer()
        {
            return WorldService.GetMainPlayerType() == MemberType.Cody;
        }

        /// <summary>
        /// The null-conditional skips the change when no Cody character exists.
        /// </summary>
        private void ChangeCodyPressure(float deltaValue)
        {
            CharacterService.GetCody()?.AddAttributeValue("Pressure", deltaValue);
        }

        private void ChangeCodyAffection(float deltaValue)
        {
            CodyService.AddAttributeValue("Affection", deltaValue);
        }


        private bool GetCodyStayHome()
        {
            return GameWorldBase.Instance.cody.stayHome;
        }

        /// <summary>
        /// Only a change has any effect: starting to stay home records the game time and leaves the
        /// team; ending it rejoins the team.
        /// </summary>
        private void SetCodyStayHome(bool value)
        {
            if (GameWorldBase.Instance.cody.stayHome != value)
            {
                GameWorldBase.Instance.cody.stayHome = value;
                if (value)
                {
                    GameWorldBase.Instance.cody.codyStayHomeTimeStamp = TimeService.GetGameTotalSeconds();
                    CodyService.OnCodyLeaveTeam();
                }
                else
                {
                    CodyService.OnCodyReturnTeam();
                }
            }
        }

        private uint GetCodyStayHomeTimeStamp()
        {
            return GameWorldBase.Instance.cody.codyStayHomeTimeStamp;
        }

        private uint GetLastLeaveHomeTimeStamp()
        {
            return GameWorldBase.Instance.cody.codyLeaveHomeTimeStamp;
        }

        /// <summary>
        /// Returns the translation term of the ability edge's name.
        /// </summary>
        private string GetAbilityNameTerm(string abilityEdgeId)
        {
            return abilityEdgeDatabase.GetData(abilityEdgeId)._translateName;
        }


        /// <summary>
        /// Returns 0 when no game world exists; the Anling getter has no such check.
        /// </summary>
        private float GetCodyAttributeValue(string attributeId)
        {
            if (GameWorldBase.Instance == null)
            {
                return 0;
            }

            return GetCharacterAttributeValue(GameWorldBase.Instance.cody, attributeId);
        }

        /// <summary>
        /// Runs the given number of ticks, each applying Anling's edges and then Cody's, so Cody's
        /// edges see Anling's values already updated for that tick.
        /// </summary>
        public void UpdateAllMemberTicks(uint ticks)
        {
            for (int i = 0; i < ticks; i++)
            {
                UpdateMemberOneTick(GameWorldBase.Instance.anling);
                UpdateMemberOneTick(GameWorldBase.Instance.cody);
            }
        }

        /// <summary>
        /// Collects the member's edges into the shared buffer and applies them. While sampling, a
        /// new TickData is added before applying, even for a dying member that gets nothing
        /// applied, so one game tick produces two entries.
        /// </summary>
        public void UpdateMemberOneTick(Undying.GameCharacter.PlayerCharacter playerCharacter)
        {
            GetCharacterAttributeEdges(playerCharacter.MemberType, _edgesContainer);

            if (sampling)
            {
                TickData sampleTickData = new TickData();
                tempSampleData.tickDatas.Add(sampleTickData);
            }

            HandleCharacterAttribute(playerCharacter, _edgesContainer);
        }

        /// <summary>
        /// Whole ticks only; the remainder is dropped, so 150 seconds gives 2 ticks.
        /// </summary>
        public uint GetTicksByElapseTime(uint timeInSeconds)
        {
            return (uint)(timeInSeconds / TimePerTick);
        }

        /// <summary>
        /// Lists the member's checked attributes at or below their threshold. Health is marked up
        /// when Cody has any AttributeChangeBuff defined on Health, and Health or Hunger is marked
        /// down when Temperature is 20 or less outside Easy difficulty.
        /// </summary>
        public List<AttributeState> GetLowAttributes(MemberType memberType)
        {
            var character = CharacterService.GetByMemberType(memberType);
            List<AttributeState> lowAttributeList = new List<AttributeState>();
            var attributeIds = memberType == MemberType.Anling ? AnlingCheckAttributes : CodyCheckAttributes;
            foreach (string attributeId in attributeIds)
            {
                float threshold;
                if (!_lowAttributeThresholdDic.TryGetValue(attributeId, out threshold))
                {
                    threshold = 50; //Default Value
                }

                float value = character.GetAttributeValue(attributeId);
                if (value <= threshold)
                {
                    AttributeState state = new AttributeState() { attributeType = attributeId, currentValue = value };
                    if (attributeId == "Health")
                    {
                        if (character.GetMemberType() == MemberType.Cody)
                        {
                            foreach (GameCharacter.Buff.ICharacterBuff buff in GameWorldBase.Instance.cody.Buffs)
                            {
                                if (buff is GameCharacter.Buff.AttributeChangeBuff hBuff)
                                {
                                    // The definition is read through an as-cast, so each
                                    // AttributeChangeBuff's id needs to resolve to an
                                    // AttributeChangeBuffDefine.
                                    GameCharacter.Buff.AttributeChangeBuffDefine define =
                                        buffDatabase.GetBuffDefine(hBuff.buffId) as
                                            GameCharacter.Buff.AttributeChangeBuffDefine;
                                    if (define.attributeId == "Health")
                                    {
                                        state.up = true;
                                    }
                                }
                            }
                        }

                        if (character.GetAttributeValue("Temperature") <= 20 &&
                            DifficultyService.GetCurrentDifficulty() != DifficultyType.Easy)
                        {
                            state.down = true;
                        }
                    }

                    if (attributeId == "Hunger" &&
                        character.GetAttributeValue("Temperature") <= 20 &&
                        DifficultyService.GetCurrentDifficulty() != DifficultyType.Easy)
                    {
                        state.down = true;
                    }

                    lowAttributeList.Add(state);
                }
            }

            return lowAttributeList;
        }

        /// <summary>
        /// Refills edgeList: the member's static edges first, then, for Cody only, each dynamic
        /// edge whose CheckAvailable passes this tick.
        /// </summary>
        private void GetCharacterAttributeEdges(MemberType memberType, List<IAttributeEdge> edgeList)
        {
            edgeList.Clear();
            if (_attributeEdgesDic.TryGetValue(memberType, out CharacterAttributeChangeItem item))
            {
                edgeList.AddRange(item.Edges);
            }

            if (memberType == MemberType.Cody)
            {
                for (int i = 0; i < _codyDynamicAttributeEdges.Length; i++)
                {
                    if (_codyDynamicAttributeEdges[i].CheckAvailable(memberType))
                    {
                        edgeList.Add(_codyDynamicAttributeEdges[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a status bubble with the eaten item's main attribute at its current value. Nothing
        /// shows if the item has no attributes or the member has no character; a member name that
        /// fails to parse is not rejected, and memberType keeps the enum's default value.
        /// </summary>
        private void OnEatFood(UnityAtoms.BaseAtoms.StringPair pair)
        {
            string item = pair.Item1;
            Enum.TryParse(pair.Item2, out MemberType memberType);
            List<AttributeState> toShowList = new List<AttributeState>();
            string showAttribute = GeItemMainAttribute(item);
            if (string.IsNullOrEmpty(showAttribute))
            {
                return;
            }

            GameCharacter.Player.IPlayer character = CharacterService.GetByMemberType(memberType);
            if (character == null)
            {
                return;
            }

            toShowList.Add(new AttributeState()
            {
                attributeType = showAttribute,
                currentValue = character.GetAttributeValue(showAttribute)
            });
            HUD_StatusBubble.Instance.Show(toShowList, character.GetTransform());
        }

        /// <summary>
        /// Sampling state is static, so it is shared by every instance and stays set until
        /// EndSample.
        /// </summary>
        static bool sampling = false;
        static SampleData tempSampleData;

        /// <summary>
        /// Starts a fresh sample, replacing any unfinished one.
        /// </summary>
        public static void BeginSample()
        {
            sampling = true;
            tempSampleData = new SampleData();
            tempSampleData.beginTimeStamp = TimeService.GetGameTotalSeconds();
            Debug.Log("开始采样");
        }

        /// <summary>
        /// Stops sampling and returns the collected data; tempSampleData is read here, so
        /// BeginSample has to have run first.
        /// </summary>
        static SampleData EndSample()
        {
            sampling = false;
            tempSampleData.endTimeStamp = TimeService.GetGameTotalSeconds();
            SampleData data = tempSampleData;
            Debug.Log("结束采样");
            return data;
        }

        /// <summary>
        /// Main attribute of an item through the loaded instance; empty string when the item has no
        /// attributes.
        /// </summary>
        public static string GeItemMainAttribute(string itemId)
        {
            return Instance.GetMainAttributeInstanced(itemId);
        }

        string GetMainAttributeInstanced(string itemId)
        {
            List<Item.ItemAttribute> attributes = attributeHandleCenter.GetAttributes(itemId);
            if (attributes == null || attributes.Count == 0)
            {
                return string.Empty;
            }

            return attributes[0].attributeId;
        }

        /// <summary>
        /// Dictionary.Add throws if the same member is added twice.
        /// </summary>
        void AddAttributeChangeItem(MemberType memberType, AttributeEdgeData[] edges)
        {
            CharacterAttributeChangeItem item = new CharacterAttributeChangeItem
            {
                MemberType = memberType,
                Edges = edges,
            };
            _attributeEdgesDic.Add(memberType, item);
        }


        /// <summary>
        /// Applies, in list order, every edge whose conditions and filters all pass; a dying
        /// character gets nothing this tick. An edge with no conditions passes the condition check,
        /// and each hit is applied at once, so later edges' conditions see earlier edges' changes.
        /// </summary>
        void HandleCharacterAttribute(Undying.GameCharacter.PlayerCharacter playerCharacter,
            IReadOnlyList<IAttributeEdge> edgeList)
        {
            if (playerCharacter.isDying)
            {
                return;
            }

            _hitEdges.Clear();
            for (int j = 0; j < edgeList.Count; j++)
            {
                IAttributeEdge edge = edgeList[j];
                bool totalCheckResult = true;
                foreach (CondStruct condStruct in edge.Conditions)
                {
                    bool result = CheckCondition(condStruct, playerCharacter);
                    if (!result)
                    {
                        totalCheckResult = false;
                        break;
                    }
                }

                bool filterCheckResult = true;
                foreach (HitAttributeEdgeFilterBase filter in filters)
                {
                    if (!filter.Filter(edge))
                    {
                        filterCheckResult = false;
                        break;
                    }
                }

                if (totalCheckResult && filterCheckResult)
                {
                    _hitEdges.Add(edge);

                    // Both branches apply and analyse the edge the same way; sampling only adds
                    // the record to the latest TickData under the edge's character id.
                    if (!sampling)
                    {
                        PerTickHitEdgeData edgeData = ApplyAttributeAndRecord(edge, playerCharacter);
                        AnalyseAttributeChange_Natural(edgeData, playerCharacter);
                    }
                    else
                    {
                        PerTickHitEdgeData edgeData = ApplyAttributeAndRecord(edge, playerCharacter);
                        AnalyseAttributeChange_Natural(edgeData, playerCharacter);
                        tempSampleData.tickDatas[tempSampleData.tickDatas.Count - 1].edgeHitDatasMap[
                                edge.CharacterId]
                            .Add(edgeData);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the value from the world states when the id is one of them, otherwise from the
        /// character, and compares it with the target. Equal and NotEqual use a 0.01 tolerance:
        /// 0.995 equals 1, and a difference of exactly 0.01 passes neither.
        /// </summary>
        bool CheckCondition(CondStruct condStruct, Undying.GameCharacter.PlayerCharacter playerCharacter)
        {
            //判断属性是哪个角色的是一个比较复杂的问题，但是大部分属性是统一的，有些时候甚至出现角色1空血会显示自身很紧张事件
            //通过属性ID来判断角色属性就是一种常用的方式
            float attributeValue = 0f;
            if (_states.HasState(condStruct._attributeId))
            {
                attributeValue = _states.GetValue(condStruct._attributeId);
            }
            else
            {
                attributeValue = playerCharacter.GetAttributeValue(condStruct._attributeId);
            }

            switch (condStruct._type)
            {
                case CondStructType.Equal:
                    return Math.Abs(attributeValue - condStruct._targetValue) < 0.01f;
                case CondStructType.Less:
                    return attributeValue < condStruct._targetValue;
                case CondStructType.LessEqual:
                    return attributeValue <= condStruct._targetValue;
                case CondStructType.Greater:
                    return attributeValue > condStruct._targetValue;
                case CondStructType.GreaterEqual:
                    return attributeValue >= condStruct._targetValue;
                case CondStructType.NotEqual:
                    return Math.Abs(attributeValue - condStruct._targetValue) > 0.01f;
                // An unknown type logs an error and fails the condition, which skips the edge.
                default:
                    SLog.Error("cond Type Err > " + condStruct._type);
                    return false;
            }
        }

        //扣减/增加属性数值
        PerTickHitEdgeData ApplyAttributeAndRecord(IAttributeEdge edge,
            Undying.GameCharacter.PlayerCharacter playerCharacter)
        {
            // Hourly rate from the edge. Only a negative rate is adjusted: each
            // AdditionalAttributeDropBuff subtracts its hunger or thirsty amount for those
            // attributes, then the rate is scaled by one minus the sum of all
            // ReduceHungerThirstyDropBuff rates, for any target attribute. Example: -6 with an
            // extra hunger drop of 2 gives -8; a 0.25 reduce rate makes it -6.
            float modifyValuePerHour = edge.ModifyValuePerHour;
            if (modifyValuePerHour < 0f)
            {
                float reduceAmountSum = 0f;
                foreach (GameCharacter.Buff.ICharacterBuff buff in playerCharacter.Buffs)
                {
                    if (buff is GameCharacter.Buff.AdditionalAttributeDropBuff addReduceBuff)
                    {
                        switch (edge.TargetAttributeId)
                        {
                            case "Hunger":
                                modifyValuePerHour -= addReduceBuff.hunger;
                                break;
                            case "Thirsty":
                                modifyValuePerHour -= addReduceBuff.thirsty;
                                break;
                        }
                    }

                    if (buff is ReduceHungerThirstyDropBuff reduceBuff)
                    {
                        reduceAmountSum += reduceBuff.ReduceRate;
                    }
                }

                modifyValuePerHour *= (1f - reduceAmountSum);
            }

            // A tick is one sixtieth of the hourly rate; a drop on Hunger or Thirsty is then
            // scaled by the difficulty's speed. Continuing the example: -6 / 60 = -0.1, and a
            // scale of 1.5 gives -0.15 per tick.
            float modifyValuePerTick = modifyValuePerHour / 60f;
            if (modifyValuePerTick < 0f)
            {
                if (edge.TargetAttributeId == "Hunger")
                {
                    modifyValuePerTick *= difficultySystem.GetFoodDropSpeedScale();
                }
                else if (edge.TargetAttributeId == "Thirsty")
                {
                    modifyValuePerTick *= difficultySystem.GetWaterDropSpeedScale();
                }
            }

            // Values are read around AddAttribute, so afterValue reflects whatever
            // SetAttributeValue did with the sum, and the record holds the change actually made.
            float beforeValue = playerCharacter.GetAttributeValue(edge.TargetAttributeId);
            AddAttribute(playerCharacter, edge.TargetAttributeId, modifyValuePerTick);
            float afterValue = playerCharacter.GetAttributeValue(edge.TargetAttributeId);
            // Anling's hunger and thirst triggers fire on crossing from above 1 to 1 or below,
            // such as 1.05 to 0.95; ticks spent below 1 afterwards do not fire them again.
            const int reachThreshold = 1;
            if (playerCharacter.MemberType == MemberType.Anling && beforeValue > reachThreshold &&
                afterValue <= reachThreshold)
            {
                if (edge.TargetAttributeId == "Hunger")
                {
                    OnAnlingHungerReachTrigger();
                }
                else if (edge.TargetAttributeId == "Thirsty")
                {
                    OnAnlingThirstyReachTrigger();
                }
            }

            return new PerTickHitEdgeData()
            {
                edgeId = edge.AttributeEdgeId,
                attributeId = edge.TargetAttributeId,
                beforeValue = beforeValue,
                afterValue = afterValue,
                mark = edge.Mark,
            };
        }


        /// <summary>
        /// Keeps the database entries whose _characterIds equals the member's enum name exactly.
        /// </summary>
        private AttributeEdgeData[] FindCharacterAttributeEdges(MemberType memberType)
        {
            AttributeEdgeData[] datas = attributeEdgeDatabase.GetAllData();
            string characterId = memberType.ToString();
            return datas.Where(x => x._characterIds == characterId).ToArray();
        }

        /// <summary>
        /// Always one tick per sixty-tick update.
        /// </summary>
        uint GetElapseTick()
        {
            return 1;
        }

        /// <summary>
        /// Reacts to one applied edge: a drop raises the member's natural-drop talk event, an Hp
        /// edge may record a reduce-Hp reason from the edge's mark, and Hunger or Thirsty reaching
        /// zero raises a Cody affection event.
        /// </summary>
        private void AnalyseAttributeChange_Natural(PerTickHitEdgeData hitData,
            Undying.GameCharacter.PlayerCharacter playerCharacter)
        {
            MemberType memberType = playerCharacter.MemberType;
            float oldV = hitData.beforeValue;
            float newV = hitData.afterValue;
            if (GameEventTalkService.CheckAttributeChange(oldV, newV, GameEventTalkService.CheckAttribute.Down))
            {
                switch (memberType)
                {
                    case MemberType.Anling:
                        GameEventProcessor.Instance.CallEvent("AnlingAttribute_NaturalDrop",
                            new GameEventProcessor.EventParaPack
                            {
                                status = -1, e_AttributeType =
                                    GameEventTalkService.GetAtt(hitData.attributeId),
                                e_MemberType =
                                    GameEventTalkService.GetMemberType(memberType)
                            });
                        break;
                    case MemberType.Cody:
                        GameEventProcessor.Instance.CallEvent("CodyAttribute_NaturalDrop",
                            new GameEventProcessor.EventParaPack
                            {
                                status = -1,
                                e_AttributeType = GameEventTalkService.GetAtt(hitData.attributeId),
                                e_MemberType = GameEventTalkService.GetMemberType(memberType)
                            });
                        break;
                }
            }

            // Any Hp edge with one of the two pressure marks records a reason, whether Hp went up
            // or down; other marks leave the last reason as it was.
            if (hitData.attributeId == "Hp")
            {
                bool isScarcityPressure = hitData.mark == AttributeEdgeMarkType.ScarcityPressure;
                bool isHungerPressure = hitData.mark == AttributeEdgeMarkType.SatietyPressure;
                if (isScarcityPressure)
                {
                    playerCharacter.LastReduceHpReason = ReduceHpReasonType.Hunger;
                }
                else if (isHungerPressure)
                {
                    playerCharacter.LastReduceHpReason = ReduceHpReasonType.Thirsty;
                }
            }

            // Fires only when the value lands exactly on 0 from a nonzero value, so staying at 0
            // does not fire again; the event chosen depends on whether the member is Anling.
            if (newV == 0f && oldV != 0f)
            {
                switch (hitData.attributeId)
                {
                    case "Hunger":
                        CodyAffectionEventService.CallCodyAffectionEvent(memberType == MemberType.Anling
                            ? CodyAffectionEventName.为自己饥饿而操心
                            : CodyAffectionEventName.为角色1饥饿而操心);
                        break;
                    case "Thirsty":
                        CodyAffectionEventService.CallCodyAffectionEvent(memberType == MemberType.Anling
                            ? CodyAffectionEventName.为自己口渴而操心
                            : CodyAffectionEventName.为角色1口渴而操心);
                        break;
                }
            }
        }


        /// <summary>
        /// Builds an AttackDamage from the arguments and hands it to the target. Without an
        /// attacker the direction stays Vector3.one instead of pointing from attacker to hit;
        /// knock-down-without-kill is turned off, and a null buff array is allowed.
        /// </summary>
        void CauseDamage(IAttackTarget target, ICharacter attacker,
            float damage, Vector3 hitPos, bool causeWeakPoint,
            float stealthStunTime, float pushBackForce,
            GameCharacter.Buff.ICharacterBuff[] buffs)
        {
            AttackDamage attackDamage = new AttackDamage(attacker as IAttacker, hitPos, damage);
            attackDamage.SetAttackDamage(attacker as IAttacker, hitPos, damage, pushBackForce);
            Vector3 direction = Vector3.one; //To Hit Position
            if (attacker != null)
            {
                direction = hitPos - attacker.Position;
            }

            attackDamage.SetSubInfo(AttackEffectType.OnlyDirection, hitPos, direction, null);
            attackDamage.Set_StealthStun(stealthStunTime);
            attackDamage.Set_CauseWeakPoint(causeWeakPoint);
            attackDamage.SetNotKillButPutDown(false);
            if (buffs != null)
            {
                foreach (var buff in buffs)
                {
                    attackDamage.WithBuff(buff);
                }
            }

            target.OnDamage(attackDamage);
        }

        /// <summary>
        /// Resolves a hit object to a target by trying components in order, and the first component
        /// found decides: an object with an AttackDetector whose owner is not an IAttackTarget
        /// returns null without the later checks.
        /// </summary>
        IAttackTarget GetAttackTarget(GameObject hitObj)
        {
            if (hitObj.TryGetComponent(out AttackDetector detector))
            {
                if (detector.Owner is IAttackTarget playerCharacter)
                {
                    return playerCharacter;
                }
            }
            else if (hitObj.TryGetComponent(out IAttackTarget attackTarget))
            {
                return attackTarget;
            }
            else if (hitObj.TryGetComponent(out IHurtBoxOld hurtBox))
            {
                if (hurtBox.GetDetector.Owner is IAttackTarget character)
                {
                    return character;
                }
            }
            else if (hitObj.TryGetComponent(out EnemyController enemyController))
            {
                return enemyController;
            }
            else if (hitObj.TryGetComponent(out IZombie zombie))
            {
                return hitObj.GetComponent<IAttackTarget>();
            }

            return null;
        }

        /// <summary>
        /// Spawns the wood impact effect at the hit position for each damage routed here.
        /// </summary>
        void CommonOnDamage(IAttackDamage attackDamage)
        {
            var attacker = attackDamage.Attacker;
            Vector3 hitPosition = attackDamage.HitPosition;
            fxHandler.Spawn("P_WoodImpact", hitPosition);
        }

        /// <summary>
        /// Sets the main character; only a switch to Cody runs the extra steps. Sickness and
        /// stayHome are written directly, so the team leave and return calls in their setters do
        /// not run.
        /// </summary>
        void SwitchCharacter(MemberType mainMemberType)
        {
            GameWorldBase.Instance.SetMainCharacter(mainMemberType);
            if (mainMemberType == MemberType.Cody)
            {
                //切换角色时的部分特殊行为
                GameWorldBase.Instance.cody.Sickness = false; //后遗症清空
                GameWorldBase.Instance.cody.hasLeave = false; //教授解除暂离状态
                GameWorldBase.Instance.cody.stayHome = false;

                foreach (string skillId in autoLearnSkillList)
                {
                    if (!CodyService.CheckSkillUnlocked(skillId))
                    {
                        CodyService.LearnSkill(skillId);
                    }
                }

                // Only announces: for the three basic abilities, each unlearned skill that is not
                // unlocked and is flagged EnterPoolWhenCodyIsMainPlayer produces an inform.
                foreach (BasicAbilityType basicAbilityType in new BasicAbilityType[]
                         {
                             BasicAbilityType.Technique,
                             BasicAbilityType.Death,
                             BasicAbilityType.Wild
                         })
                {
                    IEnumerable<ISkill> unlockedTechniqueSkills = codyService.GetUnlearnedBasicSkills(basicAbilityType);
                    foreach (ISkill skill in unlockedTechniqueSkills)
                    {
                        if (!CodyService.CheckSkillUnlocked(skill.SkillId) && skill.EnterPoolWhenCodyIsMainPlayer)
                        {
                            UIService.ShowInform("Inform_Condition_Changed", LanguageService.GetTranslation(skill.SkillId));
                        }
                    }
                }

                // All counts are taken before the removals below. Symptom counts skip symptoms
                // whose buffs are already removed; Will additional effects and both decline counts
                // also include paused effects, while the total and Berserk additional counts do
                // not.
                int totalSymptomCount = GameWorldBase.Instance.anling.Effects.Count(x =>
                    x is Symptom symptom && symptom.buffRemoved == false);
                int totalAdditionalEffectCount = GameWorldBase.Instance.anling.Effects.Count(x => x is AdditionalEffect);

                //狂暴
                int totalBerserkSymptomCount = GameWorldBase.Instance.anling.Effects.Count(x =>
                {
                    Symptom symptom = x as Symptom;
                    return symptom != null && symptom.buffRemoved == false &&
                           AnlingService.GetSymptomCategory(symptom.id) == SymptomCategoryType.Rage;
                });
                int totalBerserkAdditionalEffectCount = GameWorldBase.Instance.anling.Effects
                    .Count(x => x is AdditionalEffect && AnlingService.GetSymptomCategory(x.id) ==
                        SymptomCategoryType.Rage);

                //意志
                int totalWillSymptomCount = GameWorldBase.Instance.anling.Effects.Count(x =>
                {
                    Symptom symptom = x as Symptom;
                    return symptom != null && symptom.buffRemoved == false &&
                           AnlingService.GetSymptomCategory(symptom.id) == SymptomCategoryType.Will;
                });
                int totalWillAdditionalEffectCount = GameWorldBase.Instance.anling.Effects
                    .Count(x => x is AdditionalEffect && AnlingService.GetSymptomCategory(x.id) ==
                        SymptomCategoryType.Will);
                totalWillAdditionalEffectCount += GameWorldBase.Instance.anling.PausedEffects.Count(x =>
                (x.effect is AdditionalEffect && AnlingService.GetSymptomCategory(x.effect.id) ==
                    SymptomCategoryType.Will));

                //衰竭-狂暴
                int totalBerserkDeclineCount = GameWorldBase.Instance.anling.Effects.Count(x =>
                {
                    Decline decline = x as Decline;
                    return decline != null &&
                           AnlingService.GetDeclineCategoryType(decline.id) ==
                           DeclineCategoryType.BerserkAccumulate;
                });
                totalBerserkDeclineCount += GameWorldBase.Instance.anling.PausedEffects.Count(x =>
                {
                    Decline decline = x.effect as Decline;
                    return decline != null &&
                           AnlingService.GetDeclineCategoryType(decline.id) ==
                           DeclineCategoryType.BerserkAccumulate;
                });

                //衰竭-意志
                int totalWillDeclineCount = GameWorldBase.Instance.anling.Effects.Count(x =>
                {
                    Decline decline = x as Decline;
                    return decline != null &&
                           AnlingService.GetDeclineCategoryType(decline.id) ==
                           DeclineCategoryType.WillAccumulate;
                });
                totalWillDeclineCount += GameWorldBase.Instance.anling.PausedEffects.Count(x =>
                {
                    Decline decline = x.effect as Decline;
                    return decline != null &&
                           AnlingService.GetDeclineCategoryType(decline.id) ==
                           DeclineCategoryType.WillAccumulate;
                });

                // Each buff is tagged OriginEffect so GetZombieConversionInfo can find it, and its
                // value is a multiplier times a count. Example with all multipliers at 1: 3 active
                // symptoms give an Hp limit reduction of 3, and 2 additional effects give a
                // RecoverHpPerHourBuff of 5 + 2 = 7; Will declines enter ChangeMadTimeBuff as a
                // negative value.
                AnlingService.AddBuff(new GameCharacter.Buff.ReduceHpUpperLimitBuff(reduceHpUpperLimitPerSymptom *
                                                                      totalSymptomCount)
                {
                    BuffSourceType = GameCharacter.Buff.BuffSourceType.OriginEffect,
                });
                AnlingService.AddBuff(new GameCharacter.Buff.RecoverHpPerHourBuff(
                    5 +
                    recoverHpPerHourPerAdditionalEffect * totalAdditionalEffectCount)
                {
                    BuffSourceType = GameCharacter.Buff.BuffSourceType.OriginEffect,
                });
                AnlingService.AddBuff(new GameCharacter.Buff.IncreaseAttackPowerValueBuff(increaseAttackPowerValuePerBerserkSymptom *
                                                                            totalBerserkSymptomCount)
                {
                    BuffSourceType = GameCharacter.Buff.BuffSourceType.OriginEffect,
                });
                AnlingService.AddBuff(
                    new GameCharacter.Buff.IncreaseAttackPowerPercentBuff(increaseAttackPowerPercentPerBerserkAdditionalEffect *
                                                            totalBerserkAdditionalEffectCount)
                    {
                        BuffSourceType = GameCharacter.Buff.BuffSourceType.OriginEffect,
                    });
                AnlingService.AddBuff(new GameCharacter.Buff.ReduceDamageTakenValueBuff(reduceDamageTakenValuePerWillSymptom *
                                                                          totalWillSymptomCount)
                {
                    BuffSourceType = GameCharacter.Buff.BuffSourceType.OriginEffect,
                });
                AnlingService.AddBuff(new GameCharacter.Buff.ReduceDamageTakenPercentBuff(
                    reduceDamageTakenPercentPerWillAdditionEffect *
                    totalWillAdditionalEffectCount)
                {
                    BuffSourceType = GameCharacter.Buff.BuffSourceType.OriginEffect,
                });
                AnlingService.AddBuff(new GameCharacter.Buff.ExtendMadTimeBuff(extendMadTimePerBerserkDecline *
                                                                 totalBerserkDeclineCount)
                {
                    BuffSourceType = GameCharacter.Buff.BuffSourceType.OriginEffect,
                });
                AnlingService.AddBuff(new GameCharacter.Buff.ChangeMadTimeBuff(-earlyMadTimePerWillDecline * totalWillDeclineCount)
                    { BuffSourceType = GameCharacter.Buff.BuffSourceType.OriginEffect, });
                // The counts are stored on Anling so GetZombieConversionInfo can return them as
                // OriginInfo.
                GameWorldBase.Instance.anling.symptomHandleRecord = new ZombieSymptomHandleRecord()
                {
                    totalSymptomCount = totalSymptomCount,
                    totalAdditionalEffectCount = totalAdditionalEffectCount,
                    totalBerserkSymptomCount = totalBerserkSymptomCount,
                    totalBerserkAdditionalEffectCount = totalBerserkAdditionalEffectCount,
                    totalWillSymptomCount = totalWillSymptomCount,
                    totalWillAdditionalEffectCount = totalWillAdditionalEffectCount,
                    totalBerserkDeclineCount = totalBerserkDeclineCount,
                    totalWillDeclineCount = totalWillDeclineCount
                };

                // Every symptom is removed, including ones whose buffs were already removed, then
                // every decline; ToArray snapshots each list first so removal does not alter the
                // sequence being walked. Paused effects are cleared last.
                var allSymptoms =
                    GameWorldBase.Instance.anling.Effects.Where(x => x is Symptom)
                        .Cast<Symptom>()
                        .ToArray();
                foreach (Symptom symptom in allSymptoms)
                {
                    AnlingService.RemoveSymptom(symptom);
                }

                var allDeclines =
                    GameWorldBase.Instance.anling.Effects.Where(x => x is Decline)
                        .Cast<Decline>()
                        .ToArray();
                foreach (Decline decline in allDeclines)
                {
                    AnlingService.RemoveDecline(decline);
                }

                GameWorldBase.Instance.anling.PausedEffects.Clear();
            }
        }

        CharacterBuffBase GetBuff(string buffId)
        {
            return buffDatabase.GetBuff(buffId);
        }


        /// <summary>
        /// Maps an attribute id to the food's field, such as Hunger to Satiety, Thirsty to
        /// WaterContent and Pressure to Emotion. Any other id gives 0, which the adjust methods
        /// treat as no positive change.
        /// </summary>
        float GetFoodAttributeChangeValue(string itemId, string atrributeId)
        {
            float value = 0;
            FoodData data = foodDatabase.GetFoodData(itemId);
            switch (atrributeId)
            {
                case "Hp":
                    value = data.HP;
                    break;
                case "Health":
                    value = data.Health;
                    break;
                case "Hunger":
                    value = data.Satiety;
                    break;
                case "Thirsty":
                    value = data.WaterContent;
                    break;
                case "Temperature":
                    value = data.FeelsTemperature;
                    break;
                case "Speed":
                    value = data.MoveSpeed;
                    break;
                case "Virus":
                    value = data.ContructVirus;
                    break;
                case "Pressure":
                    value = data.Emotion;
                    break;
            }

            return value;
        }

        /// <summary>
        /// Runs when Anling's Hunger crosses to 1 or below on a natural tick. Each
        /// ReduceUpperLimitPermanentlyWhenHungerReachZeroBuff adds a permanent Hunger upper-limit
        /// reduction of its value, tagged EnactingEffect with itself as source, and shows an
        /// inform; the copied list keeps the added buffs out of this loop.
        /// </summary>
        private void OnAnlingHungerReachTrigger()
        {
            List<CharacterBuffBase> buffList = new List<CharacterBuffBase>();
            buffList.AddRange(GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>());
            foreach (CharacterBuffBase buff in buffList)
            {
                //解析之前，先存储起来，等解析之后再进行移除
                if (buff is GameCharacter.Buff.ReduceUpperLimitPermanentlyWhenHungerReachZeroBuff reduceBuff)
                {
                    int reduceAmount = reduceBuff.value;
                    AnlingService.AddBuff(new GameCharacter.Buff.ReduceHungerUpperLimitBuff()
                        { remainTime = -1, value = reduceAmount, BuffSourceType = GameCharacter.Buff.BuffSourceType.EnactingEffect, BuffSource = buff.GetBuffId()});
                    
                    string sourceId = buff.BuffSource;
                    SymptomLevelType level = AnlingService.GetBuffSourceLevel(buff);
                    AnlingService.ShowReduceHungerUpperLimitInform(sourceId, level, reduceAmount);
                }
            }
        }

        /// <summary>
        /// Thirsty counterpart of the hunger trigger, with the same copied list and permanent
        /// reduction.
        /// </summary>
        private void OnAnlingThirstyReachTrigger()
        {
            List<CharacterBuffBase> buffList = new List<CharacterBuffBase>();
            buffList.AddRange(GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>());
            foreach (CharacterBuffBase buff in buffList)
            {
                //解析之前，先存储起来，等解析之后再进行移除
                if (buff is GameCharacter.Buff.ReduceUpperLimitPermanentlyWhenThirstyReachZeroBuff reduceBuff)
                {
                    int reduceAmount = reduceBuff.value;
                    AnlingService.AddBuff(new GameCharacter.Buff.ReduceThirstyUpperLimitBuff()
                        { remainTime = -1, value = reduceAmount, BuffSourceType = GameCharacter.Buff.BuffSourceType.EnactingEffect, BuffSource = buff.GetBuffId()});
                    string sourceId = buff.BuffSource;
                    SymptomLevelType level = AnlingService.GetBuffSourceLevel(buff);
                    AnlingService.ShowReduceThirstyUpperLimitInform(sourceId, level, reduceAmount);
                }
            }
        }

        float GetCharacterAttributeValue(Undying.GameCharacter.PlayerCharacter character, string attributeId)
        {
            return character.GetAttributeValue(attributeId);
        }

        Vector2 GetCharacterAttributeRange(Undying.GameCharacter.PlayerCharacter character, string attributeId)
        {
            return character.GetAttributeRange(attributeId);
        }

        float GetAnlingAttributeValue(string attributeId)
        {
            return GetCharacterAttributeValue(GameWorldBase.Instance.anling, attributeId);
        }

        Vector2 GetCodyAttributeRange(string attributeId)
        {
            return GetCharacterAttributeRange(GameWorldBase.Instance.cody, attributeId);
        }

        /// <summary>
        /// Divides by the range's maximum only and ignores the minimum; 30 with range (0, 120)
        /// gives 0.25.
        /// </summary>
        float GetAnlingAttributeNormalizedValue(string attributeId)
        {
            Vector2 range = GetAnlingAttributeRange(attributeId);
            return GetAnlingAttributeValue(attributeId) / range.y;
        }

        float GetCodyAttributeNormalizedValue(string attributeId)
        {
            Vector2 range = GetCodyAttributeRange(attributeId);
            return GetCodyAttributeValue(attributeId) / range.y;
        }

        void SetCharacterAttributeValue(Undying.GameCharacter.PlayerCharacter character, string attributeId,
            float value)
        {
            character.SetAttributeValue(attributeId, value);
        }

        void SetAnlingAttributeValue(string attributeId, float value)
        {
            SetCharacterAttributeValue(GameWorldBase.Instance.anling, attributeId, value);
        }

        void SetCodyAttributeValue(string attributeId, float value)
        {
            SetCharacterAttributeValue(GameWorldBase.Instance.cody, attributeId, value);
        }

        uint GetZombieAnlingCareCodyTime()
        {
            return GameWorldBase.Instance.anling.lastZombieAnlingCareCodyTimeStamp;
        }

        void SetZombieAnlingCareCodyTime(uint timeStamp)
        {
            GameWorldBase.Instance.anling.lastZombieAnlingCareCodyTimeStamp = timeStamp;
        }

        private Vector2 GetAnlingAttributeRange(string attributeId)
        {
            return GetCharacterAttributeRange(GameWorldBase.Instance.anling, attributeId);
        }

        /// <summary>
        /// After the range changes, the current value is written back through SetAttributeValue, so
        /// it is handled against the new range right away.
        /// </summary>
        private void SetCharacterAttributeRange(Undying.GameCharacter.PlayerCharacter character, string attributeId,
            Vector2 range)
        {
            character.SetAttributeRange(attributeId, range);
            SetCharacterAttributeValue(character, attributeId, GetCharacterAttributeValue(character, attributeId));
        }

        private void SetAnlingAttributeRange(string attributeId, Vector2 range)
        {
            SetCharacterAttributeRange(GameWorldBase.Instance.anling, attributeId, range);
        }

        private void SetCodyAttributeRange(string attributeId, Vector2 range)
        {
            SetCharacterAttributeRange(GameWorldBase.Instance.cody, attributeId, range);
        }

        /// <summary>
        /// True when any medicine config lists this item id.
        /// </summary>
        private bool CheckIsSymptomMedicine(string itemId)
        {
            var findMedicine = medicineEffectConfigs.FirstOrDefault(x => x.medicineItemId == itemId);
            return findMedicine != null;
        }

        /// <summary>
        /// These lookups take the first config with the item id; an unknown item gives None or 0.
        /// </summary>
        private HealingTargetType GetHealingTargetType(string itemId)
        {
            var findMedicine = medicineEffectConfigs.FirstOrDefault(x => x.medicineItemId == itemId);
            return findMedicine?.targetType ?? HealingTargetType.None;
        }

        private HealingEffectType GetHealingEffectType(string itemId)
        {
            var findMedicine = medicineEffectConfigs.FirstOrDefault(x => x.medicineItemId == itemId);
            return findMedicine?.healingType ?? HealingEffectType.None;
        }

        private uint GetProlongedDurationTimeInHour(string itemId)
        {
            var findMedicine = medicineEffectConfigs.FirstOrDefault(x => x.medicineItemId == itemId);
            return findMedicine?.prolongedDurationTimeInHour ?? 0;
        }


        /// <summary>
        /// Picks a target at random or waits for the player's choice, then runs Do and
        /// PostOperation. A random pick may include symptoms whose buffs were already removed only
        /// for a RemoveSymptomBuffAndAdditionEffectBuff operation. A null after waiting means the
        /// player cancelled; a null random pick means no target.
        /// </summary>
        async Task<HealResultType> HealSymptomAsync(EffectOperationBase operation, uint prolongedDurationTimeInHour,
            CancellationToken token)
        {
            //e. 随机方式确定治疗的症状
            if (operation.RandomSelect)
            {
                operation.Target = GetRandomRemovableSymptom(operation is RemoveSymptomBuffAndAdditionEffectBuff);
            }
            else
            {
                await AnlingService.WaitSelectEffectAsync(operation, token);

                if (operation.Target == null)
                {
                    //Null代表放弃
                    return HealResultType.PlayerCancel;
                }
            }

            if (operation.Target == null)
            {
                return HealResultType.NoTarget;
            }

            operation.Do();
            operation.PostOperation();
            return HealResultType.GetResult;
        }

        /// <summary>
        /// Builds the conversion summary from the stored counts plus the first OriginEffect buff of
        /// each kind; a kind missing from Anling's buffs keeps the info's default. EarlyMadTime
        /// takes the absolute value of changeHour, so a negative change reads as a positive amount.
        /// </summary>
        private ZombieConversionInfo GetZombieConversionInfo()
        {
            var extendedMadTimeEx = GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>().FirstOrDefault(x =>
                        x.BuffSourceType == GameCharacter.Buff.BuffSourceType.OriginEffect && (x is GameCharacter.Buff.ExtendMadTimeBuff))
                    as GameCharacter.Buff.ExtendMadTimeBuff;
            var earlyMadTimeEx = GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>().FirstOrDefault(x =>
                        x.BuffSourceType == GameCharacter.Buff.BuffSourceType.OriginEffect && (x is GameCharacter.Buff.ChangeMadTimeBuff))
                    as GameCharacter.Buff.ChangeMadTimeBuff;
            var reduceHpExtension =
                GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>().FirstOrDefault(x =>
                        x.BuffSourceType == GameCharacter.Buff.BuffSourceType.OriginEffect && (x is GameCharacter.Buff.ReduceHpUpperLimitBuff))
                    as GameCharacter.Buff.ReduceHpUpperLimitBuff;
            var recoverHpPerTickExtension =
                GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>().FirstOrDefault(x =>
                        x.BuffSourceType == GameCharacter.Buff.BuffSourceType.OriginEffect && (x is GameCharacter.Buff.RecoverHpPerHourBuff))
                    as GameCharacter.Buff.RecoverHpPerHourBuff;
            var reduceDamageExtension =
                GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>().FirstOrDefault(x =>
                        x.BuffSourceType == GameCharacter.Buff.BuffSourceType.OriginEffect && (x is GameCharacter.Buff.ReduceDamageTakenValueBuff))
                    as GameCharacter.Buff.ReduceDamageTakenValueBuff;
            var reduceDamagePercentExtension =
                GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>().FirstOrDefault(x =>
                        x.BuffSourceType == GameCharacter.Buff.BuffSourceType.OriginEffect && (x is GameCharacter.Buff.ReduceDamageTakenPercentBuff))
                    as
                    GameCharacter.Buff.ReduceDamageTakenPercentBuff;
            var increaseAttackValueExtension =
                GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>().FirstOrDefault(x =>
                        x.BuffSourceType == GameCharacter.Buff.BuffSourceType.OriginEffect && (x is GameCharacter.Buff.IncreaseAttackPowerValueBuff))
                    as GameCharacter.Buff.IncreaseAttackPowerValueBuff;
            var increaseAttackPercentExtension = GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>()
                .FirstOrDefault(x =>
                    x.BuffSourceType == GameCharacter.Buff.BuffSourceType.OriginEffect &&
                    (x is GameCharacter.Buff.IncreaseAttackPowerPercentBuff)) as GameCharacter.Buff.IncreaseAttackPowerPercentBuff;
            ZombieConversionInfo info = new() {OriginInfo = GameWorldBase.Instance.anling.symptomHandleRecord};
            if (extendedMadTimeEx != null)
            {
                info.ExtendedMadTime = extendedMadTimeEx.value;
            }

            if (earlyMadTimeEx != null)
            {
                info.EarlyMadTime = Mathf.Abs(earlyMadTimeEx.changeHour);
            }

            if (reduceHpExtension != null)
            {
                info.ReducedHpUpperLimitValue = reduceHpExtension.value;
            }

            if (recoverHpPerTickExtension != null)
            {
                info.RecoverHpPerHour = recoverHpPerTickExtension.value;
            }

            if (reduceDamageExtension != null)
            {
                info.ReducedDamageTaken = reduceDamageExtension.value;
            }

            if (reduceDamagePercentExtension != null)
            {
                info.ReducedDamagePercent = reduceDamagePercentExtension.value;
            }

            if (increaseAttackValueExtension != null)
            {
                info.IncreasedAttackPowerValue = increaseAttackValueExtension.value;
            }

            if (increaseAttackPercentExtension != null)
            {
                info.IncreasedAttackPowerPercent = increaseAttackPercentExtension.value;
            }

            return info;
        }

        void RecordCodyReduceHpReason(ReduceHpReasonType reason)
        {
            CodyService.LastReduceHpReason = reason;
        }

        /// <summary>
        /// Returns false when no game world exists.
        /// </summary>
        bool GetCodyHasLeave()
        {
            if (GameWorldBase.Instance == null)
            {
                return false;
            }

            return GameWorldBase.Instance.cody.hasLeave;
        }

        void SetCodyHasLeave(bool value)
        {
            GameWorldBase.Instance.cody.hasLeave = value;
        }


        /// <summary>
        /// If the Anling character implements IAnling, its BaseAttackPower is returned as is, with
        /// no damage adjustment. Otherwise the weapon in the LeftHandSuitRightHand slot gives
        /// BaseAtk, or 0 when there is no weapon or no weapon data, and the cause-damage adjustment
        /// is added.
        /// </summary>
        private float GetAnlingBaseAttackPower()
        {
            float atkPower = 0f;
            if (CharacterService.GetAnling() is IAnling anling)
            {
                atkPower = anling.BaseAttackPower;
                return atkPower;
            }

            Inventory.ItemReference itemRef =
                AnlingService.GetEquipmentItemReference(EquipmentSlotType.LeftHandSuitRightHand);
            if (!itemRef.Equals(Inventory.ItemReference.Null))
            {
                var weaponVariableId =
                    ItemService.GetItemPrototypeByItemId(itemRef.ItemId)._Weaponid;
                WeaponData data = weaponDatabase.GetData(weaponVariableId);
                if (data != null)
                {
                    atkPower = data.BaseAtk;
                }
            }

            float causeDamageAdjust = AnlingService.GetCauseDamageAdjustValue();
            return atkPower + causeDamageAdjust;
        }

        /// <summary>
        /// Adds one tick of seconds while it is night and the current level is not an indoor level.
        /// </summary>
        void UpdateNightOutsideTime()
        {
            if (WorldService.IsNight && !LevelService.CurrentLevelIsInDoorLevel)
            {
                GameWorldBase.Instance.nightOutsideTime += TimePerTick;
            }
        }

        //离队时间
        void UpdateSeparationTime()
        {
            // Counts separation while there is no Cody character or Cody has left.
            if (CharacterService.GetCody() == null || CodyService.HasLeave)
            {
                GameWorldBase.Instance.separationTime += TimePerTick;
            }
        }

        /// <summary>
        /// Read, add, write through SetAttributeValue, so any handling in the setter applies to the
        /// sum.
        /// </summary>
        void AddAttribute(Undying.GameCharacter.PlayerCharacter playerCharacter, string attributeId, float deltaValue)
        {
            playerCharacter.SetAttributeValue(attributeId, playerCharacter.GetAttributeValue(attributeId) + deltaValue);
        }


        void BeginTest()
        {
            BeginSample();
        }


        /// <summary>
        /// Ends the sample and logs the tick count, both time stamps and remainTime.
        /// </summary>
        void EndTest()
        {
            SampleData data = EndSample();
            Debug.Log(
                $"测试期间总共度过{data.tickDatas.Count}个Tick,开始时间戳:{data.beginTimeStamp},结束时间戳:{data.endTimeStamp},剩余时间:{data.remainTime}");
        }

        /// <summary>
        /// Settles Anling's Hp reaching 0, and skips an Anling already dying or dead. Anling
        /// becomes dying with a 3600-second window only if Cody is on the same level, is not dying,
        /// is not sick, is not riding a carrier as partner and can rescue; any failed check kills
        /// Anling at once.
        /// </summary>
        private void UpdateDie(Anling anling, Cody cody)
        {
            if (anling.isDying)
            {
                return;
            }

            if (anling.dead)
            {
                return;
            }

            if (anling.Hp <= 0)
            {
                bool dying = cody.CurrentLevelId ==
                             anling.CurrentLevelId;

                if (cody.isDying)
                {
                    dying = false; //大战中可能华佗本身已经快Dead了
                }

                if (cody.Sickness)
                {
                    dying = false;
                }

                CodyPartnerController cpc = CharacterService.GetPartnerPlayer() as CodyPartnerController;
                if (cpc != null && cpc.IsRideOnCarrier)
                {
                    dying = false; //在载具上也不给放条件过场
                }

                if (!CodyService.CanRescue)
                {
                    dying = false;
                }

                //可以触发濒死条件
                if (dying)
                {
                    anling.isDying = true;
                    anling.dyingRemainTime = 3600;
                    anling.dyingTotalTime = 3600;
                }
                else
                {
                    anling.dead = true;
                }
            }
        }
    }
}

/*
 * Resolves the night after the characters sleep. SetSleep, reached through the SleepService
 * delegates registered in OnLoad, stores the sleep minutes, the level and a flag on GameWorldBase.
 * Once OnLoad has run and the game reaches Play, AwakeSequenceAsync checks that flag; if it is
 * set, RealSleep rolls a zombie event from day startHappenDay onward, advances time, applies
 * hunger, thirst, Hp and health deltas from the SleepConfig bracket for the sleep length, clears
 * the flag, and returns a SleepInfo. EnqueuePerformances then queues the result dialog, the
 * optional decline and symptom choices, and a final wake-up step.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using Undying.Service;
using BehaviorDesigner.Runtime;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Performance;
using Undying.World;
using UnityEngine;
using Application = Bolt.Variables.Application;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Service;
using Undying.World;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Rest System")]
    public class RestSystem : GameSystem.GameSystemBase
    {
        /// <summary>
        /// Set in OnLoad; Reload nulls it when assemblies load, so a value from an earlier play
        /// session does not carry over.
        /// </summary>
        public static RestSystem Instance;


        /// <summary>
        /// Zombie events are rolled only when the current day is at least this value; on earlier
        /// days RealSleep always reports a peaceful night.
        /// </summary>
        [SerializeField] private uint startHappenDay = 20;


        /// <summary>
        /// Each rate is a probability compared against UnityEngine.Random.Range(0f, 1f); for
        /// example 0.5 succeeds when the roll is below 0.5.
        /// </summary>
        [SerializeField] private float zombieOccurRate = 0.5f;
        [SerializeField] private float breakDefenseRate = 0.5f;
        [SerializeField] private float debugDefendSuccessRate = 0.5f;
        /// <summary>
        /// When true, debugDefendSuccessRate replaces the ratio of fixed to total defenses.
        /// </summary>
        [SerializeField] private bool useDebugDefendSuccessRate = false;
        /// <summary>
        /// Minutes added to the time passed when a zombie infestation event is found for the night.
        /// </summary>
        [SerializeField] private int zombieInfestationAwakeTime = 10;
        [SerializeField] private RandomEventBase[] randomEvents;
        /// <summary>
        /// Brackets keyed by hours of sleep, lower bound exclusive and upper inclusive;
        /// FindSleepConfig takes the first entry that matches.
        /// </summary>
        [SerializeField] private SleepConfig[] sleepConfigs;

        /// <summary>
        /// RealSleep resets this to null each night; when non-null, ApplyNightEventResult adds
        /// every entry to Anling's attributes.
        /// </summary>
        private AttributeChangeInfo[] _additionalAttributeChanges;
        /// <summary>
        /// Set when an infestation event is found; ApplyNightEventResult reads it to call the Cody
        /// affection event.
        /// </summary>
        private bool _zombieInfestationHappened;
        private bool _fullFood;
        private bool _fullWater;
        /// <summary>
        /// Holds the event name, or a note that no event was rolled, while RealSleep runs, and is
        /// emptied at its end.
        /// </summary>
        private string _message;
        private bool _isFromDream;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        public static void Reload()
        {
            Instance = null;
        }

        /// <summary>
        /// Get症状词条id
        /// </summary>
        private string[] SymptomIds => Enum.GetNames(typeof(SymptomType));

        protected override void OnLoad()
        {
            Instance = this;
            _message = string.Empty;
            RegisterServiceImpl();
            
            // The wait is cancelled if the GlobalRuntime GameObject is destroyed first, so a
            // pending sleep result is not applied after teardown.
            AwakeSequenceAsync(GlobalRuntime.Instance.gameObject.GetCancellationTokenOnDestroy()).Forget();
        }

        private async UniTask AwakeSequenceAsync(CancellationToken token)
        {
            // Checked each frame at TimeUpdate timing; the night is resolved only after the game
            // state becomes Play.
            await UniTask.WaitUntil(() => GameStateService.CurrentGameState == GameState.Play, PlayerLoopTiming.TimeUpdate, token);
            
            if (GetIsFromSleep())
            {
                var sleepInfo = RealSleep();
                EnqueuePerformances(sleepInfo);
            }

            // Reset only after RealSleep, because ApplyNightEventResult inside it reads this flag.
            _zombieInfestationHappened = false;
        }

        protected override void OnUnload()
        {
            // Clears JustAwake in both Behavior Designer global variables and Bolt application
            // variables; the final wake-up performance sets both to true.
            GlobalVariables.Instance.SetVariableValue("JustAwake", false);
            Application.Set("JustAwake", false);
        }

        private void RegisterServiceImpl()
        {
            // Each assignment replaces whatever implementation was registered before, so the most
            // recently loaded RestSystem serves SleepService.
            SleepService.SetSleepImpl = SetSleep;
            SleepService.GetIsFromSleepImpl = GetIsFromSleep;
            SleepService.ClearSleepInfoImpl = ClearSleepInfo;
            SleepService.PredictAttributeChangeInfoImpl = PredictAttributeChangeInfo;
        }

        private void SetSleep(float minutes, string sleepLevelId)
        {
            // The flag and values live on GameWorldBase rather than on this asset; GetIsFromSleep
            // reads the flag in the awake sequence, and ClearSleepInfo resets it.
            GameWorldBase.Instance.isFromSleep = true;
            SetSleepTime(minutes);
            SetSleepLevelId(sleepLevelId);
        }

        private void SetSleepLevelId(string sleepLevelId)
        {
            GameWorldBase.Instance.sleepLevelId = sleepLevelId;
        }


        public void ExitDreamScene()
        {
            string sleepLevelId = GameWorldBase.Instance.sleepLevelId;
            if (string.IsNullOrEmpty(sleepLevelId))
            {
                // Used when no level was recorded, including a null or empty id.
                sleepLevelId = "AnLing_House_L2";
            }

            LoadingScreenService.EnterLoadingSwitchLevel(sleepLevelId);
        }


        /// <summary>
        /// Sleeping is refused when either character's current Hp plus its predicted delta is zero
        /// or below; for example Hp 3 with a delta of -5 gives -2, so canSleep is false.
        /// </summary>
        private SleepAttributeInfo PredictAttributeChangeInfo(float sleepMinutes)
        {
            bool canSleep = true;
            // Minutes become hours to pick the bracket: 480 minutes is 8 hours, which selects a
            // bracket where min < 8 and 8 <= max.
            float sleepHours = sleepMinutes / 60;
            float hungerDeltaValue = GetHungerDeltaValue(sleepHours);
            float thirstyDeltaValue = GetThirstyDeltaValue(sleepHours);
            float anlingHpDeltaValue = GetHpDeltaValue(sleepHours, MemberType.Anling);
            float codyHpDeltaValue = GetHpDeltaValue(sleepHours, MemberType.Cody);
            float codyHealthDeltaValue = GetHealthDeltaValue(sleepHours);
            if (GetAttributeValue(MemberType.Anling, "Hp") + anlingHpDeltaValue <= 0
                || GetAttributeValue(MemberType.Cody, "Hp") + codyHpDeltaValue <= 0)
            {
                canSleep = false;
            }

            return new SleepAttributeInfo
            {
                canSleep = canSleep, hungerDeltaValue = hungerDeltaValue, thirstyDeltaValue = thirstyDeltaValue,
                anlingHpDeltaValue = anlingHpDeltaValue, codyHpDeltaValue = codyHpDeltaValue,
                codyHealthDeltaValue = codyHealthDeltaValue
            };
        }

        private void SetSleepTime(float minutes)
        {
            GameWorldBase.Instance.sleepTime = minutes;
        }


        private ZombieEventType CalculateSleepRandomEvent()
        {
            // The blackboard flag forces a window break regardless of any roll; RealSleep clears
            // it once the break is applied.
            if (BlackboardService.GetBool("ForceBreakWindow"))
            {
                return ZombieEventType.DefendSuccessAndBreakWindow;
            }

            // The first roll decides whether zombies come at all; missing it gives PeaceNight.
            if (UnityEngine.Random.Range(0f, 1f) < zombieOccurRate)
            {
                int fixedDefenseCount = HomeService.GetFixedDefenseCount();
                // Without the debug rate, the defense chance is fixed over total defenses: 3 fixed
                // of 4 gives 0.75, so a second roll below 0.75 defends.
                float defendSuccessRate = useDebugDefendSuccessRate
                    ? debugDefendSuccessRate
                    : ((float)HomeService.GetFixedDefenseCount() / HomeService.GetTotalDefenseCount());
                bool defendSucceed = UnityEngine.Random.Range(0f, 1f) < defendSuccessRate;
                // Requiring at least one fixed defense keeps the debug rate from letting a house
                // with none defend; otherwise the night is an infestation.
                if (fixedDefenseCount > 0 && defendSucceed)
                {
                    // A third roll decides whether a successful defense still costs one defense.
                    bool breakWindow = (UnityEngine.Random.Range(0f, 1f) < breakDefenseRate);
                    if (breakWindow)
                    {
                        return ZombieEventType.DefendSuccessAndBreakWindow;
                    }

                    return ZombieEventType.DefendSuccess;
                }

                return ZombieEventType.ZombieInfestation;
            }


            return ZombieEventType.PeaceNight;
        }

        private void PassTime(float sleepTime)
        {
            MemberType mainPlayerType = WorldService.GetMainPlayerType();
            // Any main player other than Anling makes Anling the other player.
            MemberType otherPlayerType = mainPlayerType == MemberType.Anling ? MemberType.Cody : MemberType.Anling;

            // SleepFlag is 1 on both characters only for the duration of the TimeService.PassTime
            // call.
            SetAttributeValue(mainPlayerType, "SleepFlag", 1);
            SetAttributeValue(otherPlayerType, "SleepFlag", 1);
            // The cast applies before the multiplication, so fractional minutes are dropped: 90.5
            // becomes 90, and 5400 is passed.
            TimeService.PassTime((uint)sleepTime * 60);
            SetAttributeValue(mainPlayerType, "SleepFlag", 0);
            SetAttributeValue(otherPlayerType, "SleepFlag", 0);
        }

        private float GetHungerDeltaValue(float sleepHours)
        {
            return -FindSleepConfig(sleepHours).hungerDrop;
        }

        private float GetThirstyDeltaValue(float sleepHours)
        {
            return -FindSleepConfig(sleepHours).thirstyDrop;
        }

        /// <summary>
        /// Penalties come from the character's current hunger and thirst compared against the
        /// bracket's drops. A value of exactly 0 costs the zero penalty, other values below the
        /// drop cost the low penalty, and the two add. For example, hunger 0 and thirst 30 against
        /// a thirstyDrop of 20 costs only zeroHungerHpDrop.
        /// </summary>
        private float GetHpDeltaValue(float sleepHours, MemberType memberType)
        {
            SleepConfig sleepConfig = FindSleepConfig(sleepHours);
            float deltaValue = 0;
            float hunger = GetAttributeValue(memberType, "Hunger");
            if (hunger < sleepConfig.hungerDrop)
            {
                if (hunger == 0)
                {
                    deltaValue -= sleepConfig.zeroHungerHpDrop;
                }
                else
                {
                    deltaValue -= sleepConfig.lowHungerHpDrop;
                }
            }


            float thirsty = GetAttributeValue(memberType, "Thirsty");
            if (thirsty < sleepConfig.thirstyDrop)
            {
                if (thirsty == 0)
                {
                    deltaValue -= sleepConfig.zeroThirstyHpDrop;
                }
                else
                {
                    deltaValue -= sleepConfig.lowThirstyHpDrop;
                }
            }

            // With no penalty, or penalties configured as zero, the night heals recoverHp instead.
            if ((deltaValue == 0)) deltaValue = sleepConfig.recoverHp;
            return deltaValue;
        }

        /// <summary>
        /// Cody gains 2 health per hour of sleep only while he has not left and the heater in that
        /// level is on: 8 hours gives 16; otherwise 0.
        /// </summary>
        private float GetHealthDeltaValue(float sleepHours)
        {
            if (CodyService.HasLeave) return 0;

            if (WorldService.CheckHeaterOn("AnLing_House_L2"))
            {
                return 2 * sleepHours;
            }


            return 0;
        }

        private float GetAttributeValue(MemberType memberType, string attributeId)
        {
            // Unknown member types read as 0, and SetAttributeValue ignores them.
            switch (memberType)
            {
                case MemberType.Anling:
                    return AnlingService.GetAttributeValue(attributeId);
                case MemberType.Cody:
                    return CodyService.GetAttributeValue(attributeId);
                default:
                    return 0;
            }
        }

        private void SetAttributeValue(MemberType memberType, string attributeId, float value)
        {
            switch (memberType)
            {
                case MemberType.Anling:
                    AnlingService.SetAttributeValue(attributeId, value);
                    break;
                case MemberType.Cody:
                    CodyService.SetAttributeValue(attributeId, value);
                    break;
            }
        }

        private SleepInfo RealSleep()
        {
            SleepInfo sleepInfo = new SleepInfo { IsFromDream = _isFromDream, EventType = ZombieEventType.PeaceNight, SleepWell = true };
            float sleepTime = GameWorldBase.Instance.sleepTime;
            float passTime = sleepTime;
            _additionalAttributeChanges = null;
            // Before startHappenDay no event is rolled, and sleepInfo keeps PeaceNight with
            // SleepWell true.
            if (TimeService.GetCurrentDay() < startHappenDay)
            {
                _message = "不在发生时间范围";
            }
            else
            {
                var sleepRandomEvent = CalculateSleepRandomEvent();
                _message = sleepRandomEvent.ToString();

                //如果发生了突破窗口的成功防御，处理下突破窗口
                if (sleepRandomEvent == ZombieEventType.DefendSuccessAndBreakWindow)
                {
                    // The forced flag is cleared here, so a forced break applies to one night
                    // only.
                    HomeService.RandomBreakOneDefense();
                    BlackboardService.SetBool("ForceBreakWindow", false);
                }

                //如果发生了僵尸侵袭处理下侵袭事件的逻辑
                if (sleepRandomEvent == ZombieEventType.ZombieInfestation)
                {
                    // When GetZombieInfestationEvent finds no matching event, no facility breaks,
                    // no extra time passes and no affection event fires, although the infestation
                    // can still be reported.
                    if (GetZombieInfestationEvent() is ZombieInfestation zombieInfestationEvent)
                    {
                        _zombieInfestationHappened = true;
                        var brokenFacility = LevelService.RandomBreakOneFacility("AnLing_House_L1");
                        sleepInfo.facilityNameTerm = brokenFacility;
                        // The awake time is configured in minutes, for example 10 adds 10 to the
                        // minutes passed.
                        passTime += zombieInfestationAwakeTime;
                    }
                }

                // The rolled outcome is reported only when the current level is AnLing_House_L2;
                // elsewhere the night reads as peaceful even though a defense or facility may
                // already have broken above.
                if (LevelService.GetCurrentLevelId() == "AnLing_House_L2")//再安灵家
                {
                    sleepInfo.EventType = sleepRandomEvent;
                    sleepInfo.SleepWell = (sleepRandomEvent == ZombieEventType.PeaceNight || sleepRandomEvent == ZombieEventType.DefendSuccess);
                }
                else
                {
                    sleepInfo.EventType = ZombieEventType.PeaceNight;
                    sleepInfo.SleepWell = true;
                }
            }

            // Time passes before the prediction, so the deltas are computed from the attributes
            // after time has advanced. The bracket still uses sleepTime, not passTime, so
            // infestation minutes advance the clock without changing the bracket.
            Instance.PassTime(passTime);
            sleepInfo.AnlingAttributeChangeInfos = new List<AttributeChangeInfo>();
            SleepAttributeInfo sleepAttributeInfo =
                PredictAttributeChangeInfo(sleepTime);
            var anlingHungerDeltaValue = sleepAttributeInfo.hungerDeltaValue;
            var anlingThirstyDeltaValue = sleepAttributeInfo.thirstyDeltaValue;
            var anlingHpDeltaValue = sleepAttributeInfo.anlingHpDeltaValue;
            var codyHpDeltaValue = sleepAttributeInfo.codyHpDeltaValue;

            // Cheat mode skips hunger, thirst and Hp changes, but Cody's health change below still
            // applies. Cody receives the same hunger and thirst deltas as Anling, because both
            // come from one bracket.
            if (!GameSetting.CheatMode)
            {
                AnlingService.AddAttributeValue("Hunger", anlingHungerDeltaValue);
                AnlingService.AddAttributeValue("Thirsty", anlingThirstyDeltaValue);
                AnlingService.AddAttributeValue("Hp", anlingHpDeltaValue);

                CodyService.AddAttributeValue("Hunger", anlingHungerDeltaValue);
                CodyService.AddAttributeValue("Thirsty", anlingThirstyDeltaValue);
                CodyService.AddAttributeValue("Hp", codyHpDeltaValue);
            }


            var codyHealthDeltaValue = sleepAttributeInfo.codyHealthDeltaValue;
            CodyService.AddAttributeValue("Health", codyHealthDeltaValue);
            // Cody's Hp gain alone does not set RecoverHp; only Anling's Hp gain or Cody's health
            // gain does.
            if (anlingHpDeltaValue > 0 || codyHealthDeltaValue > 0)
            {
                sleepInfo.RecoverHp = true;
            }

            if (codyHealthDeltaValue > 0)
            {
                sleepInfo.RecoverHealth = true;
            }

            // Only non-zero changes are listed, and only Anling's; Cody's changes are not reported
            // here.
            if (anlingHungerDeltaValue != 0)
                sleepInfo.AnlingAttributeChangeInfos.Add(new AttributeChangeInfo
                {
                    attributeId = "Hunger", value = anlingHungerDeltaValue
                });
            if (anlingThirstyDeltaValue != 0)
                sleepInfo.AnlingAttributeChangeInfos.Add(new AttributeChangeInfo
                {
                    attributeId = "Thirsty", value = anlingThirstyDeltaValue
                });
            if (anlingHpDeltaValue != 0)
                sleepInfo.AnlingAttributeChangeInfos.Add(new AttributeChangeInfo
                    { attributeId = "Hp", value = anlingHpDeltaValue });

            Instance.ApplyNightEventResult();
            // Clearing the flag here keeps a later awake sequence from resolving the same night
            // again.
            ClearSleepInfo();
            GameWorldBase.Instance.anling.SpecialState = null; //清除睡眠状态，不再是‘熟睡’状态
            GameWorldBase.Instance.cody.todayGotExpFromTravel = 0;

            //推进NPC好感
            NPCService.NpcFriendshipDayChange();

            _message = string.Empty;
            return sleepInfo;
        }


        /// <summary>
        /// Performances run in queue order, each finishing when its check function returns true.
        /// Without a PerformanceSystem nothing is queued and BeforeWakeUp is not triggered.
        /// </summary>
        private void EnqueuePerformances(SleepInfo sleepInfo)
        {
            if (PerformanceSystem.Instance == null)
            {
                return;
            }

            EventService.Trigger("BeforeWakeUp");


            CustomPerformance wakeUpPerformance = new CustomPerformance(
                () => { GameUI.Instance.Dialog.Show("Dialog_OneNightResult").SendData(sleepInfo); },
                () => { return !GameUI.Instance.Dialog.IsShow("Dialog_OneNightResult"); });
            PerformanceSystem.Instance.AddPerformanceToQueue(wakeUpPerformance);

            bool showOptionWindow = true;
            // In story mode, once a choice has been made (hasChosen), the decline and symptom
            // windows are skipped.
            if (GameWorldBase.Instance is StoryModeGameWorld storyModeGameWorld)
            {
                if (storyModeGameWorld.hasChosen)
                {
                    showOptionWindow = false;
                }
            }

            // The decline and symptom steps are queued only when the main player implements
            // IMainPlayerAnling.
            if (showOptionWindow && CharacterService.GetMainPlayer() is IMainPlayerAnling)
            {
                if (AnlingService.CheckShouldDecline())
                {
                    CustomPerformance selectDeclinePerformance =
                        new CustomPerformance().OnStart(UIService.OpenDeclineSelectWindow)
                            .OnCheckComplete(() => !GameUI.Instance.Dialog.IsShow("Dialog_DeclineSelect"))
                            .OnStop(() => { AchievementService.TriggerAchievement("Ach_Anling_8Declines"); });
                    PerformanceSystem.Instance.AddPerformanceToQueue(selectDeclinePerformance);
                }

                CustomPerformance selectSymptomPerformance = new CustomPerformance(() =>
                    {
                        int symptomOptionCount = AnlingService.GetSymptomOptionCount();
                        int mandatoryCount = AnlingService.GetMandatoryChoicesCount();
                        // When either count is zero no window opens, and the completion check
                        // passes at once because the dialog is not shown.
                        if (symptomOptionCount != 0 && mandatoryCount != 0)
                            UIService.OpenSymptomSelectWindow();
                    },
                    () => { return !GameUI.Instance.Dialog.IsShow("Dialog_SymptomSelect"); });

                PerformanceSystem.Instance.AddPerformanceToQueue(selectSymptomPerformance);
            }


            CustomPerformance finishWakeUpPerformance = new CustomPerformance(() =>
                {
                    GlobalVariables.Instance.SetVariableValue("JustAwake", true);
                    Application.Set("JustAwake", true);
                    EventService.Trigger("WakeUp");

                    // Each wake-up adds a day to the buff, and the notice shows while passedDay *
                    // bonus <= 0.5: with a bonus of 0.1 it shows on days 1 to 5 and not on day 6.
                    if (AnlingService.GetBuff("IncreaseDamageDefensePerDay") is IncreaseDamageDefensePerDay
                        buff)
                    {
                        buff.passedDay++;
                        string buffSource = buff.BuffSource;
                        float bonus = AnlingService.GetSymptomConfigFloat(buffSource, "每天降低的受到伤害百分比");
                        if (buff.passedDay * bonus <= 0.5f)
                        {
                            SymptomLevelType level = AnlingService.GetBuffSourceLevel(buff);
                            float oncePercent =
                                AnlingService.GetSymptomConfigFloat(buffSource, "每天降低的受到伤害百分比");
                            AnlingService.ShowReduceDamageTakenPercentInform(buffSource, level, oncePercent);
                        }
                    }
                    
                    // The completion check always returns true, so this step ends as soon as it
                    // starts; auto-save runs only in PureStoryMode.
                    if (GameStateService.CurrentGameMode == GameModeType.PureStoryMode)
                    {
                        SaveService.AutoSave();
                    }
                },
                () => true
            );
            PerformanceSystem.Instance.AddPerformanceToQueue(finishWakeUpPerformance);
        }

        private void ApplyNightEventResult()
        {
            if (_additionalAttributeChanges != null)
            {
                foreach (var attributeChange in _additionalAttributeChanges)
                {
                    AnlingService.AddAttributeValue(attributeChange.attributeId, attributeChange.value);
                }
            }

            if (_zombieInfestationHappened)
            {
                CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.CodySaveAnling);
            }
        }

        #region SleepService

        private bool GetIsFromSleep()
        {
            return GameWorldBase.Instance.isFromSleep;
        }

        private void ClearSleepInfo()
        {
            GameWorldBase.Instance.isFromSleep = false;
            GameWorldBase.Instance.sleepTime = 0;
        }

        #endregion

        /// <summary>
        /// Returns the first configured ZombieInfestation whose BrokenCount equals the home's
        /// current broken count; with no match it logs an error and returns null.
        /// </summary>
        private RandomEventBase GetZombieInfestationEvent()
        {
            var currentBrokenCount = HomeService.GetCurrentBrokenCount();
            foreach (RandomEventBase eventBase in randomEvents)
            {
                if (eventBase is ZombieInfestation zombieInfestation)
                {
                    if (zombieInfestation.BrokenCount == currentBrokenCount)
                    {
                        return eventBase;
                    }
                }
            }

            Debug.LogError($"无法找到损坏数量为{currentBrokenCount}僵尸侵袭事件");
            return null;
        }

        /// <summary>
        /// Because lower bounds are exclusive, an exact bound belongs to the lower bracket: with
        /// brackets 0–4 and 4–8, 4 hours picks 0–4. Zero hours never matches a bracket that starts
        /// at 0 and falls back to the first entry with an error.
        /// </summary>
        private SleepConfig FindSleepConfig(float sleepHours)
        {
            foreach (SleepConfig sleepConfig in sleepConfigs)
            {
                if (sleepHours <= sleepConfig.sleepTimeMax && sleepHours > sleepConfig.sleepTimeMin)
                    return sleepConfig;
            }

            Debug.LogError($"无法找到睡眠时间:{sleepHours}对应的睡眠配置");
            return sleepConfigs[0];
        }


        /// <summary>
        /// Bounds are whole hours. Each drop is compared against the character's attribute and
        /// subtracted from it, and each Hp penalty or recovery is an amount applied per night.
        /// </summary>
        [Serializable]
        public class SleepConfig
        {
            public int sleepTimeMin;
            public int sleepTimeMax;
            public int hungerDrop;
            public int lowHungerHpDrop;
            public int zeroHungerHpDrop;
            public int thirstyDrop;
            public int lowThirstyHpDrop;
            public int zeroThirstyHpDrop;
            public int recoverHp;
        }
    }


    /// <summary>
    /// One attribute change: the attribute id and a signed delta added to it.
    /// </summary>
    [Serializable]
    public class AttributeChangeInfo
    {
        public string attributeId;
        public float value;
    }
}

/*
 * Tracks whether the player character is in the normal, tired or mad phase by comparing total game
 * time with a daily deadline shifted by buffs. Every sixty ticks it recomputes the state, plays
 * tired voice lines on the hour and updates a countdown from a DeadWeak special state. Every fixed
 * update it drives a black-and-white effect flag from the state. OnLoad publishes the deadline,
 * the state-change check and the current state through AnlingService delegates, and it subscribes
 * to the mad start and end events. Those events show informs for the mad-related buffs.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using Undying.Service;
using Undying.Sound;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 发狂系统
    ///  系统EL/G发狂系统设计.v2
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/NightMadSystem")]
    public class NightMadSystem : GameSystemBase
    {
        /// <summary>
        /// Receives the DeadWeak remaining-time fraction; for example, 30 remaining of 120 gives
        /// 0.25.
        /// </summary>
        [SerializeField]
        private FloatVariable countdownValue;
        
        /// <summary>
        /// Set true only while the state is Mad and the game is not over.
        /// </summary>
        [SerializeField]
        private BoolVariable enableBlackWhiteEffect;
        
        [SerializeField]
        private MotherPerformStateConfig motherPerformStateConfig;

        /// <summary>
        /// The state is reset to Normal on each load; after that it changes only when
        /// OnUpdatePerSixtyTick recomputes it.
        /// </summary>
        protected override void OnLoad()
        {
            RegisterServiceImpl();
            EventService.Register(GameEvents.MadStart, OnMadStart);
            EventService.Register(GameEvents.MadEnd, OnMadEnd);
            CurrentState = NightMadStateType.Normal;
        }

        protected override void OnUnload()
        {
            EventService.UnRegister(GameEvents.MadStart, OnMadStart);
            EventService.UnRegister(GameEvents.MadEnd, OnMadEnd);
        }

        private void RegisterServiceImpl()
        {
            AnlingService.GetNextMadTimeImpl =  GetNextMadTime;
            AnlingService.CheckIsStateChangeMadImpl =  CheckIsStateChangeMad;
            // Returns the cached state, so callers see the result of the last sixty-tick update
            // rather than the current time.
            AnlingService.GetNightMadStateImpl = () => CurrentState;
        }
        
        protected override void OnFixedUpdate()
        {
            // Recomputed every fixed update so the effect turns off as soon as the game ends, even
            // while the state stays Mad.
            enableBlackWhiteEffect.Value = (CurrentState == NightMadStateType.Mad) &&
                                            (GameStateService.CurrentGameState != GameState.GameOver);
        }

        protected override void OnUpdatePerSixtyTick()
        {
            // While time is passing, when there is no anling, when stateChangeMad is set or when
            // madness is disabled, the state is left as it was and no voice or countdown update
            // runs.
            if (TimeService.CheckIsPassingTime())
                return;
            var anling = GameWorldBase.Instance.anling;
            if (anling == null)
                return;
            if (anling.stateChangeMad)
            {
                return;
            }
            if (!CheckNightMadEnable())
            {
                return;
            }
            
            CurrentState = CalculateNightMadState();
            PlayTiredVoice();
            // The countdown updates only while the special state is DeadWeak; the float cast keeps
            // the division fractional.
            if (GameWorldBase.Instance.anling.SpecialState is DeadWeak deadWeak)
            {
                float countdownPercent = (float)deadWeak.RemainTime / deadWeak.duration;
                countdownValue.Value = countdownPercent;
            }
        }

        /// <summary>
        /// Returns false only in story mode after a choice has been made and that choice is Kill;
        /// every other case keeps madness on.
        /// </summary>
        public static bool CheckNightMadEnable()
        {
            if (GameWorldBase.Instance is StoryModeGameWorld storyModeGameWorld && storyModeGameWorld.hasChosen)
            {
                if (storyModeGameWorld.choiceType == AnlingChoiceType.Kill)
                {
                    return false;
                }
            }
                
            return true;
        }

        #region 
        /// <summary>
        /// 计算发狂状态
        /// </summary>
        private NightMadStateType CalculateNightMadState()
        {
            // Example: on day 3 after 06:00 with no buffs, nextMadTime is 3 × 86400 = 259200 and
            // tiredTime is 257400, so a total of 258000 seconds gives Tired.
            uint totalSeconds = TimeService.GetGameTotalSeconds();
            int nextMadTime = GetNextMadTime();
            int tiredTime = nextMadTime - 1800;
            
            // Both comparisons are strict, so a total exactly equal to tiredTime or to nextMadTime
            // yields Normal.
            if (totalSeconds > tiredTime && totalSeconds < nextMadTime)
            {
                // 疲惫期
                return NightMadStateType.Tired;
            }
            else if (totalSeconds > nextMadTime)
            {
                // 发狂期
                return NightMadStateType.Mad;
            }
            else
            {
                return NightMadStateType.Normal;
            }
        }
        #endregion

        /// <summary>
        /// Cached state shared by the sixty-tick update, the fixed update and the state delegate.
        /// </summary>
        private NightMadStateType CurrentState { get; set; }
        
        #region 音效
        /// <summary>
        /// Plays only on the exact hour at 19, 22 and 23. The main player's member type picks the
        /// voice set, and for Anling a present partner picks the combined line.
        /// </summary>
        private void PlayTiredVoice()
        {
            // No tired lines play in the two AnLing house levels.
            var scene = LevelService.GetCurrentLevelId();
            if (scene == "AnLing_House_L1" || scene == "AnLing_House_L2")
            {
                return;
            }
            if (CharacterService.GetMainPlayer() == null)
                return;
            // Only minute zero qualifies, so each line belongs to the start of its hour.
            if (TimeService.GetCurrentMinutes() != 0)
                return;
            if (TimeService.GetCurrentHour() == 19)
            {
                // 第一次疲惫音效
                if (CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling)
                {
                    // 如果安灵和茄爷在一起
                    if (CharacterService.GetPartnerPlayer() != null)
                    {
                        SoundPlayer.PlayOneShotAttached("event:/VO/Anling/Gameplay/tired_1_combined", ((ICharacter)CharacterService.GetMainPlayer()).GetTransform().gameObject);
                    }
                    else
                    {
                        SoundPlayer.PlayOneShotAttached("event:/VO/Anling/Gameplay/tired_1", ((ICharacter)CharacterService.GetMainPlayer()).GetTransform().gameObject);
                    }
                }
                else
                {
                    SoundPlayer.PlayOneShotAttached("event:/VO/Cody/Gameplay/tired_01", ((ICharacter)CharacterService.GetMainPlayer()).GetTransform().gameObject); 
                }
            }
            else if (TimeService.GetCurrentHour() == 22)
            {
                // 第二次疲惫音效
                if (CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling)
                {
                    // 如果安灵和茄爷在一起
                    if (CharacterService.GetPartnerPlayer() != null)
                    {
                        SoundPlayer.PlayOneShotAttached("event:/VO/Anling/Gameplay/tired_2_combined", ((ICharacter)CharacterService.GetMainPlayer()).GetTransform().gameObject);
                    }
                    else
                    {
                        SoundPlayer.PlayOneShotAttached("event:/VO/Anling/Gameplay/tired_2", ((ICharacter)CharacterService.GetMainPlayer()).GetTransform().gameObject);
                    }
                }
                else
                {
                    SoundPlayer.PlayOneShotAttached("event:/VO/Cody/Gameplay/tired_02", ((ICharacter)CharacterService.GetMainPlayer()).GetTransform().gameObject); 
                }
            }
            else if (TimeService.GetCurrentHour() == 23)
            {
                // 第三次疲惫音效
                if (CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling)
                {
                    // 如果安灵和茄爷在一起
                    if (CharacterService.GetPartnerPlayer() != null)
                    {
                        SoundPlayer.PlayOneShotAttached("event:/VO/Anling/Gameplay/tired_3_combined", ((ICharacter)CharacterService.GetMainPlayer()).GetTransform().gameObject);
                    }
                    else
                    {
                        SoundPlayer.PlayOneShotAttached("event:/VO/Anling/Gameplay/tired_3", ((ICharacter)CharacterService.GetMainPlayer()).GetTransform().gameObject);
                    }
                }
                else
                {
                    SoundPlayer.PlayOneShotAttached("event:/VO/Cody/Gameplay/tired_03", ((ICharacter)CharacterService.GetMainPlayer()).GetTransform().gameObject); 
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Returns the deadline in total game seconds: the day number times 86400, plus buff shifts
        /// counted in whole hours.
        /// </summary>
        private int GetNextMadTime()
        {
            int currentDay = TimeService.GetCurrentDay();
            // Before 06:00 the previous day's number is used, so early-morning hours still count
            // against the deadline of the day before.
            if (TimeService.GetCurrentHour() < 6)
            {
                currentDay = currentDay - 1;
            }
                
            int changeTime = 0;
            // 判断为药剂Buff
            var delayMadMedicineBuff = GameWorldBase.Instance.anling.Buffs.Find(x => x is DelayMadTimeMedicineBuff);
            if (delayMadMedicineBuff != null)
            {
                if (delayMadMedicineBuff is DelayMadTimeMedicineBuff medicine)
                {
                    changeTime = medicine.delayHour * 3600;
                }
            }
            else
            {
                // 判断为药水/宿醉的ChangeMadTimeBuff
                foreach (var buff in GameWorldBase.Instance.anling.Buffs)
                {
                    if (buff is ChangeMadTimeBuff changeMadTimeBuff)
                    {
                        changeTime += (changeMadTimeBuff.changeHour * 3600);
                    }            
                }
                // 判断为兰海水之酿Buff
                var setMadTimeBuff = AnlingService.GetBuff("SetMadTime") as SetMadTimeBuff;
                // A SetMadTime buff replaces the summed shift with its own hour value instead of
                // adding to it.
                if (setMadTimeBuff != null)
                {
                    changeTime = setMadTimeBuff.hour * 3600;
                }
            }
            
            return (currentDay * 24 * 3600) + changeTime;
        }

        /// <summary>
        /// Exposed through AnlingService; returns false when there is no anling.
        /// </summary>
        private bool CheckIsStateChangeMad()
        {
            var anling = GameWorldBase.Instance.anling;
            if (anling != null && anling.stateChangeMad)
            {
                return true;
            }

            return false;
        }

        #region 开始属性提示
        /// <summary>
        /// For each mad-related buff that is present, reads its source's symptom config value and
        /// level and shows the matching inform; absent buffs are skipped.
        /// </summary>
        private void ShowEnterMadInforms()
        {
            // Show加攻击力属性
            var increaseAttackPowerBuff = AnlingService.GetBuff("IncreaseAttackPowerWhenMad");
            if (increaseAttackPowerBuff != null)
            {
                string source = increaseAttackPowerBuff.BuffSource;
                // The config keys are matched as literal strings against the symptom config of the
                // buff's source.
                float percent = (float)AnlingService.GetSymptomConfigValue(source, "发狂提高的攻击力百分比");
                SymptomLevelType level = AnlingService.GetBuffSourceLevel(increaseAttackPowerBuff);
                AnlingService.ShowIncreaseAttackPowerPercentInform(source, level, percent);
            }
        
            // Show降生命值属性
            var reduceHpUpperLimitWhenMad = AnlingService.GetBuff("ReduceHpUpperLimitWhenMad");
            if (reduceHpUpperLimitWhenMad != null)
            {
                string source = reduceHpUpperLimitWhenMad.BuffSource;
                float percent = (float)AnlingService.GetSymptomConfigValue(source, "生命值上限降低百分比");
                SymptomLevelType level = AnlingService.GetBuffSourceLevel(reduceHpUpperLimitWhenMad);
                AnlingService.ShowReduceHpUpperLimitPercentInform(source, level, percent);
            }
            
            // Show降低饥饿和口渴值属性
            var reduceHungerThirstyUpperLimitWhenMad = AnlingService.GetBuff("ReduceHungerThirstyUpperLimitWhenMad");
            if (reduceHungerThirstyUpperLimitWhenMad != null)
            {
                string source = reduceHungerThirstyUpperLimitWhenMad.BuffSource;
                float maxValue = AnlingService.GetSymptomConfigFloat(source, "饥饿和口渴上限");
                SymptomLevelType level = AnlingService.GetBuffSourceLevel(reduceHungerThirstyUpperLimitWhenMad);
                AnlingService.ShowReduceHungerUpperLimitInform(source, level, maxValue);
            }
        
            // Show降低攻击力属性
            var reduceAttackPowerWhenMad = AnlingService.GetBuff("ReduceAttackPowerPercentWhenMad");
            if (reduceAttackPowerWhenMad != null)
            {
                string source = reduceAttackPowerWhenMad.BuffSource;
                SymptomLevelType level = AnlingService.GetBuffSourceLevel(reduceAttackPowerWhenMad);
                float percent = AnlingService.GetSymptomConfigFloat(source, "攻击力降低百分比");
                AnlingService.ShowReduceAttackPowerPercentInform(source, level, percent);
            }
        }
        #endregion
        
        #region 结束属性提示

        private void ShowExitMadInforms()
        {
            // The recovery informs show a fixed 100 percent for both the hunger and the thirst
            // limits.
            if (AnlingService.GetBuff("ReduceHungerThirstyUpperLimitWhenMad") != null)
            {
                float percent = 100;
                AnlingService.ShowRecoverHungerUpperLimitInform(percent);
                AnlingService.ShowRecoverThirstyUpperLimitInform(percent);
            }

            // Only the attack reduction gets a recovery inform; the attack increase and HP limit
            // buffs show none on exit.
            if (AnlingService.GetBuff("ReduceAttackPowerPercentWhenMad") != null)
            {
                AnlingService.ShowAttackPowerRecoverInform();
            }
        }
        #endregion

        #region 触发事件
        
        /// <summary>
        /// 进入发狂事件：显示提示栏
        /// </summary>
        private void OnMadStart(object[] obj)
        {
            // Runs on GameEvents.MadStart, independently of the state computed by the sixty-tick
            // update.
            ShowEnterMadInforms();
        }

        private void OnMadEnd(object[] obj)
        {
            ShowExitMadInforms();
        }
        #endregion
      
    }
}

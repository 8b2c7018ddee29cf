/*
 * Runs the status HUD each frame once a save is loaded. It covers the day and clock labels, the
 * weather icon, the heartbeat countdown after the Anling human choice, an optional short
 * countdown, the night-weak progress bar with its looping sound, and a row of dots for dungeons
 * cleared today. Weather reaches the icon through the static CurrentWeatherState, which Update
 * writes and a subscription made in Initialize reads until this object is destroyed. The heartbeat
 * countdown reads a named timer from CountdownService, runs a heartbeat coroutine, and fires a
 * strong beat each time enough hours have passed since the last one.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityAtoms.BaseAtoms;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Undying.GameCharacter;
using Undying.Service;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using DG.Tweening;
using FMOD.Studio;
using SF;
using Undying.AI;
using Undying.Sound;
using Undying.Weather;
using Undying.World;

namespace Undying
{
    public class HUD_Status : HUDBase
    {
        [FormerlySerializedAs("_dayLabel")]
        [Header("DayHud Day&Time")]
        [SerializeField] private Transform dayHud;
        [SerializeField] private Text dayLabel;
        [SerializeField] private Text hourText;
        [SerializeField] private Text minuteText;
        [SerializeField] private GameObject timeProgressRoot;
        /// <summary>
        /// Normalized remaining night-weak time; its value is used directly as the bar fill and
        /// inverted into the sound's zombie parameter.
        /// </summary>
        [SerializeField] private FloatReference nightWeakCountdown;
        
        [SerializeField] private Sprite sunnySprite;
        [SerializeField] private Sprite cloudSprite;
        [SerializeField] private Sprite rainingSprite;
        [SerializeField] private Sprite fogSprite;
        
        [SerializeField] private Image timeProgressBar;
        
        [FormerlySerializedAs("image_weather")]
        [Header("Weather")]
        [SerializeField] private Image imageWeather;
        
        [Header("CountDownHud")]
        [SerializeField] private Transform countDownHud;
        [SerializeField] private Text countDownHourText;
        [SerializeField] private Text countDownMinuteText;
        [SerializeField] private Text colon;
        [SerializeField] private GameObject countDownProgressRoot;
        [SerializeField] private Image countDownProgressBar;
        [SerializeField] private Image countDownProgressBarBg;
        [SerializeField] private Image beatImage1;
        [SerializeField] private Image beatImage2;
        [SerializeField] private Image beatImage3;
        [SerializeField] private Animator beatOutline;
        [SerializeField] private CountDownHudConfig config;
        
        [SerializeField] private GameObject BELNEZACountDown;
        [SerializeField] private Text countDownTime;
        
        private ICody _cody;
        /// <summary>
        /// Last day, hour and minute written to the labels; the text is only rebuilt when the
        /// current time differs from these.
        /// </summary>
        private int dayCache;
        private int hourCache;
        private int minutesCache;
        private bool _initialized;
        private Coroutine heartBeatCoroutine;
        private bool beating;
        /// <summary>
        /// A single static callback invoked on every strong beat; SetStrongHeartBeatEvent replaces
        /// it rather than adding to it.
        /// </summary>
        private static Action strongBeatEvent;
        private StringBuilder stringBuilder = new StringBuilder();
        /// <summary>
        /// Hour count at the last strong beat. It starts at 120, which is the full 432000-second
        /// countdown expressed in hours.
        /// </summary>
        private float countDownCache = 120f; 

        [SerializeField] private Transform dungeonClearDotProgress;

        private EventInstance eventInstance;
        /// <summary>
        /// Static, so other code can read or await the current weather; it starts as Sun.
        /// </summary>
        public static AsyncReactiveProperty<WeatherStateType> CurrentWeatherState = new AsyncReactiveProperty<WeatherStateType>(WeatherStateType.Sun);
        
        private void Awake()
        {
            // Replaces any serialized label with the child named txt_day, found anywhere below
            // this transform.
            dayLabel = SUtils.FindTransformRecurse(transform, "txt_day").GetComponent<Text>();
        }

        private void Start()
        {
            if (!_initialized)
            {
                Initialize();
            }
            
            // Clearing beating here and in OnEnable lets Update start a fresh HeartBeat coroutine,
            // since Unity stops coroutines when the GameObject is deactivated.
            beating = false;
        }

        private void OnEnable()
        {
            beating = false;
        }

        private void Update()
        {
            // Nothing updates until a save is loaded, and that includes the weather value.
            if (!SaveService.SaveLoaded)
            {
                return;
            }
            CurrentWeatherState.Value = WeatherService.GetCurrentWeatherState();
            
            if (GameWorldBase.Instance is StoryModeGameWorld world)
            {
                if (world.hasChosen && world.choiceType == AnlingChoiceType.Human)
                {
                    countDownHud.gameObject.SetActive(true);
                    countDownProgressRoot.SetActive(true);
                    int seconds =
                        CountdownService.GetCountdownRemainTime(
                            "AnlingChoiceHumanCountdown");
                    // Remaining seconds are split into whole hours and minutes: 7384 s gives 2 h
                    // and 3 min, shown as 002Hr and 03.
                    int hourIn = seconds / 3600;
                    int minute = (seconds % 3600) / 60;
                    
                    countDownHourText.text = string.Format($"{hourIn.ToString("D3")}<size={config.hrSize}>Hr</size>");
                    countDownMinuteText.text = minute.ToString("D2");
                    // The flag keeps a single heartbeat coroutine running across frames.
                    if (!beating)
                    {
                        beating = true;
                        heartBeatCoroutine = StartCoroutine("HeartBeat");
                    }

                    OnUpdate_CountDownTimeProgress();
                    
                    // Below the warning hour, the hour, minute and colon texts switch to the
                    // configured time colour.
                    if (hourIn < config.warningHour)
                    {
                        countDownHourText.color = config.timeColor;
                        countDownMinuteText.color = config.timeColor;
                        colon.color = config.timeColor;
                    }

                    // At zero the heartbeat stops and the stop animation plays. The rest of this
                    // frame's update, including the day labels, is skipped.
                    if (seconds <= 0)
                    {
                        beating = false;
                        StopCoroutine(heartBeatCoroutine);
                        beatOutline.Play(("HUDanim_status_stopbeat"), 0, 0);
                        OnCountDownComplete();
                        return;
                    }

                    // A strong beat fires once the hour count drops more than hoursPerPulse below
                    // the last beat. With hoursPerPulse 10 and the cache at 120, hour 109 triggers
                    // it and moves the cache to 109.
                    if (countDownCache - hourIn > config.hoursPerPulse)
                    {
                        StartStrongHeartBeat();
                        strongBeatEvent?.Invoke();
                        countDownCache = hourIn;
                    }
                }
                else
                {
                    countDownHud.gameObject.SetActive(false);
                    countDownProgressRoot.SetActive(false);
                }
            }

            #region DayHUdUpdate

            var day = TimeService.GetCurrentDay();
            // dayCache starts at 0, so the label is first written when a nonzero day is read.
            if (dayCache != day)
            {
                stringBuilder.Clear();
                stringBuilder.Append(("Day "));
                stringBuilder.Append(day);
                dayLabel.text = stringBuilder.ToString();
                dayCache = day;
            }
            
            var hour = TimeService.GetCurrentHour();
            var minutes = TimeService.GetCurrentMinutes();
            if (hourCache != hour || minutesCache != minutes)
            {
                hourText.text = hour.ToString(("D2"));
                minuteText.text = minutes.ToString(("D2"));
                hourCache = (int)hour;
                minutesCache = (int)minutes;
            }
            #endregion

            if (SingletonData.GameSetting.isBELNEZA)
            {
                // Remaining time is in seconds, so 299.5 gives 4 min 59 s. The panel shows only
                // while whole minutes are below 5, and SetActive is only called when that state
                // changes.
                float rt = GameWorldBase.Instance.BELNEZACountDownTime;
                int min = (int)rt / 60;
                int sec = (int)rt % 60;
                countDownTime.text = min.ToString("D2") + ":" + sec.ToString("D2");

                if (BELNEZACountDown.activeSelf != min < 5)
                {
                    BELNEZACountDown.SetActive(min < 5);
                }
            }

            if (CharacterAttributeSystem.Instance != null)
            {
                // Entering DeadWeak resets the bar to full, pauses the theme and starts the
                // night-weak FMOD event under the key heartBeat with zombie at 0. Leaving it drops
                // that instance and resumes the theme. The activeSelf checks make each of these
                // happen once per transition.
                if (GameWorldBase.Instance.anling.SpecialState is DeadWeak)
                {
                    if (!timeProgressRoot.activeSelf)
                    {
                        timeProgressBar.fillAmount = 1;
                        timeProgressRoot.SetActive(true);
                        SoundService.PauseTheme(true);
                        eventInstance = SoundPlayer.PlayWith2DInstance("heartBeat", "event:/BGM/GameEvent/NightWeak",0);
                        eventInstance.setParameterByName("zombie", 0);
                    }

                    OnUpdate_TimeProgress();
                }
                else
                {
                    if (timeProgressRoot.activeSelf)
                    {
                        timeProgressRoot.SetActive(false);
                        timeProgressBar.fillAmount = 1;
                        SoundPlayer.DropInstance("heartBeat","event:/BGM/GameEvent/NightWeak");
                        SoundService.PauseTheme(false);
                    }
                }
            }

            UpdateDungeonClearDotProgress();
        }

        private void Initialize()
        {
            // Pushes each weather value to SwitchImage until this object is destroyed; the
            // _initialized flag ensures Start subscribes only once.
            CurrentWeatherState.ForEachAsync(SwitchImage, cancellationToken: gameObject.GetCancellationTokenOnDestroy());
            _initialized = true;
        }

        private void SwitchImage(WeatherStateType state)
        {
            imageWeather.sprite = GetWeatherSprite(state);
            imageWeather.SetNativeSize();
        }

        private void OnUpdate_TimeProgress()
        {
            var _countdown = nightWeakCountdown.Value;
            timeProgressBar.fillAmount = _countdown;
            eventInstance.setParameterByName("zombie", 1-_countdown);
            eventInstance.getVolume(out var vol);
            
            // If the event has gone silent while sound effects are audible, the instance is
            // dropped and restarted with the current zombie value.
            if (vol==0 && SoundConfig.SoundEffectVolume !=0)
            {
                SoundPlayer.DropInstance("heartBeat", "event:/BGM/GameEvent/NightWeak");
                eventInstance = SoundPlayer.PlayWith2DInstance("heartBeat", "event:/BGM/GameEvent/NightWeak", 0);
                eventInstance.setParameterByName("zombie", 1-_countdown);
            }

            // Keeps the theme paused for as long as the night-weak state lasts.
            if (!SoundService.CheckThemePaused())
            {
                SoundService.PauseTheme(true);
            }
        }

        private void OnUpdate_CountDownTimeProgress()
        {
            var _countdown = CountdownService.GetCountdownRemainTime("AnlingChoiceHumanCountdown");
            // 432000 seconds is 120 hours. An int divided by a float divides as float, so 216000
            // seconds remaining fills the bar to 0.5.
            var _maxRange = 432000f;
            var _Percent = _countdown / _maxRange;
            countDownProgressBar.fillAmount = _Percent;
        }
        
        private TimeRangePulse GetCurrentTimeRange()
        {
            // Whole hours left; at 0 the last configured range is used. Otherwise Single needs
            // exactly one range whose startHour is at or above the hour and whose endHour is below
            // it, and throws if none or several match.
            var curHr = CountdownService.GetCountdownRemainTime("AnlingChoiceHumanCountdown") / 3600; // 小时数
            if(curHr == 0) return config.timeRange.Last();
            return config.timeRange.Single(c => c.startHour >= curHr && c.endHour < curHr);
        }
        
        private  System.Collections.IEnumerator HeartBeat()
        {
            while (beating)
            {
                // Each beat scales the bar and its background up to 1.1 over 0.25 s and snaps them
                // back. It then waits the current range's heartFrequency before the next beat.
                countDownProgressBar.transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.25f);
                countDownProgressBarBg.transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.25f);
                yield return new WaitForSeconds(0.25f);
                countDownProgressBar.transform.localScale = Vector3.one;
                countDownProgressBarBg.transform.localScale = Vector3.one;
                yield return new WaitForSeconds(GetCurrentTimeRange().heartFrequency);
            }
        }

        /// <summary>
        /// Shows the first beat image and raises the StrongHeartBeat event. It then replays the
        /// animation three times, 1.5 s apart, while the caller continues without waiting.
        /// </summary>
        private async void StartStrongHeartBeat()
        {
            beatImage1.gameObject.SetActive(true);
            EventService.Trigger(("StrongHeartBeat"));
            for (int i = 0; i < 3; i++)
            {
                countDownProgressRoot.GetComponent<Animator>().Play(("StrongHeartBeat"),0,0);
                await Task.Delay(1500);
            }
        }
        
        public static void SetStrongHeartBeatEvent(Action action)
        {
            strongBeatEvent = action;
        }
        
        private void OnCountDownComplete()
        {
        }
        
        /// <summary>
        /// Storm reuses the rain sprite, and any unlisted state falls back to sunny.
        /// </summary>
        private Sprite GetWeatherSprite(WeatherStateType weatherStateType) => weatherStateType switch
        {
            WeatherStateType.Sun => sunnySprite,
            WeatherStateType.Cloudy => cloudSprite ,
            WeatherStateType.Rain => rainingSprite ,
            WeatherStateType.Storm => rainingSprite ,
            WeatherStateType.Fog => fogSprite ,
            _=> sunnySprite,
        };

        private void UpdateDungeonClearDotProgress()
        {
            var _day = TimeService.GetCurrentDay();

            // The blackboard int packs the day times 100, with today's count in the lower two
            // digits. When its day part differs from the current day, it is reset to (day % 300) *
            // 100 with a count of zero.
            if (BlackboardService.GetInt("SafeDungeonCountOneDay", 0) / 100 != _day)
            {
                var _value = (_day % 300) * 100;
                BlackboardService.SetInt("SafeDungeonCountOneDay", _value);
            }

            // For day 5, a stored 503 gives a count of 3, so the first three child dots are shown
            // and the rest hidden.
            var _curValue = BlackboardService.GetInt("SafeDungeonCountOneDay", 0) % 100;
            for (int i = 0; i < dungeonClearDotProgress.childCount; i++)
            {
                dungeonClearDotProgress.GetChild(i).gameObject.SetActive(i < _curValue);
            }

        }
    }
}

/*
 * Picks and plays a status dialogue line in response to named game events, using a table of
 * encoded rules for each event key. CallEvent rejects keys still on cooldown, records any status
 * carried in the pack (which may start or stop a duration timer), then tests each rule through
 * CheckEvent and CheckCondition and collects the priority data of those that pass. ProcessOutPut
 * picks the highest-priority match, checks CanTalk, and starts the Yarn line now or after a delay.
 * The key's cooldown starts only when that returns true, and OnUpdate ticks the static cooldown
 * and timer dictionaries every frame.
 */
using FMODUnity;
using SF;
using System.Collections.Generic;
using System.Threading.Tasks;
using Undying;
using Undying.EventBus;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/GameEventProcessorSystem", fileName = "GameEventProcessorSystem")]
    public class GameEventProcessor : Undying.GameSystem.GameSystemBase
    {
        /// <summary>
        /// Carries the context for one CallEvent: the enum fields are read by the *_type conditions
        /// and by attribute_level, and status drives the status record and the duration timers.
        /// </summary>
        public struct EventParaPack
        {
            public string[] t;
            public GameEventEnum.MemberType e_MemberType;
            public GameEventEnum.OrderType e_OrderType;
            public GameEventEnum.OrderRefuseType e_OrderRefuseType;
            public GameEventEnum.AttributeType e_AttributeType;
            public GameEventEnum.DailyBehaveType e_DailyBehaveType;
            public GameEventEnum.ShowType e_ShowType;
            public GameEventEnum.DyingType e_DyingType;
            public GameEventEnum.WeatherType e_WeatherType;
            public GameEventEnum.AttackBehaveType e_AttackBehaveType;
            public GameEventEnum.EnemyType e_EnemyType;
            public GameEventEnum.AttackType e_AttackType;
            public GameEventEnum.InteractType e_InteractType;
            public GameEventEnum.InteractMemberType e_InteractMemberType;
            public GameEventEnum.InterPhoneType e_InterPhoneType;
            public GameEventEnum.SceneInfoType e_SceneInfoType;
            /// <summary>
            /// A negative value skips all recording; for a key containing "status", 0 starts its
            /// duration timer and 1 stops it, and the value is stored for the *_status conditions.
            /// </summary>
            public int status;
        }

        /// <summary>
        /// Assigned in OnLoad.
        /// </summary>
        private static GameEventProcessor _instance;
        public static GameEventProcessor Instance => _instance;

        [Header("Event")]
        private Dictionary<string ,List<string>> dic_EventName_EventList = new Dictionary<string, List<string>>();
        #region TimeCount
        [Header("TimeCount")]
        private static Dictionary<string, float> dic_time = new Dictionary<string, float>();
        /// <summary>
        /// Timer keys double as condition names in CheckCondition, so these strings must match the
        /// rule text exactly.
        /// </summary>
        private const string timeKey_battleDuration = "battle_duration";
        private const string timeKey_idleDuration = "idle_duration";
        private const string timeKey_moveDuration = "move_duration";
        private const string timeKey_orderExecuteDuration = "order_execute_duration";
        private const string timeKey_autoExecuteDuration = "auto_execute_duration";
        private const string timeKey_showDuration = "show_duration";
        private const string timeKey_weatherRainDuration = "weather_rain_duration";
        private const string timeKey_battleBehaveDuration = "battle_behave_duration";
        #endregion

        #region Record
        [Header("Record")]
        private static Dictionary<string, int> dic_status = new Dictionary<string, int>();
        #endregion


        #region CD
        [Header("CD")]
        private static Dictionary<string, float> dic_Cd = new Dictionary<string, float>();

        #endregion

        #region LOAD
        /// <summary>
        /// Becomes the shared instance and wipes all static state, so nothing carries over from an
        /// earlier load.
        /// </summary>
        protected override void OnLoad()
        {
            _instance = this;
            dic_time.Clear();
            dic_Cd.Clear();
            dic_status.Clear();
            _tempKeyCd.Clear();
        }

        protected override void OnUnload()
        {
            dic_time.Clear();
            dic_Cd.Clear();
            dic_status.Clear();
            _tempKeyCd.Clear();
        }

        /// <summary>
        /// Cooldowns and duration timers both tick here.
        /// </summary>
        protected override void OnUpdate()
        {
            OnUpdateCD();
            OnUpdateTime();
        }
        #endregion



        #region init.

        private void Init()
        {

        }


        private void Clear()
        {

        }
        #endregion

        #region CD
        /// <summary>
        /// Event keys currently on cooldown, kept beside dic_Cd so the update loop can walk them by
        /// index while removing.
        /// </summary>
        private List<string> _tempKeyCd = new List<string>();

        /// <summary>
        /// Seconds a key stays blocked after it produces a line; at the default 5 and 60 frames per
        /// second that is about 300 updates.
        /// </summary>
        [SerializeField] private float generalCD = 5f;

        private void OnUpdateCD()
        {
            // Walks backwards so removing the current entry shifts no entry still to be visited;
            // StartCD only runs for keys not already cooling, so Remove(id) drops this same slot.
            for(int i = _tempKeyCd.Count - 1; i >= 0; i--)
            {
                string id = _tempKeyCd[i];
                // Uses scaled delta time, so cooldowns stop counting while the time scale is 0.
                dic_Cd[id] -= Time.deltaTime;

                if(dic_Cd[_tempKeyCd[i]] <= 0)
                {
                    Debug.Log("[GameEventProcess] Remove CD" + id);
                    dic_Cd.Remove(id);
                    _tempKeyCd.Remove(id);
                }
            }
        }

        private bool CheckHeadCanUse_CD(string id)
        {
            if (dic_Cd.ContainsKey(id))
            {
                Debug.LogFormat("[GameEventProcess] {0} In Cd : {1}", id, dic_Cd[id]);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Overwrites any entry and appends the key; CallEvent only gets here after
        /// CheckHeadCanUse_CD found the key free, so the list holds no duplicates.
        /// </summary>
        private void StartCD(string id)
        {
            dic_Cd[id] = generalCD;
            _tempKeyCd.Add(id);
        }
        #endregion

        #region TimeCount
        /// <summary>
        /// Walks a copy of the keys, since assigning through the indexer modifies the dictionary.
        /// </summary>
        private void OnUpdateTime()
        {
            // Timers count up from 0 with scaled delta time, so they do not advance while the time
            // scale is 0.
            foreach (string key in new List<string>(dic_time.Keys))
            {
                dic_time[key] += Time.deltaTime;
            }
        }
        /// <summary>
        /// Maps a status key to its duration timer: status 0 resets the timer to 0 and starts it, 1
        /// removes it, anything else logs an error. Status keys outside the eight listed, such as
        /// daily_behave_status, get no timer.
        /// </summary>
        private static void RegistTimer(string key, int status)
        {
            void SetTimer(string _key, int _status)
            {
                if (status == 0)
                {
                    AddTime(_key);
                }
                else if (status == 1)
                {
                    RemoveTime(_key);
                }
                else
                {
                    Error("Timer Status Error" + _key + "," + status);
                }
            }


            switch (key)
            {
                case "battle_status":
                    SetTimer(_key: timeKey_battleDuration, _status: status);
                    break;
                case "idle_status":
                    SetTimer(_key: timeKey_idleDuration, _status: status);
                    break;
                case "move_status":
                    SetTimer(_key: timeKey_moveDuration, _status: status);
                    break;
                case "order_execute_status":
                    SetTimer(_key: timeKey_orderExecuteDuration, _status: status);
                    break;
                case "auto_execute_status":
                    SetTimer(_key: timeKey_autoExecuteDuration, _status: status);
                    break;
                case "show_status":
                    SetTimer(_key: timeKey_showDuration, _status: status);
                    break;
                case "weather_status":
                    SetTimer(_key: timeKey_weatherRainDuration, _status: status);
                    break;
                case "battle_behave_status":
                    SetTimer(_key: timeKey_battleBehaveDuration, _status: status);
                    break;
            }
        }
        private static void AddTime(string key)
        {
            // Restarting a running timer sets it back to 0 rather than keeping its time.
            dic_time[key] = 0;
        }
        private static void RemoveTime(string key)
        {
            dic_time.Remove(key);
        }
        /// <summary>
        /// A stopped or never-started timer reads as 0, so a duration threshold of 0 still passes.
        /// </summary>
        private static float GetTime(string key)
        {
            if (dic_time.ContainsKey(key))
            {
                return dic_time[key];
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region Record
        /// <summary>
        /// Only keys containing "status" are recorded; for example battle_status with status 0
        /// stores 0 and starts battle_duration from 0.
        /// </summary>
        private void RegistRecord(string key, EventParaPack paraPack)
        {
            if(paraPack.status < 0)
            {
                return;
            }
            if (key.Contains("status"))
            {
                SetStatus(key, paraPack.status);
                RegistTimer(key, paraPack.status);
            }
        }

        private static void SetStatus(string key, int value)
        {
            dic_status[key] = value;
        }
        /// <summary>
        /// An unseen key is stored and returned as 1, the same value that stops a timer, so a
        /// *_status:1 condition passes before any status was recorded.
        /// </summary>
        private static int GetStatus(string key)
        {
            if (dic_status.ContainsKey(key))
            {
                return dic_status[key];
            }
            else
            {
                SetStatus(key, 1);
                return 1;
            }
        }
        #endregion

        #region Key EVENT CheckEvent And CallBack

        [Header("Condition")]
        [SerializeField]
        private float maxmimumDistance = 10f;

        /// <summary>
        /// Priority fields of each rule that passed in the current CallEvent; cleared and refilled
        /// on every call.
        /// </summary>
        private List<string[]> list_priority = new List<string[]>() ;
        /// <summary>
        /// The cooldown check runs before recording, so a call for a key on cooldown updates no
        /// status or timer. The record is written before rules are tested, so a rule already sees
        /// the status carried by this same call.
        /// </summary>
        public void CallEvent(string key, EventParaPack paraPack, float talkDelay = 0.0f, UnityAction callBack = null)
        {
            if (CheckHeadCanUse_CD(key) == false)
            {
                return;
            }

            RegistRecord(key, paraPack);

            // Each entry is one encoded rule; CheckEvent describes its layout.
            List<string> keys = GetEvents(key);

            if(keys == null || keys.Count == 0)
            {
                return;
            }

            list_priority.Clear();

            for (int i = 0;i < keys.Count;i ++)
            {
                if (CheckEvent(keys[i], paraPack, out string[] priInfo))
                {
                    list_priority.Add(priInfo);
                }
            }

            // A failed CanTalk check returns false here, so no cooldown starts and the key can
            // fire again on the next call.
            if (ProcessOutPut(callBack ,talkDelay))
            {
                StartCD(key);
            }

        }

        /// <summary>
        /// Looks the key up in the loaded talk data and returns its rule strings, or logs a warning
        /// and returns null when the lookup gives null.
        /// </summary>
        private List<string> GetEvents(string eventKey)
        {
            var targetTalkData = GameDataSystem.Instance.GameEventTalkData[eventKey];
            if (targetTalkData != null)
            {
                return targetTalkData.list_content;
            }
            else
            {
                SLog.Warning("[GameEventProcessor]", "Can not Find EVENT Name {" + eventKey + "} in Dictonary");
                return null;
            }
        }


        [Header("Translate")]
        private const char char_1 = ';';
        private const char char_2 = ',';
        private const char char_3 = ':';








        /// <summary>
        /// A rule looks like "battle_duration:10,trigger_role:2;p:5,dialog_yarn:Node": the part
        /// before ';' holds name:value conditions, all of which must pass, and the part after holds
        /// the priority and output fields handed out in _priInfo. The first failing condition ends
        /// the check. Every rule needs a ';' and every condition a ':'.
        /// </summary>
        private static bool CheckEvent(string _eventName,EventParaPack paraPack, out string[] _priInfo)
        {
            string[] segments = _eventName.Split(char_1);
            string[] condition = segments[0].Split(char_2);
            string[] priInfo = segments[1].Split(char_2);//优先级等信息
            for (int i = 0; i < condition.Length; i++)
            {
                string[] splitCondition = condition[i].Split(char_3);
                string _condition = splitCondition[0];
                string _para = splitCondition[1];

                if (!CheckCondition(_condition, _para, paraPack))
                {
                    _priInfo = null;
                    return false;

                }
            }
            _priInfo = priInfo;
            return true;
        }
        /// <summary>
        /// Returns whether one condition holds; an unrecognized name returns false, which rejects
        /// the whole rule.
        /// </summary>
        private static bool CheckCondition(string _condition, string _para, EventParaPack paraPack)
        {
            switch (_condition)
            {
                //Time
                case timeKey_battleDuration:
                    {
                        // Duration conditions pass once the timer reaches the value:
                        // battle_duration:10 fails at 9.5 seconds and passes at 10 seconds or
                        // more.
                        float result = GetTime(timeKey_battleDuration);
                        return CompareResult(_condition, result, ToFloat(_para));
                    }
                case timeKey_idleDuration:
                    {
                        float result = GetTime(timeKey_idleDuration);
                        return CompareResult(_condition, result, ToFloat(_para));
                    }
                case timeKey_moveDuration:
                    {
                        float result = GetTime(timeKey_moveDuration);
                        return CompareResult(_condition, result, ToFloat(_para));
                    }
                case timeKey_orderExecuteDuration:
                    {
                        float result = GetTime(timeKey_orderExecuteDuration);
                        return CompareResult(_condition, result, ToFloat(_para));
                    }
                case timeKey_autoExecuteDuration:
                    {
                        float result = GetTime(timeKey_autoExecuteDuration);
                        return CompareResult(_condition, result, ToFloat(_para));
                    }
                case timeKey_showDuration:
                    {
                        float result = GetTime(timeKey_showDuration);
                        return CompareResult(_condition, result, ToFloat(_para));
                    }
                case timeKey_weatherRainDuration:
                    {
                        float result = GetTime(timeKey_weatherRainDuration);
                        return CompareResult(_condition, result, ToFloat(_para));
                    }
                case timeKey_battleBehaveDuration:
                    {
                        float result = GetTime(timeKey_battleBehaveDuration);
                        return CompareResult(_condition, result, ToFloat(_para));
                    }

                //InGame
                case "mom_stage":
                    {
                        // Compared as exact text, so the rule value must be the enum's integer
                        // form, such as "2".
                        int result = (int)MotherPerformStateService.GetMotherVirusState();
                        return CheckResult(_condition, result.ToString(), _para);
                    }
                case "child_mood":
                    {
                        IPlayer cody = CharacterService.GetCody();
                        if(cody is null)
                        {
                            return false;
                        }
                        // The float is compared through its ToString text, so a value of 1 matches
                        // "1" while 1.5 only matches "1.5".
                        float result = cody.GetAttributeValue("PressureDirection");
                        return CheckResult(_condition, result.ToString(), _para);
                    }
                case "game_day":
                    {
                        int result = TimeService.GetCurrentDay();
                        return CheckResult(_condition, result.ToString() , _para);
                    }
                case "game_hour":
                    {
                        uint currentHour = TimeService.GetCurrentHour();
                        return CheckResult(_condition, currentHour.ToString(), _para);
                    }

                case "attribute_level":
                    {
                        // Reads the attribute named by the pack's enum from the member it names;
                        // any other member leaves value at 0, which lands in band 4.
                        string attKey = paraPack.e_AttributeType.ToString();
                        float value = 0f;
                        switch (paraPack.e_MemberType)
                        {
                            case GameEventEnum.MemberType.Anling:
                                value = AnlingService.GetAttributeValue(attKey);
                                break;
                            case GameEventEnum.MemberType.Cody:
                                value = CodyService.GetAttributeValue(attKey);
                                break;
                        }

                        int result;

                        // Bands the value: above 50 gives 0, above 20 gives 1, above 5 gives 2,
                        // above 0 gives 3, exactly 0 gives 4, negative gives -1. For example 12
                        // gives 2 and must match the rule text "2".
                        if (value > 50)
                        {
                            result = 0;
                        }
                        else if (value > 20)
                        {
                            result = 1;
                        }
                        else if (value > 5)
                        {
                            result = 2;
                        }
                        else if (value > 0)
                        {
                            result = 3;
                        }
                        else if (value == 0)
                        {
                            result = 4;
                        }
                        else
                        {
                            result = -1;
                        }

                        return CheckResult(_condition, result.ToString(), _para);
                    }
                case "level_id":
                    {
                        // Compares the current level id as text.
                        string result = GameRuntime.currentLevelId;
                        return CheckResult(_condition, result.ToString(),_para);
                    }




                case "dream_id":
                    {
                        // Also compares the current level id, so dream_id:X passes in exactly the
                        // cases where level_id:X does.
                        string result = GameRuntime.currentLevelId;
                        return CheckResult(_condition, result.ToString(),_para);
                    }








                //DataTag
                case "trigger_role":
                    {
                        // Enum conditions compare the pack field's integer value; a 0 field is
                        // logged as unset, but the comparison still runs, so a rule value of 0 can
                        // match it.
                        int result = (int)paraPack.e_MemberType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition,result,ToInt(_para));
                    }

                case "order_type":
                    {
                        int result = (int)paraPack.e_OrderType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition,result, ToInt(_para));
                    }
                case "order_execute_type":
                    {
                        // Reads e_OrderType, as order_type and auto_execute_type do, so all three
                        // compare the same field.
                        int result = (int)paraPack.e_OrderType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "order_refuse_type":
                    {
                        int result = (int)paraPack.e_OrderRefuseType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "auto_execute_type":
                    {
                        int result = (int)paraPack.e_OrderType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "attribute_type":
                    {
                        int result = (int)paraPack.e_AttributeType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "daily_behave_type":
                    {
                        int result = (int)paraPack.e_DailyBehaveType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "show_type":
                    {
                        int result = (int)paraPack.e_ShowType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "dying_type":
                    {
                        int result = (int)paraPack.e_DyingType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "weather_type":
                    {
                        int result = (int)paraPack.e_WeatherType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "battle_behave_type":
                    {
                        int result = (int)paraPack.e_AttackBehaveType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "battle_opponent_type":
                    {
                        int result = (int)paraPack.e_EnemyType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "battle_attack_type":
                    {
                        int result = (int)paraPack.e_AttackType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "interact_type":
                    {
                        int result = (int)paraPack.e_InteractType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "interact_target_type":
                    {
                        int result = (int)paraPack.e_InteractMemberType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "interphone_type":
                    {
                        int result = (int)paraPack.e_InterPhoneType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }
                case "level_event_type":
                    {
                        int result = (int)paraPack.e_SceneInfoType;
                        CheckPara_Enum(_condition, result);
                        return CheckResult(_condition, result, ToInt(_para));
                    }


                case "battle_status":
                case "idle_status":
                case "move_status":
                case "order_execute_status":
                case "auto_execute_status":
                case "daily_behave_status":
                case "show_status":
                case "weather_status":
                case "dream_status":
                case "battle_behave_status":
                case "interact_status":
                case "level_event_status":
                case "enterLevelStatus":
                    {
                        // Status conditions read the recorded value, which defaults to 1, and need
                        // an exact integer match.
                        int status = GetStatus(_condition);
                        return CheckResult(_condition, status, ToInt(_para));                        
                    }
            }

            return false;
        }

        #endregion

        #region Compare
        /// <summary>
        /// Exact text match; mismatches are passed to PassCondition, which does nothing.
        /// </summary>
        private static bool CheckResult(string condition, string result, string require)
        {
            if (result != require)
            {
                PassCondition(condition, result, require);
                return false;
            }
            return true;
        }

        private static bool CheckResult(string condition, int result, int require)
        {
            if (result != require)
            {
                PassCondition(condition, result.ToString(), require.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes when the measured value is at least the required one.
        /// </summary>
        private static bool CompareResult(string condition, float result, float require)
        {
            if (result < require)
            {
                PassCondition(condition, result.ToString(), require.ToString());
                return false;
            }
            return true;
        }

        private static void PassCondition(string condition, string result, string require)
        {
        }

        #endregion





        #region LastProcess
        /// <summary>
        /// Picks the entry whose first field holds the highest number after ':'; ties keep the
        /// earlier entry because the test is strictly greater, and only values above -1 can win.
        /// The winner's second field gives the output type and its content.
        /// </summary>
        private bool ProcessOutPut(UnityAction callBack, float talkDelay)
        {
            if (list_priority.Count == 0)
            {
                return false;
            }

            int maxPri = -1;
            float maxPriValue = -1;

            for (int i = 0; i < list_priority.Count; i++)
            {
                string[] priorityInfo = list_priority[i];
                // For fields {"p:5","dialog_yarn:Node"} this reads "5"; an unparsable value counts
                // as 0.
                string pri = priorityInfo[0].Split(char_3)[1];

                if (ToFloat(pri) > maxPriValue)
                {
                    maxPri = i;
                    maxPriValue = ToFloat(pri);
                }
            }

            if (maxPri < -1) return false;

            string[] priInfo = list_priority[maxPri][1].Split(char_3);

            // Swaps in the empty local callback when none was given.
            if (callBack == null)
            {
                callBack = CallBack;
            }
            
            // CanTalk runs only after a rule is chosen; a false result returns without starting
            // the key's cooldown.
            if(CanTalk() == false)
            {
                return false;
            }
            // Only dialog_yarn produces output; any other type leaves the switch and still returns
            // true, which starts the cooldown.
            switch (priInfo[0])
            {
                case "dialog_yarn":
                    {
                        string content = priInfo[1];

                        // Loads the Yarn program synchronously by waiting on the load handle,
                        // blocking this frame until it completes.
                        YarnProgram yarn = PureSingleton<SAssetsManager>.Instance.LoadAsset<YarnProgram>("Assets/_GameAssets/Groups/Language/Yarn/StatusTalk.yarn").WaitForCompletion();

                        if (talkDelay > 0.0f)
                        {
                            // The callback is passed on and invoked once the line starts.
                            DelayTalk(talkDelay, yarn, content, callBack);
                        }
                        else
                        {
                            // content is the node title handed to the dialogue system.
                            DialogueSystem.Instance.FastStart(_bubbleTalkData, yarn, content);
                            callBack?.Invoke();
                        }


                        break;
                    }

            }
            return true;
        }
        private void CallBack()
        {

        }
        /// <summary>
        /// Counts unscaled time, so the delay elapses even while the time scale is 0; CanTalk is
        /// not checked again when the delay ends.
        /// </summary>
        private async void DelayTalk(float talkDelay, YarnProgram yarn, string title, UnityAction _callBack)
        {
            float timer = 0;
            while (timer < talkDelay)
            {
                timer += Time.unscaledDeltaTime;
                await Task.Yield();
            }
            DialogueSystem.Instance.FastStart(_bubbleTalkData, yarn, title);
            _callBack?.Invoke();
        }
        /// <summary>
        /// Refuses a line in move mode, while Anling is mad, when Cody is missing or has a non-zero
        /// SicknessFlag, when Anling is missing, when the two are at least maxmimumDistance apart,
        /// or while any dialog is showing; checks run in that order and stop at the first failure.
        /// </summary>
        private bool CanTalk()
        {
            if (isMoveMode.Value)
            {
                return false;
            }

            if(CharacterService.GetAnling() is IAnling anling && anling.IsMad)
            {
                return false;    
            }


            IPlayer cody =  CharacterService.GetCody();
            if(cody is null)
            {
                return false;
            }
            if(cody.GetAttributeValue("SicknessFlag") != 0)
            {
                return false;
            }



            IPlayer anlingNew = CharacterService.GetAnling();
            if(anlingNew is null|| cody is null)
            {
                return false;
            }
            if (Vector3.Distance(anlingNew.Position, cody.Position) >= maxmimumDistance)
            {
                return false;
            }

            if (GameUI.Instance.Dialog.ShowingDialogCount > 0)
            {
                return false;
            }

            return true;
        }


        #endregion

        #region String Translate
        /// <summary>
        /// Read by CanTalk; true blocks every line.
        /// </summary>
        [SerializeField] private UnityAtoms.BaseAtoms.BoolVariable isMoveMode;

        /// <summary>
        /// Passed to every FastStart call.
        /// </summary>
        [SerializeField] private BubbleTalkData _bubbleTalkData;




        /// <summary>
        /// Logs an error for 0, the default of an unset pack field; callers ignore the returned
        /// bool.
        /// </summary>
        private static bool CheckPara_Enum(string _condition, int para)
        {
            if (para == 0)
            {
                Error("Enum ParaPack " + _condition + " Has not Set");
                return false;
            }
            return true;
        }
        /// <summary>
        /// A parse failure logs and yields 0, so a malformed rule value compares as 0.
        /// </summary>
        private static int ToInt(string _para)
        {
            if (int.TryParse(_para, out int _result))
            {
                return _result;
            }
            Error(_para + " Can not Convert To Int");
            return 0;
        }

        private static float ToFloat(string _para)
        {
            if (float.TryParse(_para, out float _result))
            {
                return _result;
            }
            Error(_para + " Can not Convert To Float");
            return 0;
        }
        private const string _tag = "[GameEventProcessor] ";
        private static void Error(string text)
        {
            Debug.LogError(_tag + text);
        }
        #endregion
    }
}

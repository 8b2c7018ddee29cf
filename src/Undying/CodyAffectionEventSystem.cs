/*
 * Decides when a Cody affection dialogue may start, queues it to the performance system, and shows
 * the inform text for affection changes. On load it installs its handlers into
 * CodyAffectionEventService and listens for the FoundCody event. CallEvent_Check and
 * CallKillBadNpcEvent filter events by quest and party conditions. When the UI is busy they park
 * the event in tempYarnName, and OnUpdate queues it once CanStartYarn turns true; only one event
 * is parked, and a newer one replaces it. StartYarn records the event as happened and opens the
 * Yarn dialog on the node named after the enum value.
 */
using System.Threading.Tasks;
using UnityEngine;
using Undying.GameSystem;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using UnityEngine.Serialization;
using UnityAtoms.BaseAtoms;
using System;
using SF;
using Undying.Service;
using Undying.GameCharacter.Performance;
using Undying.World;

namespace Undying
{
    /// <summary>
    /// 跳劇情
    /// 用codyAffectionID決定換哪個劇情來跳，
    /// 之所以拉出來寫的原因是因為會跳劇情時不只Codyuser可以跳，水泥草怪物也可以跳
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/CodyAffectionEventSystem", fileName = "CodyAffectionEventSystem")]
    public class CodyAffectionEventSystem : GameSystemBase
    {
        /// <summary>
        /// Quest task that must be Running or Complete before CallEvent_Check does anything, unless
        /// ignoreQuest is passed.
        /// </summary>
        [SerializeField]
        private string taskId_arriveTown = "TaskID_TransportTown";
        
        private const string TAG = "[CodyAffectionEvent]";
        private const string yarnTitle = "Yarn_CodyAffectionEvent_";

        /// <summary>
        /// Read by CanStartYarn; while it is true, no dialogue starts and new events are parked
        /// instead.
        /// </summary>
        [SerializeField] private BoolVariable isBattle;
        [HeaderAttribute("QuestCondition")]
        [SerializeField]
        private QuestGraph quest;
        [Header("Debug")]
        [SerializeField]
        private bool outLog = false;
        [SerializeField]
        private CodyAffectionEventName debugAffectionEvent;
        /// <summary>
        /// Runs the full check path for the event chosen in the Inspector, quest gate included.
        /// </summary>
        public void Debug_CallEvent()
        {
            CallEvent_Check(debugAffectionEvent);
        }
        /// <summary>
        /// 判斷是否可以響應新對白
        /// </summary>
        private bool CanStartYarn
        {
            get
            {
                //戰鬥條件
                if (isBattle.Value) return false;
                // A missing GameUI instance counts as no dialog showing.
                bool dialogCheck = GameUI.Instance != null && GameUI.Instance.CheckAnyDialogShowing();
                bool windowCheck = UI.UISystem.CheckAnyModalWindowShowed();
                bool movieCheck = MovieMask.Instance.IsMovieMode;
                bool gameStateMainMenu = GameStateService.CurrentGameState == GameState.MainMenu;
                bool gameStateGameRecord = GameStateService.CurrentGameState == GameState.DataRecord;
                // Any one of these blocks the start, and callers then park the event in
                // tempYarnName rather than dropping it.
                if (dialogCheck || windowCheck || movieCheck || gameStateMainMenu || gameStateGameRecord)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 用來存下可以直接跳生成時的對白id，
        /// 要判別是直接跳還是等到一定條件發生時跳
        /// </summary>
        private CodyAffectionEventName tempYarnName;

        /// <summary>
        /// 用來判斷是否有跳過到移動地圖的對白，進入場景後會跳對應的劇情
        /// </summary>
        private bool spe_unlockByMapTravel;
        private string spe_level;

        protected override void OnLoad()
        {
            // null_ marks that no event is parked; OnUpdate acts only while tempYarnName differs
            // from it.
            tempYarnName = CodyAffectionEventName.null_;
            CodyAffectionEventService.CallAffectionEventImpl = CallEvent_Check;

            CodyAffectionEventService.ChangeCodyAffectionImpl = ChangeCodyAffection;
            CodyAffectionEventService.CallKillBadNpcEventImpl = CallKillBadNpcEvent;
            // Paired with the UnRegister in OnUnload so the handler is detached when the system
            // unloads.
            EventService.Register("FoundCody", FoundCodyEvent);
        }

        protected override void OnUnload()
        {
            EventService.UnRegister("FoundCody", FoundCodyEvent);
        }



        /// <summary>
        /// 偵測主角是否已經轉場完成，轉場完成後才跳劇情
        /// </summary>
        protected async override void OnStartRunning()
        {
            // While the flag is set, waits frame by frame until the player has spawned, then fires
            // the map-travel event with the quest gate skipped. The flag is cleared only when both
            // main and partner players exist; otherwise it stays set for a later start.
            if (spe_unlockByMapTravel)
            {
                while (!GameStateService.PlayerSpawned)
                {
                    await Task.Yield();
                }
                if (CharacterService.GetMainPlayer() != null && CharacterService.GetPartnerPlayer() != null)
                {
                    CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.UnlockByMapTravel, true);
                    spe_unlockByMapTravel = false;
                }
            }
        }

        #region Update
        protected override void OnUpdate()
        {
            //如果有可跳過來的對白，在Update中判斷其他條件式，
            if (tempYarnName != CodyAffectionEventName.null_ && CanStartYarn)
            {
                // Copied into a local so the lambda captures this value and not the field, which
                // is cleared a few lines below.
                var eventName = tempYarnName;
                // The first delegate starts the dialogue; the second returns true once the Yarn
                // conversation dialog is no longer showing.
                var param = new CustomPerformance(
                    () => { StartYarn(eventName); },
                    () => { return !GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation"); },
                    null, null);
                // With no PerformanceSystem instance nothing is queued, yet tempYarnName is still
                // cleared below, so the parked event is gone.
                if (PerformanceSystem.Instance != null)
                    PerformanceSystem.Instance.AddPerformanceToQueue(param);
                //強制在這邊清空對白ID，這個就會被跳過去掉了
                tempYarnName = 0;
            }
        }
        #endregion

        #region Check
        public async void CallEvent_Check(CodyAffectionEventName eventName, bool ignoreQuest = false)
        {
            //先檢查是否進入檢查範圍
            if (!ignoreQuest && !quest.CheckTaskState(taskId_arriveTown, QuestState.Complete) && !quest.CheckTaskState(taskId_arriveTown, QuestState.Running))
            {
                OutPutLog("Quest Not Passed :" + eventName.ToString());
                return;
            }

            IMainPlayer mPlayer = CharacterService.GetMainPlayer();
            // Polls once per frame until a main player exists; because the method is async void,
            // callers continue without waiting.
            while (mPlayer == null)
            {
                mPlayer = CharacterService.GetMainPlayer();
                await Task.Yield();
            }

            // Proceeds only when the main player is the Cody member type, a partner exists, Cody
            // has not left, and Anling, if it is an IAnling, is not mad. Otherwise the event is
            // dropped without being parked.
            if (mPlayer.GetMemberType() != CharacterConstants.MEMBER_TYPE_CODY ||
                CharacterService.GetPartnerPlayer() == null ||
                GameCharacter.CodyService.HasLeave ||
                (CharacterService.GetAnling() is IAnling aling && aling.IsMad))
            {
                return;
            }


            //先等一秒再進入正式判定
            switch (eventName)
            {
                // The map-travel and sword-pickup events first wait about one second of scaled
                // frame time, for example roughly 60 frames at 60 fps. If Time.timeScale is 0,
                // deltaTime stays 0 and the wait does not end until time resumes.
                case CodyAffectionEventName.UnlockByMapTravel:
                    {
                        var timer = 0f;
                        while (timer < 1f)
                        {
                            timer += Time.deltaTime;
                            await Task.Yield();
                        }
                        break;
                    }
                case CodyAffectionEventName.AnlingPickUpSword:
                    {
                        var timer = 0f;
                        while (timer < 1f)
                        {
                            timer += Time.deltaTime;
                            await Task.Yield();
                        }
                        break;
                    }
                case CodyAffectionEventName.Touching:
                    {
                        // Touching resolves to the first of Kissed or Cuddled not yet in the
                        // happened list, falling back to HugBehind. For example, if Kissed has
                        // happened but Cuddled has not, it becomes Cuddled.
                        var isKissed = GameWorldBase.Instance.GetAffectionEvent.list_affectionEvent.Contains((int)CodyAffectionEventName.Kissed);
                        var isCuddled = GameWorldBase.Instance.GetAffectionEvent.list_affectionEvent.Contains((int)CodyAffectionEventName.Cuddled);
                        if (!isKissed)
                            eventName = CodyAffectionEventName.Kissed;
                        else if (!isCuddled)
                            eventName = CodyAffectionEventName.Cuddled;
                        else
                            eventName = CodyAffectionEventName.HugBehind;
                        break;
                    }
            }

            var needCheck = false;
            // Holds event enum values as ints. StartYarn adds to it, so it records which events
            // have already played.
            var happendList = GameWorldBase.Instance.GetAffectionEvent.list_affectionEvent;

            switch (eventName)
            {
                // The four leave-home events and HugBehind skip the already-happened test and can
                // play repeatedly.
                case CodyAffectionEventName.ClortoLeaveHome_1:
                case CodyAffectionEventName.ClortoLeaveHome_2:
                case CodyAffectionEventName.ClortoLeaveHome_3:
                case CodyAffectionEventName.ClortoLeaveHome_4:
                    needCheck = true;
                    break;
                case CodyAffectionEventName.HugBehind:
                    needCheck = true;
                    break;
                default:
                    {
                        // Any other event is dropped, with a log line, once its value is in the
                        // happened list.
                        if (!happendList.Contains((int)eventName))
                            needCheck = true;
                        else
                            OutPutLog("AlreadyHappend:" + eventName.ToString());
                        break;
                    }
            }

            if (needCheck)
            {
                // A busy UI parks the event and overwrites any event already parked, which the log
                // line reports.
                if (!CanStartYarn)
                {
                    OutPutLog("New Event:" + eventName.ToString() + ",Replace:" + tempYarnName.ToString());
                    tempYarnName = eventName;
                }
                else
                {
                    var param = new CustomPerformance(
                        () => { StartYarn(eventName); },
                        () => { return !GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation"); },
                        null, null);

                    if (PerformanceSystem.Instance != null)
                        PerformanceSystem.Instance.AddPerformanceToQueue(param);
                }
            }
        }
        #endregion

        #region EventCall
        private void StartYarn(CodyAffectionEventName eventName)
        {

            OutPutLog("Start Yarn: " + eventName.ToString());

            string yarnNode = eventName.ToString();

            // Loaded by asset path on every call, with WaitForCompletion making the load
            // synchronous before the null check.
            YarnProgram program = SAssetsManager.Instance.LoadAsset<YarnProgram>("Assets/_GameAssets/Groups/Language/Yarn/Yarn_CodyAffectionEvent.yarn").WaitForCompletion();

            if (program == null)
                return;

            // Recorded as happened only after the program loads, so a failed load leaves the event
            // eligible to fire again.
            GameWorldBase.Instance.GetAffectionEvent.list_affectionEvent.Add((int)eventName);

            // The node name is the enum name, so every event value that can reach here needs a
            // matching node in this Yarn program.
            GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(program, yarnNode, false);
        }
        #endregion

        #region EventListener
        private void OutPutLog(string content)
        {
            if (outLog)
                UnityEngine.Debug.Log(TAG + " " + content);
        }
        private void FoundCodyEvent(object[] args)
        {
            // An index from 1 to 4 maps to ClortoLeaveHome_1 to ClortoLeaveHome_4; any other value
            // calls nothing.
            var closeToLeaveHomeHappened = Undying.GameCharacter.CodyService.GetLeaveHomeAffectionIndex();
            Debug.Log($"[CodyAffectionSystem] leaveHome Index : {closeToLeaveHomeHappened}");
            switch (closeToLeaveHomeHappened)
            {
                case 1:
                    CallEvent_Check(CodyAffectionEventName.ClortoLeaveHome_1);
                    break;
                case 2:
                    CallEvent_Check(CodyAffectionEventName.ClortoLeaveHome_2);
                    break;
                case 3:
                    CallEvent_Check(CodyAffectionEventName.ClortoLeaveHome_3);
                    break;
                case 4:
                    CallEvent_Check(CodyAffectionEventName.ClortoLeaveHome_4);
                    return;
            }
        }

        /// <summary>
        /// Picks an inform ID and translated text from whether Cody is close to leaving home, the
        /// sign of delta, and its size band: (0, 5], (5, 10] or above 10. Example: delta -7 while
        /// not close to leaving gives AffectionDownMedium with the safe/DropMid/&lt;type&gt; text.
        /// </summary>
        private void ChangeCodyAffection(float delta, CodyChangeAffectionInformType type)
        {
            string inputCid = "";
            string inputStateCid = "";

            // Exactly zero gives the Keep text. A NaN delta fails every band test, so both strings
            // stay empty.
            if (delta == 0)
            {
                inputCid = "AffectionNotChange";
                inputStateCid = LanguageService.GetTranslation("UI/Inform/AffectionChange/Keep");
            }
            else
            {
                float absDelta = Mathf.Abs(delta);

                // 分兩部分 : 1 即將離家 2 非即將離家
                if (CodyService.IsCloseToLeaveHome())
                {
                    // 1 即將離家 + 2 開心
                    if (delta > 0)
                    {
                        if (absDelta > 0f && absDelta <= 5f)
                        {
                            inputCid = "AffectionUpSmallCloseToLeave";
                            // The enum name of type completes the translation key, so each inform
                            // type needs a key under every band.
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/Critical/RiseLow/{type.ToString()}");
                        }
                        else if (absDelta > 5f && absDelta <= 10f)
                        {
                            inputCid = "AffectionUpMediumCloseToLeave";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/Critical/RiseMid/{type.ToString()}");
                        }
                        else if (absDelta > 10f)
                        {
                            inputCid = "AffectionUpLargeCloseToLeave";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/Critical/RiseHigh/{type.ToString()}");
                        }
                    }
                    // 1 即將離家 + 3 傷心
                    else
                    {
                        if (absDelta > 0f && absDelta <= 5f)
                        {
                            inputCid = "AffectionDownSmallCloseToLeave";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/Critical/DropLow/{type.ToString()}");
                        }
                        else if (absDelta > 5f && absDelta <= 10f)
                        {
                            inputCid = "AffectionDownMediumCloseToLeave";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/Critical/DropMid/{type.ToString()}");
                        }
                        else if (absDelta > 10f)
                        {
                            inputCid = "AffectionDownLargeCloseToLeave";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/Critical/DropHigh/{type.ToString()}");
                        }
                    }
                }
                else
                {
                    // 2 非即將離家+開心
                    if (delta > 0)
                    {
                        if (absDelta > 0f && absDelta <= 5f)
                        {
                            inputCid = "AffectionUpSmall";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/safe/RiseLow/{type.ToString()}");
                        }
                        else if (absDelta > 5f && absDelta <= 10f)
                        {
                            inputCid = "AffectionUpMedium";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/safe/RiseMid/{type.ToString()}");
                        }
                        else if (absDelta > 10f)
                        {
                            inputCid = "AffectionUpLarge";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/safe/RiseHigh/{type.ToString()}");
                        }
                    }
                    // 2非即將離家 + 3 傷心
                    else
                    {
                        if (absDelta > 0f && absDelta <= 5f)
                        {
                            inputCid = "AffectionDownSmall";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/safe/DropLow/{type.ToString()}");
                        }
                        else if (absDelta > 5f && absDelta <= 10f)
                        {
                            inputCid = "AffectionDownMedium";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/safe/DropMid/{type.ToString()}");
                        }
                        else if (absDelta > 10f)
                        {
                            inputCid = "AffectionDownLarge";
                            inputStateCid = LanguageService.GetTranslation($"UI/Inform/AffectionChange/safe/DropHigh/{type.ToString()}");
                        }
                    }
                }
            }

            string additionState = "";
            // A second state text is appended: Danger when IsNearCloseToLeaveHome is also true,
            // Tense otherwise, and Safe when not close to leaving. A zero delta uses the
            // rise-and-keep variant.
            if (CodyService.IsCloseToLeaveHome())
            {
                if (CodyService.IsNearCloseToLeaveHome())
                {
                    if (delta >= 0)
                    {
                        additionState = LanguageService.GetTranslation("UI/Inform/AffectionState/Critical/Danger/RiseNKeep");
                    }
                    else{
                        additionState = LanguageService.GetTranslation("UI/Inform/AffectionState/Critical/Danger/Drop");
                    }
                }
                else
                {
                    if (delta >= 0)
                    {
                        additionState = LanguageService.GetTranslation("UI/Inform/AffectionState/Critical/Tense/RiseNKeep");
                    }
                    else{
                        additionState = LanguageService.GetTranslation("UI/Inform/AffectionState/Critical/Tense/Drop");
                    }
                }
            }
            else
            {
                if (delta >= 0)
                {
                    additionState = LanguageService.GetTranslation("UI/Inform/AffectionState/Safe/RiseNKeep");
                }
                else{
                    additionState = LanguageService.GetTranslation("UI/Inform/AffectionState/Safe/Drop");
                }
            }

            // Both close-to-leave checks above run before this change is applied, so the texts
            // reflect the state before this delta.
            CodyService.ChangeCodyAffection(delta);

            // The band text and the state text are joined with no separator.
            string inputContent = inputStateCid + additionState;
            UIService.ShowInformCustom(inputCid, inputContent);
        }

        private void CallKillBadNpcEvent(string npcId)
        {
            //條件
            if (!ConditionCheck())
                return;

            // Builds an enum name of the form KilledOneBadGuy_<npcId>; for example, npcId "A"
            // needs a value named KilledOneBadGuy_A. If no enum value matches, no event results.
            if (Enum.TryParse<CodyAffectionEventName>(CodyAffectionEventName.KilledOneBadGuy + "_" + npcId, out var eventName))
            {
                // Unlike CallEvent_Check, this path has no quest gate and no already-happened
                // test.
                if (!CanStartYarn)
                {
                    OutPutLog("New Event:" + eventName.ToString() + ",Replace:" + tempYarnName.ToString());
                    tempYarnName = eventName;
                }
                else
                {
                    var param = new CustomPerformance(
                    () => { StartYarn(eventName); },
                    () => { return !GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation"); },
                    null, null);

                    if (PerformanceSystem.Instance != null)
                        PerformanceSystem.Instance.AddPerformanceToQueue(param);
                }
            }
        }
        /// <summary>
        /// Uses the same party conditions as CallEvent_Check, but returns false instead of waiting
        /// when there is no main player yet.
        /// </summary>
        private bool ConditionCheck()
        {
            // The as-cast yields null for a main player that is not an IPlayer, which also fails
            // the check.
            var mPlayer = CharacterService.GetMainPlayer() as IPlayer;
            if (mPlayer == null)
                return false;
            if (mPlayer.GetMemberType() != CharacterConstants.MEMBER_TYPE_CODY)
                return false;
            if (CharacterService.GetPartnerPlayer() == null)
                return false;
            if (GameCharacter.CodyService.HasLeave)
                return false;
            if (CharacterService.GetAnling() is IAnling aling && aling.IsMad)
                return false;

            return true;
        }
        #endregion
    }
}

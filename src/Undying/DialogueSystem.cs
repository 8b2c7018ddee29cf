/*
 * Runs the game's dialogue: it starts bubble talks, answers Yarn script commands and functions,
 * and holds the cooldown and priority state that decides whether a talk may play. OnLoad publishes
 * the private methods into DialogueService and UIService delegate slots, so service calls reach
 * this object only after a load. A bubble trigger flows from CheckAndStartYarnBubble into
 * CheckCanStartBubbleTalk, which checks table conditions, priority and the global cooldown.
 * GetYarnNodeName then builds the node name and the inner cooldown keys, and the talk starts.
 * Cooldowns are stored as absolute game-second timestamps, and currentBubbleTalk carries the
 * playing talk's data to the text-assembly callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Sirenix.OdinInspector;
using SF;


using UnityEngine;
using UnityAtoms.BaseAtoms;

using Undying;
using Undying.GameSystem;
using Undying.Service;
using Undying.GameData;
using Undying.World;
using Undying.GameCharacter;
using Undying.Dialogue;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/DialogueSystem", fileName = "DialogueSystem")]
    public partial class DialogueSystem : GameSystemBase
    {
        /// <summary>
        /// Set to this asset in OnLoad, so it points at the most recently loaded system.
        /// </summary>
        public static DialogueSystem Instance;

        [SerializeField]
        GameSetting gameSetting;

        /// <summary>
        /// When true, FastStart refuses to start a talk.
        /// </summary>
        [SerializeField] BoolVariable isMoveMode;
        [SerializeField] BoolVariable isDream;

        /// <summary>
        /// Compared against the _inBattle table cell in CheckBubbleTalkCondition.
        /// </summary>
        [HeaderAttribute("ConditionVar")]
        [SerializeField] BoolVariable isBattle;


        #region Timestamp
        /// <summary>
        /// Game total seconds recorded by UpdateDialogYarnTimeStamp; the _convOver condition blocks
        /// talks until a set number of minutes after this moment.
        /// </summary>
        float timeStamp_yarnConversation;
        /// <summary>
        /// Absolute game-second time before which talks that do not ignore the global cooldown are
        /// refused; UpdateGlobalCD moves it forward.
        /// </summary>
        float timeStamp_GlobalCD;
        /// <summary>
        /// Given in minutes and multiplied by 60 when the global cooldown timestamp is computed.
        /// </summary>
        [SerializeField]
        float min_glodbalCD;
        #endregion

        /// <summary>
        /// Bubble talk rows keyed by the trigger type's enum name.
        /// </summary>
        [SerializeField]
        Undying.GameData.BubbleTalkDataBase bubbleTalkDataBase;
        /// <summary>
        /// Yarn programs keyed by a row's _triggerType column, not by the node name.
        /// </summary>
        [SerializeField] private Undying.GameData.YarnProgramDataBase yarnProgramDataBase;
        [SerializeField] LocationInformationSystem locationInformationSystem;

        /// <summary>
        /// Maps a cooldown key (trigger name, supply key or low-attribute node name) to the game
        /// second at which that key becomes usable again. A key with no entry is treated as ready.
        /// </summary>
        Dictionary<string, float> dic_InnerCD = new Dictionary<string, float>();

        // DialogueSystem record the current BubbleTalk
        private BubbleTalkInfo currentBubbleTalk;

        /// <summary>
        /// Toggled by the start and stop delegates published to DialogueService and cleared on
        /// unload.
        /// </summary>
        private bool isRunningDialogYarnConversation;

        #region Talk BubbleSetting
        /// <summary>
        /// Bubble lifetime in seconds, used when a row's _stayTime cell is unset or fails to parse.
        /// </summary>
        [HeaderAttribute("TalkBubble")]
        [SerializeField] float defaultBubbleLifeTime = 3;

        /// <summary>
        /// Handed out through UIService as the default lifetime of Cody's tip bubble.
        /// </summary>
        [HeaderAttribute("CodyStatusBubble")]
        [SerializeField] float defaultCodyStatusBubbleLifeTime = 1;
        #endregion

        #region TempYarnVariableSystem
        /// <summary>
        /// Filled by SetYarnVariableString and SetYarnVariableBool; a second write to the same name
        /// replaces the first.
        /// </summary>
        Dictionary<string, string> _tempStringVariables = new Dictionary<string, string>();
        Dictionary<string, bool> _tempBoolVariables = new Dictionary<string, bool>();
        #endregion

        #region ZombieLanguage
        /// <summary>
        /// Exposed to other code through DialogueService's count getter.
        /// </summary>
        [HeaderAttribute("ZombieLanguage")]
        [SerializeField] private int zombieLanguageCount = 3;
        /// <summary>
        /// Symbol pool for scrambled speech; each output character is drawn uniformly from it, so
        /// the array must not be empty or indexing throws.
        /// </summary>
        [SerializeField] char[] zLanguage = new char[]
        {
            '!', '@', '#', '$', '%', '^'
        };
        #endregion


        /// <summary>
        /// Gate checked by CheckCanStartBubbleTalk and FastStart; true between OnLoad and OnUnload.
        /// </summary>
        private bool TalkInited = false;

        /// <summary>
        /// Inner cooldown keys for the ChangeScene supply warnings; each distinct string gets its
        /// own entry in dic_InnerCD, so every supply type cools down on its own.
        /// </summary>
        private const string cd_supply_food = "CD_Food";
        private const string cd_supply_water = "CSetLanguageD_Water";
        private const string cd_supply_med = "CD_Med";
        private const string cd_supply_MEndurence = "CD_MEndurence";
        private const string cd_supply_PEndurence = "CD_PEndurence";
        private const string cd_supply_ammo = "CD_Ammo";


        #region Monobehaviour
        /// <summary>
        /// Order matters: the delegates have to be in place before any service call arrives, and
        /// the cooldowns and current talk are reset before TalkInited opens the gate at the end.
        /// </summary>
        protected override void OnLoad()
        {
            Instance = this;

            RegisterServiceImpl();
            // A new dictionary drops every inner cooldown left over from an earlier load.
            dic_InnerCD = new Dictionary<string, float>();

            timeStamp_yarnConversation = 0.0f;
            timeStamp_GlobalCD = 0.0f;
            currentBubbleTalk = null;

            // Both events go to one handler, which switches on the event name carried in args[0].
            EventService.Register("WeatherChange", YarnBubbleEvent);
            EventService.Register("CodySmallSofa", YarnBubbleEvent);

            // Sets TalkInited at once, so bubble talks are allowed from the end of OnLoad onward.
            WaitReadyTalk();
        }

        protected override void OnUpdate()
        {
            OnUpdateBreakDialogue();
        }

        /// <summary>
        /// Mirrors OnLoad by removing the same two handlers and closing the TalkInited gate, so
        /// bubble talks are refused until the next load.
        /// </summary>
        protected override void OnUnload()
        {
            isRunningDialogYarnConversation = false;

            EventService.UnRegister("WeatherChange", YarnBubbleEvent);
            EventService.UnRegister("CodySmallSofa", YarnBubbleEvent);
            TalkInited = false;
        }

        #endregion


        #region Yarn

        /// <summary>
        /// Program and node shown by DebugYarnConversation when both are set.
        /// </summary>
        [SerializeField] YarnProgram _debugYarnProgram;
        [SerializeField] string _debugYarnNode;

        /// <summary>
        /// Prepares a runner for live play by binding every command and function, then writing
        /// Cody's AI state and the at-home flag into the temporary Yarn variables through
        /// DialogueService.
        /// </summary>
        public void SetupYarnRunner(Yarn.Unity.DialogueRunner runner)
        {
            RegisterYarnCmd(runner);
            // The cast gives null when there is no Cody or it lacks IPartnerCody; in that case
            // $codyAIState is left unwritten.
            var cody = CharacterService.GetCody() as IPartnerCody;
            if (cody != null)
            {
                SyncCodyAIStateYarnVariable(cody.CurrentAIState);
            }

            SyncAtHomeYarnVariable();

        }

        /// <summary>
        /// Binds the same command and function names as RegisterYarnCmd, but the functions return
        /// fixed values and the commands do nothing except Log. Scripts can then run without live
        /// game state; PlayerExist here compares against test_CurPlayer.
        /// </summary>
        public void SetupTestYarnRunner(Yarn.Unity.DialogueRunner runner)
        {

            runner.AddFunction("PlayerExist", 1, (Yarn.Value[] parameters) =>
            {
                // A comma list matches if any name matches, e.g. "Anling,Cody" gives true when
                // test_CurPlayer is "Cody".
                string[] inputString = parameters[0].AsString.Split(',');
                bool result = false;
                foreach (string player in inputString)
                {
                    result |= CheckPlayerIngfoState(player);
                }
                return result;
            });


            runner.AddFunction("Test", 1, (Yarn.Value[] parameters) =>
            {
                return false;
            });

            // CheckStatus

            runner.AddFunction("CheckTaskPassed", 1, (Yarn.Value[] parameters) =>
            {
                return true;
            });
            runner.AddFunction("CheckDay", 2, (Yarn.Value[] parameters) =>
            {
                return true;
            });

            runner.AddFunction("enemiesExist", 0, (Yarn.Value[] parameters) =>
            {
                return true;
            });

            runner.AddFunction("IsMainAnling", 0, (Yarn.Value[] parameters) =>
            {
                return Service.WorldService.GetMainPlayerType() == MemberType.Anling;
            });

            // Returns a fixed string whatever the location ids are.
            runner.AddFunction("GetLocationDirectionInformation", 2, (Yarn.Value[] parameters) =>
            {
                return "测试中";
            });

            runner.AddFunction("GetLocationDistanceInformation", 2, (Yarn.Value[] parameters) =>
            {
                return "测试中";
            });

            runner.AddFunction("GetDungeonLevelDes", 0, (Yarn.Value[] parameters) =>
            {
                return "测试中";
            });

          



            // Shared no-op handler, so the test runner accepts every command a script may issue.
            void DoNothing(string[] msg)
            {
                return;
            }

            runner.AddCommandHandler("CheckMainChaAtt", DoNothing);
            runner.AddCommandHandler("CancelJump", DoNothing);
            runner.AddCommandHandler("PlaySFX", DoNothing);
            runner.AddCommandHandler("PassTask", DoNothing);
            runner.AddCommandHandler("NpcRelation", DoNothing);
            runner.AddCommandHandler("AddLocationInformation", DoNothing);
            runner.AddCommandHandler("Forward", DoNothing);
            runner.AddCommandHandler("Left", DoNothing);
            runner.AddCommandHandler("Right", DoNothing);
            runner.AddCommandHandler("Down", DoNothing);
            runner.AddCommandHandler("Back", DoNothing);
            runner.AddCommandHandler("StartDiscover", DoNothing);
            runner.AddCommandHandler("OpenDirection", DoNothing);
            // Each argument is written as its own log line.
            runner.AddCommandHandler("Log", (string[] parameters) =>
            {
                foreach (string log in parameters)
                {
                    Debug.Log(log);
                }
                return;
            });

            // Same variable sync as the live setup, so branches on $codyAIState and $atHome behave
            // the same in tests.
            var cody = CharacterService.GetCody() as IPartnerCody;
            if (cody != null)
            {
                SyncCodyAIStateYarnVariable(cody.CurrentAIState);
            }

            SyncAtHomeYarnVariable();

        }


        /// <summary>
        /// Binds the live handlers. Functions are registered with the parameter count the scripts
        /// must pass, and each reads its arguments from the Yarn.Value array in order.
        /// </summary>
        public void RegisterYarnCmd(Yarn.Unity.DialogueRunner _yarnRunner)
        {
            #region Register Function

            // Direction and OpenDirection commands are bound through the overload whose handler
            // also receives an Action.
            _yarnRunner.AddCommandHandler("CheckMainChaAtt", CheckMainChaAtt);
            _yarnRunner.AddCommandHandler("CancelJump", JumpCancel);
            _yarnRunner.AddCommandHandler("PlaySFX", PlaySFX);
            _yarnRunner.AddCommandHandler("PassTask", PassTask);
            _yarnRunner.AddCommandHandler("NpcRelation", NpcRelation);
            _yarnRunner.AddCommandHandler("AddLocationInformation", AddLocationInformation);
            _yarnRunner.AddCommandHandler("Forward", Forward);
            _yarnRunner.AddCommandHandler("Left", Left);
            _yarnRunner.AddCommandHandler("Right", Right);
            _yarnRunner.AddCommandHandler("Down", Down);
            _yarnRunner.AddCommandHandler("Back", Back);
            _yarnRunner.AddCommandHandler("StartDiscover", StartDiscover);
            _yarnRunner.AddCommandHandler("OpenDirection", OpenDirection);
            _yarnRunner.AddCommandHandler("Log", (string[] parameters) =>
            {
                foreach (string log in parameters)
                {
                    Debug.Log(log);
                }
                return;
            });
            // Writes a blackboard string from a script; see SetBlackboardString for the argument
            // rules.
            _yarnRunner.AddCommandHandler("SetBlackboardString", SetBlackboardString);

            _yarnRunner.AddFunction("Test", 1, (Yarn.Value[] parameters) =>
            {
                return false;
            });
            // True when any comma-separated name passes CheckPlayerTeamState, e.g. "Anling,Cody"
            // passes if either one is both the main player and in the team.
            _yarnRunner.AddFunction("PlayerExist", 1, (Yarn.Value[] parameters) =>
            {
                string[] inputString = parameters[0].AsString.Split(',');
                bool result = false;
                foreach (string player in inputString)
                {
                    result |= CheckPlayerTeamState(player);
                }
                return result;
            });
            // Forwards the task id with false as the second argument to the storyline check.
            _yarnRunner.AddFunction("CheckTaskPassed", 1, (Yarn.Value[] parameters) =>
            {
                return StorylineService.CheckTaskPassed(parameters[0].AsString, false);
            });

            // parameters[0] is the comparison operator and parameters[1] the day, e.g.
            // CheckDay(">=", 3) on day 5 is true. Any operator other than the four listed, such as
            // "==", returns false.
            _yarnRunner.AddFunction("CheckDay", 2, (Yarn.Value[] parameters) =>
            {
                float needDay = parameters[1].AsNumber;
                string mode = parameters[0].AsString;
                int currentDay = TimeService.GetCurrentDay();
                switch (mode)
                {
                    case ">=":
                        return currentDay >= needDay;
                    case ">":
                        return currentDay > needDay;
                    case "<=":
                        return currentDay <= needDay;
                    case "<":
                        return currentDay < needDay;
                }
                return false;
            });

            // True when the enemy scan around the main player's position, with 5 as its range
            // argument, counts at least one living enemy.
            _yarnRunner.AddFunction("enemiesExist", 0, (Yarn.Value[] parameters) =>
            {
                var player = CharacterService.GetMainPlayer();
                return LevelService.ScanAliveEnemiesCount(player.Position, 5) > 0;
            });

            _yarnRunner.AddFunction("IsMainAnling", 0, (Yarn.Value[] parameters) =>
            {
                return Service.WorldService.GetMainPlayerType() == MemberType.Anling;
            });

            _yarnRunner.AddFunction("GetLocationDirectionInformation", 2, (Yarn.Value[] parameters) =>
            {
                var sourceId = parameters[0].AsString;
                var destId = parameters[1].AsString;
                // The raw direction value from GameLocationService is turned into localized text
                // before it goes back to the script.
                return LanguageService.GetTranslationForDirection(GameLocationService.GetLocationDirectionInformation(sourceId, destId));
               
            });

            _yarnRunner.AddFunction("GetLocationDistanceInformation", 2, (Yarn.Value[] parameters) =>
            {
                var sourceId = parameters[0].AsString;
                var destId = parameters[1].AsString;
                var distance = GameLocationService.GetLocationDistanceInformation(sourceId, destId);
                // The distance is formatted with a "km" suffix, e.g. 12 becomes "12km".
                return $"{distance}km";
            });

            _yarnRunner.AddFunction("GetDungeonLevelDes", 0, (Yarn.Value[] parameters) =>
            {
                // The current level's dungeon config is fetched through an out parameter, and its
                // DesTerm is translated for display.
                var levelId = LevelService.GetCurrentLevelId();
                SingletonData.DungeonDatabase.GetDungeonLevelConfig(levelId, out var config);
                return LanguageService.GetTranslation(config.DesTerm);

            });

            // Arguments are weather, rate band and region names; the result is the
            // comma-terminated list built by GetLocationsForTvBroadcast.
            _yarnRunner.AddFunction("GetLocationsForBroadcast", 3, (Yarn.Value[] parameters) =>
            {
                var weatherType = parameters[0].AsString;
                var rateType = parameters[1].AsString;
                var regionType = parameters[2].AsString;
                return GetLocationsForTvBroadcast(weatherType, rateType, regionType);

            });

            // Builds the same list as GetLocationsForBroadcast and reports only whether it is
            // non-empty.
            _yarnRunner.AddFunction("HasLocationsForBroadcast", 3, (Yarn.Value[] parameters) =>
            {
                var weatherType = parameters[0].AsString;
                var rateType = parameters[1].AsString;
                var regionType = parameters[2].AsString;
                return !string.IsNullOrEmpty(GetLocationsForTvBroadcast(weatherType, rateType, regionType));
            });

            // Both divination checks pass straight through to LocationDatabase.
            _yarnRunner.AddFunction("CheckAllClues_Divination", 0, (Yarn.Value[] parameters) =>
            {
                return LocationDatabase.CheckAllClues_Divination();

            });

            _yarnRunner.AddFunction("CheckClue_Divination", 3, (Yarn.Value[] parameters) =>
            {
                var one = parameters[0].AsString;
                var two = parameters[1].AsString;
                var three = parameters[2].AsString;
                return LocationDatabase.CheckClue_Divination(one, two, three);
            });

            #endregion
        }

        #region Yarn_Command


        void WaitReadyTalk()
        {
            TalkInited = true;
        }

        /// <summary>
        /// Script arguments are ignored; the command only asks the service to try a MainLowAtt
        /// bubble talk.
        /// </summary>
        void CheckMainChaAtt(string[] msg)
        {
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.MainLowAtt);

        }

        /// <summary>
        /// Cancel Jump
        /// </summary>
        void JumpCancel(string[] msg)
        {
            // Forwards the script arguments through Unity's SendMessage to the conversation
            // dialog; if the dialog is not open, nothing happens.
            var ui = GameUI.GetDialog("Dialog_YarnConversation");
            if (ui)
            {
                ui.SendMessage("JumpCancel", msg);
            }
        }

        void PlaySFX(string[] msg)
        {
            // With no arguments there is no sound to name, so nothing is sent.
            if (msg.Length == 0)
            {
                return;
            }

            var ui = GameUI.GetDialog("Dialog_YarnConversation");
            if (ui)
            {
                ui.SendMessage("PlaySFX", msg);
            }
        }

        /// <summary>
        /// msg[0] has the form "storyId,questId"; the task is set to Triggered unless it is already
        /// Processed. Input with fewer than two parts is ignored.
        /// </summary>
        void PassTask(string[] msg)
        {
            var splitedStr = msg[0].Split(',');
            if (splitedStr.Length >= 2)
            {
                var storyId = splitedStr[0];
                var questId = splitedStr[1];

                if (StorylineService.GetTaskState(storyId, questId) != QuestState.Processed)
                {
                    StorylineService.SetTaskState(storyId, questId, QuestState.Triggered);
                }
            }
        }

        /// <summary>
        /// msg[0] has the form "npcA|npcB,amount", e.g. "npcA|npcB,5" changes both friendships by
        /// 5. If the amount fails to parse, TryParse leaves the value at 0.
        /// </summary>
        void NpcRelation(string[] msg)
        {
            var splitedStr = msg[0].Split(',');
            var npcs = splitedStr[0].Split('|');
            int value;
            int.TryParse(splitedStr[1], out value);

            foreach (var npc in npcs)
            {
                NPCService.NpcFriendshipChange(npc, value, false);
            }
        }

        void AddLocationInformation(string[] msg)
        {
            var locationId = msg[0];
            // msg[1] must be a LocationInformationType member name; Enum.Parse throws for any
            // other text.
            var informationType = (LocationInformationType)Enum.Parse(typeof(LocationInformationType), msg[1]);

            GameLocationService.AddInformation(locationId, informationType);
        }


        /// <summary>
        /// Sends SpecialTalk to the conversation dialog when it is open.
        /// </summary>
        void SpecialTalk(string[] msg)
        {
            var ui = GameUI.GetDialog("Dialog_YarnConversation");
            if (ui)
            {
                ui.SendMessage("SpecialTalk");
            }
        }

        /// <summary>
        /// The direction commands forward to the explore dialog; Forward sends "GoUp" while the
        /// other directions send their own names, and nothing happens when the dialog is not open.
        /// </summary>
        void Forward(string[] msg, Action callback)
        {
            var ui = GameUI.GetDialog("Dialog_ExploreHole");
            if (ui)
            {
                ui.SendMessage("GoUp");
            }
        }

        void Left(string[] msg, Action callback)
        {
            var ui = GameUI.GetDialog("Dialog_ExploreHole");
            if (ui)
            {
                ui.SendMessage("GoLeft");
            }
        }

        void Right(string[] msg, Action callback)
        {
            var ui = GameUI.GetDialog("Dialog_ExploreHole");
            if (ui)
            {
                ui.SendMessage("GoRight");
            }
        }

        void Down(string[] msg, Action callback)
        {
            var ui = GameUI.GetDialog("Dialog_ExploreHole");
            if (ui)
            {
                ui.SendMessage("GoDown");
            }
        }

        void Back(string[] msg, Action callback)
        {
            var ui = GameUI.GetDialog("Dialog_ExploreHole");
            if (ui)
            {
                ui.SendMessage("Back");
            }
        }

        /// <summary>
        /// Starts discovery in the explore dialog when that dialog is open.
        /// </summary>
        void StartDiscover(string[] msg)
        {
            var ui = GameUI.GetDialog("Dialog_ExploreHole");
            if (ui)
            {
                ui.SendMessage("StartDiscover");
            }
        }

        void OpenDirection(string[] msg, Action callback)
        {
            var ui = GameUI.GetDialog("Dialog_ExploreHole");
            if (ui)
            {
                ui.SendMessage("OpenDirection");
            }
        }

        #endregion

        #endregion

      


        #region Impl Register

        /// <summary>
        /// Each service slot points at a private method here, so DialogueService and UIService
        /// calls made before OnLoad have no implementation to reach.
        /// </summary>
        void RegisterServiceImpl()
        {
            DialogueService.GetZLanguageCountImpl = GetZLanguageCount;
            DialogueService.GetZombieLanguageImpl = GetZombieLanguage;
            DialogueService.GetZombieLanguageSingleImpl = GetZombieLanguageSingle;

            DialogueService.ShowMemberDialogueBubbleImpl = ShowMemberDialogBubble;
            DialogueService.CheckAndStartYarnBubbleImpl = CheckAndStartYarnBubble;

            DialogueService.GetReplaceTextImpl = GetTempSaveContent;
            DialogueService.GetAssembleTextImpl = GetAssembleContent;

            DialogueService.GetDefaultBubbleLifeTimeImpl = GetDefaultBubbleLifeTime;
            UIService.GetCodyTipBubbleDefaultTimeImpl = GetCodyTipBubbleDefaultTime;

            DialogueService.StartDialogYarnConversationImpl = StartDialogYarnConverstation;
            DialogueService.StopDialogYarnConversationImpl = StopDialogYarnConversation;
            DialogueService.UpdateDialogYarnTimeStampImpl = UpdateDialogYarnTimeStamp;
            DialogueService.ShowDialogueBubbleImpl = ShowDialogueBubble;
            DialogueService.SetYarnVariableStringImpl = SetYarnVariableString;
            DialogueService.SetYarnVariableBoolImpl = SetYarnVariableBool;
        }

        /// <summary>
        /// Writes or replaces one temporary string variable by name.
        /// </summary>
        void SetYarnVariableString(string variableName, string value)
        {
            _tempStringVariables[variableName] = value;
        }

        /// <summary>
        /// Writes or replaces one temporary bool variable by name.
        /// </summary>
        void SetYarnVariableBool(string variableName, bool value)
        {
            _tempBoolVariables[variableName] = value;
        }

        float GetDefaultBubbleLifeTime()
        {
            return defaultBubbleLifeTime;
        }

        float GetCodyTipBubbleDefaultTime()
        {
            return defaultCodyStatusBubbleLifeTime;
        }

        #endregion



        void OnUpdateBreakDialogue()
        {

        }

        /// <summary>
        /// Stores the AI state's enum name under "$codyAIState" for scripts to branch on.
        /// </summary>
        void SyncCodyAIStateYarnVariable(AIStateType stateType)
        {
            DialogueService.SetYarnVariableString("$codyAIState", stateType.ToString());
        }

        /// <summary>
        /// Stores whether the level counts as home under "$atHome".
        /// </summary>
        void SyncAtHomeYarnVariable()
        {
            DialogueService.SetYarnVariableBool("$atHome", LevelService.CheckInHome());
        }

        void StartDialogYarnConverstation()
        {
            isRunningDialogYarnConversation = true;
        }

        void StopDialogYarnConversation()
        {
            isRunningDialogYarnConversation = false;
        }

        /// <summary>
        /// Records the current game total seconds; CheckBubbleTalkCondition reads it for the
        /// _convOver delay.
        /// </summary>
        void UpdateDialogYarnTimeStamp()
        {
            this.timeStamp_yarnConversation = TimeService.GetGameTotalSeconds();
        }

        public bool CheckIsTalking(GameObject target)
        {
            return false;
        }


        #region Zombie Language

        public int GetZLanguageCount()
        {
            return zombieLanguageCount;
        }

        /// <summary>
        /// Output length equals input length and each character is a random symbol from zLanguage,
        /// e.g. "hello" becomes five random symbols. Null content throws.
        /// </summary>
        public string GetZombieLanguage(string content)
        {
            int length = content.Length;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                int index = UnityEngine.Random.Range(0, zLanguage.Length);
                sb.Append(zLanguage[index]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One random symbol as a string.
        /// </summary>
        public string GetZombieLanguageSingle()
        {
            int index = UnityEngine.Random.Range(0, zLanguage.Length);
            return zLanguage[index].ToString();
        }

        #endregion

        /// <summary>
        /// The term is always translated before the bubble pops on the target's transform, and the
        /// created bubble is returned to the caller.
        /// </summary>
        DialogBubble ShowDialogueBubble(GameObject target, string term, Vector3 offset, float lifeTime)
        {
            string content = GetContentTranslation(term, DialogueTranslateType.Translation);
            return DialogueBubbleService.PopUpDialogueBubble(content, target.transform, lifeTime, offset);
        }


        /// <summary>
        /// Looks up the member's character and does nothing if it is missing. It optionally
        /// translates the text, may scramble it, and shows the bubble on that character with the
        /// given lifetime, offset and callback.
        /// </summary>
        void ShowMemberDialogBubble(MemberType memberType, string content, DialogueTranslateType translateType = DialogueTranslateType.Translation, float lifeTime = -1, Vector3 worldOffset = new Vector3(), Action callback = null)
        {
            var character = CharacterService.GetByMemberType(memberType);
            if (character == null)
            {
                return;
            }
            var token = character.GetTransform();
            content = GetContentTranslation(content, translateType);
            // Anling's lines are scrambled while Cody is the main player, unless Cody is weak;
            // with no Cody they stay readable.
            if (memberType == MemberType.Anling && WorldService.GetMainPlayerType() == MemberType.Cody)
            {
                var cody = CharacterService.GetCody();
                if (cody != null && !cody.IsWeak)
                    content = DialogueService.GetZombieLanguage(content);
            }
            DialogueBubbleService.PopUpDialogueBubble(content, token.transform, lifeTime, worldOffset, callback);
        }

        /// <summary>
        /// Only the Translation type goes through Language; every other type returns the content
        /// unchanged.
        /// </summary>
        static string GetContentTranslation(string content, DialogueTranslateType type)
        {
            if (type == DialogueTranslateType.Translation)
            {
                return Language.GetTheTranslation(content);
            }
            else
            {
                return content;
            }
        }


        void YarnBubbleEvent(object[] args)
        {
            // args[0] must be the event name and args[1] the parameter; the "as" casts give null
            // for non-string values.
            var eventName = args[0] as string;
            var parameter = args[1] as string;
            switch (eventName)
            {
                case "WeatherChange":
                    // Weather changes wait the default 3 seconds before the check, while the sofa
                    // event passes 0 and runs at once.
                    WaitTalk(BubbleTalkTriggerType.WeatherChange, parameter);
                    break;
                case "CodySmallSofa":
                    WaitTalk(BubbleTalkTriggerType.CodyInSofaAPerson, parameter, 0);
                    break;
            }

        }

        /// <summary>
        /// Each loop pass subtracts Time.deltaTime and yields once; with time 0 the loop is skipped
        /// and the check runs without yielding. Being async void, any exception is not returned to
        /// the caller.
        /// </summary>
        async void WaitTalk(BubbleTalkTriggerType type, string inputString, float time = 3f)
        {
            float timer = time;
            while (timer > 0f)
            {
                timer -= Time.deltaTime;
                await Task.Yield();
            }
            DialogueService.CheckAndStartYarnBubbleTalk(type, inputString);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: init gate, main player able
        /// to speak, row present, table conditions, priority, then global cooldown. priority holds
        /// the row's global priority only on success and 0 otherwise.
        /// </summary>
        bool CheckCanStartBubbleTalk(BubbleTalkData bubbleTalkData, out int priority)
        {
            priority = 0;

            if (!TalkInited)
            {
                return false;
            }

            // The main player must implement ISpeaker and report CanSpeak; any other player type
            // blocks all bubble talks.
            if (!(CharacterService.GetMainPlayer() is ISpeaker mainPlayerSpeaker) || !mainPlayerSpeaker.CanSpeak)
            {
                return false;
            }

            if (bubbleTalkData == null)
            {
                return false;
            }
            if (CheckBubbleTalkCondition(bubbleTalkData) == false)
            {
                return false;
            }

            // An unset or unparsable priority cell becomes 999, which loses to any lower number
            // already playing.
            var globlaPri = StringCellToInt(bubbleTalkData._globalPriority);

            if (CheckPriority(globlaPri))
                priority = globlaPri;
            else
                return false;

            // A cell of exactly "1" lets the talk bypass the global cooldown.
            if (StringCellToBool(bubbleTalkData._ignoreGlobalCD) == false)
            {
                if (CheckGlobalCD() == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Entry point behind DialogueService's bubble check. It validates, resolves the node,
        /// finds the program and starts the bubble, and updates cooldowns only after the bubble has
        /// started.
        /// </summary>
        void CheckAndStartYarnBubble(BubbleTalkTriggerType triggerType, string subName = null, string[] args = null)
        {
            var startInfo = new BubbleTalkInfo
            {
                priority = int.MaxValue
            };

            // Rows are looked up by the trigger's enum name, e.g.
            // BubbleTalkTriggerType.WeatherChange reads the "WeatherChange" row.
            var bubbleTalkData = bubbleTalkDataBase.GetData(triggerType.ToString());
            if (CheckCanStartBubbleTalk(bubbleTalkData, out var priority) == false)
            {
                return;
            }

            startInfo.priority = priority;

            // 传入CD检查信息,用于标记那些CD失效了
            List<string> innerCounterChecker;

            // Fills startInfo's node name, lifetime and content and returns the cooldown keys to
            // refresh; false means no node applies right now.
            var nodeName = GetYarnNodeName(bubbleTalkData, triggerType, subName, args, startInfo, out innerCounterChecker);
            if (nodeName == false)
            {
                return;
            }

            var yarnTitle = bubbleTalkData._triggerType;
            var yarnProgram = yarnProgramDataBase.GetData(yarnTitle);

            if (yarnProgram == null)
            {
                Debug.Log("[DialogueSys] : NoYarnProgram:" + triggerType.ToString());
                return;
            }

            // Stored before the bubble starts, so GetTempSaveContent and GetAssembleContent read
            // this talk's data while its lines are shown.
            currentBubbleTalk = startInfo;
            // The lifetime is set on the bubble UI before the dialogue starts so the first line
            // uses it.
            BubbleDialogueUIBehaviour.Instance.BubbleLifeTime = startInfo.bubbleLifeTime;
            DialogueService.StartYarnDialogBubble(yarnProgram, startInfo.yarnFullName);
            // Voice ids are only set by the MainLowAtt branch; the sound is attached to the main
            // player's game object.
            if (startInfo.voiceEventId != null)
                Sound.SoundPlayer.PlayOneShotAttached(startInfo.voiceEventId, CharacterService.GetMainPlayer().GetTransform().gameObject);

            // 只有确实播放了气泡话语才更新CD
            UpdateGlobalCD();
            // Every key chosen for this talk gets the same expiry, computed from the row's
            // _innerCd cell.
            foreach (var key in innerCounterChecker)
            {
                UpdateInnerCD(bubbleTalkData, key);
            }
            // Restarts the clock that the _convOver condition measures from.
            DialogueService.UpdateDialogYarnTimeStamp();
        }

        /// <summary>
        /// Unset ("" or "-1") and unparsable cells both give 999, e.g. "3" gives 3 and "abc" gives
        /// 999.
        /// </summary>
        int StringCellToInt(string cellContent)
        {
            int result = 999;
            int value;
            if (CheckConditionAvailable(cellContent))
            {
                if (int.TryParse(cellContent, out value))
                {
                    result = value;
                }
            }
            return result;
        }

        // 测试快速开始对话
        public void FastStart(BubbleTalkData _bubbleTalkData, YarnProgram yarn, string title)
        {
            // Starts a given program and title directly. It skips the speaker check and node-name
            // resolution, and refreshes only the global cooldown, not inner cooldowns or the
            // conversation timestamp.
            if (!TalkInited)
            {
                return;
            }
            
            if (isMoveMode.Value)
                return;

            if (_bubbleTalkData == null)
            {
                Debug.Log("[DialogueSys] : NoBubbleTalkData:" + title);
                return;
            }

            if (CheckBubbleTalkCondition(_bubbleTalkData) == false)
            {
                Debug.Log("[DialogueSys] : ConditionFail:" + title);
                return;
            }
            // An unparsable stay time leaves the value at 0 for the bubble lifetime.
            float.TryParse(_bubbleTalkData._stayTime, out var value);
            var startInfo = new BubbleTalkInfo
            {
                priority = 99,
                yarnFullName = title,
                bubbleLifeTime = value
            };

            var globlaPri = StringCellToInt(_bubbleTalkData._globalPriority);

            if (CheckPriority(globlaPri))
                startInfo.priority = globlaPri;
            else
                return;

            if (StringCellToBool(_bubbleTalkData._ignoreGlobalCD) == false)
            {
                if (CheckGlobalCD() == false)
                {
                    return;
                }
            }

            currentBubbleTalk = startInfo;

            DialogueService.StartYarnDialogBubble(yarn, startInfo.yarnFullName);
            UpdateGlobalCD();
        }


        /// <summary>
        /// Check If BubbleTalk Satisfy Condition;
        /// </summary>
        bool CheckBubbleTalkCondition(BubbleTalkData data)
        {
            bool pass = true;

            if (CheckConditionAvailable(data._taskId))
            {
                // A task id of "0" means no task requirement.
                if (data._taskId != "0")
                {
                    if (!StorylineService.CheckTaskPassed(data._taskId))
                        return false;
                }
            }

            if (CheckConditionAvailable(data._inDoor))
            {
                if (int.TryParse(data._inDoor, out var value))
                {
                    // A cell of 0 requires an indoor level and any other number requires an
                    // outdoor one; the at-home, battle and high-pressure checks below follow the
                    // same 0-means-true mapping.
                    var expectState = value == 0;
                    if (expectState != LevelService.CurrentLevelIsInDoorLevel)
                    {
                        return false;
                    }
                }
            }
            if (CheckConditionAvailable(data._atHome))
            {
                if (int.TryParse(data._atHome, out var value))
                {
                    var expectState = value == 0;
                    // Home is any level whose id contains "House".
                    if (expectState != LevelService.GetCurrentLevelId().Contains("House"))
                    {
                        return false;
                    }
                }
            }
            if (CheckConditionAvailable(data._inBattle))
            {
                if (int.TryParse(data._inBattle, out var value))
                {
                    var expectState = value == 0;
                    if (expectState != isBattle.Value)
                    {
                        return false;
                    }
                }
            }
            if (CheckConditionAvailable(data._highPressure))
            {
                if (int.TryParse(data._highPressure, out var value))
                {
                    var needSafeState = value == 0;
                    var cody = CharacterService.GetCody();
                    //Dont Check Safe or not if cody notfound
                    if (cody != null)
                    {
                        // High pressure means Cody's PressureDirection attribute equals 1.
                        var codyIsHighPressure = cody.GetAttributeValue("PressureDirection") == 1;
                        if (needSafeState != codyIsHighPressure)
                        {
                            return false;
                        }
                    }
                }

            }

            if (CheckConditionAvailable(data._convOver))
            {
                if (int.TryParse(data._convOver, out var value))
                {
                    var targetTime = TimeService.GetGameTotalSeconds();
                    // The cell is in minutes, e.g. 2 with a last conversation at 100 seconds
                    // blocks the talk until game second 220.
                    var checkTimeStamp = timeStamp_yarnConversation + (value * 60);
                    if (targetTime < checkTimeStamp)
                    {
                        Debug.LogFormat("[DialogueSys] : {0},ConOver CurrentMin {1}, TimeStamp {2}", data._triggerType, targetTime, checkTimeStamp);
                        return false;
                    }
                }
            }

            if (CheckConditionAvailable(data._anlingMad))
            {
                if (int.TryParse(data._anlingMad, out var value))
                {
                    // A cell of 1 requires Anling's state to have changed to mad, and 0 requires
                    // that it has not.
                    var anlingIsMad = AnlingService.CheckIsStateChangeMad();
                    var needAnlingIsMad = anlingIsMad ? 1 : 0;
                    if (value != needAnlingIsMad)
                    {
                        Debug.LogFormat("[DialogueSys] : {0},AnlingIsMad {1}, needNeedAnlingIsMad {2}", data._anlingMad, anlingIsMad, value);
                        return false;
                    }
                }
            }

            if (CheckConditionAvailable(data._anlingStage))
            {
                if (int.TryParse(data._anlingStage, out var value))
                {
                    var anling = CharacterService.GetAnling();
                    if (anling == null)
                    {
                        //Dont Check Stage if anling notfound
                        return true;
                    }

                    // A stage cell of 0 accepts any stage; other values must equal Anling's State
                    // attribute.
                    var anlingState = anling.GetAttributeValue("State");
                    if (value != 0 && value != (int)anlingState)
                    {
                        Debug.LogFormat("[DialogueSys] : {0},CurrentanlingState {1}, needAnlingState {2}", data._triggerType, anlingState, value);

                        return false;
                    }
                }
            }

            if (CheckConditionAvailable(data._cantTalkCodyHide))
            {
                if (int.TryParse(data._cantTalkCodyHide, out var value))
                {
                    var codyPlayer = CharacterService.GetCody();
                    if (codyPlayer == null)
                    {
                        Debug.LogFormat("[DialogueSys] : {0},CodyHide Cody Null", data._triggerType);
                    }
                    var isHiden = false;
                    var cody = codyPlayer as ICody;
                    if (cody != null)
                    {
                        isHiden = cody.CheckInHidePoint();
                    }
                    // With value 1 the talk is blocked while Cody hides; with 0 it is blocked
                    // while Cody is not hiding. Without Cody this check is skipped.
                    var NeedHiden = value == 1;

                    if (codyPlayer != null && NeedHiden == isHiden)
                    {
                        Debug.LogFormat("[DialogueSys] : {0}, Cody Is Hide {1}, CantTalkInHide {2}", data._triggerType, isHiden, NeedHiden);

                        return false;
                    }
                }
            }

            if (CheckConditionAvailable(data._dying))
            {
                if (int.TryParse(data._dying, out var value))
                {
                    // A cell of 1 requires the dying flag to be set and 0 requires it to be clear.
                    var needHaveCharacterLowHp = value == 1;
                    // Only Anling's dying flag is read.
                    var anlingLowHp = GameWorldBase.Instance.anling.isDying;

                    if (needHaveCharacterLowHp != anlingLowHp)
                    {
                        Debug.LogFormat("[DialogueSys] : {0},TriggerWhileLowHp {1}, AnyCharacterLowHp {2}", data._triggerType, needHaveCharacterLowHp, anlingLowHp);
                        return false;
                    }
                }
            }



            return pass;
        }

        /// <summary>
        /// Null, empty and "-1" mean the column is unset; every other string, including "0", counts
        /// as set.
        /// </summary>
        bool CheckConditionAvailable(string content)
        {
            if (string.IsNullOrEmpty(content) || content == "-1")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// InnerCD Designed for specific BubbleTalk (SceneName InputForm)
        /// </summary>
        bool UpdateInnerCD(BubbleTalkData data, string cdName)
        {
            if (CheckConditionAvailable(data._innerCd))
            {
                if (float.TryParse(data._innerCd, out var value))
                {
                    dic_InnerCD[cdName] = (TimeService.GetGameTotalSeconds() + (value * 60));
                }
            }

            return true;
        }

        /// <summary>
        /// True when the cell is unset, the key was never recorded, or its expiry has been reached,
        /// so a new key is ready straight away.
        /// </summary>
        bool CheckInnerCD(BubbleTalkData data, string cdName)
        {
            if (CheckConditionAvailable(data._innerCd))
            {
                if (dic_InnerCD.TryGetValue(cdName, out var time))
                {
                    var current = TimeService.GetGameTotalSeconds();
                    if (current < time)
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Global cooldown ends min_glodbalCD minutes after the current game time.
        /// </summary>
        void UpdateGlobalCD()
        {
            var currentCd = TimeService.GetGameTotalSeconds();
            timeStamp_GlobalCD = currentCd + (min_glodbalCD * 60);
        }

        /// <summary>
        /// Blocks until the game time reaches the stored timestamp; the initial 0 lets the first
        /// talk pass.
        /// </summary>
        bool CheckGlobalCD()
        {
            var totalTime = TimeService.GetGameTotalSeconds();
            if (totalTime < timeStamp_GlobalCD)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 特殊的转化为Bool的,策划约定有-1的情况
        /// </summary>
        bool StringCellToBool(string cellContent)
        {
            // Only a value that parses to exactly 1 is true, e.g. "2", "abc" and "-1" are all
            // false.
            if (CheckConditionAvailable(cellContent) == false)
            {
                return false;
            }

            if (int.TryParse(cellContent, out var intValue) == false)
            {
                return false;
            }

            return intValue == 1;
        }

        /// <summary>
        /// Lower numbers win: with a talk at 5, a new talk at 3 or 5 passes and one at 7 is
        /// refused. With no current talk, any priority passes.
        /// </summary>
        bool CheckPriority(int newPri)
        {
            if (currentBubbleTalk != null)
            {
                var currentPri = currentBubbleTalk.priority;
                if (newPri > currentPri)
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Picks the base node name by trigger type and collects the inner cooldown keys that
        /// justify it. It appends branch suffixes and writes the lifetime, node name and script
        /// arguments into bubbleTalkInfo.
        /// </summary>
        bool GetYarnNodeName(BubbleTalkData bubbleTalkData, BubbleTalkTriggerType triggerType, string subName,string[] args, BubbleTalkInfo bubbleTalkInfo, out List<string> innerCdChecker)
        {
            innerCdChecker = new List<string>();
            string yarnNodeName = null;

            switch (triggerType)
            {
                // ChangeScene rates six supplies as 0 used up, 1 running out or 2 safe, and speaks
                // about the worst level found.
                case BubbleTalkTriggerType.ChangeScene:
                    var inHome = LevelService.CheckInHome();
                    var player = CharacterService.GetMainPlayer();
                    var partner = CharacterService.GetPartnerPlayer();
                    // A main player or partner below 100 Hp makes medicine worth checking.
                    var needWatchHp = player.Hp < 100 || (partner != null && partner.Hp < 100);
                    var needWatchMedicine = !inHome;

                    var foodCount = InventoryService.GetSupplyFoodCountTeam();
                    // At home, counts stored in the house storage are added to what the team
                    // carries.
                    if (inHome)
                        foodCount += InventoryService.GetSupplyFoodCountStorage("AnLing_House_L1");

                    var waterCount = InventoryService.GetSupplyWaterCountTeam();
                    if (inHome)
                        waterCount += InventoryService.GetSupplyWaterCountStorage("AnLing_House_L1");

                    var medCount = InventoryService.GetSupplyMedCountTeam();
                    if (inHome)
                        medCount += InventoryService.GetSupplyMedCountStorage("AnLing_House_L1");

                    // At home these stay at 999, and their states are also forced to 2 below, so
                    // endurance and ammo never trigger there.
                    var mainWeaponEndurence = 999f;
                    var assistEndurence = 999f;
                    var ammoCount = 999;

                    if (!inHome)
                    {
                        var mainWeapon = InventoryService.GetMainPlayerWeaponEndurance();
                        var assistWeapon = InventoryService.GetPartnerPlayerWeaponEndurance();
                        if (CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling)
                        {
                            // An endurance of -1 from the service is read as 0 (used up) for the
                            // main weapon and 999 (ignored) for the partner weapon.
                            mainWeaponEndurence = mainWeapon == -1 ? 0 : mainWeapon;
                            assistEndurence = assistWeapon == -1 ? 999 : assistWeapon;
                        }
                        else
                        {
                            mainWeaponEndurence = mainWeapon == -1 ? 0 : mainWeapon;
                            assistEndurence = 999;
                        }
                        
                        ammoCount = InventoryService.GetGunAmmoCount();
                    }

                    // The running-out threshold is 2 items away from home and 4 at home.
                    var partnerFoodHigh = 2;
                    if (inHome)
                        partnerFoodHigh = 4;

                    // 0 : UsedUp 1 : RunningOut 2: Safe
                    var foodState = !CheckInnerCD(bubbleTalkData, cd_supply_food) ? 2 : foodCount == 0 ? 0 : foodCount <= partnerFoodHigh ? 1 : 2;
                    // As with food, an unexpired inner cooldown forces 2, then 0 items gives 0 and
                    // up to the threshold gives 1. e.g. away from home 0 is used up, 2 is running
                    // out and 3 is safe.
                    var waterState = !CheckInnerCD(bubbleTalkData, cd_supply_water) ? 2 : waterCount == 0 ? 0 : waterCount <= partnerFoodHigh ? 1 : 2;
                    // Medicine is only rated when someone is below 100 Hp.
                    var medState = !needWatchHp ? 2 : !CheckInnerCD(bubbleTalkData, cd_supply_med) ? 2 : medCount == 0 ? 0 : medCount <= partnerFoodHigh ? 1 : 2;
                    // Endurance below 10 counts as running out; ammo below uses 5 or fewer rounds
                    // as its threshold.
                    var mainEnduranceState = !needWatchMedicine ? 2 : !CheckInnerCD(bubbleTalkData, cd_supply_MEndurence)  ? 2 : mainWeaponEndurence == 0 ? 0 : mainWeaponEndurence < 10f ? 1 : 2;
                    var assistEndurenceState = !needWatchMedicine ? 2 : !CheckInnerCD(bubbleTalkData, cd_supply_PEndurence) ? 2 : assistEndurence == 0 ? 0 : assistEndurence < 10f ? 1 : 2;
                    var ammoState = !needWatchMedicine ? 2 : !CheckInnerCD(bubbleTalkData, cd_supply_ammo) ? 2 : ammoCount == 0 ? 0 : ammoCount <= 5 ? 1 : 2;

                    var assembleIndex = new List<int>();

                    // Used-up wins over running-out, and only the items at that worst level are
                    // listed. Indices 0 to 5 stand for food, water, medicine, main endurance,
                    // partner endurance and ammo, and GetAssembleContent uses them to pick the
                    // matching script texts.
                    if (foodState == 0 || waterState == 0 || medState == 0 || mainEnduranceState == 0 || assistEndurenceState == 0 || ammoState == 0)
                    {
                        yarnNodeName = triggerType.ToString() + "_UsedUp";

                        if (foodState == 0)
                        {
                            innerCdChecker.Add(cd_supply_food);
                            assembleIndex.Add(0);
                        }

                        if (waterState == 0)
                        {
                            innerCdChecker.Add(cd_supply_water);
                            assembleIndex.Add(1);
                        }

                        if (medState == 0)
                        {
                            innerCdChecker.Add(cd_supply_med);
                            assembleIndex.Add(2);
                        }

                        if (mainEnduranceState == 0)
                        {
                            innerCdChecker.Add(cd_supply_MEndurence);
                            assembleIndex.Add(3);
                        }

                        if (assistEndurenceState == 0)
                        {
                            innerCdChecker.Add(cd_supply_PEndurence);
                            assembleIndex.Add(4);
                        }

                        if (ammoState == 0)
                        {
                            innerCdChecker.Add(cd_supply_ammo);
                            assembleIndex.Add(5);
                        }

                        bubbleTalkInfo.assembleContentIndex = assembleIndex.ToArray();
                    }
                    else if (foodState == 1 || waterState == 1 || medState == 1 || mainEnduranceState == 1 || assistEndurenceState == 1 || ammoState == 1)
                    {
                        // The same listing as above, for items at state 1.
                        yarnNodeName = triggerType.ToString() + "_RunningOut";
                        if (foodState == 1)
                        {
                            innerCdChecker.Add(cd_supply_food);
                            assembleIndex.Add(0);
                        }

                        if (waterState == 1)
                        {
                            innerCdChecker.Add(cd_supply_water);
                            assembleIndex.Add(1);
                        }

                        if (medState == 1)
                        {
                            innerCdChecker.Add(cd_supply_med);
                            assembleIndex.Add(2);
                        }

                        if (mainEnduranceState == 1)
                        {
                            innerCdChecker.Add(cd_supply_MEndurence);
                            assembleIndex.Add(3);
                        }

                        if (assistEndurenceState == 1)
                        {
                            innerCdChecker.Add(cd_supply_PEndurence);
                            assembleIndex.Add(4);
                        }

                        if (ammoState == 1)
                        {
                            innerCdChecker.Add(cd_supply_ammo);
                            assembleIndex.Add(5);
                        }

                        bubbleTalkInfo.assembleContentIndex = assembleIndex.ToArray();
                    }

                    // All six safe, or silenced by cooldowns, means there is nothing to say.
                    if (string.IsNullOrEmpty(yarnNodeName))
                    {
                        return false;
                    }
                    break;
                // Hp, then Hunger, then Thirsty are tested against 20, and the first low attribute
                // whose cooldown has expired gives the node, e.g. "MainLowAtt_MainBad_Hunger". The
                // voice id is set as each check is reached, so a later check can replace an
                // earlier one's voice.
                case BubbleTalkTriggerType.MainLowAtt:
                    var mainPlayer = CharacterService.GetMainPlayer();
                    var prefix = triggerType.ToString() + "_MainBad";
                    if (mainPlayer.GetAttributeValue("Hp") < 20)
                    {
                        var lowHp = prefix + "_HP";
                        if (mainPlayer.GetMemberType() == MemberType.Cody)
                        {
                            bubbleTalkInfo.voiceEventId = "event:/VO/Cody/Gameplay/hurt_03";
                        }
                        if (CheckInnerCD(bubbleTalkData, lowHp))
                        {
                            innerCdChecker.Add(lowHp);
                            yarnNodeName = lowHp;
                            break;
                        }
                    }
                    if (mainPlayer.GetAttributeValue("Hunger") < 20)
                    {
                        var lowHunger = prefix + "_Hunger";
                        if (mainPlayer.GetMemberType() == MemberType.Anling)
                        {
                            bubbleTalkInfo.voiceEventId = "event:/VO/Anling/Gameplay/hungry_1";
                        }
                        else
                        {
                            bubbleTalkInfo.voiceEventId = "event:/VO/Cody/Gameplay/hungry_02";
                        }
                        if (CheckInnerCD(bubbleTalkData, lowHunger))
                        {
                            innerCdChecker.Add(lowHunger);
                            yarnNodeName = lowHunger;
                            break;
                        }
                    }
                    var value = mainPlayer.GetAttributeValue("Thirsty");
                    if (mainPlayer.GetMemberType() == MemberType.Anling)
                    {
                        bubbleTalkInfo.voiceEventId = "event:/VO/Anling/Gameplay/thirsty_1";
                    }
                    else
                    {
                        bubbleTalkInfo.voiceEventId = "event:/VO/Cody/Gameplay/thirsty_02";
                    }
                    if (value < 20)
                    {
                        var lowThirstyKey = prefix + "_Thirsty";

                        if (CheckInnerCD(bubbleTalkData, lowThirstyKey))
                        {
                            innerCdChecker.Add(lowThirstyKey);
                            yarnNodeName = lowThirstyKey;
                            break;
                        }
                    }
                    // No low attribute with an expired cooldown means no talk.
                    return false;
                case BubbleTalkTriggerType.Special:
                    // Special uses subName as the node name as is, with no inner cooldown.
                    yarnNodeName = subName;
                    break;
                default:
                    // Default triggers share one cooldown keyed on the trigger name whatever
                    // subName is, and give "Trigger_sub" or just the trigger name.
                    if (CheckInnerCD(bubbleTalkData, triggerType.ToString()) == false)
                    {
                        return false;
                    }

                    innerCdChecker.Add(triggerType.ToString());
                    if (!string.IsNullOrEmpty(subName))
                    {
                        var trueName = subName;
                        yarnNodeName = triggerType.ToString() + "_" + trueName;
                    }
                    else
                    {
                        yarnNodeName = triggerType.ToString();
                    }
                    break;
            }

            var branchName = GetBranchNodeName(bubbleTalkData);

            // Branch suffixes are appended after the base name, e.g. "WeatherChange_Rain" becomes
            // "WeatherChange_Rain_Good_Anling" when both branches are on.
            yarnNodeName = yarnNodeName + branchName;

            // Starts from the service's default lifetime and is replaced only by a parsable, set
            // _stayTime cell.
            float stayTime = DialogueService.GetDefaultBubbleLifeTime;
            if (CheckConditionAvailable(bubbleTalkData._stayTime))
            {
                if (float.TryParse(bubbleTalkData._stayTime, out var value))
                {
                    stayTime = value;
                }
            }

            // Script arguments are kept for GetTempSaveContent to return during the talk.
            bubbleTalkInfo.tempContent = args;
            bubbleTalkInfo.bubbleLifeTime = stayTime;
            bubbleTalkInfo.yarnFullName = yarnNodeName;
            return true;
        }

        /// <summary>
        /// 获取对应节点的分支
        /// </summary>
        string GetBranchNodeName(BubbleTalkData data)
        {
            // The intimacy suffix always comes before the main-player suffix, since node names in
            // the scripts have to match this order.
            var builder = new StringBuilder();

            // 亲密度分支
            if (StringCellToBool(data._branch_Intimate))
            {
                builder.Append("_");

                // "_Bad" when Cody is close to leaving home, otherwise "_Good".
                var result = CodyService.IsCloseToLeaveHome() ? "Bad" : "Good";

                builder.Append(result);
            }

            // MainPlayer分支
            if (StringCellToBool(data._branch_MainPlayer))
            {
                var main = CharacterService.GetMainPlayer().GetMemberType();
                builder.Append("_");
                // The member type enum name is appended, e.g. "_Anling".
                builder.Append(main);
            }

            return builder.ToString();
        }

        // TempContent临时气泡内容

        public string[] GetTempSaveContent()
        {
            // Null when no talk is current.
            if(currentBubbleTalk == null)
            {
                return null;
            }

            return currentBubbleTalk.tempContent;
        }

        /// <summary>
        /// Joins input entries chosen by the current talk's stored indices, skipping indices past
        /// the end of input. The separator is a full-width comma for Simplified Chinese and ", "
        /// otherwise, e.g. indices {0,2} over {"food","water","med"} give "food, med".
        /// </summary>
        public string GetAssembleContent(string[] input)
        {
            var index = currentBubbleTalk.assembleContentIndex;
            var builder = new StringBuilder();

            for (int i = 0; i < index.Length; i++)
            {
                int realIndex = index[i];
                if (realIndex < input.Length)
                {
                    var content = input[realIndex];
                    builder.Append(content);

                    if (i != index.Length - 1)
                    {
                        if (LanguageService.GetCurrentGameLanguage() == GameLanguage.CHS)
                        {
                            builder.Append("，");
                        }
                        else
                        {
                            builder.Append(", ");
                        }
                    }

                }
            }
            return builder.ToString();
        }



        void OnBubbleEnd()
        {
            // Clearing the current talk lets CheckPriority accept any priority again.
            currentBubbleTalk = null;
        }


        #region PC

        /// <summary>
        /// Names the locations of a region whose forecast for tomorrow matches the given weather
        /// and rate band. Each name is followed by a comma, e.g. "A,B,", and an empty string means
        /// none matched.
        /// </summary>
        string GetLocationsForTvBroadcast(string weatherType, string rateType, string regionType)
        {
            var builder = new StringBuilder(string.Empty);
            Weather.WeatherType targetWeather = Weather.WeatherType.Rain;
            int rainLevel = 0;
            // Any text containing "Rain" picks rain, at level 1 only for "HeavyRain" and level 0
            // otherwise; unknown weather text falls back to rain level 0.
            if (weatherType.Contains("Rain"))
            {
                targetWeather = Weather.WeatherType.Rain;
                if (weatherType == "HeavyRain")
                {
                    rainLevel = 1;
                }
            }
            else if (weatherType == "PoisonFog")
            {
                targetWeather = Weather.WeatherType.PoisonFog;
            }


            var locationList = LocationDatabase.GetLocationIdsByRegionType(regionType);
            var day = TimeService.GetCurrentDay() + 1; // 明天 加一
            // The default band (1, -1) can match no rate, so an unknown rateType yields no
            // locations.
            var rateRange = new Vector2(1, -1);

            // Bands are open at the bottom and closed at the top, e.g. "Low" is above 0 up to 0.5,
            // so a rate of exactly 0 is never listed.
            if (rateType == "Low")
            {
                rateRange = new Vector2(0f, 0.5f);
            }

            if (rateType == "Mid")
            {
                rateRange = new Vector2(0.5f, 0.8f);
            }

            if (rateType == "High")
            {
                rateRange = new Vector2(0.8f, 1f);
            }

            if (rateType == "All")
            {
                rateRange = new Vector2(0f, 1f);
            }

            foreach (var locationId in locationList)
            {
                if(string.IsNullOrEmpty(locationId))
                {
                    continue;
                }
                // Each location's own weather config is asked for the entry of tomorrow's day.
                var config = Weather.WeatherSystem.Instance.GetWeatherConfigByLocation(locationId);
                var configItem = config.FindConfigItem(day);
                if (configItem.weatherType == targetWeather)
                {
                    if (configItem.weatherType == Weather.WeatherType.PoisonFog || (configItem.weatherType == Weather.WeatherType.Rain && configItem.rainLevel == rainLevel))
                    {
                        if (configItem.rate > rateRange.x && configItem.rate <= rateRange.y)
                        {
                            var locationName = Language.GetTheTranslation(LocationDatabase.GetLocationLocalKeyById(locationId));
                            builder.Append(locationName);
                            builder.Append(",");
                        }

                    }
                }
            }

            return builder.ToString();
        }

        void ShowLocationDivination(string[] msg)
        {
            // Moves the open conversation to the node key chosen by the location divination.
            Dialog_YarnConversation.Instance.SetNode(LocationDatabase.GetKeyByLocation_Divination());
        }

        void ShowClueDivination(string[] msg)
        {
            Dialog_YarnConversation.Instance.SetNode(LocationDatabase.GetKeyByClue_Divination());

        }

        void SetBlackboardString(string[] msg)
        {
            // Needs at least two arguments, key then value, and both must be non-empty or nothing
            // is written.
            if (msg.Length < 2)
            {
                return;
            }

            if (string.IsNullOrEmpty(msg[0]) || string.IsNullOrEmpty(msg[1]))
            {
                return;
            }

            BlackboardService.SetString(msg[0], msg[1]);
        }
        #endregion



        void DebugYarnConversation()
        {
            // Opens the conversation dialog on the debug program and node only when both are set.
            if (!string.IsNullOrEmpty(_debugYarnNode) && _debugYarnProgram != null)
            {
                GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(_debugYarnProgram, _debugYarnNode);
            }
        }

        /// <summary>
        /// Per-talk record built when a bubble starts and kept in currentBubbleTalk while it is
        /// current; priority feeds CheckPriority and the rest feeds the UI and text callbacks.
        /// </summary>
        public class BubbleTalkInfo
        {
            public BubbleTalkTriggerType triggerType;
            public int priority;
            public string yarnFullName;
            public string[] tempContent;
            public int[] assembleContentIndex;
            public float bubbleLifeTime;
            public string voiceEventId;
        }
    }
}

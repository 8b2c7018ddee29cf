/*
 * Runs a rock-paper-scissors card duel between the player and one NPC as an asynchronous state
 * machine. ChangeGameState switches on FaceDownFaceUpGameState, and most cases wait a delay and
 * then call it again, so a round runs DealCard, Raise, Trick, LaunchTrick, PlayerPlay, NpcPlay or
 * a reveal, Battle, a settle state, a streak state and RoundOver. Hands, hit points, rounds and
 * played-card counters are shared fields, and their property setters re-run the skill handlers'
 * condition checks. OnReceiveData and OnEnable must load the NPC data and the equipped tricks
 * before StartGame runs. Clicks and input callbacks both pass through per-state routers, and game
 * endings settle bets, set Result and save statistics to PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using SF;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using System.Linq;
using System.Text;
using FMODUnity;
using Undying.Item;
using Undying.Service;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem;

namespace Undying
{
    /// <summary>
    /// Awake stores the first instance for GetInstance. All per-game state sits in instance fields,
    /// which InitilizedAttribute resets at the start of each game, and Restart reruns that reset
    /// without registering the handlers again.
    /// </summary>
    public class GamePanel : MonoBehaviour
    {
        /// <summary>
        /// InitilizedAttribute assigns this to PlayerHp at every game start. After each finished
        /// game, UpdateGameData copies it into the player's peak-health statistic, so the next
        /// game's peak starts from this value.
        /// </summary>
        [Header("初始血量")]
        public int _playerInitialHp;

        /// <summary>
        /// DrawCardFirstRound deals this number of cards to each side in the GameStartDealCard
        /// state. Per-round draws do not use it.
        /// </summary>
        [Header("初始手牌数")]
        public int _intialCardsAmount;

        /// <summary>
        /// InitilizedAttribute copies this into the per-side bases _drawNumberEachRound_player and
        /// _drawNumberEachRound_npc. OnRoundOverInitialized restores DrawNumber_player and
        /// DrawNumber_npc to those bases at the end of every round.
        /// </summary>
        [Header("每回合抽牌数")]
        public int _drawNumberEachRound;

        /// <summary>
        /// OnRoundOverInitialized increments Rounds only while Rounds is below this value. Once
        /// Rounds reaches it, the game ends on the hit-point comparison. The Raise state also skips
        /// betting when _rounds equals this value.
        /// </summary>
        [Header("最大回合数")]
        public int _maxRound;

        /// <summary>
        /// This is a probability in the range 0 to 1. Each streak line is spoken when
        /// Random.Range(0, 1) is at or below it. Update also uses it as the base chance for the
        /// NPC's waiting line.
        /// </summary>
        [Header("玩家讲话概率")]
        public float _playerTalkRate;

        /// <summary>
        /// ChangePlayerHealth uses this as the upper bound of its clamp, and that clamp runs only
        /// while _HpLimit is false.
        /// </summary>
        [Header("玩家最大hp")]
        public int _playerMaxHp;

        /// <summary>
        /// ChangePlayerHealth and ChangeNpcHealth clamp hit points to the range 0 to max only when
        /// this flag is false. When it is true, hit points keep the raw sum and may go above the
        /// configured maximum.
        /// </summary>
        [Header("hp上限")]
        public bool _HpLimit;

        /// <summary>
        /// This static value is used only as the initial capacity of the two hand lists declared
        /// below. A List&lt;T&gt; grows past its capacity on Add, so this number does not stop a
        /// hand from getting larger.
        /// </summary>
        [Header("手牌上限")]
        public static int _cardLimit = 20;

        /// <summary>
        /// The Raise state raises the bet when _rounds % _raiseInterval == 0. With 3, that is
        /// rounds 3, 6 and so on. The value must not be zero, because integer modulo by zero throws
        /// DivideByZeroException.
        /// </summary>
        [Header("加注间隔回合数")]
        public int _raiseInterval;

        /// <summary>
        /// Every transition is an explicit call to ChangeGameState, so the order of these members
        /// has no effect on game flow. GivingUp and GameOver can be entered outside the normal
        /// round loop.
        /// </summary>
        public enum FaceDownFaceUpGameState
        {
            Start,
            GameStartDealCard,
            DealCard,
            Raise,
            Trick,
            /// <summary>
            /// The NPC may fire a trick in this state only when _playerWin is Win, that is, when
            /// the player won the previous battle.
            /// </summary>
            LaunchTrick,
            SelectTrick,
            /// <summary>
            /// This state closes the trick panel, clears the current selection and then moves
            /// straight on to PlayerPlay.
            /// </summary>
            ExitSelectTrick,
            PlayerPlay,
            NpcPlay,
            Battle,
            /// <summary>
            /// The player won the battle and keeps the turn. Passing from this state ends the round
            /// instead of handing play to the NPC.
            /// </summary>
            PlayerWinningStreak,
            /// <summary>
            /// The NPC won the battle, and NpcWinEvents rolls to decide whether the NPC plays again
            /// or the round ends.
            /// </summary>
            NpcWinningStreak,
            WinningSettle,
            LosingSettle,
            RoundOver,
            GivingUp,
            GameOver
        }

        /// <summary>
        /// In notFree mode the game runs the Raise step of the bet dialog, moves items on win and
        /// loss, and offers trick learning on a win. In free mode the result pages only show text
        /// and Result is 0.
        /// </summary>
        public enum GameMode
        {
            free, notFree
        }

        /// <summary>
        /// ChangeTableState shows both dialogue objects for Talking and hides them for Playing,
        /// PlayerWin and NpcWin. PlayerTalking and NpcTalking match no case, so they leave the
        /// dialogue objects unchanged.
        /// </summary>
        public enum TableState
        {
            Talking, PlayerTalking, NpcTalking, Playing, PlayerWin, NpcWin
        }

        /// <summary>
        /// _playerWin holds the result of the last battle from the player's side. Win lets the NPC
        /// try tricks, and Lose lets the player launch one.
        /// </summary>
        public enum WinState
        {
            Win, Draw, Lose
        }

        /// <summary>
        /// These are the two hands in draw order. RemoveCard, RemoveNPCCard, GetCard and GetNpcCard
        /// all act on the first card of a requested type, so cards of one type are interchangeable.
        /// </summary>
        public List<FaceDownFaceUpCard> _playerCards = new List<FaceDownFaceUpCard>(_cardLimit);
        public List<FaceDownFaceUpCard> _npcCards = new List<FaceDownFaceUpCard>(_cardLimit);

        /// <summary>
        /// OnEnable reads this from the runtime trick database each time the panel is enabled.
        /// RegisterHandlers and IntilizedPlayerTricks then iterate it.
        /// </summary>
        private List<string> _tricksPlayer;
        private List<string> _passiveTricksPlayer;
        /// <summary>
        /// OnReceiveData sets this from the NPC's data. InitilizedAttribute writes it into
        /// _npcHealth through the field, so starting a game fires no NPC hit-point events.
        /// </summary>
        private int _npcInitialHp;
        /// <summary>
        /// OnReceiveData fills this array and the one below from the NPC's data. RegisterHandlers
        /// must run after that, because it reads their Length.
        /// </summary>
        private string[] _passiveTricksNpc;
        private string[] _tricksNpc;

        /// <summary>
        /// Awake sets this once, and a later instance does not replace it. The NPC icon helpers
        /// reach the prefab and its parent through GetInstance.
        /// </summary>
        private static GamePanel _instance;

        /// <summary>
        /// This is the per-side base that each round end restores DrawNumber_player to. Win effects
        /// overwrite DrawNumber_player only for the coming round.
        /// </summary>
        [HideInInspector]
        public int _drawNumberEachRound_player;
        [HideInInspector]
        public int _drawNumberEachRound_npc;

        /// <summary>
        /// These six multipliers scale the default win and lose effects. A paper effect gives 3 ×
        /// multiplier + add draws, while rock and scissors effects scale Rounds.
        /// InitilizedAttribute resets all six to 1.
        /// </summary>
        [HideInInspector]
        public float _paperMultiplier_player = 1;
        [HideInInspector]
        public float _rockMultiplier_player = 1;
        [HideInInspector]
        public float _scissorsMultiplier_player = 1;

        [HideInInspector]
        public float _paperMultiplier_npc = 1;
        [HideInInspector]
        public float _rockMultiplier_npc = 1;
        [HideInInspector]
        public float _scissorsMultiplier_npc = 1;

        /// <summary>
        /// This is null until a game in this instance ends. It becomes 0 on any free-mode ending
        /// and on any draw. In notFree mode it becomes +bet on a win and −bet on a loss.
        /// InitilizedAttribute does not clear it.
        /// </summary>
        public System.Nullable<int> Result;
        private int _npcMaxHp;
        /// <summary>
        /// The NPC answers a player's card when a roll falls below clamp(_npcNormalDrawRate +
        /// _npcRateWeight × NPC hand size, 0, 1). For example, 0.5 + 0.05 × 4 gives 0.7.
        /// </summary>
        private float _npcNormalDrawRate;
        /// <summary>
        /// After winning a battle, the NPC plays again with chance clamp(_npcAfterWinDrawRate +
        /// _npcRateWeight × hand size, 0, 1). A negative weight makes a larger hand less likely to
        /// play.
        /// </summary>
        private float _npcAfterWinDrawRate;
        private float _npcRateWeight;
        private int _playerHealth;
        private int _npcHealth;
        /// <summary>
        /// These are the backing fields of the draw properties below. The DealCard state reads base
        /// plus extra for each side, and the label shows the same sum.
        /// </summary>
        private int _drawNumber_player;
        private int _drawNumber_npc;
        private int _extraDrawNumber_player;
        private int _extraDrawNumber_npc;

        /// <summary>
        /// RegisterHandlers rebuilds these lists for each game. The order of entries is the order
        /// in which the condition checks run.
        /// </summary>
        public List<FDFUSkillHandler> _npcHandlers = new List<FDFUSkillHandler>();
        public List<FDFUSkillHandler> _playerHandlers = new List<FDFUSkillHandler>();

        /// <summary>
        /// This holds the card a side has placed this battle. Null means that side did not play,
        /// and Battle treats a missing card as a loss for that side. ResetTable sets both to null.
        /// </summary>
        public FaceDownFaceUpCard _tempNpcCard;
        public FaceDownFaceUpCard _tempPlayerCard;

        public Sprite _paperIcon, _rockIcon, _scissorsIcon, _questionIcon;

        public GameObject _tempPaperCard, _tempRockCard, _tempScissorsCard, _tempCard;
        public GameObject _trickIcon, _smallPassiveTrickIcon;

        /// <summary>
        /// When this is false, ChangeGameState still stores the new state and fires StateChanged,
        /// but it runs none of that state's case logic.
        /// </summary>
        [HideInInspector]
        public bool _canChangeState = true;
        /// <summary>
        /// True means the player leads the battle and the NPC answers through the NpcPlay state.
        /// NpcPlay sets it to false after the NPC has placed a face-down card first, so the
        /// player's card instead triggers NpcFirstPlayEvent to reveal it. ResetTable sets it back
        /// to true.
        /// </summary>
        private bool _battle = true;

        /// <summary>
        /// The round counter starts at 1. The Raise check and the rock and scissors damage formulas
        /// read this field directly.
        /// </summary>
        private int _rounds = 1;
        private FaceDownFaceUpGameState _state;

        public Transform _tempAnimationCardFather, _npcTempAnimationCardFather, _root, _player_drawCard, _npc_drawCard, _tempCardPos, _npcTempCardPos;
        public Transform _resultPanel, _victoryPanel, _defeatedPanel, _drawPanel, _raisePanel, _gamePanel, _trickPanel, _warningPanel;
        public Text _warningText;
        public Button _warningConfirmBtn, _warningCancelBtn;
        public Transform _tipPanel;
        public Text _tipText;
        public Transform _activeTrickSlot, _passiveTrickSlot, _playerCardDashFrame, _npcCardDashFrame;

        public Text _resultText;
        public NumberRollingChange UI_playerPaperCount, UI_playerScissorsCount, UI_playerRockCount, UI_playerTotelCount;
        public Text UI_npcPaperCount, UI_npcScissorsCount, UI_npcRockCount;
        public NumberRollingChange UI_npcTotelCount;

        public Button _confirmBtn, _nextBtn, _Start, _Restart, _Discard, _Trick, _giveUp, _resultPanelBackBtn, _tutorialBtn;

        [HideInInspector]
        public Transform _currentSelectCard;
        [HideInInspector]
        public GameObject _currentSelectIcon;
        [HideInInspector]
        public string _currentSelectTrickName;

        public Text _npcHealthText, _playerHealthText, _roundsValue, _playerHealthChangedValueText, _npcHealthChangedValueText, _tipsText, _guildText;
        public Image _guildImage;
        public Text _trickName, _nextRoundDraw_player, _nextRoundDraw_npc;

        public Transform _smallPassiveTrickIcon_player, _smallPassiveTrickIcon_npc;
        public Transform _playerPicture, _npcPicture, _npcDamagePicture, _playerDamagePicture, _npcHealPicture, _playerHealPicture;

        /// <summary>
        /// The setter also rewrites the next-round label as base plus extra. For example, a base of
        /// 3 with 1 extra shows "4". _nextRoundDraw_player must be assigned before the first write.
        /// </summary>
        public int DrawNumber_player
        {
            get => _drawNumber_player;
            set
            {
                _drawNumber_player = value;
                _nextRoundDraw_player.text = (_drawNumber_player + _extraDrawNumber_player).ToString();
            }
        }

        /// <summary>
        /// These are bonus draws for the next round only. Each discard and each pass made while
        /// leading adds 1, and OnRoundOverInitialized sets them back to 0.
        /// </summary>
        public int ExtraDrawNumber_player
        {
            get => _extraDrawNumber_player;
            set
            {
                _extraDrawNumber_player = value;
                _nextRoundDraw_player.text = (_drawNumber_player + _extraDrawNumber_player).ToString();
            }
        }

        public int DrawNumber_npc
        {
            get => _drawNumber_npc;
            set
            {
                _drawNumber_npc = value;
                _nextRoundDraw_npc.text = (_drawNumber_npc + _extraDrawNumber_npc).ToString();
            }
        }

        public int ExtraDrawNumber_npc
        {
            get => _extraDrawNumber_npc;
            set
            {
                _extraDrawNumber_npc = value;
                _nextRoundDraw_npc.text = (_drawNumber_npc + _extraDrawNumber_npc).ToString();
            }
        }

        /// <summary>
        /// StateChanged is invoked before _state is updated, so a listener receives the new state
        /// as its argument while _state still holds the previous one. Both handler lists are
        /// checked again after the update.
        /// </summary>
        public FaceDownFaceUpGameState faceDownFaceUpGameState
        {
            get => _state;
            set
            {
                StateChanged?.Invoke(value);

                _state = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();
            }
        }

        /// <summary>
        /// Every change runs the handler condition checks again, because skills can depend on the
        /// round number.
        /// </summary>
        public int Rounds
        {
            get => _rounds;
            set
            {
                _rounds = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();
            }
        }

        /// <summary>
        /// The setter fires both NPC events on each write. When _HpLimit is false, ChangeNpcHealth
        /// writes twice, first the raw sum and then the clamped value, so listeners receive both
        /// numbers.
        /// </summary>
        public int NpcHp
        {
            get => _npcHealth;
            set
            {
                _npcHealth = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();

                NpcHpChanged?.Invoke(value);
                NpcHpChanged_SingleRound?.Invoke(value);
            }
        }

        /// <summary>
        /// This follows the same pattern as NpcHp. InitilizedAttribute sets it through this setter,
        /// so PlayerHpChanged fires at every game start.
        /// </summary>
        public int PlayerHp
        {
            get => _playerHealth;
            set
            {
                _playerHealth = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();

                PlayerHpChanged?.Invoke(value);
                PlayerHpChanged_SingleRound?.Invoke(value);
            }
        }

        /// <summary>
        /// The six played-card properties are incremented when a card reaches the table, so that
        /// handler launch conditions can count them. InitilizedAttribute zeroes their public
        /// backing fields directly, which skips those checks.
        /// </summary>
        public int PaperPlayed_npc
        {
            get => _paperPlayed_npc;
            set
            {
                _paperPlayed_npc = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();
            }
        }

        public int RockPlayed_npc
        {
            get => _rockPlayed_npc;
            set
            {
                _rockPlayed_npc = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();
            }
        }

        public int ScissorsPlayed_npc
        {
            get => _scissorsPlayed_npc;
            set
            {
                _scissorsPlayed_npc = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();
            }
        }

        public int PaperPlayed_player
        {
            get => _paperPlayed_player;
            set
            {
                _paperPlayed_player = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();
            }
        }

        public int RockPlayed_player
        {
            get => _rockPlayed_player;
            set
            {
                _rockPlayed_player = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();
            }
        }

        public int ScissorsPlayed_player
        {
            get => _scissorsPlayed_player;
            set
            {
                _scissorsPlayed_player = value;

                UpdateNpcCurrentConditionsInformation();
                UpdatePlayerCurrentConditionsInformation();
            }
        }

        /// <summary>
        /// These count battles won or lost in a row within a round. The RoundOver state sets both
        /// to 0.
        /// </summary>
        private int _winStreakCounter, _loseStreakCounter;

        /// <summary>
        /// The thresholds are checked in order 2, then 3, then 5, each with a fresh roll, and any
        /// spoken line resets the count to 0. A streak of 5 therefore rolls for Thanks, and on a
        /// miss for Threaten, and on another miss for Apologize. The reset re-enters this setter
        /// with 0, which matches no check.
        /// </summary>
        public int WinStreakCounter
        {
            get => _winStreakCounter;
            set
            {
                _winStreakCounter = value;

                if (WinStreakCounter >= 2 && UnityEngine.Random.Range(0f, 1f) <= _playerTalkRate)
                {
                    PlayerTalk("FDFUTalk_Thanks_Anling", 5000);
                    WinStreakCounter = 0;
                    return;
                }

                if (WinStreakCounter >= 3 && UnityEngine.Random.Range(0f, 1f) <= _playerTalkRate)
                {
                    PlayerTalk("FDFUTalk_Threaten_Anling", 5000);
                    WinStreakCounter = 0;
                    return;
                }

                if (WinStreakCounter >= 5 && UnityEngine.Random.Range(0f, 1f) <= _playerTalkRate)
                {
                    PlayerTalk("FDFUTalk_Apologize_Anling", 5000);
                    WinStreakCounter = 0;
                    return;
                }
            }
        }

        /// <summary>
        /// This uses the same thresholds as the win streak but has no early return. A spoken line
        /// sets the value to 0, so every later check in the same call sees 0 and fails, and at most
        /// one line is spoken per change.
        /// </summary>
        public int LoseStreakCounter
        {
            get => _loseStreakCounter;
            set
            {
                _loseStreakCounter = value;
                if (LoseStreakCounter >= 2 && UnityEngine.Random.Range(0f, 1f) <= _playerTalkRate)
                {
                    PlayerTalk("FDFUTalk_Mistake_Anling", 5000);
                    LoseStreakCounter = 0;
                }

                if (LoseStreakCounter >= 3 && UnityEngine.Random.Range(0f, 1f) <= _playerTalkRate)
                {
                    PlayerTalk("FDFUTalk_Praise_Anling", 5000);
                    LoseStreakCounter = 0;
                }

                if (LoseStreakCounter >= 5 && UnityEngine.Random.Range(0f, 1f) <= _playerTalkRate)
                {
                    PlayerTalk("FDFUTalk_Marvel_Anling", 5000);
                    LoseStreakCounter = 0;
                }
            }
        }

        public Transform _DebugPanel;
        /// <summary>
        /// This class holds lifetime duel statistics. SaveData writes them to PlayerPrefs and
        /// LoadGameData reads them back. UpdateGameData recomputes the averages at each game end
        /// and rounds them to two decimals.
        /// </summary>
        private class GameData
        {
            public int _totalGameAmount = 0;
            public int _winGame = 0;
            public int _loseGame = 0;
            public int _drawGame = 0;
            public float _winRate = 0f;
            /// <summary>
            /// The value 999 is a starting point that makes the first finished game's round count
            /// become the minimum. LoadGameData turns a stored 0, which is what GetInt returns for
            /// a missing key, back into 999.
            /// </summary>
            public int _minEndRounds = 999;
            public int _maxEndRounds = 0;
            public int _totalEndRounds = 0;
            public float _roundsAverage = 0f;
            /// <summary>
            /// This is the peak player hit points seen in the current game, raised by
            /// ChangePlayerHealth. UpdateGameData adds it to the running total and then resets it
            /// to _playerInitialHp.
            /// </summary>
            public int _maxHealth_player = 30;
            public int _totelMaxHealth_player = 0;
            public float _maxHealthAverage_player = 0;
            public int _maxHealth_npc = 30;
            public int _totelMaxHealth_npc = 0;
            public float _maxHealthAverage_npc = 0;
            public int _cardAmount_player = 0;
            public float _cardAmountAverage_player = 0f;
            public int _cardAmount_npc = 0;
            public float _cardAmountAverage_npc = 0f;
            public float _npcTrickCount_Totle = 0f;
            public float _npcTrickCountAverage = 0;
        }

        public Text _totelGames, _winGames, _loseGames, _winRate, _maxRounds, _minRounds, _RoundsAverage;
        public Text _playerMaxHealthAverage, _npcMaxHealthAverage;
        public Text _PlayerStartCardsAverageAmounts, _NpcStartCardsAverageAmounts;
        public Text _NpcTrickAmounts, _NpcTrickAverage;

        private GameData gameData = new GameData();

        /// <summary>
        /// Awake saves the UI module's move, submit and cancel actions. OnEnable sets them to null
        /// so the module stops acting on them during the duel, and OnDisable puts them back.
        /// </summary>
        InputSystemUIInputModule inputSystem;
        InputActionReference move, submit, cancel;

        /// <summary>
        /// The object named "EventSystem" must exist and carry an InputSystemUIInputModule, or the
        /// lookup below throws. A second instance still caches the actions, but GetInstance keeps
        /// returning the first instance.
        /// </summary>
        private void Awake()
        {
            // 严格确保单例初始化
            if (_instance == null)
            {
                _instance = this;
            }
            inputSystem = GameObject.Find("EventSystem").GetComponent<InputSystemUIInputModule>();
            move = inputSystem.move;
            submit = inputSystem.submit;
            cancel = inputSystem.cancel;
        }

        /// <summary>
        /// args[0] must be an NPCController. With `as`, any other type gives null, and the property
        /// read below would throw. The method copies the NPC's duel data and display info into
        /// fields and resolves the controller and scene mark by NpcId. It must run before
        /// StartGame, because RegisterHandlers reads the trick arrays it fills.
        /// </summary>
        public void OnReceiveData(object[] args)
        {
            var npc = args[0] as NPCController;
            // An NPC with a random name shows its translated prefix term joined directly to its
            // translated base term. Any other NPC shows its single translated NameTerm.
            if (npc.IsRandomName) _npcName.text = $"{Language.GetTheTranslation(npc.PreNameTerm)}{Language.GetTheTranslation(npc.BaseNameTerm)}";
            else _npcName.text = Language.GetTheTranslation(npc.NameTerm);
            FaceDownFaceUpData data = npc.GetFaceDownFaceUpData();
            _npcInitialHp = data._npcInitialHp;
            _npcNormalDrawRate = data._npcNormalDrawRate;
            _npcAfterWinDrawRate = data._npcAfterWinDrawRate;
            _npcRateWeight = data._npcRateWeight;
            _npcMaxHp = data._npcMaxHp;
            _tricksNpc = data._tricksNpc;
            // The player's name and portrait both come from the main player's type string.
            // GetTalkerSprite uses only the last underscore-separated part of that string.
            _playerName.text = Language.GetTheTranslation(Service.WorldService.GetMainPlayerType().ToString());
            _playerIcon.sprite = GetTalkerSprite(Service.WorldService.GetMainPlayerType().ToString());
            _passiveTricksNpc = data._passiveTricksNpc;
            _npcIcon.sprite = npc.RoleSprite;
            _npcController = NPCSystem.instance.GetNPCController(npc.NpcId);
            // The null-conditional chain leaves _npcMark null when there is no scene context or
            // proxy. FinallyWin, FinallyLose and Close test for null before doing quest
            // bookkeeping.
            _npcMark = NPCSystem.instance.GetNPCSystemSceneContext()?.GetNPCSceneProxy(npc.NpcId)?.Generator;
            ResetTable();
        }

        /// <summary>
        /// Only ScissorsLose is bound here. StartGame rebinds the other five effect delegates for
        /// every game. The button listeners are added once per component lifetime.
        /// </summary>
        void Start()
        {
            ScissorsLose = ScissorsLose_Normal;
            _warningConfirmBtn.onClick.AddListener(OnGiveUpConfirm);
            _warningCancelBtn.onClick.AddListener(HideGiveUpWarning);
            _resultPanelBackBtn.onClick.AddListener(Close);
            _confirmBtn.onClick.AddListener(OnSubmit);
            _nextBtn.onClick.AddListener(OnSkip);
            _Discard.onClick.AddListener(OnDiscardButton);
            _Trick.onClick.AddListener(OnTrickButton);
            _giveUp.onClick.AddListener(OnButtonC);
        }

        private bool _npcWaitTalking = false;
        private int _npcWaitTime = 0;
        private bool _playerPlayed;

        /// <summary>
        /// This is an async Update. On any frame where _npcWaitTalking is set, it clears the flag,
        /// waits one second, counts a tick, and sets the flag again while the player has not
        /// played, which forms a one-second ticker. From the seventh tick on, each tick rolls for
        /// the NPC's waiting line.
        /// </summary>
        private async void Update()
        {
            if (_npcWaitTalking)
            {
                // The flag is cleared before the await, so frames that run during the delay do not
                // start a second overlapping timer.
                _npcWaitTalking = false;
                await Task.Delay(1000);
                _npcWaitTime++;
                if (_npcWaitTime >= 7)
                {
                    float baseN = UnityEngine.Random.Range(0, 1f);
                    float rateChange = _playerTalkRate;
                    // The chance rises by 0.05 per tick above five. With a talk rate of 0.3 and 7
                    // ticks, it is 0.3 + 2 × 0.05 = 0.4. A spoken line restarts the count from 0.
                    rateChange += (_npcWaitTime - 5) * 0.05f;
                    if (baseN <= rateChange)
                    {
                        NPCTalk("FDFUTalk_Wait_Anling", 5000);
                        _npcWaitTime = 0;
                        _npcWaitTalking = true;
                    }
                    else
                    {
                        // Once _playerPlayed is true, the flag stays false and the ticker chain
                        // stops until NpcPlay sets the flag again.
                        if (!_playerPlayed)
                        {
                            _npcWaitTalking = true;
                        }
                    }
                }
                else
                {
                    if (!_playerPlayed)
                    {
                        _npcWaitTalking = true;
                    }
                }
            }
        }

        public static bool _isFaceDownFaceUpOn = false;

        /// <summary>
        /// The equipped trick lists are read here, so the panel must be enabled before StartGame.
        /// Skip subscribes to started, performed and canceled so that holding it can fade the trick
        /// panel and releasing it restores the panel.
        /// </summary>
        private void OnEnable()
        {
            _isFaceDownFaceUpOn = true;
            inputSystem.move = null;
            inputSystem.submit = null;
            inputSystem.cancel = null;
            _tricksPlayer = World.GameWorldBase.Instance.anling.trickRunTimeDatabase.equipedActiveTrick;
            _passiveTricksPlayer = World.GameWorldBase.Instance.anling.trickRunTimeDatabase.equipedPassiveTrick;
            InputService.PlayerInput.FaceDownFaceUp.Submit.performed += OnSubmit;
            InputService.PlayerInput.FaceDownFaceUp.Discard.performed += OnDiscardButton;
            InputService.PlayerInput.FaceDownFaceUp.Giveup.performed += OnButtonC;
            InputService.PlayerInput.FaceDownFaceUp.Selected.performed += OnNavigate;
            InputService.PlayerInput.FaceDownFaceUp.Skip.started += OnSkipStart;
            InputService.PlayerInput.FaceDownFaceUp.Skip.performed += OnSkip;
            InputService.PlayerInput.FaceDownFaceUp.Skip.canceled += OnSkipCancel;
            InputService.PlayerInput.FaceDownFaceUp.Trick.performed += OnTrickButton;
            InputService.PlayerInput.UI.Rescue.performed += ShowTutorial_Button;
        }

        /// <summary>
        /// Every subscription from OnEnable is removed with the same method group, so repeated
        /// enable and disable cycles do not stack handlers. Panel buttons are disabled and the
        /// result panel is hidden on the way out.
        /// </summary>
        void OnDisable()
        {
            inputSystem.move = move;
            inputSystem.submit = submit;
            inputSystem.cancel = cancel;
            _isFaceDownFaceUpOn = false;
            DisableDiscardButton();
            DisAbleSubmitButton();
            DisablePassButton();
            DisableLaunchTrickButton();
            _resultPanel.gameObject.SetActive(false);
            InputService.PlayerInput.FaceDownFaceUp.Submit.performed -= OnSubmit;
            InputService.PlayerInput.FaceDownFaceUp.Discard.performed -= OnDiscardButton;
            InputService.PlayerInput.FaceDownFaceUp.Giveup.performed -= OnButtonC;
            InputService.PlayerInput.FaceDownFaceUp.Selected.performed -= OnNavigate;
            InputService.PlayerInput.FaceDownFaceUp.Skip.started -= OnSkipStart;
            InputService.PlayerInput.FaceDownFaceUp.Skip.performed -= OnSkip;
            InputService.PlayerInput.FaceDownFaceUp.Skip.canceled -= OnSkipCancel;
            InputService.PlayerInput.FaceDownFaceUp.Trick.performed -= OnTrickButton;
            InputService.PlayerInput.UI.Rescue.performed -= ShowTutorial_Button;
        }
        public static GamePanel GetInstance()
        {
            return _instance;
        }

        //要在界面显示之后但是游戏开始之前调用
        public void StartGame()
        {
            // The game panel is shown and the bet panel hidden. The five result delegates bound
            // here go back to their default effects for every game, while ScissorsLose comes from
            // Start.
            _gamePanel.gameObject.SetActive(true);
            _raisePanel.gameObject.SetActive(false);
            PaperWin = PaperWin_Normal;
            RockWin = RockWin_Normal;
            ScissorsWin = ScissorsWin_Normal;
            PaperLose = PaperLose_Normal;
            RockLose = RockLose_Normal;
            RegisterHandlers();

            // The launch flags are set on every handler before the first state change, because
            // that state change runs the condition checks.
            foreach (var item in _npcHandlers)
            {
                item.isLaunch_npc = true;
            }

            foreach (var item in _playerHandlers)
            {
                item.isLaunch_player = true;
            }

            // CreateNpcTrickSmallIcons iterates _npcHandlers, so it must follow RegisterHandlers.
            // InitilizedAttribute then rebuilds the player's trick slots and counters before the
            // Start state runs.
            CreateNpcTrickSmallIcons();
            InitilizedAttribute();
            ChangeGameState(FaceDownFaceUpGameState.Start);
        }

        /// <summary>
        /// The Start state calls this. EnablePassButton acts only when the player already holds
        /// cards, and the hand is empty right after InitilizedAttribute.
        /// </summary>
        private void PrepareToStart()
        {
            LoadGameData();
            EnablePassButton();
            RefreshTable();
        }

        /// <summary>
        /// Both lists are cleared and then filled with NPC actives, player actives, NPC passives
        /// and player passives, in that order. Within each list, actives therefore come before
        /// passives. A trick id that appears twice produces two handler entries.
        /// </summary>
        private void RegisterHandlers()
        {
            _npcHandlers.Clear();
            _playerHandlers.Clear();

            for (int i = 0; i < _tricksNpc.Length; i++)
            {
                _npcHandlers.Add(FDFUSkillHandlerCenter.GetActiveHandler(_tricksNpc[i]));//注册主动技
            }

            for (int i = 0; i < _tricksPlayer.Count; i++)
            {
                _playerHandlers.Add(FDFUSkillHandlerCenter.GetActiveHandler(_tricksPlayer[i]));//注册主动技
            }

            for (int i = 0; i < _passiveTricksNpc.Length; i++)
            {
                _npcHandlers.Add(FDFUSkillHandlerCenter.GetPassiveHandler(_passiveTricksNpc[i]));//注册被动技
            }

            for (int i = 0; i < _passiveTricksPlayer.Count; i++)
            {
                _playerHandlers.Add(FDFUSkillHandlerCenter.GetPassiveHandler(_passiveTricksPlayer[i]));//注册被动技
            }
        }

        /// <summary>
        /// The NPC handlers are walked in registration order, and the walk stops at the first one
        /// whose CheckNpcConditions returns true. Handlers after it are not checked in that call.
        /// Every tracked property setter calls this.
        /// </summary>
        private void UpdateNpcCurrentConditionsInformation()
        {
            foreach (var item in _npcHandlers)
            {
                if (item.CheckNpcConditions(item))
                {
                    break;
                }
            } 
        }

        /// <summary>
        /// One small icon is created for each NPC handler, active or passive.
        /// RemoveNpcTrickSmallIcons later finds icons again by comparing sprites.
        /// </summary>
        public void CreateNpcTrickSmallIcons()
        {
            foreach (var item in _npcHandlers)
            {
                var icon = Instantiate(GetInstance()._smallPassiveTrickIcon, GetInstance()._smallPassiveTrickIcon_npc);
                icon.GetComponent<Image>().sprite = item.SmallIcon;
            }
        }

        /// <summary>
        /// GetComponentsInChildren&lt;Transform&gt; includes the parent itself, and the first test
        /// skips it. Every child whose sprite equals the handler's icon is destroyed, so two
        /// handlers that share a sprite lose their icons together.
        /// </summary>
        public void RemoveNpcTrickSmallIcons(FDFUSkillHandler handler)
        {
            var children = _smallPassiveTrickIcon_npc.GetComponentsInChildren<Transform>();
            for (int i = 0; i < children.Length; i++)
            {
                if (_smallPassiveTrickIcon_npc.gameObject != children[i].gameObject && children[i].GetComponent<Image>().sprite == handler.SmallIcon)
                    Destroy(children[i].gameObject);
            }
        }

        /// <summary>
        /// Every icon under the NPC strip is destroyed at GameOver. The parent transform is kept
        /// for the next game.
        /// </summary>
        public void ClearNpcTrickSmallIcons()
        {
            var children = _smallPassiveTrickIcon_npc.GetComponentsInChildren<Transform>();
            for (int i = 0; i < children.Length; i++)
            {
                if (_smallPassiveTrickIcon_npc.gameObject != children[i].gameObject)
                    Destroy(children[i].gameObject);
            }
        }

        private void UpdatePlayerCurrentConditionsInformation()
        {
            foreach (var item in _playerHandlers)
            {
                if (item.CheckPlayerConditions(item))
                {
                    break;
                }
            }
        }

        private void IntilizedHandCard()
        {
            UnBlockAll();
        }

        private void CancelIntilizedHandCard()
        {
            BlockAll();
        }

        /// <summary>
        /// This repeats the reset done by StartGame but does not register handlers again or rebind
        /// the result delegates. The result panel is hidden by scaling it to zero, and the Start
        /// state loads statistics again through PrepareToStart.
        /// </summary>
        public void Restart()
        {
            LoadGameData();
            _resultPanel.transform.localScale = Vector3.zero;
            InitilizedAttribute();
            _battle = true;
            ChangeGameState(FaceDownFaceUpGameState.Start);
        }

        /// <summary>
        /// This resets all per-game state. The slot dictionaries must be emptied before
        /// IntilizedPlayerTricks, because Dictionary.Add throws on a key that is already present.
        /// PlayerHp and Rounds are written through their setters, which fire events and checks. NPC
        /// hit points and the played counters are written through their fields.
        /// </summary>
        private void InitilizedAttribute()
        {
            EnablePassButton();
            EnableGiveUpButton();
            DisAbleSubmitButton();
            DisableDiscardButton();
            DisableTrickButton();
            _npcUsedTrick.Clear();
            _playerTricks.Clear();
            _npcTricks.Clear();
            // Unity destroys objects at the end of the frame, so each icon is also deactivated to
            // hide it at once. The dictionaries are cleared after these loops, because clearing
            // during iteration would throw.
            foreach (var icon in _activeTrickSlotsItem.Values)
            {
                icon.SetActive(false);
                Destroy(icon);
            }
            foreach (var icon in _passiveTrickSlotsItem.Values)
            {
                icon.SetActive(false);
                Destroy(icon);
            }
            _activeTrickSlotsItem.Clear();
            _passiveTrickSlotsItem.Clear();
            IntilizedPlayerTricks();
            // Both table slots are emptied. The line after this one also drops every BattleEvent
            // subscriber from the previous game, so the next Battle state invokes only new ones.
            _tempPlayerCard = null;
            _tempNpcCard = null;
            //一个残留事件清空方法
            BattleEvent = null;
            _playerCards.Clear();
            _npcCards.Clear();
            _drawNumberEachRound_player = _drawNumberEachRound;
            _drawNumberEachRound_npc = _drawNumberEachRound;
            // DrawNumber_player and DrawNumber_npc are set through their properties so the
            // next-round labels show the base again. ExtraDrawNumber_player and
            // ExtraDrawNumber_npc are set to 0 the same way.
            DrawNumber_player = _drawNumberEachRound_player;
            DrawNumber_npc = _drawNumberEachRound_npc;
            ExtraDrawNumber_player = 0;
            ExtraDrawNumber_npc = 0;
            _paperPlayed_npc = 0;
            _rockPlayed_npc = 0;
            _scissorsPlayed_npc = 0;
            _paperPlayed_player = 0;
            _rockPlayed_player = 0;
            _paperMultiplier_npc = 1;
            _rockMultiplier_npc = 1;
            _scissorsMultiplier_npc = 1;
            _paperMultiplier_player = 1;
            _rockMultiplier_player = 1;
            _scissorsMultiplier_player = 1;
            _paperAdd_player = 0f;
            _rockAdd_player = 0f;
            _scissorsAdd_player = 0f;
            _paperAdd_npc = 0f;
            _rockAdd_npc = 0f;
            _scissorsAdd_npc = 0f;
            _scissorsPlayed_player = 0;
            PlayerHp = _playerInitialHp;
            _playerHealthText.text = PlayerHp.ToString();
            _npcHealth = _npcInitialHp;
            _npcHealthText.text = _npcHealth.ToString();
            // Rounds is set through its property, so the handler checks run again. The round label
            // is then written by hand, because the setter does not update it.
            Rounds = 1;
            _roundsValue.text = "1";
            _canChangeState = true;
            _resultPanel.gameObject.SetActive(false);
            TrickPanel_TrickButtonDot.SetActive(false);
        }

        /// <summary>
        /// One icon is built per equipped trick in each row, keyed by trick id, so a duplicate id
        /// in one list makes Add throw. Selecting an active icon shows its description and records
        /// the selection. Selecting a passive icon only shows the description. The rows then get
        /// explicit controller navigation.
        /// </summary>
        private void IntilizedPlayerTricks()
        {
            for (int i = 0; i < _tricksPlayer.Count; i++)
            {
                var icon = Instantiate(_trickIcon, _activeTrickSlot);
                _activeTrickSlotsItem.Add(_tricksPlayer[i], icon);
                var trickHandler = FDFUSkillHandlerCenter.GetActiveHandler(_tricksPlayer[i]);
                // This is overwritten on every iteration and ends up holding the last handler
                // created.
                tempHandler = trickHandler;
                var trickSelected = icon.GetComponent<TrickSelected>();
                trickSelected._icon.sprite = trickHandler.SmallIcon;
                trickSelected._trickId = trickHandler.SkillId;
                // The lambda captures trickHandler and trickSelected, which are declared inside
                // the loop body, so each icon's callback keeps its own handler.
                trickSelected.onSelect += () =>
                {
                    ShowDescription(trickHandler);
                    TrickOnSelect(trickSelected);
                };
            }

            for (int i = 0; i < _passiveTricksPlayer.Count; i++)
            {
                var icon = Instantiate(_trickIcon, _passiveTrickSlot);
                _passiveTrickSlotsItem.Add(_passiveTricksPlayer[i], icon);
                var trickHandler = FDFUSkillHandlerCenter.GetPassiveHandler(_passiveTricksPlayer[i]);
                tempHandler = trickHandler;
                var trickSelected = icon.GetComponent<TrickSelected>();
                trickSelected._icon.sprite = trickHandler.SmallIcon;
                trickSelected._trickId = trickHandler.SkillId;
                trickSelected.onSelect += () =>
                {
                    ShowDescription(trickHandler);
                };
            }

            // The buttons are collected in hierarchy order. The navigation below assumes each icon
            // contributes exactly one Button.
            Button[] activeBtns = _activeTrickSlot.GetComponentsInChildren<Button>();
            Button[] passiveBtns = _passiveTrickSlot.GetComponentsInChildren<Button>();

            // Buttons in the active row link left and right to their neighbours and stop at the
            // ends without wrapping around. Up jumps to the first passive button when one exists.
            for (int i = 0; i < activeBtns.Length; i++)
            {
                var navi = new Navigation();
                navi.mode = Navigation.Mode.Explicit;

                if((i - 1) >= 0)
                {
                    navi.selectOnLeft = activeBtns[i - 1];
                }
                else
                {
                    navi.selectOnLeft = null;
                }

                if ((i + 1) < activeBtns.Length)
                {
                    navi.selectOnRight = activeBtns[i + 1];
                }
                else
                {
                    navi.selectOnRight = null;
                }

                if (passiveBtns.Length != 0)
                {
                    navi.selectOnUp = passiveBtns[0];
                }
                else
                {
                    navi.selectOnUp = null;
                }
               
                navi.selectOnDown = null;
                activeBtns[i].navigation = navi;
            }

            // The passive row builds the same left and right chain, also without wrapping around
            // at either end.
            for (int i = 0; i < passiveBtns.Length; i++)
            {
                var navi = new Navigation();
                navi.mode = Navigation.Mode.Explicit;

                if ((i - 1) >= 0)
                {
                    navi.selectOnLeft = passiveBtns[i - 1];
                }
                else
                {
                    navi.selectOnLeft = null;
                }

                if ((i + 1) < passiveBtns.Length)
                {
                    navi.selectOnRight = passiveBtns[i + 1];
                }
                else
                {
                    navi.selectOnRight = null;
                }

                if (activeBtns.Length != 0)
                {
                    navi.selectOnDown = activeBtns[0];
                }
                else
                {
                    navi.selectOnDown = null;
                }

                navi.selectOnUp = null;
                navi.selectOnDown = null;
                passiveBtns[i].navigation = navi;
            }
        }

        /// <summary>
        /// The launch button is disabled first. For an active icon, TrickOnSelect runs after this
        /// and can enable it again. The condition text always starts with the round requirement and
        /// then adds at most one card-count line, checked paper first, then rock, then scissors.
        /// For example, paper 0 and rock 2 produces the rock line.
        /// </summary>
        private void ShowDescription(FDFUSkillHandler handler)
        {
            DisableLaunchTrickButton();
            TrickPanel_trickName.text = Language.GetTheTranslation(handler.SkillName);
            TrickPanel_TrickInfo.text = Language.GetTheTranslation(handler.TrickExplain);
            TrickPanel_Rare.text = handler.Rare.ToString();
            TrickPanel_BigIcon.gameObject.SetActive(true);
            TrickPanel_BigIcon.sprite = handler.BigIcon;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/Use/Condition/Desc1"), handler._launchConditions.RoundMoreThan));
            if (handler._launchConditions.PaperPlayed != 0)
            {
                stringBuilder.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/Use/Condition/Desc2"), handler._launchConditions.PaperPlayed, Language.GetTheTranslation("FDFU/UI/Paper")));
            }

            else if (handler._launchConditions.RockPlayed != 0)
            {
                stringBuilder.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/Use/Condition/Desc2"), handler._launchConditions.RockPlayed, Language.GetTheTranslation("FDFU/UI/Rock")));
            }

            else if (handler._launchConditions.ScissorsPlayed != 0)
            {
                stringBuilder.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/Use/Condition/Desc2"), handler._launchConditions.ScissorsPlayed, Language.GetTheTranslation("FDFU/UI/Scissors")));
            }

            TrickPanel_LaunchCondition.text = stringBuilder.ToString();
        }

        /// <summary>
        /// Random.Range with integers excludes the upper bound, so the result is 0, 1 or 2, each
        /// equally likely. The three values map to rock, paper and scissors.
        /// </summary>
        public FaceDownFaceUpCard GetRandomCard()
        {
            int type = UnityEngine.Random.Range(0, 3);
            FaceDownFaceUpCard card = new FaceDownFaceUpCard();

            switch (type)
            {
                case 0:
                    {
                        card.Type = FaceDownFaceUpCard._cardType.Rock;
                        break;
                    }

                case 1:
                    {
                        card.Type = FaceDownFaceUpCard._cardType.Paper;
                        break;
                    }

                case 2:
                    {
                        card.Type = FaceDownFaceUpCard._cardType.Scissors;
                        break;
                    }
            }

            return card;
        }
        /// <summary>
        /// This is async void, so the caller continues at the first await. The first card is added
        /// right away, and each further card arrives about 500 ms later with its own animation,
        /// sound and RefreshTable. The DealCard state waits count × 500 ms for this to finish.
        /// </summary>
        public async void PlayerDraw(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _playerCards.Add(GetRandomCard());
                _player_drawCard.GetComponent<Animator>().Play("Draw", 0, 0f);
                SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/DrawCard");
                await Task.Delay(500);
                RefreshTable();
            }
        }

        /// <summary>
        /// The method waits 250 ms before adding its first card, so the NPC's hand is unchanged
        /// when DrawCardEachRound or DrawCardFirstRound reads the counts right after the call. Each
        /// further card takes about 500 ms.
        /// </summary>
        public async void NPCDraw(int count)
        {
            await Task.Delay(250);  //不应期否则出现summary统计错误
            for (int i = 0; i < count; i++)
            {
                _npcCards.Add(GetRandomCard());
                _npc_drawCard.GetComponent<Animator>().Play("NPCDraw", 0, 0f);
                SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/DrawCard");
                await Task.Delay(500);
                RefreshTable();
            }
        }

        /// <summary>
        /// Both draws start without being awaited and run side by side. The DealCard state waits
        /// for whichever side draws more cards.
        /// </summary>
        private void DrawCardEachRound()
        {
            PlayerDraw(DrawNumber_player + _extraDrawNumber_player);
            NPCDraw(DrawNumber_npc + _extraDrawNumber_npc);
            gameData._cardAmount_player += GetPlayerAllCardsCount();
            gameData._cardAmount_npc += GetNpcAllCardsCount();
            RefreshTable();
        }

        /// <summary>
        /// Both sides draw _intialCardsAmount. The GameStartDealCard state then waits a fixed 1.5 s
        /// instead of a time based on the count.
        /// </summary>
        private void DrawCardFirstRound()
        {
            PlayerDraw(_intialCardsAmount);
            NPCDraw(_intialCardsAmount);
            gameData._cardAmount_player += GetPlayerAllCardsCount();
            gameData._cardAmount_npc += GetNpcAllCardsCount();
            RefreshTable();
        }

        /// <summary>
        /// The three pile views are refreshed before SetButtonNavigation, because the navigation
        /// reads the interactable flags that ShowCards has just set. The NPC total is left
        /// unchanged while _isShowNpcCards is true.
        /// </summary>
        public void RefreshTable()
        {
            int rock = GetPlayerCardCounts(FaceDownFaceUpCard._cardType.Rock);
            int paper = GetPlayerCardCounts(FaceDownFaceUpCard._cardType.Paper);
            int scissors = GetPlayerCardCounts(FaceDownFaceUpCard._cardType.Scissors);
            ShowCards(FaceDownFaceUpCard._cardType.Rock, rock);
            ShowCards(FaceDownFaceUpCard._cardType.Paper, paper);
            ShowCards(FaceDownFaceUpCard._cardType.Scissors, scissors);
            UI_playerTotelCount.ChangeNumber(GetPlayerAllCardsCount());
            if (!_isShowNpcCards)
            {
                UI_npcTotelCount.ChangeNumber(GetNpcAllCardsCount());
            }

            SetButtonNavigation();
        }

        /// <summary>
        /// A count of 0 hides the pile and makes it non-interactable. A count of 1 shows the pile
        /// but keeps its background grey (67/255 on each channel). A count of 2 or more turns the
        /// background white. All three card types follow the same rule.
        /// </summary>
        private void ShowCards(FaceDownFaceUpCard._cardType type, int counts)
        {
            switch (type)
            {
                case FaceDownFaceUpCard._cardType.Rock:
                    {
                        UI_playerRockCount.ChangeNumber(counts);
                        if (counts == 0)
                        {
                            _rockObj.GetComponent<Button>().interactable = false;
                            _rockObj.gameObject.SetActive(false);
                            _rockObjBG.GetComponent<Image>().color = new Color(67f/255, 67f/255, 67f/255);
                        }
                        else
                        {
                            _rockObj.GetComponent<Button>().interactable = true;
                            _rockObj.gameObject.SetActive(true);
                            if (counts <= 1) _rockObjBG.GetComponent<Image>().color = new Color(67f / 255, 67f / 255, 67f / 255);
                            else _rockObjBG.GetComponent<Image>().color = Color.white;
                        }

                        break;
                    }

                case FaceDownFaceUpCard._cardType.Paper:
                    {
                        UI_playerPaperCount.ChangeNumber(counts);

                        if (counts == 0)
                        {
                            _paperObj.GetComponent<Button>().interactable = false;
                            _paperObj.gameObject.SetActive(false);
                            _paperObjBG.GetComponent<Image>().color = new Color(67f / 255, 67f / 255, 67f / 255);
                        }
                        else
                        {
                            _paperObj.GetComponent<Button>().interactable = true;
                            _paperObj.gameObject.SetActive(true);
                            if (counts <= 1) _paperObjBG.GetComponent<Image>().color = new Color(67f / 255, 67f / 255, 67f / 255);
                            else _paperObjBG.GetComponent<Image>().color = Color.white;
                        }
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Scissors:
                    {
                        UI_playerScissorsCount.ChangeNumber(counts);

                        if (counts == 0)
                        {
                            _scissorsObj.GetComponent<Button>().interactable = false;
                            _scissorsObj.gameObject.SetActive(false);
                            _scissorsObjBG.GetComponent<Image>().color = new Color(67f / 255, 67f / 255, 67f / 255);
                        }
                        else
                        {
                            _scissorsObj.GetComponent<Button>().interactable = true;
                            _scissorsObj.gameObject.SetActive(true);
                            if (counts <= 1) _scissorsObjBG.GetComponent<Image>().color = new Color(67f / 255, 67f / 255, 67f / 255);
                            else _scissorsObjBG.GetComponent<Image>().color = Color.white;
                        }
                        break;
                    }
            }
        }

        // 手牌具体逻辑参此   
        private void HandCardOnPointerClick(Transform card)
        {
            // One card of the selected pile's type is played. Input is blocked first so that a
            // second press cannot play again during the animation. The matching card is stored in
            // _tempPlayerCard and removed from the hand before RefreshTable runs, so the pile
            // counts already exclude it.
            BlockHandCardsClick();
            DisablePassButton();
            DisableGiveUpButton();
            _tipsPanel.SetActive(false);
            HandCardClickEvents clickEvents = card.GetComponent<HandCardClickEvents>();
            // Clearing the selection stops the pile button from keeping focus while the card is in
            // flight.
            EventSystem.current.SetSelectedGameObject(null);
            FaceDownFaceUpCard._cardType type = clickEvents.Type;
            _tempPlayerCard = GetCard(type);
            RemoveCard(type);
            RefreshTable();

            switch (type)
            {
                case FaceDownFaceUpCard._cardType.Paper:
                    {
                        _firstInstanceCard = Instantiate(_tempPaperCard, _tempAnimationCardFather);
                        // The counter is incremented through its property, so the handler launch
                        // conditions see the new count straight away. The Block call then shows
                        // only the overlay for the type that was played.
                        PaperPlayed_player++;
                        BlockPaper();
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Scissors:
                    {
                        _firstInstanceCard = Instantiate(_tempScissorsCard, _tempAnimationCardFather);
                        ScissorsPlayed_player++;
                        BlockScissors();
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Rock:
                    {
                        _firstInstanceCard = Instantiate(_tempRockCard, _tempAnimationCardFather);
                        RockPlayed_player++;
                        BlockRock();
                        break;
                    }
            }

            IntilizedInstanceCard(_firstInstanceCard, type);
            _firstInstanceCard.GetComponent<Button>().interactable = false;
        }

        /// <summary>
        /// The spawned copy starts at the pile button's localPosition and then tweens to the table
        /// slot in world space over 0.5 s. The pile and the animation parent must therefore share
        /// the same local frame. The _battle flag decides whether the NPC card is revealed now or
        /// the NPC answers.
        /// </summary>
        public void IntilizedInstanceCard(GameObject card, FaceDownFaceUpCard._cardType type)
        {
            GameObject handCardObj = null;
            CardButtonEvents temp = card.GetComponent<CardButtonEvents>();

            switch (type)
            {
                case FaceDownFaceUpCard._cardType.Paper:
                    {
                        handCardObj = _paperObj;
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Scissors:
                    {
                        handCardObj = _scissorsObj;
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Rock:
                    {
                        handCardObj = _rockObj;
                        break;
                    }
            }

            Vector3 startPos = handCardObj.transform.localPosition;
            card.transform.localPosition = startPos;
            BlockHandCardsClick();
            CancelIntilizedHandCard();
            DisableDiscardButton();
            DisAbleSubmitButton();
            // This flag is cleared so that a later pass counts as part of an ongoing exchange and
            // does not end the round.
            _isPlayerWin = false;
            _currentSelectIcon = null;

            // _battle is false when the NPC has already placed a face-down card, and in that case
            // only the reveal is left to do. Otherwise the NPC has to respond through the NpcPlay
            // state.
            if (!_battle)   // 若为首次出牌，则进入NPC首次出牌阶段
            {
                NpcFirstPlayEvent();
            }
            else
            {
                ChangeGameState(FaceDownFaceUpGameState.NpcPlay);
            }

            //临时牌DOMOVE到以下点
            card.transform.DOMove(_tempCardPos.position, 0.5f).OnComplete(() =>
            {
                RefreshTable();
            }).SetUpdate(true);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/PlayCard");
        }

        /// <summary>
        /// Each Block method shows exactly one type's overlay and hides the other two. UnBlockAll
        /// and BlockAll set all three overlays together.
        /// </summary>
        private void BlockRock()
        {
            _paperBlock.SetActive(false);
            _rockBlock.SetActive(true);
            _ScissorsBlock.SetActive(false);
        }

        private void BlockPaper()
        {
            _paperBlock.SetActive(true);
            _rockBlock.SetActive(false);
            _ScissorsBlock.SetActive(false);
        }

        private void BlockScissors()
        {
            _paperBlock.SetActive(false);
            _rockBlock.SetActive(false);
            _ScissorsBlock.SetActive(true);
        }

        public void UnBlockAll()
        {
            _paperBlock.SetActive(false);
            _rockBlock.SetActive(false);
            _ScissorsBlock.SetActive(false);
        }

        public void BlockAll()
        {
            _paperBlock.SetActive(true);
            _rockBlock.SetActive(true);
            _ScissorsBlock.SetActive(true);
        }

        /// <summary>
        /// _block is a separate overlay across the whole hand that stops clicks while a card
        /// animation or settlement runs.
        /// </summary>
        private void BlockHandCardsClick()
        {
            _block.gameObject.SetActive(true);
        }

        private void UnBlockHandCardsClick()
        {
            _block.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the first card of the given type is removed, and a missing type is a no-op. For
        /// example, [Rock, Paper, Rock] minus Rock becomes [Paper, Rock].
        /// </summary>
        public void RemoveCard(FaceDownFaceUpCard._cardType type)
        {
            for (int i = 0; i < _playerCards.Count; i++)
            {
                if (_playerCards[i].Type == type)
                {
                    _playerCards.RemoveAt(i);
                    break;
                }
            }
        }

        public void RemoveNPCCard(FaceDownFaceUpCard._cardType type)
        {
            for (int i = 0; i < _npcCards.Count; i++)
            {
                if (_npcCards[i].Type == type)
                {
                    _npcCards.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// This returns the first matching card, or null when there is none. Because it and
        /// RemoveCard both scan from index 0, calling them with the same type takes out the same
        /// instance.
        /// </summary>
        public FaceDownFaceUpCard GetCard(FaceDownFaceUpCard._cardType type)
        {
            FaceDownFaceUpCard card = null;

            for (int i = 0; i < _playerCards.Count; i++)
            {
                if (_playerCards[i].Type == type)
                {
                    card = _playerCards[i];
                    break;
                }
            }

            return card;
        }

        public FaceDownFaceUpCard GetNpcCard(FaceDownFaceUpCard._cardType type)
        {
            FaceDownFaceUpCard card = null;

            for (int i = 0; i < _npcCards.Count; i++)
            {
                if (_npcCards[i].Type == type)
                {
                    card = _npcCards[i];
                    break;
                }
            }

            return card;
        }

        /// <summary>
        /// The early return for an empty hand gives the same result as the loop would, which is 0.
        /// </summary>
        public int GetPlayerCardCounts(FaceDownFaceUpCard._cardType type)
        {
            if (_playerCards.Count == 0)
            {
                return 0;
            }

            int amountCount = 0;

            for (int i = 0; i < _playerCards.Count; i++)
            {
                if (_playerCards[i].Type == type)
                {
                    amountCount++;
                }
            }

            return amountCount;
        }

        public int GetNpcCardCount(FaceDownFaceUpCard._cardType type)
        {
            if (_npcCards.Count == 0)
            {
                return 0;
            }

            int amountCount = 0;

            for (int i = 0; i < _npcCards.Count; i++)
            {
                if (_npcCards[i].Type == type)
                {
                    amountCount++;
                }
            }

            return amountCount;
        }

        public int GetNpcAllCardsCount()
        {
            return _npcCards.Count;
        }

        public int GetPlayerAllCardsCount()
        {
            return _playerCards.Count;
        }

        /// <summary>
        /// This has the same distribution as GetRandomCard but returns only the type. Range(0, 3)
        /// always yields 0, 1 or 2, so the Rock default is always overwritten.
        /// </summary>
        public FaceDownFaceUpCard._cardType GetRandomType()
        {
            FaceDownFaceUpCard._cardType type = FaceDownFaceUpCard._cardType.Rock;

            switch (UnityEngine.Random.Range(0, 3)) //随机翻出牌面
            {
                case 0:
                    {
                        type = FaceDownFaceUpCard._cardType.Rock;
                        break;
                    }

                case 1:
                    {
                        type = FaceDownFaceUpCard._cardType.Paper;
                        break;
                    }

                case 2:
                    {
                        type = FaceDownFaceUpCard._cardType.Scissors;
                        break;
                    }
            }

            return type;
        }

        /// <summary>
        /// The result comes from the difference of the two enum values. The player wins on −2 or 1,
        /// draws on 0, and loses on −1 or 2, which matches (player − npc) mod 3 being 1 for a win.
        /// If only one side played, that side wins. If neither played, NobodyPlay runs.
        /// </summary>
        public async void Battle()
        {
            if (_tempPlayerCard == null)    // 若玩家未出牌，则NPC赢
            {
                if (_tempNpcCard == null)   // NPC也没出牌 (可能出现于NOT FREE模式下，由于限制玩家无法弃牌却无法打出牌，致使NPC自己与自己PK; 即对局结果为无人出牌)
                {
                    NobodyPlay();
                }
                else
                {
                    // When the player left the slot empty, a short pause comes before the NPC's
                    // win is settled.
                    await Task.Delay(500);
                    Lose(_tempNpcCard.Type);
                }
            }
            else
            {
                if (_tempNpcCard == null)
                {
                    Win(_tempPlayerCard.Type);
                }
                else if (((int)_tempPlayerCard.Type) - ((int)_tempNpcCard.Type) == -2 || ((int)_tempPlayerCard.Type) - ((int)_tempNpcCard.Type) == 1)
                {
                    Win(_tempPlayerCard.Type);
                }
                else if (((int)_tempPlayerCard.Type) - ((int)_tempNpcCard.Type) == 0)
                {
                    Draw();
                }
                else
                {
                    Lose(_tempNpcCard.Type);
                }
            }
        }

        /// <summary>
        /// This moves to WinningSettle, which applies the effect for _tempPlayerCard's type and
        /// then plays the break animation.
        /// </summary>
        public void Win(FaceDownFaceUpCard._cardType type)
        {
            ChangeGameState(FaceDownFaceUpGameState.WinningSettle);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/CardWin");
        }

        public void Lose(FaceDownFaceUpCard._cardType type)
        {
            ChangeGameState(FaceDownFaceUpGameState.LosingSettle);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/CardLose");
        }

        /// <summary>
        /// This runs after the win animation. The table is cleared first. If NPC hit points are at
        /// 0 or below, ChangeNpcHealth has already started FinallyWin, so this method stops. An
        /// empty hand ends the round. Otherwise the player keeps the turn in PlayerWinningStreak.
        /// </summary>
        public void WinResult()
        {
            ResetTable();
            _block.gameObject.SetActive(false); //时间问题

            if (_npcHealth <= 0)
            {
                return;
            }

            if (GetPlayerAllCardsCount() == 0)
            {
                ChangeGameState(FaceDownFaceUpGameState.RoundOver);
            }
            else
            {
                ChangeGameState(FaceDownFaceUpGameState.PlayerWinningStreak);   //时间问题
            }
        }

        /// <summary>
        /// The table is cleared. While the player is still alive, the NPC rolls to continue through
        /// NpcWinningStreak. At 0 hit points, ChangePlayerHealth has already started FinallyLose.
        /// </summary>
        public void LostResult()    //时间问题
        {
            ResetTable();

            if (PlayerHp > 0)
            {
                ChangeGameState(FaceDownFaceUpGameState.NpcWinningStreak);
            }
        }

        /// <summary>
        /// This is async void. It disables the panel buttons, counts the win, saves statistics and
        /// builds the result page for the current mode. It then blocks duel input for 4 s while the
        /// closing line plays, shows the victory panel and enters GameOver.
        /// </summary>
        public async void FinallyWin()
        {
            DisableGamePanelButton();
            gameData._winGame += 1;
            UpdateGameData();
            SaveData();
            bool GetTrickPoint = false;
            switch (_gameMode)
            {
                case GameMode.free:
                    {
                        _notFreePage.SetActive(false);
                        _freePage.SetActive(true);
                        _freePageText.text = Language.GetTheTranslation("FDFU/UI/Result/PlayerWon");
                        Result = 0;
                        break;
                    }

                case GameMode.notFree:
                    {
                        _notFreePage.SetActive(true);
                        _freePage.SetActive(false);
                        _freePageText.text = Language.GetTheTranslation("FDFU/UI/Result/PlayerWon");
                        _vectoryText.text = string.Format(Language.GetTheTranslation("FDFU/UI/Bet/Result/Won"), Dialog_FDFUBet.GetInstance()._totelCounter, Language.GetTheTranslation("Item/" + Dialog_FDFUBet.GetInstance()._npcWantedItemId));
                        _winItemIcon.sprite = ItemService.GetItemIcon(Dialog_FDFUBet.GetInstance()._npcWantedItemId);

                        // Tricks the player has already unlocked are removed from the candidates.
                        // The i-- makes up for the shift caused by Remove. For example, with [A,
                        // B] and A unlocked, A is removed at i = 0, i goes back to −1, and the
                        // next pass checks B at index 0.
                        for (int i = 0; i < _npcUsedTrick.Count; i++)
                        {
                            if (World.GameWorldBase.Instance.anling.trickRunTimeDatabase.unlockedTrick.Contains(_npcUsedTrick[i]))
                            {
                                _npcUsedTrick.Remove(_npcUsedTrick[i]);
                                i--;
                            }
                        }

                        // One remaining trick is picked at random. Its lockedTrick counter rises
                        // by one while below the handler's Rare value cast to int, and when the
                        // counter reaches that value the trick is learned as active or passive
                        // according to its launch conditions.
                        if(_npcUsedTrick.Count > 0)
                        {
                            int i = UnityEngine.Random.Range(0, _npcUsedTrick.Count);
                            var trick = _npcUsedTrick[i];
                            var trickHandler = FDFUSkillHandlerCenter.GetHandler(trick);
                            if (trickHandler == null)
                            {
                                Debug.LogError(trick);
                            }

                            _winTrickIcon.sprite = trickHandler.SmallIcon;
                            _winTrickName.text = Language.GetTheTranslation(trickHandler.SkillName);
                            Debug.Log(trick);
                            Debug.Log(World.GameWorldBase.Instance.anling.trickRunTimeDatabase.lockedTrick[trick]);
                            int counter = World.GameWorldBase.Instance.anling.trickRunTimeDatabase.lockedTrick[trick].trickCounter;
                            int totle = (int)FDFUSkillHandlerCenter.GetHandler(trick).Rare;
                            if (counter < totle)
                            {
                                World.GameWorldBase.Instance.anling.trickRunTimeDatabase.lockedTrick[trick].trickCounter++;
                            }

                            if(World.GameWorldBase.Instance.anling.trickRunTimeDatabase.lockedTrick[trick].trickCounter == totle)
                            { 
                                if(FDFUSkillHandlerCenter.GetHandler(trick)._launchConditions.isActive)
                                {
                                    World.GameWorldBase.Instance.anling.LearnActiveTrick(trick);
                                }
                                else
                                {
                                    World.GameWorldBase.Instance.anling.LearnPassiveTrick(trick);
                                }
                            }

                            // The local counter is advanced to the count after this win and drives
                            // the toggles and text below. Toggles at or beyond the total are
                            // hidden, and toggles below the counter are switched on. For example,
                            // counter 1 with total 3 shows two of three toggles on.
                            counter++;
                            for(int j = 0; j < _trickLearn.Length; j++)
                            {
                                if(j < totle)
                                {
                                    _trickLearn[j].gameObject.SetActive(true);
                                }
                                else
                                {
                                    _trickLearn[j].gameObject.SetActive(false);
                                }

                                if (j < counter)
                                {
                                    _trickLearn[j].isOn = true;
                                }
                                else
                                {
                                    _trickLearn[j].isOn = false;
                                }
                            }

                            GetTrickPoint = true;
                            _winTrickLearningInfo.text = "(" + counter.ToString() + "/" + totle.ToString() + ")";
                            _vectory2Text.text = string.Format(Language.GetTheTranslation("FDFU/UI/Guide/Trick/NotLearned/Desc"), counter, totle);
                            _trickLearningPanel.SetActive(true);
                        }
                        else
                        {
                            _trickLearningPanel.SetActive(false);
                        }  

                        // The label shows twice the bet count. The item created on the next line
                        // holds _totelCounter units of the NPC's wanted item.
                        _winItemCount.text = (2 * Dialog_FDFUBet.GetInstance()._totelCounter).ToString();
                        var item = ItemService.CreateItemInfo(Dialog_FDFUBet.GetInstance()._npcWantedItemId, Dialog_FDFUBet.GetInstance()._totelCounter);
                        // The free space is read before the item is received. Anything over that
                        // space is dropped at the player's position. For example, a bet of 10 with
                        // room for 6 gives 6 and drops 4.
                        int receivableCount = InventoryService.GetCanReceiveItemCount(Dialog_FDFUBet.GetInstance()._npcWantedItemId);
                        CharacterService.GetMainPlayer().ReceiveItemAsMuchAsPossible(item, out var remainingItemInfo);
                        IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                        if (Dialog_FDFUBet.GetInstance()._totelCounter > receivableCount)
                        {
                            ItemService.DropItem(ItemService.CreateItemInfo(Dialog_FDFUBet.GetInstance()._npcWantedItemId, Dialog_FDFUBet.GetInstance()._totelCounter - receivableCount), mainPlayer.Position);
                        }
                        // The bet amount is taken from the NPC's stored wealth.
                        _npcController.GetFaceDownFaceUpData()._wealthValue -= Dialog_FDFUBet.GetInstance()._totelCounter;
                        Result = Dialog_FDFUBet.GetInstance()._totelCounter;

                        
                        // The game and wealth counters on the NPC actor change only when the NPC
                        // has a scene mark with a task id whose task is still Running. Close later
                        // checks those counters against the task's pass conditions.
                        if(_npcMark != null && !string.IsNullOrEmpty(_npcMark.FDFU_TaskID) && StorylineService.GetTaskState(_npcMark.FDFU_QuestGraph.questId, _npcMark.FDFU_TaskID) == QuestState.Running)
                        {
                            _npcController.Actor._wealthChangedValue += Dialog_FDFUBet.GetInstance()._totelCounter;
                            _npcController.Actor._gameCounter += 1;
                            _npcController.Actor._gameWinCounter += 1;
                        }
                        break;
                    }
            }
            PlayerTalk("FDFUTalk_Win_Anling", 2000);
            InputService.PlayerInput.FaceDownFaceUp.Disable();
            await Task.Delay(4000);
            InputService.PlayerInput.FaceDownFaceUp.Enable();
            _victoryPanel.gameObject.SetActive(true);
            _defeatedPanel.gameObject.SetActive(false);
            _drawPanel.gameObject.SetActive(false);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/GameWin");
            if (GetTrickPoint)
            {
                SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/GetTrickPoint");
            }

            ChangeGameState(FaceDownFaceUpGameState.GameOver);
        }

        /// <summary>
        /// This follows the same flow as FinallyWin. In notFree mode it adds the bet to the NPC's
        /// wealth, sets Result to the negative bet, and calls TryProvideInventoryItem with the bet
        /// item and amount, discarding its out value. Quest counters change under the same
        /// Running-task check.
        /// </summary>
        public async void FinallyLose()
        {
            gameData._loseGame += 1;
            UpdateGameData();
            SaveData();
            DisableGamePanelButton();

            switch (_gameMode)
            {
                case GameMode.free:
                    {
                        _failedText.text = Language.GetTheTranslation("FDFU/UI/Result/PlayerLose");
                        _lostItem.SetActive(false);
                        Result = 0;
                        break;
                    }

                case GameMode.notFree:
                    {
                        _failedText.text = Language.GetTheTranslation("FDFU/UI/Bet/Result/Lose");
                        _lostItem.SetActive(true);
                        _lostItemIcon.sprite = ItemService.GetItemIcon(Dialog_FDFUBet.GetInstance()._npcWantedItemId);
                        _npcController.GetFaceDownFaceUpData()._wealthValue += Dialog_FDFUBet.GetInstance()._totelCounter;
                        Result = -Dialog_FDFUBet.GetInstance()._totelCounter;
                        _loseItemCount.text = Dialog_FDFUBet.GetInstance()._totelCounter.ToString();
                        InventoryService.TryProvideInventoryItem(Dialog_FDFUBet.GetInstance()._npcWantedItemId, Dialog_FDFUBet.GetInstance()._totelCounter, null, out _);
                        if (_npcMark?.FDFU_TaskID != null && _npcMark != null && !string.IsNullOrEmpty(_npcMark.FDFU_TaskID) && StorylineService.GetTaskState(_npcMark.FDFU_QuestGraph.questId, _npcMark.FDFU_TaskID) == QuestState.Running)
                        {
                            _npcController.Actor._wealthChangedValue += -Dialog_FDFUBet.GetInstance()._totelCounter;
                            _npcController.Actor._gameCounter += 1;
                            _npcController.Actor._gameLoseCounter += 1;
                        }
                        break;
                    }
            }

            PlayerTalk("FDFUTalk_Lose_Anling", 2000);
            InputService.PlayerInput.FaceDownFaceUp.Disable();
            await Task.Delay(4000);
            InputService.PlayerInput.FaceDownFaceUp.Enable();
            _defeatedPanel.gameObject.SetActive(true);
            _victoryPanel.gameObject.SetActive(false);
            _drawPanel.gameObject.SetActive(false);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/GameLose");
            ChangeGameState(FaceDownFaceUpGameState.GameOver);
        }

        /// <summary>
        /// A draw always sets Result to 0. In notFree mode the label shows half the bet using
        /// integer division, so 5 shows 2. No item moves in this method.
        /// </summary>
        public async void FinallyDraw()
        {
            gameData._drawGame += 1;
            UpdateGameData();
            SaveData();
            DisableGamePanelButton();

            switch (_gameMode)
            {
                case GameMode.free:
                    {
                        _drawText.text = Language.GetTheTranslation("FDFU/UI/Compare/Draw");
                        _returnedItem.SetActive(false);
                        Result = 0;
                        break;
                    }

                case GameMode.notFree:
                    {
                        _drawText.text = Language.GetTheTranslation("FDFU/UI/Compare/Draw");
                        _returnedItem.SetActive(true);
                        _returnedItemIcon.sprite = ItemService.GetItemIcon(Dialog_FDFUBet.GetInstance()._npcWantedItemId);
                        Result = 0;
                        _returnedItemCount.text = (Dialog_FDFUBet.GetInstance()._totelCounter / 2).ToString();
                        break;
                    }
            }

            PlayerTalk("FDFUTalk_Draw_Anling", 2000);
            InputService.PlayerInput.FaceDownFaceUp.Disable();
            await Task.Delay(4000);
            InputService.PlayerInput.FaceDownFaceUp.Enable();
            _defeatedPanel.gameObject.SetActive(false);
            _drawPanel.gameObject.SetActive(true);
            _victoryPanel.gameObject.SetActive(false);
            ChangeGameState(FaceDownFaceUpGameState.GameOver);
        }

        /// <summary>
        /// This hides the duel and its dialog. Then, if the NPC's task is Running, it checks the
        /// pass conditions in order, and the first one met marks the task Completed and ends the
        /// loop. For example, WinsCounter with Counter 3 and _gameWinCounter 3 completes the task.
        /// </summary>
        public void Close()
        {
            _gamePanel.gameObject.SetActive(false);
            _raisePanel.gameObject.SetActive(true);
            _defeatedPanel.gameObject.SetActive(false);
            _drawPanel.gameObject.SetActive(false);
            GameUI.Instance.Dialog.Hide("Dialog_FaceDownFaceUp");
            var generator = _npcMark;
            bool saveFlag = false;

            if (generator == null) return;

            if (!string.IsNullOrEmpty(generator.FDFU_TaskID) && StorylineService.GetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID) == QuestState.Running)
            {
                for (int i = 0; i < generator._taskPassedCondition.Length; i++)
                {
                    switch (generator._taskPassedCondition[i].conditionType)
                    {
                        case TaskPassedConditionType.NpcWealthChanged:
                            {
                                if (_npcController.Actor._wealthChangedValue >= generator._taskPassedCondition[i].ChangedValue)
                                {
                                    StorylineService.SetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID, QuestState.Completed);
                                    saveFlag = true;
                                }

                                break;
                            }

                        case TaskPassedConditionType.WinsCounter:
                            {
                                if (_npcController.Actor._gameWinCounter >= generator._taskPassedCondition[i].Counter)
                                {
                                    StorylineService.SetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID, QuestState.Completed);
                                    saveFlag = true;
                                }

                                break;
                            }

                        case TaskPassedConditionType.LoseCounter:
                            {
                                if (_npcController.Actor._gameLoseCounter >= generator._taskPassedCondition[i].Counter)
                                {
                                    StorylineService.SetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID, QuestState.Completed);
                                    saveFlag = true;
                                }

                                break;
                            }

                        case TaskPassedConditionType.GameCounter:
                            {
                                if (_npcController.Actor._gameCounter >= generator._taskPassedCondition[i].Counter)
                                {
                                    StorylineService.SetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID, QuestState.Completed);
                                    saveFlag = true;
                                }

                                break;
                            }
                    }

                    if (saveFlag) break;
                }
            }
        }

        /// <summary>
        /// This is the input-callback copy of Close(). It runs the same steps, so a change to one
        /// version has to be made in the other as well.
        /// </summary>
        public void Close(InputAction.CallbackContext context)
        {
            _gamePanel.gameObject.SetActive(false);
            _raisePanel.gameObject.SetActive(true);
            _defeatedPanel.gameObject.SetActive(false);
            _drawPanel.gameObject.SetActive(false);
            GameUI.Instance.Dialog.Hide("Dialog_FaceDownFaceUp");
            var generator = _npcMark;
            bool saveFlag = false;

            if (generator == null) return;

            if (!string.IsNullOrEmpty(generator.FDFU_TaskID) && StorylineService.GetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID) == QuestState.Running)
            {
                for (int i = 0; i < generator._taskPassedCondition.Length; i++)
                {
                    switch (generator._taskPassedCondition[i].conditionType)
                    {
                        case TaskPassedConditionType.NpcWealthChanged:
                            {
                                if (_npcController.Actor._wealthChangedValue >= generator._taskPassedCondition[i].ChangedValue)
                                {
                                    StorylineService.SetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID, QuestState.Completed);
                                    saveFlag = true;
                                }

                                break;
                            }

                        case TaskPassedConditionType.WinsCounter:
                            {
                                if (_npcController.Actor._gameWinCounter >= generator._taskPassedCondition[i].Counter)
                                {
                                    StorylineService.SetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID, QuestState.Completed);
                                    saveFlag = true;
                                }

                                break;
                            }

                        case TaskPassedConditionType.LoseCounter:
                            {
                                if (_npcController.Actor._gameLoseCounter >= generator._taskPassedCondition[i].Counter)
                                {
                                    StorylineService.SetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID, QuestState.Completed);
                                    saveFlag = true;
                                }

                                break;
                            }

                        case TaskPassedConditionType.GameCounter:
                            {
                                if (_npcController.Actor._gameCounter >= generator._taskPassedCondition[i].Counter)
                                {
                                    StorylineService.SetTaskState(generator.FDFU_QuestGraph.questId, generator.FDFU_TaskID, QuestState.Completed);
                                    saveFlag = true;
                                }

                                break;
                            }
                    }

                    if (saveFlag) break;
                }
            }
        }

        /// <summary>
        /// The NPC's card breaks, or the empty dash frame breaks and is reset when the NPC did not
        /// play. After one second WinResult runs, and its ResetTable destroys the NPC copy.
        /// </summary>
        private async void ShowBattleResult_Win()
        {
            if (_tempNpcCard != null)
            {
                _npcInstanceCard.GetComponent<Animator>().Play("Broke", 0, 0f);
                await Task.Delay(1000);
                WinResult();
            }
            else
            {
                _npcCardDashFrame.GetComponent<Animator>().Play("Broke", 0, 0f);
                await Task.Delay(1000);
                _npcCardDashFrame.GetComponent<Animator>().Play("Reset", 0, 0f);
                WinResult();
            }
        }

        /// <summary>
        /// This is the player-side version of ShowBattleResult_Win. The player's card copy is
        /// destroyed here before LostResult, and ResetTable also checks it.
        /// </summary>
        private async void ShowBattleResult_Lose()
        {
            if (_tempPlayerCard != null)
            {
                _firstInstanceCard.GetComponent<Animator>().Play("Broke", 0, 0f);
                await Task.Delay(1000);
                Destroy(_firstInstanceCard);
                LostResult();
            }
            else
            {
                _playerCardDashFrame.GetComponent<Animator>().Play("Broke", 0, 0f);
                await Task.Delay(1000);
                _playerCardDashFrame.GetComponent<Animator>().Play("Reset", 0, 0f);
                LostResult();
            }
        }

        /// <summary>
        /// These are the six effects applied after a battle, one per winning type and side.
        /// PlayerWinEvaluate and PlayerLoseEvaluate call them through null-conditional Invoke. They
        /// are public fields, so any holder of the instance can rebind them, and StartGame resets
        /// five of them.
        /// </summary>
        public Action PaperLose, RockLose, ScissorsLose, PaperWin, RockWin, ScissorsWin;

        /// <summary>
        /// When the NPC wins with paper, its next-round base draw becomes (int)(3 × multiplier +
        /// add). For example, 1.5 and 0.4 give 4.9, which becomes 4.
        /// </summary>
        private void PaperLose_Normal()
        {
            DrawNumber_npc = (int)(3 * _paperMultiplier_npc + _paperAdd_npc);
            _guildImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// When the NPC wins with rock, it heals by Rounds × multiplier + add, truncated. For
        /// example, round 3 with multiplier 1 heals 3.
        /// </summary>
        private void RockLose_Normal()
        {
            ChangeNpcHealth((int)(Rounds * _rockMultiplier_npc + _rockAdd_npc));
        }

        /// <summary>
        /// When the NPC wins with scissors, the player takes damage of Rounds × multiplier + add.
        /// The value is truncated before it is negated, so 4.5 becomes −4.
        /// </summary>
        private void ScissorsLose_Normal()
        {
            ChangePlayerHealth(-(int)(Rounds * _scissorsMultiplier_npc + _scissorsAdd_npc));
        }

        /// <summary>
        /// This needs _tempNpcCard to be non-null. That holds here, because Battle calls Lose only
        /// with the NPC's card on the table.
        /// </summary>
        private void PlayerLoseEvaluate()
        {
            ShowGuild(string.Format(Language.GetTheTranslation("FDFU/UI/Compare/Win"), _npcName.text));

            switch (_tempNpcCard.Type)
            {
                case FaceDownFaceUpCard._cardType.Paper:
                    {
                        PaperLose?.Invoke();
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Rock:
                    {
                        RockLose?.Invoke();
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Scissors:
                    {
                        ScissorsLose?.Invoke();
                        break;
                    }

            }
        }

        /// <summary>
        /// When the player wins with paper, the player's next-round base draw becomes 3 ×
        /// multiplier + add, truncated. The round-end reset runs only after the DealCard state has
        /// used this value.
        /// </summary>
        private void PaperWin_Normal()
        {
            DrawNumber_player = (int)(3 * _paperMultiplier_player + _paperAdd_player);
            _guildImage.gameObject.SetActive(true);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/PaperWinSound");
        }

        private void RockWin_Normal()
        {
            ChangePlayerHealth((int)(Rounds * _rockMultiplier_player + _rockAdd_player));
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/RockWinSound");
        }

        private void ScissorsWin_Normal()
        {
            ChangeNpcHealth(-(int)(Rounds * _scissorsMultiplier_player + _scissorsAdd_player));
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/ScissorsWinSound");
        }

        /// <summary>
        /// This needs _tempPlayerCard to be non-null. Battle calls Win only when the player has a
        /// card on the table.
        /// </summary>
        private void PlayerWinEvaluate()
        {
            ShowGuild(string.Format(Language.GetTheTranslation("FDFU/UI/Compare/Win"), Language.GetTheTranslation(Service.WorldService.GetMainPlayerType().ToString())));

            switch (_tempPlayerCard.Type)
            {
                case FaceDownFaceUpCard._cardType.Paper:
                    {
                        PaperWin?.Invoke();
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Rock:
                    {
                        RockWin?.Invoke();
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Scissors:
                    {
                        ScissorsWin?.Invoke();
                        break;
                    }
            }
        }

        /// <summary>
        /// _playerWin is set to Draw, so the next LaunchTrick or Battle state gives the NPC no
        /// trick attempt, and TrickOnSelect keeps the launch button disabled.
        /// </summary>
        public async void Draw()
        {
            ShowTip(Language.GetTheTranslation("FDFU/UI/Compare/Draw"));
            _playerWin = WinState.Draw;
            await Task.Delay(1333);
            ChangeGameState(FaceDownFaceUpGameState.RoundOver);
        }

        /// <summary>
        /// When neither side played, the effect is the same as a draw. The round ends after the tip
        /// has been shown for 1333 ms.
        /// </summary>
        public async void NobodyPlay()
        {
            ShowTip(Language.GetTheTranslation("FDFU/UI/Turn/NoOnePlayed"));
            _playerWin = WinState.Draw;
            await Task.Delay(1333);
            ChangeGameState(FaceDownFaceUpGameState.RoundOver);
        }

        public void ChangeTableState(TableState state)
        {
            switch (state)
            {
                case TableState.Talking:
                    {
                        _playerDialog.SetActive(true);
                        _npcDialog.SetActive(true);
                        break;
                    }

                case TableState.Playing:
                    {
                        _playerDialog.SetActive(false);
                        _npcDialog.SetActive(false);
                        break;
                    }

                case TableState.PlayerWin:
                    {
                        _playerDialog.SetActive(false);
                        _npcDialog.SetActive(false);
                        break;
                    }

                case TableState.NpcWin:
                    {
                        _playerDialog.SetActive(false);
                        _npcDialog.SetActive(false);
                        break;
                    }
            }
        }

        /// <summary>
        /// Instantiate makes a new copy of the sprite asset on every call. An unhandled type
        /// returns null.
        /// </summary>
        private Sprite GetTypeSprite(FaceDownFaceUpCard._cardType type)
        {
            Sprite sprite = null;

            switch (type)
            {
                case FaceDownFaceUpCard._cardType.Paper:
                    {
                        sprite = Instantiate(_paperIcon);
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Rock:
                    {
                        sprite = Instantiate(_rockIcon);
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Scissors:
                    {
                        sprite = Instantiate(_scissorsIcon);
                        break;
                    }
            }

            return sprite;
        }

        /// <summary>
        /// The address uses only the text after the id's last underscore. For example, "A_B" gives
        /// "Head.spriteatlas[Dialog_B_Normal]". The sprite comes from WaitForCompletion on the load
        /// handle.
        /// </summary>
        private Sprite GetTalkerSprite(string id)
        {
            string[] idParts = id.Split('_');
            string address = "Head.spriteatlas[" + "Dialog_" + idParts.Last() + "_Normal" + "]";
            var asset = SAssetsManager.Instance.LoadAsset<Sprite>(address);
            return asset.WaitForCompletion();
        }

        /// <summary>
        /// The Show animation restarts from time 0, so tips shown back to back each play their full
        /// animation.
        /// </summary>
        private void ShowTip(string value)
        {
            _tipsText.text = value;
            _tipsAnimator.Play("Show", 0, 0f);
        }

        public void ShowGuild(string value)
        {
            _guildText.text = value;
        }

        public void HideGuild()
        {
            _guildText.text = null;
        }

        /// <summary>
        /// notFree mode shows the warning text and free mode shows the plain confirmation.
        /// SetUpdate(true) makes the tween run on unscaled time, so a paused timeScale does not
        /// stop it.
        /// </summary>
        private void ShowGiveUpWarning()
        {
            DisableGamePanelButton();

            if (_gameMode == GameMode.notFree)
            {
                _warningText.text = Language.GetTheTranslation("FDFU/UI/Concede/Warning");
            }
            else
            {
                _warningText.text = Language.GetTheTranslation("FDFU/UI/Concede/Confirm");
            }

            _warningPanel.transform.DOScale(Vector3.one, 0.5f).SetUpdate(true);
        }

        /// <summary>
        /// Entering GivingUp resets this to false, and OnGiveUpConfirm sets it. Repeated Submit
        /// presses therefore start only one concession.
        /// </summary>
        private bool confirmedGiveUp = false;

        /// <summary>
        /// After the warning has shrunk away, the concession tip is shown for two seconds and then
        /// FinallyLose runs.
        /// </summary>
        public void OnGiveUpConfirm()
        {
            confirmedGiveUp = true;
            _warningPanel.transform.DOScale(Vector3.zero, 0.5f).SetUpdate(true).OnComplete(() =>
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Concede/Whom"), Language.GetTheTranslation(Service.WorldService.GetMainPlayerType().ToString())));
                ShowGameoverTips(stringBuilder.ToString(), FinallyLose);
            });

        }

        /// <summary>
        /// Unlike the parameterless version, this one disables the panel buttons and leaves
        /// confirmedGiveUp unchanged.
        /// </summary>
        public void OnGiveUpConfirm(InputAction.CallbackContext context)
        {
            DisableGamePanelButton();
            _warningPanel.transform.DOScale(Vector3.zero, 0.5f).SetUpdate(true).OnComplete(() =>
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(string.Format(Language.GetTheTranslation("FDFU/UI/Concede/Whom"), Language.GetTheTranslation(Service.WorldService.GetMainPlayerType().ToString())));
                ShowGameoverTips(stringBuilder.ToString(), FinallyLose);
            });
        }

        /// <summary>
        /// The tip scales in, stays for two seconds, and scales out, and the callback runs when the
        /// shrink tween completes. tempGamestate records the state after the wait.
        /// </summary>
        public async void ShowGameoverTips(string text, UnityAction callback)
        {
            _tipPanel.DOScale(Vector3.one, 0.5f).SetUpdate(true);
            _tipText.text = text;
            await Task.Delay(2000);
            _tipPanel.DOScale(Vector3.zero, 0.5f).SetUpdate(true).OnComplete(() =>
            {
                callback?.Invoke();
            });
            tempGamestate = _state;
        }

        /// <summary>
        /// HideGiveUpWarning writes this straight back into _state without using the property. No
        /// StateChanged, no handler checks and no state case logic run again on cancel.
        /// </summary>
        private FaceDownFaceUpGameState tempGamestate;

        private void HideGiveUpWarning()
        {
            _state = tempGamestate;
            _warningPanel.transform.DOScale(Vector3.zero, 0.5f).SetUpdate(true);
            EnableGamePanelButton();
        }

        private void HideGiveUpWarning(InputAction.CallbackContext context)
        {
            _state = tempGamestate;
            _warningPanel.transform.DOScale(Vector3.zero, 0.5f).SetUpdate(true);
            EnableGamePanelButton();
        }

        /// <summary>
        /// Each statistic is stored under a key with the same name as its field. PlayerPrefs.Save
        /// writes them to storage immediately.
        /// </summary>
        public void SaveData()
        {
            PlayerPrefs.SetInt("_totalGameAmount", gameData._totalGameAmount);
            PlayerPrefs.SetInt("_winGame", gameData._winGame);
            PlayerPrefs.SetInt("_loseGame", gameData._loseGame);
            PlayerPrefs.SetFloat("_winRate", gameData._winRate);
            PlayerPrefs.SetInt("_minEndRounds", gameData._minEndRounds);
            PlayerPrefs.SetInt("_maxEndRounds", gameData._maxEndRounds);
            PlayerPrefs.SetInt("_totalEndRounds", gameData._totalEndRounds);
            PlayerPrefs.SetFloat("_roundsAverage", gameData._roundsAverage);
            PlayerPrefs.SetInt("_maxHealth_player", gameData._maxHealth_player);
            PlayerPrefs.SetInt("_totelMaxHealth_player", gameData._totelMaxHealth_player);
            PlayerPrefs.SetFloat("_maxHealthAverage_player", gameData._maxHealthAverage_player);
            PlayerPrefs.SetInt("_maxHealth_npc", gameData._maxHealth_npc);
            PlayerPrefs.SetInt("_totelMaxHealth_npc", gameData._totelMaxHealth_npc);
            PlayerPrefs.SetFloat("_maxHealthAverage_npc", gameData._maxHealthAverage_npc);
            PlayerPrefs.SetInt("_cardAmount_player", gameData._cardAmount_player);
            PlayerPrefs.SetFloat("_cardAmountAverage_player", gameData._cardAmountAverage_player);
            PlayerPrefs.SetInt("_cardAmount_npc", gameData._cardAmount_npc);
            PlayerPrefs.SetFloat("_cardAmountAverage_npc", gameData._cardAmountAverage_npc);
            PlayerPrefs.SetFloat("_npcTrickCount_Totle", gameData._npcTrickCount_Totle);
            PlayerPrefs.SetFloat("_npcTrickCountAverage", gameData._npcTrickCountAverage);
            PlayerPrefs.Save();
        }

        public void UpdateGameData()
        {
            gameData._totalGameAmount += 1;
            // The division is done in decimal and then rounded to two places. For example, 3 wins
            // out of 4 games gives 0.75. The increment above guarantees a game count of at least 1
            // before the division.
            gameData._winRate = (float)Math.Round((decimal)gameData._winGame / gameData._totalGameAmount, 2);
            gameData._totalEndRounds += Rounds;

            if (Rounds < gameData._minEndRounds)
            {
                gameData._minEndRounds = Rounds;
            }

            if (Rounds > gameData._maxEndRounds)
            {
                gameData._maxEndRounds = Rounds;
            }

            gameData._roundsAverage = (float)Math.Round((decimal)gameData._totalEndRounds / gameData._totalGameAmount, 2);
            gameData._totelMaxHealth_player += gameData._maxHealth_player;
            gameData._maxHealthAverage_player = (float)Math.Round((decimal)gameData._totelMaxHealth_player / gameData._totalGameAmount, 2);
            gameData._totelMaxHealth_npc += gameData._maxHealth_npc;
            gameData._maxHealthAverage_npc = (float)Math.Round((decimal)gameData._totelMaxHealth_npc / gameData._totalGameAmount, 2);

            // Rounds never drops below 1, so _totalEndRounds is already positive when the card
            // averages divide by it.
            gameData._cardAmountAverage_player = (float)Math.Round((decimal)gameData._cardAmount_player / gameData._totalEndRounds, 2);
            gameData._cardAmountAverage_npc = (float)Math.Round((decimal)gameData._cardAmount_npc / gameData._totalEndRounds, 2);
            // The peaks for both sides go back to the starting hit points, so the next game
            // measures its own peaks from there.
            gameData._maxHealth_player = _playerInitialHp;
            gameData._maxHealth_npc = _npcInitialHp;
            gameData._npcTrickCountAverage = (float)Math.Round((decimal)gameData._npcTrickCount_Totle / gameData._totalGameAmount,2);
        }

        /// <summary>
        /// PlayerPrefs.GetInt and GetFloat return 0 for keys that have never been saved, so a first
        /// run loads zeros. The loaded values are then pushed into the statistics labels.
        /// </summary>
        private void LoadGameData()
        {
            gameData._totalGameAmount = PlayerPrefs.GetInt("_totalGameAmount");
            gameData._winGame = PlayerPrefs.GetInt("_winGame");
            gameData._loseGame = PlayerPrefs.GetInt("_loseGame");
            gameData._winRate = PlayerPrefs.GetFloat("_winRate");
            gameData._minEndRounds = PlayerPrefs.GetInt("_minEndRounds");
            gameData._maxEndRounds = PlayerPrefs.GetInt("_maxEndRounds");
            gameData._totalEndRounds = PlayerPrefs.GetInt("_totalEndRounds");
            gameData._roundsAverage = PlayerPrefs.GetFloat("_roundsAverage");
            gameData._totelMaxHealth_player = PlayerPrefs.GetInt("_totelMaxHealth_player");
            gameData._maxHealthAverage_player = PlayerPrefs.GetFloat("_maxHealthAverage_player");
            gameData._totelMaxHealth_npc = PlayerPrefs.GetInt("_totelMaxHealth_npc");
            gameData._maxHealthAverage_npc = PlayerPrefs.GetFloat("_maxHealthAverage_npc");
            gameData._cardAmount_player = PlayerPrefs.GetInt("_cardAmount_player");
            gameData._cardAmountAverage_player = PlayerPrefs.GetFloat("_cardAmountAverage_player");
            gameData._cardAmount_npc = PlayerPrefs.GetInt("_cardAmount_npc");
            gameData._cardAmountAverage_npc = PlayerPrefs.GetFloat("_cardAmountAverage_npc");
            gameData._npcTrickCount_Totle = PlayerPrefs.GetFloat("_npcTrickCount_Totle");
            gameData._npcTrickCountAverage = PlayerPrefs.GetFloat("_npcTrickCountAverage");

            if (gameData._minEndRounds == 0)
            {
                gameData._minEndRounds = 999;
            }

            _totelGames.text = gameData._totalGameAmount.ToString();
            _winGames.text = gameData._winGame.ToString();
            _loseGames.text = gameData._loseGame.ToString();
            _winRate.text = gameData._winRate.ToString();
            _maxRounds.text = gameData._maxEndRounds.ToString();
            _minRounds.text = gameData._minEndRounds.ToString();
            _RoundsAverage.text = gameData._roundsAverage.ToString();
            _playerMaxHealthAverage.text = gameData._maxHealthAverage_player.ToString();
            _npcMaxHealthAverage.text = gameData._maxHealthAverage_npc.ToString();
            _PlayerStartCardsAverageAmounts.text = gameData._cardAmountAverage_player.ToString();
            _NpcStartCardsAverageAmounts.text = gameData._cardAmountAverage_npc.ToString();
            _NpcTrickAmounts.text = gameData._npcTrickCount_Totle.ToString();
            _NpcTrickAverage.text = gameData._npcTrickCountAverage.ToString();
        }  
        
        /// <summary>
        /// This runs after the NPC wins a battle. With cards in hand, it rolls against
        /// clamp(after-win rate + weight × hand size, 0, 1). For example, 0.3 + 0.1 × 2 gives 0.5.
        /// A hit makes the NPC play again. A miss or an empty hand ends the round.
        /// </summary>
        public void NpcWinEvents()
        {
            float roll = UnityEngine.Random.Range(0f, 1f);

            if (GetNpcAllCardsCount() > 0)   //时间问题
            {
                if (roll < Mathf.Clamp(_npcAfterWinDrawRate + _npcRateWeight * GetNpcAllCardsCount(), 0f, 1f))
                {
                    NpcPlay();                  // NPC胜利后继续出牌的 不出的概率 与其手牌有关 (牌越少出牌概率越小)
                    _block.gameObject.SetActive(false); //时间问题
                }
                else
                {
                    ChangeGameState(FaceDownFaceUpGameState.RoundOver);

                }
            }
            else
            {
                ChangeGameState(FaceDownFaceUpGameState.RoundOver);
            }
        }

        /// <summary>
        /// This is the NPC's answer to a player-led card. On a successful roll it plays a random
        /// card, tweens it in, flips it face-up and starts Battle. On a successful roll with an
        /// empty hand, Battle starts with no NPC card, so the player wins. On a failed roll the NPC
        /// passes, and its next base draw is raised to at least 2.
        /// </summary>
        public async void NpcPlayAndBattle()
        {
            if (UnityEngine.Random.Range(0f, 1f) < Mathf.Clamp(_npcNormalDrawRate + _npcRateWeight * GetNpcAllCardsCount(), 0f, 1f))
            {
                if (GetNpcAllCardsCount() != 0)
                {
                    int i = UnityEngine.Random.Range(0, GetNpcAllCardsCount());
                    _tempNpcCard = _npcCards[i];
                    // RemoveNPCCard removes the first card of the picked type. That may be a
                    // different instance from index i, but it has the same type, so the hand ends
                    // up with the same contents.
                    RemoveNPCCard(_tempNpcCard.Type);
                    RefreshTable();
                    switch (_tempNpcCard.Type)
                    {
                        case FaceDownFaceUpCard._cardType.Paper:
                            {
                                _npcInstanceCard = Instantiate(_tempPaperCard, _npcTempAnimationCardFather);
                                PaperPlayed_npc++;
                                break;
                            }

                        case FaceDownFaceUpCard._cardType.Scissors:
                            {
                                _npcInstanceCard = Instantiate(_tempScissorsCard, _npcTempAnimationCardFather);
                                ScissorsPlayed_npc++;
                                break;
                            }

                        case FaceDownFaceUpCard._cardType.Rock:
                            {
                                _npcInstanceCard = Instantiate(_tempRockCard, _npcTempAnimationCardFather);
                                RockPlayed_npc++;
                                break;
                            }
                    }

                    _npcInstanceCard.GetComponent<CardButtonEvents>().Icon.sprite = _questionIcon;
                    SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/PlayCard");
                    _npcInstanceCard.transform.DOMove(_npcTempCardPos.position, 0.5f).OnComplete(() =>
                    {
                        // A rotation of 90° turns the card edge-on, which hides the moment its
                        // sprite changes from the question icon to the real type. It then turns on
                        // to 180°.
                        _npcInstanceCard.transform.DORotate(new Vector3(0f, 90f, 0f), 0.25f).OnComplete(() =>  // 此处对翻牌进行伪装
                        {
                            _npcInstanceCard.GetComponent<CardButtonEvents>().Icon.sprite = GetTypeSprite(_tempNpcCard.Type);
                            _npcInstanceCard.transform.DORotate(new Vector3(0f, 180f, 0f), 0.25f).SetUpdate(true);
                            ChangeGameState(FaceDownFaceUpGameState.Battle);
                        }).SetUpdate(true);
                    }).SetUpdate(true);
                }
                else
                {
                    await Task.Delay(500);
                    ChangeGameState(FaceDownFaceUpGameState.Battle);
                }
            }
            else
            {
                await Task.Delay(500);
                // A pass guarantees at least two base draws next round. For example, 1 becomes 2,
                // while 3 stays 3.
                if (DrawNumber_npc < 2)
                {
                    DrawNumber_npc = 2;
                }

                ChangeGameState(FaceDownFaceUpGameState.Battle);
            }
        }

        /// <summary>
        /// The NPC leads with a random face-down card. When the card arrives, _battle turns false,
        /// PlayerPlay begins and the wait-talk ticker starts. If the player has no cards, the
        /// reveal and battle run at once. With an empty NPC hand, the round ends.
        /// </summary>
        public void NpcPlay()
        {
            if (GetNpcAllCardsCount() != 0)
            {
                DisAbleSubmitButton();
                DisableDiscardButton();
                DisablePassButton();
                int i = UnityEngine.Random.Range(0, GetNpcAllCardsCount());
                _tempNpcCard = _npcCards[i];
                RemoveNPCCard(_tempNpcCard.Type);
                RefreshTable();
                switch (_tempNpcCard.Type)
                {
                    case FaceDownFaceUpCard._cardType.Paper:
                        {
                            _npcInstanceCard = Instantiate(_tempPaperCard, _npcTempAnimationCardFather);
                            PaperPlayed_npc++;
                            break;
                        }

                    case FaceDownFaceUpCard._cardType.Scissors:
                        {
                            _npcInstanceCard = Instantiate(_tempScissorsCard, _npcTempAnimationCardFather);
                            ScissorsPlayed_npc++;
                            break;
                        }

                    case FaceDownFaceUpCard._cardType.Rock:
                        {
                            _npcInstanceCard = Instantiate(_tempRockCard, _npcTempAnimationCardFather);
                            RockPlayed_npc++;
                            break;
                        }
                }

                _npcInstanceCard.GetComponent<CardButtonEvents>().Icon.sprite = _questionIcon;

                _npcInstanceCard.transform.DOMove(_npcTempCardPos.position, 0.5f).OnComplete(() =>
                {
                    _battle = false;
                    ChangeGameState(FaceDownFaceUpGameState.PlayerPlay);
                    _npcWaitTalking = true;
                    _playerPlayed = false;
                    if (GetPlayerAllCardsCount() == 0)
                    {
                        _playerPlayed = true;
                        NpcFirstPlayEvent();
                    }
                }).SetUpdate(true);
            }
            else
            {
                ChangeGameState(FaceDownFaceUpGameState.RoundOver);
            }
        }

        /// <summary>
        /// Both overloads play the pile held in _currentSelectCard through the same path as a
        /// click.
        /// </summary>
        public void SubmitCard(InputAction.CallbackContext context)
        {
            HandCardOnPointerClick(_currentSelectCard);
        }

        public void SubmitCard()
        {
            HandCardOnPointerClick(_currentSelectCard);
        }

        /// <summary>
        /// This flips the NPC's face-down card and starts Battle. _playerPlayed is set so the wait
        /// ticker stops and navigation input is ignored, and the wait count starts again from 0.
        /// </summary>
        public void NpcFirstPlayEvent()
        {
            _playerPlayed = true;
            _npcWaitTime = 0;
            _npcInstanceCard.transform.DORotate(new Vector3(0f, 90f, 0f), 0.25f).OnComplete(() =>  // 此处对翻牌进行伪装
            {
                _npcInstanceCard.GetComponent<CardButtonEvents>().Icon.sprite = GetTypeSprite(_tempNpcCard.Type);

                _npcInstanceCard.transform.DORotate(new Vector3(0f, 180f, 0f), 0.25f).OnComplete(() =>
                {
                    ChangeGameState(FaceDownFaceUpGameState.Battle);
                }).SetUpdate(true);
            }).SetUpdate(true);
        }

        public void NextRound()
        {
            _block.gameObject.SetActive(false);
            OnRoundOverInitialized();
        }

        /// <summary>
        /// ChangeGameState(DealCard) runs synchronously up to its first await, so DrawCardEachRound
        /// and the wait length are computed before the resets below run. The draws therefore use
        /// this round's counts, such as a paper win's 3 or extra draws from discards. At the final
        /// round, hit points decide the winner, and equal values give a draw.
        /// </summary>
        public async void OnRoundOverInitialized()
        {
            _isPlayerWin = false;
            ResetTable();

            if (Rounds < _maxRound)
            {
                Rounds += 1;
                _roundsValue.text = Rounds.ToString();

                if (PlayerHp > 0 && NpcHp > 0)
                {
                    ChangeGameState(FaceDownFaceUpGameState.DealCard);
                }
            }
            else
            {
                ShowTip(Language.GetTheTranslation("FDFU/UI/GameInform/Turns/RunOut"));
                await Task.Delay(1333);

                if (PlayerHp > _npcHealth)
                {
                    FinallyWin();
                }
                else if (PlayerHp < _npcHealth)
                {
                    FinallyLose();
                }
                else
                {
                    FinallyDraw();
                }
            }

            _nextBtn.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/Pass");
            DrawNumber_npc = _drawNumberEachRound_npc;
            DrawNumber_player = _drawNumberEachRound_player;
            ExtraDrawNumber_player = 0;
            ExtraDrawNumber_npc = 0;
            // The single-round hit-point subscribers and every StateChanged subscriber are dropped
            // here, so those subscriptions last only until the end of the round.
            NpcHpChanged_SingleRound = null;
            PlayerHpChanged_SingleRound = null;
            StateChanged = null;
            RefreshTable();
        }

        /// <summary>
        /// Passing returns any card still on the table to the hand. While the player is on a
        /// winning streak, the round ends. When the player leads, the pass adds one extra draw and
        /// gives the NPC the turn if it holds cards. When the NPC leads, its card is revealed
        /// against the empty slot, and Battle settles that as an NPC win.
        /// </summary>
        public void NextRoundButtonEvent()
        {
            EventSystem.current.SetSelectedGameObject(null);
            DisableGiveUpButton();
            DisAbleSubmitButton();
            DisableDiscardButton();
            DisablePassButton();

            if (_tempPlayerCard != null)
            {
                _playerCards.Add(_tempPlayerCard);
            }

            if (!_isPlayerWin)  
            {
                if (_battle)    // 若非首次出牌，则抽牌数量+1
                {
                    ExtraDrawNumber_player += 1;
                    if (GetNpcAllCardsCount() > 0)
                    {
                        ChangeGameState(FaceDownFaceUpGameState.NpcPlay);
                    }
                }
                else        // 若为首次出牌，则进入NPC首次出牌阶段
                {
                    NpcFirstPlayEvent();
                }
            }
            else
            {
                ChangeGameState(FaceDownFaceUpGameState.RoundOver);
            }
        }

        /// <summary>
        /// Both overloads discard one card of the selected pile's type and add one extra draw for
        /// the player's next round.
        /// </summary>
        public void OnDiscard(InputAction.CallbackContext context)
        {
            DisCard(_currentSelectCard);
            ExtraDrawNumber_player += 1;

        }

        public void OnDiscard()
        {
            DisCard(_currentSelectCard);
            ExtraDrawNumber_player += 1;
        }

        /// <summary>
        /// One card of the pile's type is removed and its copy is tweened away. If that was the
        /// last card of the type, the selection is cleared and the tips panel hidden, and Submit
        /// and Discard stay disabled. Otherwise the pile stays selected and both buttons come back
        /// when the tween completes. Pass is re-enabled through ButtonController only.
        /// </summary>
        public void DisCard(Transform card)
        {
            bool isCurTypeCardCountEqualZero;
            var type = card.GetComponent<HandCardClickEvents>().Type;
            DisablePassButton();
            DisAbleSubmitButton();
            DisableDiscardButton();
            RemoveCard(type);
            GameObject typeObj = null;

            if (GetPlayerCardCounts(type) == 0)
            {
                EventSystem.current.SetSelectedGameObject(null);
                isCurTypeCardCountEqualZero = true;
                _tipsPanel.SetActive(false);

            }
            else
            {
                var select = card.gameObject;
                EventSystem.current.SetSelectedGameObject(select);
                isCurTypeCardCountEqualZero = false;
            }

            switch (type)
            {
                case FaceDownFaceUpCard._cardType.Paper:
                    {
                        _firstInstanceCard = Instantiate(_tempPaperCard, _tempAnimationCardFather);
                        typeObj = _paperObj;
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Scissors:
                    {
                        _firstInstanceCard = Instantiate(_tempScissorsCard, _tempAnimationCardFather);
                        typeObj = _scissorsObj;
                        break;
                    }

                case FaceDownFaceUpCard._cardType.Rock:
                    {
                        _firstInstanceCard = Instantiate(_tempRockCard, _tempAnimationCardFather);
                        typeObj = _rockObj;
                        break;
                    }
            }

            _firstInstanceCard.GetComponent<Button>().interactable = false;
            Vector3 startPos = typeObj.transform.localPosition;
            _firstInstanceCard.transform.localPosition = startPos;
            BlockHandCardsClick();
            RefreshTable();
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/ThrowCard");
            // DOMove works in world space, so the discarded copy always flies to this fixed world
            // point before it is destroyed.
            _firstInstanceCard.transform.DOMove(new Vector3(-210f, 663f, 0f), 0.5f).OnComplete(() =>
            {
                Destroy(_firstInstanceCard);
                UnBlockHandCardsClick();
                _nextBtn.GetComponent<ButtonController>().interactable = true;

                if (!isCurTypeCardCountEqualZero)
                {
                    EnableSubmitButton();
                    EnableDiscardButton();
                }
            }).SetUpdate(true);
        }

        /// <summary>
        /// This opens the bet panel in Raise mode and hides the game panel. Play continues only
        /// when something outside this class drives the next state.
        /// </summary>
        public void OnRaise()
        {
            _raisePanel.gameObject.SetActive(true);
            _gamePanel.gameObject.SetActive(false);
            _raisePanel.GetComponent<Dialog_FDFUBet>()._betState = Dialog_FDFUBet.BetState.Raise;
            DisableGamePanelButton();
        }

        public void OnGiveUp()
        {
            ChangeGameState(FaceDownFaceUpGameState.GivingUp);
        }

        public void OnGiveUp(InputAction.CallbackContext context)
        {
            ChangeGameState(FaceDownFaceUpGameState.GivingUp);
        }

        /// <summary>
        /// This does nothing unless the selected trick is still in _playerTricks. It shows the
        /// banner, hides the panel, waits 2667 ms as NpcTrick does, and then runs the trick for the
        /// player. Each trick can be used once, and the Trick button turns off when none remain.
        /// CloseTrickPanel returns the game to PlayerPlay.
        /// </summary>
        public async void OnTrick(InputAction.CallbackContext context)
        {
            if (!_playerTricks.ContainsKey(_currentSelectTrickName))
            {
                return;
            }

            ShowTrick(FDFUSkillHandlerCenter.GetActiveHandler(_currentSelectTrickName).SkillId, FDFUSkillHandlerCenter.TrickUser.player);
            _trickPanel.gameObject.SetActive(false);
            await Task.Delay(2667);
            _playerTricks[_currentSelectTrickName](FDFUSkillHandlerCenter.TrickUser.player);
            _playerTricks.Remove(_currentSelectTrickName);
            CloseTrickPanel();

            if (_playerTricks.Count == 0)
            {
                DisableTrickButton();
            }
        }

        public async void OnTrick()
        {
            if (!_playerTricks.ContainsKey(_currentSelectTrickName))
            {
                return;
            }
            ShowTrick(FDFUSkillHandlerCenter.GetActiveHandler(_currentSelectTrickName).SkillId, FDFUSkillHandlerCenter.TrickUser.player);
            _trickPanel.gameObject.SetActive(false);
            await Task.Delay(2667);
            _playerTricks[_currentSelectTrickName](FDFUSkillHandlerCenter.TrickUser.player);
            _playerTricks.Remove(_currentSelectTrickName);
            CloseTrickPanel();

            if (_playerTricks.Count == 0)
            {
                DisableTrickButton();
            }

        }

        public void OpenTrickPanel()
        {
            ChangeGameState(FaceDownFaceUpGameState.SelectTrick);
        }

        public void OpenTrickPanel(InputAction.CallbackContext context)
        {
            ChangeGameState(FaceDownFaceUpGameState.SelectTrick);
        }

        /// <summary>
        /// Both overloads return to PlayerPlay, so that state's setup runs again: guide text,
        /// buttons, and unblocking the hand.
        /// </summary>
        public void CloseTrickPanel(InputAction.CallbackContext context)
        {
            ChangeGameState(FaceDownFaceUpGameState.PlayerPlay);
            _trickPanel.gameObject.SetActive(false);
            _currentSelectIcon = null;
            _currentSelectTrickName = null;
        }

        public void CloseTrickPanel()
        {
            ChangeGameState(FaceDownFaceUpGameState.PlayerPlay);
            _trickPanel.gameObject.SetActive(false);
            _currentSelectIcon = null;
            _currentSelectTrickName = null;
        }

        /// <summary>
        /// The first press selects the first active icon, or the first passive icon when the active
        /// row is empty. Later presses move only when the input vector exactly equals a unit
        /// direction such as (1, 0). Partial analog values such as (0.7, 0.7) do not move the
        /// selection, unlike MoveSelectIcon's ±0.5 threshold.
        /// </summary>
        public void SelectTrickIcon(InputAction.CallbackContext context)
        {
            if (_currentSelectIcon == null)
            {
                if (_activeTrickSlot.GetComponentsInChildren<TrickSelected>().Length != 0)
                {
                    _currentSelectIcon = _activeTrickSlot.GetComponentsInChildren<TrickSelected>()[0].gameObject;
                }
                else if (_passiveTrickSlot.GetComponentsInChildren<TrickSelected>().Length != 0)
                {
                    _currentSelectIcon = _passiveTrickSlot.GetComponentsInChildren<TrickSelected>()[0].gameObject;
                }
                else
                    return;

                _currentSelectIcon.GetComponent<Button>().Select();
                LayoutRebuilder.ForceRebuildLayoutImmediate(_root.GetComponent<RectTransform>());
            }
            else
            {
                var direction = InputService.PlayerInput.FaceDownFaceUp.Selected.ReadValue<Vector2>();
                Vector2 up = new Vector2(0, 1);
                Vector2 down = new Vector2(0, -1);
                Vector2 left = new Vector2(-1, 0);
                Vector2 right = new Vector2(1, 0);

                if(direction == right)
                {
                    if (_currentSelectIcon.transform.GetComponent<Button>().FindSelectableOnRight() != null)
                    {
                        _currentSelectIcon = _currentSelectIcon.GetComponent<Button>().FindSelectableOnRight().gameObject;
                        _currentSelectIcon.GetComponent<Button>().Select();
                    }
                }
                else if(direction == left)
                {
                    if (_currentSelectIcon.transform.GetComponent<Button>().FindSelectableOnLeft() != null)
                    {
                        _currentSelectIcon = _currentSelectIcon.GetComponent<Button>().FindSelectableOnLeft().gameObject;
                        _currentSelectIcon.GetComponent<Button>().Select();
                    }
                }
                else if (direction == up)
                {
                    if (_currentSelectIcon.transform.GetComponent<Button>().FindSelectableOnUp() != null)
                    {
                        _currentSelectIcon = _currentSelectIcon.GetComponent<Button>().FindSelectableOnUp().gameObject;
                        _currentSelectIcon.GetComponent<Button>().Select();
                    }
                }
                else if (direction == down)
                {
                    if (_currentSelectIcon.transform.GetComponent<Button>().FindSelectableOnDown() != null)
                    {
                        _currentSelectIcon = _currentSelectIcon.GetComponent<Button>().FindSelectableOnDown().gameObject;
                        _currentSelectIcon.GetComponent<Button>().Select();
                    }
                }
            }
        }

        /// <summary>
        /// Holding Skip fades the trick panel's CanvasGroup to transparent over 0.5 s on unscaled
        /// time, so the table behind it can be seen. The Off versions fade it back and select the
        /// icon again, which needs _currentSelectIcon to be non-null.
        /// </summary>
        public void PeakTrickPanelOn()
        {
            DOTween.To(() => _trickPanel.GetComponent<CanvasGroup>().alpha, x => _trickPanel.GetComponent<CanvasGroup>().alpha = x, 0f, 0.5f).SetUpdate(true);
        }

        public void PeakTrickPanelOn(InputAction.CallbackContext context)
        {
            DOTween.To(() => _trickPanel.GetComponent<CanvasGroup>().alpha, x => _trickPanel.GetComponent<CanvasGroup>().alpha = x, 0f, 0.5f).SetUpdate(true);
        }

        public void PeakTrickPanelOff()
        {
            DOTween.To(() => _trickPanel.GetComponent<CanvasGroup>().alpha, x => _trickPanel.GetComponent<CanvasGroup>().alpha = x, 1f, 0.5f).SetUpdate(true);
            _currentSelectIcon.GetComponent<Button>().Select();
        }

        public void PeakTrickPanelOff(InputAction.CallbackContext context)
        {
            DOTween.To(() => _trickPanel.GetComponent<CanvasGroup>().alpha, x => _trickPanel.GetComponent<CanvasGroup>().alpha = x, 1f, 0.5f).SetUpdate(true);
            _currentSelectIcon.GetComponent<Button>().Select();
        }

        /// <summary>
        /// This empties both table slots, destroys any spawned card copies, and marks the next
        /// exchange as player-led. Calling it again on an empty table is harmless.
        /// </summary>
        public void ResetTable()
        {
            _battle = true;
            _tempPlayerCard = null;
            _tempNpcCard = null;

            if (_firstInstanceCard != null)
            {
                Destroy(_firstInstanceCard);
            }

            if (_npcInstanceCard != null)
            {
                Destroy(_npcInstanceCard);
            }
        }

        /// <summary>
        /// The first input selects the first interactable pile, checked in the order paper, rock,
        /// scissors. After that only the horizontal axis counts, with a threshold of 0.5, and moves
        /// follow the explicit links set by SetButtonNavigation.
        /// </summary>
        public void MoveSelectIcon(InputAction.CallbackContext context)
        {
            if (_currentSelectIcon == null)
            {
                if (_paperObj.GetComponent<Button>().interactable)
                    _currentSelectIcon = _paperObj;
                else
                {
                    if (_rockObj.GetComponent<Button>().interactable)
                        _currentSelectIcon = _rockObj;
                    else
                    {
                        if (_scissorsObj.GetComponent<Button>().interactable)
                            _currentSelectIcon = _scissorsObj;
                        else
                            return;
                    }
                }

                _currentSelectIcon.GetComponent<Button>().Select();
                LayoutRebuilder.ForceRebuildLayoutImmediate(_root.GetComponent<RectTransform>());
            }
            else
            {
                var direction = InputService.PlayerInput.FaceDownFaceUp.Selected.ReadValue<Vector2>();

                if (direction.x >= 0.5f)
                {
                    if (_currentSelectIcon.transform.GetComponent<Button>().FindSelectableOnRight() != null)
                    {
                        _currentSelectIcon = _currentSelectIcon.GetComponent<Button>().FindSelectableOnRight().gameObject;
                        _currentSelectIcon.GetComponent<Button>().Select();
                    }
                }
                else if (direction.x <= -0.5f)
                {
                    if (_currentSelectIcon.transform.GetComponent<Button>().FindSelectableOnLeft() != null)
                    {
                        _currentSelectIcon = _currentSelectIcon.GetComponent<Button>().FindSelectableOnLeft().gameObject;
                        _currentSelectIcon.GetComponent<Button>().Select();
                    }
                }
            }
        }
        
        /// <summary>
        /// The piles run paper, rock, scissors from left to right. Each link skips a pile that is
        /// not interactable, and a pile at the edge points to itself. For example, with rock empty,
        /// paper's right link goes to scissors and scissors' left link goes to paper.
        /// </summary>
        public void SetButtonNavigation()
        {
            Navigation paper = new Navigation();
            paper.mode = Navigation.Mode.Explicit;

            if (_rockObj.GetComponent<Button>().interactable)
            {
                paper.selectOnRight = _rockObj.GetComponent<Button>();
            }
            else
            {
                if (_scissorsObj.GetComponent<Button>().interactable)
                {
                    paper.selectOnRight = _scissorsObj.GetComponent<Button>();
                }
                else
                {
                    paper.selectOnRight = _paperObj.GetComponent<Button>();
                }
            }

            paper.selectOnLeft = _paperObj.GetComponent<Button>();
            Navigation rock = new Navigation();
            rock.mode = Navigation.Mode.Explicit;

            if (_scissorsObj.GetComponent<Button>().interactable)
            {
                rock.selectOnRight = _scissorsObj.GetComponent<Button>();
            }
            else
            {
                rock.selectOnRight = _rockObj.GetComponent<Button>();
            }

            if (_paperObj.GetComponent<Button>().interactable)
            {
                rock.selectOnLeft = _paperObj.GetComponent<Button>();
            }
            else
            {
                rock.selectOnLeft = _rockObj.GetComponent<Button>();
            }

            Navigation scissors = new Navigation();
            scissors.mode = Navigation.Mode.Explicit;

            if (_rockObj.GetComponent<Button>().interactable)
            {
                scissors.selectOnLeft = _rockObj.GetComponent<Button>();
            }
            else
            {
                if (_paperObj.GetComponent<Button>().interactable)
                {
                    scissors.selectOnLeft = _paperObj.GetComponent<Button>();
                }
                else
                {
                    scissors.selectOnLeft = _scissorsObj.GetComponent<Button>();
                }
            }

            scissors.selectOnRight = _scissorsObj.GetComponent<Button>();

            _paperObj.GetComponent<Button>().navigation = paper;
            _rockObj.GetComponent<Button>().navigation = rock;
            _scissorsObj.GetComponent<Button>().navigation = scissors;
        }

        /// <summary>
        /// These helpers toggle ButtonController.interactable. The Pass, Discard and Submit helpers
        /// also toggle the Image's raycastTarget, so the button ignores pointer hits while
        /// disabled.
        /// </summary>
        public void EnableTrickButton()
        {
            _Trick.GetComponent<ButtonController>().interactable = true;   //时间问题
        }

        public void DisableTrickButton()
        {
            _Trick.GetComponent<ButtonController>().interactable = false; //时间问题
        }

        public void EnableGiveUpButton()
        {
            _giveUp.GetComponent<ButtonController>().interactable = true;   //时间问题
        }

        public void DisableGiveUpButton()
        {
            _giveUp.GetComponent<ButtonController>().interactable = false; //时间问题
        }

        /// <summary>
        /// This acts only when the player holds cards. With an empty hand the button keeps whatever
        /// state it had.
        /// </summary>
        public void EnablePassButton()
        {
            if (_playerCards.Count > 0)
            {
                _nextBtn.GetComponent<ButtonController>().interactable = true;   //时间问题
                _nextBtn.GetComponent<Image>().raycastTarget = true;
            }
        }

        private void DisablePassButton()
        {
            _nextBtn.GetComponent<ButtonController>().interactable = false; //时间问题
            _nextBtn.GetComponent<Image>().raycastTarget = false;
        }

        public void EnableDiscardButton()
        {
            _Discard.GetComponent<Image>().raycastTarget = true;
            _Discard.GetComponent<ButtonController>().interactable = true;
        }

        public void DisableDiscardButton()
        {
            _Discard.GetComponent<Image>().raycastTarget = false;
            _Discard.GetComponent<ButtonController>().interactable = false;   //时间问题
        }

        public void EnableSubmitButton()
        {
            _confirmBtn.GetComponent<Image>().raycastTarget = true;
            _confirmBtn.GetComponent<ButtonController>().interactable = true; //时间问题
        }

        public void DisAbleSubmitButton()
        {
            _confirmBtn.GetComponent<Image>().raycastTarget = false;
            _confirmBtn.GetComponent<ButtonController>().interactable = false; //时间问题
        }

        public void EnableLaunchTrickButton()
        {
            TrickPanel_launchTrick.GetComponent<ButtonController>().interactable = true;
        }

        public void DisableLaunchTrickButton()
        {
            TrickPanel_launchTrick.GetComponent<ButtonController>().interactable = false;
        }

        public void DisableGamePanelButton()
        {
            DisableDiscardButton();
            DisableGiveUpButton();
            DisAbleSubmitButton();
            DisablePassButton();
            DisableTrickButton();
        }

        /// <summary>
        /// Submit and Discard are not turned back on here. The Trick button is enabled only while
        /// unused tricks remain.
        /// </summary>
        public void EnableGamePanelButton()
        {
            EnableGiveUpButton();
            EnablePassButton();

            if (_playerTricks.Count > 0)
            {
                EnableTrickButton();
            }
        }

        /// <summary>
        /// The delta goes through PlayerHp and is then clamped when _HpLimit is false. The label
        /// shows the requested delta, not the amount actually applied. For example, 28 + 5 with a
        /// maximum of 30 ends at 30 but shows "+5". Zero is shown as damage, and 0 or fewer hit
        /// points starts FinallyLose.
        /// </summary>
        public void ChangePlayerHealth(int value)
        {
            PlayerHp += value;

            if (!_HpLimit)
            {
                PlayerHp = Mathf.Clamp(PlayerHp, 0, _playerMaxHp);//Hp存在上下限
            }

            _playerHealthText.text = PlayerHp.ToString();

            if (PlayerHp > gameData._maxHealth_player)
            {
                gameData._maxHealth_player = PlayerHp;
            }

            if (value > 0)
            {
                _playerAnimator.transform.GetComponent<Text>().text = "+" + value.ToString();
                _playerAnimator.transform.GetComponent<Text>().color = Color.green;

                _playerHealPicture.gameObject.SetActive(true);
                _playerHealPicture.DOScale(1.3f, 1f).OnComplete(() =>
                {
                    _playerHealPicture.localScale = Vector3.one;
                    _playerHealPicture.gameObject.SetActive(false);
                }).SetUpdate(true);

            }
            else
            {
                _playerAnimator.transform.GetComponent<Text>().text = value.ToString();
                _playerAnimator.transform.GetComponent<Text>().color = Color.red;

                _playerDamagePicture.gameObject.SetActive(true);

                _playerPicture.DOShakeRotation(0.5f, 10, 10, 90, true).SetUpdate(true);
                _playerDamagePicture.DOScaleY(1f, 0.5f).OnComplete(() =>
                {
                    _playerDamagePicture.localScale = new Vector3(1f, 0f, 1f);
                }).SetUpdate(true);
            }

            _playerAnimator.Play("PlayerHealthTextAnimate", 0, 0f);

            if (PlayerHp <= 0)
            {
                FinallyLose();
            }
        }

        /// <summary>
        /// This is the NPC version of ChangePlayerHealth, clamped to _npcMaxHp when _HpLimit is
        /// false. It tracks the NPC's peak hit points for the statistics and starts FinallyWin when
        /// the NPC reaches 0 or fewer.
        /// </summary>
        public void ChangeNpcHealth(int value)
        {
            NpcHp += value;

            if (!_HpLimit)
            {
                NpcHp = Mathf.Clamp(NpcHp, 0, _npcMaxHp);
            }

            _npcHealthText.text = _npcHealth.ToString();

            if (_npcHealth > gameData._maxHealth_npc)
            {
                gameData._maxHealth_npc = _npcHealth;
            }

            if (value > 0)
            {
                _npcAnimator.transform.GetComponent<Text>().text = "+" + value.ToString();
                _npcAnimator.transform.GetComponent<Text>().color = Color.green;

                _npcHealPicture.gameObject.SetActive(true);
                _npcHealPicture.DOScale(1.3f, 1f).OnComplete(() =>
                {
                    _npcHealPicture.localScale = Vector3.one;
                    _npcHealPicture.gameObject.SetActive(false);
                }).SetUpdate(true);
            }
            else
            {
                _npcAnimator.transform.GetComponent<Text>().text = value.ToString();
                _npcAnimator.transform.GetComponent<Text>().color = Color.red;
                _npcPicture.DOShakeRotation(0.5f, 10, 10, 90, true).SetUpdate(true);
                _npcDamagePicture.DOScaleY(1f, 0.5f).OnComplete(() =>
                {
                    _npcDamagePicture.localScale = new Vector3(1f, 0f, 1f);

                }).SetUpdate(true);
            }

            _npcAnimator.Play("NpcHealthTextAnimate", 0, 0f);

            if (_npcHealth <= 0)
            {
                FinallyWin();
            }
        }

        /// <summary>
        /// The player's bubble appears first, and after one second the NPC replies with the "_R"
        /// version of the key. The player's bubble closes at time and the NPC's a second later. For
        /// example, 5000 closes them at 5 s and 6 s. time should be at least 1000, or Task.Delay
        /// receives a negative delay.
        /// </summary>
        public async void PlayerTalk(string value, int time)
        {
            _dialogText_player.text = Language.GetTheTranslation(value);
            _dialog_player.DOScale(Vector3.one, 0.2f).SetUpdate(true);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/Bubble");
            await Task.Delay(1000);
            _dialogText_npc.text = Language.GetTheTranslation(value + "_R");
            _dialog_npc.DOScale(Vector3.one, 0.2f).SetUpdate(true);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/Bubble");
            await Task.Delay(time - 1000);
            _dialog_player.DOScale(Vector3.zero, 0.2f).SetUpdate(true);
            await Task.Delay(1000);
            _dialog_npc.DOScale(Vector3.zero, 0.2f).SetUpdate(true);
        }

        /// <summary>
        /// This is the same timeline as PlayerTalk with the speakers swapped. The NPC speaks first
        /// and the player's bubble carries the "_R" reply.
        /// </summary>
        public async void NPCTalk(string value, int time)
        {
            _dialogText_npc.text = Language.GetTheTranslation(value);
            _dialog_npc.DOScale(Vector3.one, 0.2f).SetUpdate(true);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/Bubble");
            await Task.Delay(1000);
            _dialogText_player.text = Language.GetTheTranslation(value + "_R");
            _dialog_player.DOScale(Vector3.one, 0.2f).SetUpdate(true);
            SoundService.PlaySFX2D("event:/SFXV2/UI/FDFU/Bubble");
            await Task.Delay(time - 1000);
            _dialog_npc.DOScale(Vector3.zero, 0.2f).SetUpdate(true);
            await Task.Delay(1000);
            _dialog_player.DOScale(Vector3.zero, 0.2f).SetUpdate(true);
        }

        /// <summary>
        /// This is the central dispatcher. It stores the state through the property first, then
        /// runs the case unless _canChangeState is false. It is async void, so each delayed case
        /// continues after its await even if another state change has happened in the meantime.
        /// </summary>
        public async void ChangeGameState(FaceDownFaceUpGameState state)
        {
            faceDownFaceUpGameState = state;

            if (!_canChangeState) return;

            switch (state)
            {
                // Statistics are loaded and the start tip is shown. After 1333 ms the opening deal
                // begins.
                case FaceDownFaceUpGameState.Start:
                    {
                        PrepareToStart();
                        ShowTip(Language.GetTheTranslation("FDFU/UI/Game/Start"));
                        await Task.Delay(1333);
                        ChangeGameState(FaceDownFaceUpGameState.GameStartDealCard);
                        break;
                    }

                // The greeting plays, all piles are blocked and both sides draw their starting
                // hands. After 1.5 s the game moves to the Trick check.
                case FaceDownFaceUpGameState.GameStartDealCard:
                    {
                        PlayerTalk("FDFUTalk_Greetings_Anling", 5000);
                        BlockAll();
                        DrawCardFirstRound();
                        await Task.Delay(1500);
                        ChangeGameState(FaceDownFaceUpGameState.Trick);
                        break;
                    }

                // The wait is 500 ms per card for the side that draws more. For example, 4 cards
                // for the player and 2 for the NPC give a 2000 ms wait before Raise.
                case FaceDownFaceUpGameState.DealCard:
                    {
                        BlockAll();
                        DrawCardEachRound();

                        if (DrawNumber_player + _extraDrawNumber_player >= _drawNumber_npc + _extraDrawNumber_npc)
                        {

                            await Task.Delay((DrawNumber_player + _extraDrawNumber_player) * 500);
                        }
                        else
                        {
                            await Task.Delay((_drawNumber_npc + _extraDrawNumber_npc) * 500);
                        }

                        ChangeGameState(FaceDownFaceUpGameState.Raise);
                        break;
                    }

                // With an interval of 2, raises come on rounds 2, 4 and so on, only in notFree
                // mode and never on the last round. After OnRaise hands over to the bet dialog,
                // this case makes no further transition.
                case FaceDownFaceUpGameState.Raise:
                    {
                        if (_rounds % _raiseInterval == 0)
                        {
                            if(_rounds != _maxRound && _gameMode == GameMode.notFree)
                            {
                                Dialog_FDFUBet.GetInstance()._betState = Dialog_FDFUBet.BetState.Raise;
                                ShowTip(Language.GetTheTranslation("FDFU/UI/Raise/Turn"));
                                await Task.Delay(1500);
                                OnRaise();
                            }
                            else
                            {
                                ChangeGameState(FaceDownFaceUpGameState.Trick);
                            }                        
                        }
                        else
                        {
                            ChangeGameState(FaceDownFaceUpGameState.Trick);
                        }
                               
                        break;
                    }

                // The LaunchTrick check is skipped when neither side has any tricks left.
                case FaceDownFaceUpGameState.Trick:
                    {
                        if (_npcTricks.Count > 0 || _playerTricks.Count > 0)
                        {
                            ChangeGameState(FaceDownFaceUpGameState.LaunchTrick);
                        }
                        else
                        {
                            ChangeGameState(FaceDownFaceUpGameState.PlayerPlay);
                        }

                        break;
                    }

                // The NPC attempts a trick only after a battle the player won. When NpcTrick fires
                // a trick and returns true, this case makes no transition to PlayerPlay.
                case FaceDownFaceUpGameState.LaunchTrick:
                    {
                        if (_playerWin == WinState.Win && _npcTricks.Count > 0)
                        {
                            if (!(await NpcTrick()))
                            {
                                ChangeGameState(FaceDownFaceUpGameState.PlayerPlay);
                            }
                        }
                        else
                        {
                            ChangeGameState(FaceDownFaceUpGameState.PlayerPlay);
                        }

                        break;
                    }

                // Icons whose trick is not in _playerTricks are locked. The selection is set to
                // null before the first icon is selected, because EventSystem ignores a request to
                // select the object that is already selected.
                case FaceDownFaceUpGameState.SelectTrick:
                    {
                        TrickPanel_TrickButtonDot.SetActive(false);
                        _trickPanel.gameObject.SetActive(true);
                        var icons = _activeTrickSlot.GetComponentsInChildren<TrickSelected>();

                        if (icons.Length == 0)
                        {
                            break;
                        }

                        for (int i = 0; i < icons.Length; i++)
                        {
                            icons[i].OnDeselect();
                                
                            if (!_playerTricks.ContainsKey(icons[i]._trickId))
                            {
                                icons[i].Lock();
                            }
                        }

                        EventSystem.current.SetSelectedGameObject(null);
                        EventSystem.current.SetSelectedGameObject(icons[0].gameObject);
                        break;
                    }

                case FaceDownFaceUpGameState.ExitSelectTrick:
                    {
                        _trickPanel.gameObject.SetActive(false);
                        _currentSelectIcon = null;
                        _currentSelectTrickName = null;
                        ChangeGameState(FaceDownFaceUpGameState.PlayerPlay);
                        break;
                    }

                // With cards in hand, Pass and Give Up are enabled. With an empty hand, the player
                // passes automatically through NextRoundButtonEvent.
                case FaceDownFaceUpGameState.PlayerPlay:
                    {
                        ShowGuild(Language.GetTheTranslation("FDFU/UI/PickCard"));

                        if (_playerTricks.Count > 0)
                        {
                            EnableTrickButton();
                        }

                        _playerPlayed = false;

                        if (GetPlayerAllCardsCount() != 0)
                        {
                            EnablePassButton();
                            EnableGiveUpButton();
                        }
                        else
                        {
                            _playerPlayed = true;
                            NextRoundButtonEvent();
                        }
                            //time
                            UnBlockAll();
                        UnBlockHandCardsClick();
                        break;
                    }

                // The Trick button is disabled and the piles blocked while the NPC decides whether
                // to answer.
                case FaceDownFaceUpGameState.NpcPlay:
                    {
                        DisableTrickButton();
                        BlockAll(); //time
                        NpcPlayAndBattle();
                        break;
                    }

                // BattleEvent subscribers run right before the comparison. After a battle the
                // player won, the NPC may first fire a trick, and in that case this case runs
                // neither BattleEvent nor Battle.
                case FaceDownFaceUpGameState.Battle:
                    {
                        BlockAll();//time
                        HideGuild();

                        if (_playerWin == WinState.Win && _npcTricks.Count > 0)
                        {
                            if (!(await NpcTrick()))
                            {
                                BattleEvent?.Invoke();
                                Battle();
                            }
                        }
                        else
                        {
                            BattleEvent?.Invoke();
                            Battle();
                        }
                        break;
                    }

                // The player keeps the turn. The pass button is relabelled, and _isPlayerWin makes
                // the next pass end the round.
                case FaceDownFaceUpGameState.PlayerWinningStreak:
                    {
                        WinStreakCounter++;
                        _isPlayerWin = true;
                        _playerPlayed = false;
                        _nextBtn.GetComponent<ButtonController>().text = Language.GetTheTranslation("FDFU/UI/EndTurn");
                        UnBlockAll();//time
                        EnablePassButton();
                        break;
                    }

                case FaceDownFaceUpGameState.NpcWinningStreak:
                    {
                        LoseStreakCounter++;
                        BlockAll(); //time
                        NpcWinEvents();
                        break;
                    }

                // The effect is applied first and then the break animation starts. _playerWin is
                // written while that animation is still waiting, so it is set before WinResult
                // runs.
                case FaceDownFaceUpGameState.WinningSettle:
                    {
                        PlayerWinEvaluate();
                        ShowBattleResult_Win(); //No Time Action 时间已归入baseTime
                        _playerWin = WinState.Win;
                        break;
                    }

                case FaceDownFaceUpGameState.LosingSettle:
                    {
                        PlayerLoseEvaluate();
                        ShowBattleResult_Lose();    //No Time Action 时间已归入baseTime
                        _playerWin = WinState.Lose;
                        break;
                    }

                // Both streak counters go back to 0 through their setters, which speak no line at
                // 0. The guide is cleared, and after 1333 ms NextRound continues the loop.
                case FaceDownFaceUpGameState.RoundOver:
                    {
                        ShowTip(Language.GetTheTranslation("FDFU/UI/Compare/EndTurn"));
                        WinStreakCounter = 0;
                        LoseStreakCounter = 0;
                        _guildImage.gameObject.SetActive(false);
                        HideGuild();
                        await Task.Delay(1333);
                        NextRound();// 此方法中还包括了 OnRoundOverInitialized();    ChangeGameState
                        break;
                    }

                // confirmedGiveUp is reset, so the next Submit confirms the concession exactly
                // once.
                case FaceDownFaceUpGameState.GivingUp:
                    {
                        ShowGiveUpWarning();
                        confirmedGiveUp = false;
                        break;
                    }

                // The Submit button is enabled so that a press routed to the GameOver case calls
                // Close.
                case FaceDownFaceUpGameState.GameOver:
                    {
                        _resultPanel.gameObject.SetActive(true);
                        EnableSubmitButton();
                        ClearNpcTrickSmallIcons();
                        break;
                    }

            }
        }

        /// <summary>
        /// The launch button is enabled only for an unlocked, unused trick after a battle the
        /// player lost. A locked icon keeps it disabled.
        /// </summary>
        public void TrickOnSelect(TrickSelected Skill)
        {
            _currentSelectTrickName = Skill._trickId;
            _currentSelectIcon = Skill.gameObject;

            if (Skill._lock.gameObject.activeSelf)
            {
                DisableLaunchTrickButton();
                return;
            }

            if (_playerTricks.ContainsKey(Skill._trickId) && _playerWin == WinState.Lose)
            {
                EnableLaunchTrickButton();
            }
            else
            {
                DisableLaunchTrickButton();
            }
        }

        /// <summary>
        /// The first trick whose StateCondition matches the current state, and which does not need
        /// a player card or has one, gets a probability roll. A hit unlocks the trick for the
        /// player, shows the banner and removes it. The loop exits by return right after Remove, so
        /// the enumerator is never advanced over the changed dictionary.
        /// </summary>
        private async UniTask<bool> NpcTrick()
        {
            foreach (var item in _npcTricks)
            {
                if (FDFUSkillHandlerCenter.GetHandler(item.Key)._launchConditions.StateCondition == faceDownFaceUpGameState)
                {
                    if (!FDFUSkillHandlerCenter.GetHandler(item.Key)._launchConditions.isEnemyPlayed || _tempPlayerCard != null)
                    {
                        if (UnityEngine.Random.Range(0f, 1f) < FDFUSkillHandlerCenter.GetActiveHandler(item.Key)._launchConditions.NpcProbabilityOfUse)
                        {
                            World.GameWorldBase.Instance.anling.UnLockTrick(item.Key);
                            ShowTrick(FDFUSkillHandlerCenter.GetActiveHandler(item.Key).SkillId, FDFUSkillHandlerCenter.TrickUser.npc);
                            _npcTricks.Remove(item.Key);
                            await Task.Delay(2667);
                            item.Value(FDFUSkillHandlerCenter.TrickUser.npc);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The TrickInGame string is formatted with the user's shown name and the translated trick
        /// name in brackets. Pass and Give Up are disabled while the banner plays.
        /// </summary>
        private void ShowTrick(string name, FDFUSkillHandlerCenter.TrickUser user)
        {
            string trick = FDFUSkillHandlerCenter.GetHandler(name).SkillName;
            string desc = null;

            switch (user)
            {
                case FDFUSkillHandlerCenter.TrickUser.player:
                    {
                        desc = string.Format(Language.GetTheTranslation("FDFU/UI/TrickInGame"), _playerName.text, string.Format($"[{Language.GetTheTranslation(trick)}]"));
                        break;
                    }

                case FDFUSkillHandlerCenter.TrickUser.npc:
                    {
                        desc = string.Format(Language.GetTheTranslation("FDFU/UI/TrickInGame"), _npcName.text, string.Format($"[{Language.GetTheTranslation(trick)}]"));
                        break;
                    }
            }

            _trickName.text = desc;
            _trickShowAnimator.Play("TrickShow", 0, 0f);
            DisablePassButton();
            DisableGiveUpButton();
        }

        /// <summary>
        /// This is the click path. It is ignored while the object is inactive and otherwise acts by
        /// state. The confirm sound plays whenever a case completes or no case matches, but not
        /// after an early return.
        /// </summary>
        public void OnSubmit()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            switch (_state)
            {
                case FaceDownFaceUpGameState.PlayerPlay:
                case FaceDownFaceUpGameState.PlayerWinningStreak:
                    {
                        if (!_confirmBtn.GetComponent<ButtonController>().interactable)
                        {
                            return;
                        }

                        SubmitCard();
                        break;
                    }

                case FaceDownFaceUpGameState.SelectTrick:
                    {
                        if (!TrickPanel_launchTrick.GetComponent<ButtonController>().interactable)
                        {
                            if (_playerTricks.ContainsKey(_currentSelectTrickName))
                            {
                                UIService.ShowHudTip(Language.GetTheTranslation("FDFU/UI/Trick/CantUse/Desc"));
                            }

                            return;
                        }

                        OnTrick();
                        break;
                    }

                case FaceDownFaceUpGameState.GivingUp:
                    {
                        if (!confirmedGiveUp)
                        {
                            OnGiveUpConfirm();
                        }

                        break;
                    }

                case FaceDownFaceUpGameState.GameOver:
                    {
                        Close();
                        break;
                    }
            }

            SoundService.PlaySFX2D("event:/SFX Kai/UI/Confirm");
        }

        /// <summary>
        /// From PlayerPlay the method records the state before entering GivingUp, so cancelling can
        /// restore it. From SelectTrick it closes the panel, and from GivingUp it cancels the
        /// warning.
        /// </summary>
        public void OnButtonC()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            switch (_state)
            {
                case FaceDownFaceUpGameState.PlayerPlay:
                    {
                        if (!_giveUp.GetComponent<ButtonController>().interactable)
                        {
                            return;
                        }

                        tempGamestate = _state;
                        OnGiveUp();
                        break;
                    }

                case FaceDownFaceUpGameState.SelectTrick:
                    {
                        if (!TrickPanel_cancelTrick.GetComponent<ButtonController>().interactable)
                        {
                            return;
                        }

                        CloseTrickPanel();
                        break;
                    }

                case FaceDownFaceUpGameState.GivingUp:
                    {
                        HideGiveUpWarning();
                        break;
                    }
            }

            SoundService.PlaySFX2D("event:/SFX Kai/UI/Confirm");
        }

        /// <summary>
        /// Passing is allowed only in the two states where the player may act and only while the
        /// pass button's controller is interactable.
        /// </summary>
        public void OnSkip()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (_state == FaceDownFaceUpGameState.PlayerPlay || _state == FaceDownFaceUpGameState.PlayerWinningStreak)
            {
                if (_nextBtn.GetComponent<ButtonController>().interactable)
                {
                    NextRoundButtonEvent();
                }
            }

            SoundService.PlaySFX2D("event:/SFX Kai/UI/Confirm");
        }

        public void OnTrickButton()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (_state == FaceDownFaceUpGameState.PlayerPlay)
            {
                if (!_Trick.GetComponent<ButtonController>().interactable)
                {
                    return;
                }

                OpenTrickPanel();
            }

            SoundService.PlaySFX2D("event:/SFX Kai/UI/Confirm");
        }

        /// <summary>
        /// Discard is limited to the player's states. The button's own listener supplies the
        /// interactable check that the input version makes explicitly.
        /// </summary>
        public void OnDiscardButton()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (_state == FaceDownFaceUpGameState.PlayerPlay || _state == FaceDownFaceUpGameState.PlayerWinningStreak)
            {
                OnDiscard();
            }

            SoundService.PlaySFX2D("event:/SFX Kai/UI/Confirm");
        }

        /// <summary>
        /// Navigation is ignored once the player has committed a card. In SelectTrick it moves
        /// between trick icons, and in the play states between piles.
        /// </summary>
        public void OnNavigate(InputAction.CallbackContext context)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (_playerPlayed)
            {
                return;
            }

            switch (_state)
            {
                case FaceDownFaceUpGameState.SelectTrick:
                    {
                        SelectTrickIcon(context);
                        break;
                    }

                case FaceDownFaceUpGameState.PlayerPlay:
                case FaceDownFaceUpGameState.PlayerWinningStreak:
                    {
                        MoveSelectIcon(context);
                        break;
                    }
            }
        }

        /// <summary>
        /// The input-system path has no activeSelf check and plays no sound. In GivingUp it also
        /// requires the warning's confirm button to be interactable.
        /// </summary>
        public void OnSubmit(InputAction.CallbackContext context)
        {
            switch (_state)
            {
                case FaceDownFaceUpGameState.PlayerPlay:
                case FaceDownFaceUpGameState.PlayerWinningStreak:
                    {
                        if (!_confirmBtn.GetComponent<ButtonController>().interactable)
                        {
                            return;
                        }

                        SubmitCard();
                        break;
                    }

                case FaceDownFaceUpGameState.SelectTrick:
                    {
                        if (!TrickPanel_launchTrick.GetComponent<ButtonController>().interactable)
                        {
                            if (_playerTricks.ContainsKey(_currentSelectTrickName))
                            {
                                UIService.ShowHudTip(Language.GetTheTranslation("FDFU/UI/Trick/CantUse/Desc"));
                            }

                            return;
                        }

                        OnTrick();
                        break;
                    }

                case FaceDownFaceUpGameState.GivingUp:
                    {
                        if (!_warningConfirmBtn.interactable)
                        {
                            return;
                        }

                        if (!confirmedGiveUp)
                        {
                            OnGiveUpConfirm();
                        }

                        break;
                    }

                case FaceDownFaceUpGameState.GameOver:
                    {
                        Close();
                        break;
                    }
            }
        }

        /// <summary>
        /// This is the input version of OnButtonC. In GivingUp it cancels only while the warning's
        /// cancel button is interactable.
        /// </summary>
        public void OnButtonC(InputAction.CallbackContext context)
        {
            switch (_state)
            {
                case FaceDownFaceUpGameState.PlayerPlay:
                    {
                        if (!_giveUp.GetComponent<ButtonController>().interactable)
                        {
                            return;
                        }

                        // Records the state before giving up, as the button path does.
                        tempGamestate = _state;
                        OnGiveUp();
                        break;
                    }

                case FaceDownFaceUpGameState.SelectTrick:
                    {
                        if (!TrickPanel_cancelTrick.GetComponent<ButtonController>().interactable)
                        {
                            return;
                        }

                        CloseTrickPanel();
                        break;
                    }

                case FaceDownFaceUpGameState.GivingUp:
                    {
                        if (!_warningCancelBtn.interactable)
                        {
                            return;
                        }

                        HideGiveUpWarning();
                        break;
                    }
            }
        }

        /// <summary>
        /// The guards here read Button.interactable itself, which is separate from the
        /// ButtonController.interactable flag that the Enable and Disable helpers toggle.
        /// </summary>
        public void OnSkipStart(InputAction.CallbackContext context)
        {
            if (!_nextBtn.interactable)
            {
                return;
            }

            if (_state == FaceDownFaceUpGameState.SelectTrick)
            {
                PeakTrickPanelOn();
            }
        }

        public void OnSkip(InputAction.CallbackContext context)
        {
            if (!_nextBtn.interactable)
            {
                return;
            }

            if (_state == FaceDownFaceUpGameState.PlayerPlay || _state == FaceDownFaceUpGameState.PlayerWinningStreak)
            {
                if (_nextBtn.GetComponent<ButtonController>().interactable)
                {
                    NextRoundButtonEvent();
                }
            }
        }

        public void OnSkipCancel(InputAction.CallbackContext context)
        {
            if (!_nextBtn.interactable)
            {
                return;
            }

            if (_state == FaceDownFaceUpGameState.SelectTrick)
            {
                PeakTrickPanelOff();
            }
        }

        /// <summary>
        /// Both the Button flag and the ButtonController flag must be true before the trick panel
        /// opens from PlayerPlay.
        /// </summary>
        public void OnTrickButton(InputAction.CallbackContext context)
        {
            if (!_Trick.interactable)
            {
                return;
            }

            if (_state == FaceDownFaceUpGameState.PlayerPlay)
            {
                if (!_Trick.GetComponent<ButtonController>().interactable)
                {
                    return;
                }

                OpenTrickPanel();
            }
        }

        public void OnDiscardButton(InputAction.CallbackContext context)
        {
            if (!_Discard.interactable)
            {
                return;
            }

            if (_state == FaceDownFaceUpGameState.PlayerPlay || _state == FaceDownFaceUpGameState.PlayerWinningStreak)
            {
                OnDiscard();
            }
        }

        public void ShowTutorial_Button(InputAction.CallbackContext context)
        {
            ShowTutorial();
        }

        [UnityEngine.Scripting.Preserve]
        public void ShowTutorial_Click()
        {
            ShowTutorial();
        }

        /// <summary>
        /// The tutorial dialog does not open a second time while its tutorial object is already
        /// active.
        /// </summary>
        public void ShowTutorial()
        {
            var tutorial = GameUI.GetDialog("Dialog_Tutorial")?.GetComponent<Dialog_Tutorial>()?.GetTutorial("Tutorial_FUFD");

            if (tutorial != null && tutorial.gameObject.activeSelf)
            {
                return;
            }

            GameUI.Instance.Dialog.Show("Dialog_Tutorial").SendData(new object[] { "Tutorial_FUFD" });
        }

        /// <summary>
        /// OnRoundOverInitialized sets this to null at every round end, so subscribers receive
        /// state changes only until that round ends.
        /// </summary>
        public Action<FaceDownFaceUpGameState> StateChanged;

        public Action<int> NpcHpChanged;
        /// <summary>
        /// This and PlayerHpChanged_SingleRound are cleared each round. NpcHpChanged and
        /// PlayerHpChanged keep their subscribers across rounds and games.
        /// </summary>
        public Action<int> NpcHpChanged_SingleRound;

        public Action<int> PlayerHpChanged;
        public Action<int> PlayerHpChanged_SingleRound;

        private FDFUSkillHandler tempHandler;
        /// <summary>
        /// Each key is a trick id and its value runs that trick for the given user. A key that is
        /// still present means the trick has not been used. Both maps are cleared in
        /// InitilizedAttribute.
        /// </summary>
        public Dictionary<string, Action<FDFUSkillHandlerCenter.TrickUser>> _playerTricks = new Dictionary<string, Action<FDFUSkillHandlerCenter.TrickUser>>();
        public Dictionary<string, Action<FDFUSkillHandlerCenter.TrickUser>> _npcTricks = new Dictionary<string, Action<FDFUSkillHandlerCenter.TrickUser>>();
        /// <summary>
        /// These map trick ids to slot icons. InitilizedAttribute destroys and clears them before
        /// rebuilding, which keeps the Add calls free of duplicate keys.
        /// </summary>
        public Dictionary<string, GameObject> _activeTrickSlotsItem = new Dictionary<string, GameObject>();
        public Dictionary<string, GameObject> _passiveTrickSlotsItem = new Dictionary<string, GameObject>();
        /// <summary>
        /// FinallyWin draws its trick-learning candidate from this list. It first removes any trick
        /// the player has already unlocked.
        /// </summary>
        public List<string> _npcUsedTrick = new List<string>();

        public GameObject _scissorsObj, _paperObj, _rockObj, _scissorsObjBG, _paperObjBG, _rockObjBG;
        public Text TrickPanel_trickName, TrickPanel_LaunchCondition, TrickPanel_Rare;
        public Image TrickPanel_BigIcon;
        public Text TrickPanel_TrickInfo;
        public Button TrickPanel_launchTrick, TrickPanel_cancelTrick, TrickPanel_peak;
        public GameObject TrickPanel_TrickButtonDot;

        /// <summary>
        /// _block covers the whole hand. The three type overlays mark which pile was played or
        /// block every pile while the NPC acts.
        /// </summary>
        public GameObject _block, _rockBlock, _paperBlock, _ScissorsBlock;

        public GameObject _playerDialog, _npcDialog;

        public GameObject _tipsPanel;
        public Text _tipsPanelText;

        public Animator _playerAnimator, _npcAnimator;

        public Animator _trickShowAnimator;
        public Transform _dialog_player, _dialog_npc;
        public Text _dialogText_player, _dialogText_npc;
        public Text _playerName;
        public Image _playerIcon;
        public Text _npcName;
        public Image _npcIcon;
        public Animator _tipsAnimator;

        public Text _failedText;
        public GameObject _lostItem;
        public Image _lostItemIcon;
        public Text _loseItemCount;
        public Text _drawText;
        public GameObject _returnedItem;
        public Image _returnedItemIcon;
        public Text _returnedItemCount;
        public GameObject _notFreePage;
        public GameObject _freePage;
        public GameObject _trickLearningPanel;
        public Text _vectoryText;
        public Text _vectory2Text;
        public Text _freePageText;
        public Image _winItemIcon;
        public Text _winItemCount;
        public Image _winTrickIcon;
        public Text _winTrickName;
        public Text _winTrickLearningInfo;
        public Toggle[] _trickLearn;

        /// <summary>
        /// This is true during the player's winning streak, and there a pass ends the round instead
        /// of giving the NPC the turn.
        /// </summary>
        private bool _isPlayerWin = false;
        /// <summary>
        /// While this is true, RefreshTable leaves the NPC's total card counter unchanged.
        /// </summary>
        private bool _isShowNpcCards = false;
        private bool _isTalking = false;

        /// <summary>
        /// This holds the last battle's result and carries over between rounds. InitilizedAttribute
        /// does not reset it. Unless it is set in the inspector, it starts as Win, the first member
        /// of the enum.
        /// </summary>
        public WinState _playerWin;
        public GameMode _gameMode;

        /// <summary>
        /// These are the animated card copies. A discard reuses _firstInstanceCard and destroys it
        /// when it arrives. ResetTable destroys whatever copies remain.
        /// </summary>
        private GameObject _firstInstanceCard, _npcInstanceCard;

        private SceneNPCMark _npcMark;
        private NPCController _npcController;

        /// <summary>
        /// These six additive bonuses are added after the multipliers in each default effect.
        /// InitilizedAttribute resets them to 0.
        /// </summary>
        [HideInInspector]
        public float _paperAdd_player = 0f;
        [HideInInspector]
        public float _rockAdd_player = 0f;
        [HideInInspector]
        public float _scissorsAdd_player = 0f;


        [HideInInspector]
        public float _paperAdd_npc = 0f;
        [HideInInspector]
        public float _rockAdd_npc = 0f;
        [HideInInspector]
        public float _scissorsAdd_npc = 0f;

        /// <summary>
        /// These public backing fields hold the played-card counts. Writing them directly skips the
        /// condition checks that the matching properties run.
        /// </summary>
        public int _paperPlayed_npc = 0;
        public int _rockPlayed_npc = 0;
        public int _scissorsPlayed_npc = 0;

        public int _paperPlayed_player = 0;
        public int _rockPlayed_player = 0;
        public int _scissorsPlayed_player = 0;

        /// <summary>
        /// Battle state invokes this immediately before each Battle() call. InitilizedAttribute
        /// sets it to null at game start.
        /// </summary>
        public Action BattleEvent;

    }
}

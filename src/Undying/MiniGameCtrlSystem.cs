/*
 * Runs the sofa mini-game flow and answers the MiniGameService calls it registers on load.
 * Availability checks fill the book and plot lists that the selection UI reads. Choosing a type
 * opens a selection dialog; choosing content prepares book questions and raises Sofa_SelectGame;
 * starting stores the game and opens the matching Yarn conversation. Ending calls the game's
 * OnGameEnd so it applies its buff, then scores it, changes Cody's affection when the player is
 * Anling and raises Sofa_GameEnd. Book questions are drawn at random when content is chosen and
 * handed out one by one.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SF;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameData;
using Undying.GameSystem;
using Undying.Item;
using Undying.Plants;
using Undying.Service;
using Undying.UI;
using Undying.World;
using UnityEngine;
using Random = UnityEngine.Random;

#endregion

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/MiniGameCtrlSystem",
        fileName = nameof(MiniGameCtrlSystem))]
    public class MiniGameCtrlSystem : GameSystemBase
    {
        /// <summary>
        /// Set in OnLoad; stays null until this system has loaded.
        /// </summary>
        private static MiniGameCtrlSystem _instance;
        public static MiniGameCtrlSystem Instance => _instance;

        [Header("Yarn")] [SerializeField] private YarnProgram yarn_gameStart;

        [SerializeField] string gameStartTitle_Anling;

        [SerializeField] string gameStartTitle_Cody;

        [SerializeField] private string yarnName_QuestionDeck;

        [SerializeField] private string yarnName_StoryDeck;

        /// <summary>
        /// Minimum endurance a book item needs to be offered.
        /// </summary>
        [SerializeField] private float costEndurence;

        public float CostEndurence => costEndurence;

        /// <summary>
        /// Set when a game starts and read when it ends; OnEndSofaMiniGame dereferences it, so a
        /// start must come first.
        /// </summary>
        private SofaGameBase _currentPlayingGame;
        public SofaGameBase CurrentPlayingGame => _currentPlayingGame;

        [SerializeField] private SofaGameDataBase_Book sofaGameDataBase_Book;
        [SerializeField] private MiniGameDataBase_GameCard miniGameDataBase_GameCard;
        [SerializeField] private PlotCollectionDataBase plotCollectionDataBase;

        [Header("Base")] [SerializeField] private float baseAffection_intrument = 3f;

        /// <summary>
        /// Built in OnMonoStart; BookItemFilter reads _bookItemIds, so book checks must run after
        /// that.
        /// </summary>
        HashSet<string> _bookItemIds;
        HashSet<string> _gameCardItemIds;

        protected override void OnLoad()
        {
            _instance = this;
            MiniGameService.SelectGameTypeImpl = OnSelectGameType;
            MiniGameService.SelectGameContentImpl = OnSelectGameContent;
            MiniGameService.StartSofaMiniGameImpl = OnStartSofaMiniGame;
            MiniGameService.EndSofaMiniGameImpl = OnEndSofaMiniGame;
            MiniGameService.StartInteractSofaImpl = OnStartInteractSofa;
            MiniGameService.CanPlayGameTypeImpl = CheckCanPlayTypeGame;
            MiniGameService.CancelSelectGameContentImpl = CancelSelectGameContent;
            MiniGameService.GetNextStoryNeedPlotsCountImpl = GetNextStoryNeedPlotsCount;
        }

        /// <summary>
        /// Item ids are the data ids with an Item_ prefix, so a book whose BookId is Novel matches
        /// inventory item Item_Novel.
        /// </summary>
        protected override void OnMonoStart()
        {
            _bookItemIds = new HashSet<string>();
            foreach (var bookData in sofaGameDataBase_Book.GetAllData())
            {
                var bookItemId = "Item_" + bookData.BookId;
                _bookItemIds.Add(bookItemId);
            }

            _gameCardItemIds = new HashSet<string>();
            foreach (var gameCardData in miniGameDataBase_GameCard.GetAllData())
            {
                var gameCardItemId = "Item_" + gameCardData.GameCardId;
                _gameCardItemIds.Add(gameCardItemId);
            }
        }

        protected override void OnUnload()
        {
            Clear();
        }

        private void Clear()
        {
            _currentPlayingGame = null;
            list_book.Clear();
            list_GameCard.Clear();
            list_Intruments.Clear();
        }


        void OnSelectGameType(SofaGameType gameType)
        {
            // With an empty instrument list, the dialog is skipped and a new MusicGame is selected
            // at once.
            if (gameType == SofaGameType.Instrument && list_Intruments.Count <= 0)
            {
                EventService.Trigger("Sofa_SelectGame", new MusicGame());
                return;
            }

            GameUI.Instance.Dialog.Show("Dialog_SofaGameSelect").SendData(gameType);
        }

        void OnSelectGameContent(SofaGameBase game)
        {
            switch (game)
            {
                // Book content draws its questions now, using the book type's name as the question
                // prefix.
                case BookGame bookGame:
                {
                    var bookData = bookGame.BookData;
                    SetReading(bookData.bookType.ToString(), bookData.questionCount, bookData.availableQuestions);
                    break;
                }
                case MusicGame:
                    break;
                case StoryGame:
                    break;
            }

            EventService.Trigger("Sofa_SelectGame", game);
        }

        void CancelSelectGameContent()
        {
            // Raises the same event as a selection, with string.Empty as the payload instead of a
            // game.
            EventService.Trigger("Sofa_SelectGame", string.Empty);
        }

        void OnStartInteractSofa(MemberType memberType)
        {
            var charTitle = memberType == MemberType.Anling ? gameStartTitle_Anling : gameStartTitle_Cody;
            GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(yarn_gameStart, charTitle, false);
        }

        /// <summary>
        /// The game is stored before its type is checked, so an unknown type returns false with the
        /// game already recorded as current.
        /// </summary>
        bool OnStartSofaMiniGame(SofaGameBase game)
        {
            _currentPlayingGame = game;
            switch (game)
            {
                case ComicBookGame:
                case SkillBookGame:
                {
                    // WaitForCompletion blocks until the Yarn asset is loaded. The question deck
                    // is entered at a node named like the file, while a story enters at its plot's
                    // targetYarnId.
                    var yarn = SAssetsManager.Instance
                        .LoadAsset<YarnProgram>(
                            $"Assets/_GameAssets/Groups/Language/Yarn/{yarnName_QuestionDeck}.yarn").WaitForCompletion();
                    var nodeName = yarnName_QuestionDeck;
                    GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(yarn, nodeName, false, true);
                    break;
                }
                case MusicGame:
                {
                    // Without instruments, the music game ends immediately, which applies its buff
                    // and score in the same call.
                    if (list_Intruments.Count <= 0)
                    {
                        OnEndSofaMiniGame();
                        break;
                    }

                    break;
                }
                case StoryGame storyGame:
                {
                    string targetYarnId = storyGame.PlotCollectionData.targetYarnId;
                    var yarn = SAssetsManager.Instance
                        .LoadAsset<YarnProgram>(
                            $"Assets/_GameAssets/Groups/Language/Yarn/{yarnName_StoryDeck}.yarn").WaitForCompletion();
                    var nodeName = targetYarnId;
                    GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(yarn, nodeName, false, true);
                    break;
                }
                default:
                    return false;
            }

            return true;
        }


        void OnEndSofaMiniGame()
        {
            _currentPlayingGame.OnGameEnd();
            var score = CalculateScore();
            // Affection only changes when the player is Anling, but Sofa_GameEnd is raised with
            // the score either way.
            if (CharacterService.MainPlayerMemberType == MemberType.Anling)
                CodyAffectionEventService.ChangeCodyAffection(score,CodyChangeAffectionInformType.SofaGame);
            
            EventService.Trigger("Sofa_GameEnd", score);
        }
        
        /// <summary>
        /// Book score is affection_base plus affection_perQ per correct answer: base 2, perQ 1.5
        /// and 3 correct give 6.5. Non-comic books also grant exp cast to int, so 10 + 2.5 × 3 =
        /// 17.5 becomes 17. Music adds baseAffection_intrument, stories use affectionBase, and any
        /// other game scores 0.
        /// </summary>
        private float CalculateScore()
        {
            float score = 0;

            switch (_currentPlayingGame)
            {
                case BookGame bookGame:
                {
                    var bookData = bookGame.BookData;
                    var corrCount = bookGame.CorrectCount;
                    score = bookData.affection_base + bookData.affection_perQ * corrCount;

                    if (bookData.bookType != SofaGame_BookType.Comic)
                    {
                        var bookType = bookData.bookType;
                        var exp = bookData.exp_base + bookData.exp_perQ * corrCount;
                        CodyService.ChangeCodyExp(bookType, (int)exp);
                    }
                    break;
                }
                case MusicGame:
                    score += baseAffection_intrument;
                    break;
                case StoryGame storyGame:
                    score = storyGame.PlotCollectionData.affectionBase;
                    break;
            }

            return score;
        }

        /// <summary>
        /// Question numbers for the current reading, handed out from the front.
        /// </summary>
        List<int> list_questions = new List<int>();
        string questionType;

        /// <summary>
        /// Copies the available numbers and draws questionCount of them without repeats, removing
        /// each pick; Random.Range with ints excludes the upper bound. For {4, 7, 9} and a count of
        /// 2, a first pick at index 1 takes 7 and leaves {4, 9}. The count must not exceed the
        /// available numbers, or the draw indexes an empty list.
        /// </summary>
        public void SetReading(string _questionType, int questionCount, int[] avaiableQuestions)
        {
            questionType = _questionType;
            var tempList = new List<int>();

            for (int i = 0; i < avaiableQuestions.Length; i++)
            {
                tempList.Add(avaiableQuestions[i]);
            }

            list_questions.Clear();
            for (int i = 0; i < questionCount; i++)
            {
                var index = Random.Range(0, tempList.Count);
                var question = tempList[index];
                tempList.RemoveAt(index);
                list_questions.Add(question);
            }
        }

        /// <summary>
        /// Builds the key from the prefix and the front number, so type Comic and number 7 give
        /// ComicQuestion_7. When none remain, it resets the reading and returns null, which marks
        /// the end.
        /// </summary>
        public string GetNextQuestion()
        {
            if (list_questions.Count == 0)
            {
                ReadingEnd();
                return null;
            }

            var questionStr = questionType + "Question_" + list_questions[0].ToString();
            list_questions.RemoveAt(0);
            return questionStr;
        }

        void ReadingEnd()
        {
            list_questions.Clear();
            questionType = null;
        }

        bool CheckCanPlayTypeGame(SofaGameType gameType)
        {
            switch (gameType)
            {
                case SofaGameType.Book:
                    return CanReadBook();
                case SofaGameType.Instrument:
                    return CanIntrument();
                case SofaGameType.Story:
                    return CanStory();
            }

            return false;
        }

        /// <summary>
        /// Reused buffer, refilled by each CanReadBook call and returned by GetBooks.
        /// </summary>
        List<ItemInfo> list_book = new List<ItemInfo>(100);

        /// <summary>
        /// Refills list_book from team and home inventory, so GetBooks only reflects the latest
        /// check.
        /// </summary>
        public bool CanReadBook()
        {
            list_book.Clear();
            InventoryService.FindItemsFromTeamAndHomeNonAlloc(BookItemFilter, list_book);
            
            if (list_book.Count > 0)
                return true;
            return false;
        }

        bool BookItemFilter(ItemInfo item)
        {
            // An item qualifies when its endurance is at least costEndurence and its id is one of
            // the book item ids.
            return item.endurance >= costEndurence && _bookItemIds.Contains(item.itemId);
        }


        List<ItemInfo> list_GameCard = new List<ItemInfo>(100);

        List<ItemInfo> list_Intruments = new List<ItemInfo>(100);

        List<PlotCollectionData> list_plotCollectionData = new List<PlotCollectionData>();

        /// <summary>
        /// A plot is unlocked once the diary note count reaches its unlockCondition; the unlocked
        /// plots are kept for GetPlotCollection.
        /// </summary>
        public bool CanStory()
        {
            var episodeCardCount = GameWorldBase.Instance.noteBooks._diaryNotes.Count;

            list_plotCollectionData.Clear();

            var plots = plotCollectionDataBase.GetAllData();
            for (int i = 0; i < plots.Length; i++)
            {
                if (episodeCardCount >= plots[i].unlockCondition)
                {
                    list_plotCollectionData.Add(plots[i]);
                }
            }

            return list_plotCollectionData.Count > 0;
        }
        
        /// <summary>
        /// Returns the smallest positive gap between a plot's unlockCondition and the diary note
        /// count, or 999 when no plot is still locked. With 4 notes and conditions 3, 6 and 9, the
        /// gaps are -1, 2 and 5, so the result is 2.
        /// </summary>
        public int GetNextStoryNeedPlotsCount()
        {
            var episodeCardCount = GameWorldBase.Instance.noteBooks._diaryNotes.Count;
            var plots = plotCollectionDataBase.GetAllData();
            
            int res = 999;
            for (int i = 0; i < plots.Length; i++)
            {
                if (plots[i].unlockCondition - episodeCardCount > 0)
                {
                    res = Mathf.Min(res, plots[i].unlockCondition - episodeCardCount);
                }
            }
            
            return res;
        }


        public bool CanIntrument()
        {
            return true;
        }

        public List<ItemInfo> GetBooks()
        {
            return list_book;
        }

        public List<PlotCollectionData> GetPlotCollection => list_plotCollectionData;

        /// <summary>
        /// Builds a story game for one fixed plot and applies its buff directly, outside the start
        /// and end flow.
        /// </summary>
        void AddStoryBookOneHeartEffect()
        {
            var oneHeart_Level3HotZone =
                new StoryGame(plotCollectionDataBase.GetData("Event_Story_Philip_09"));
            oneHeart_Level3HotZone.AddBuff();
        }
    }
}

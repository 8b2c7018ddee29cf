/*
 * Drives a partner's visit to the sofa and the animated performance that wraps a sofa mini-game.
 * GetPriority rules the sofa in or out, and the start and finish calls toggle the interacting and
 * PartnerWaitOnSofa flags. PlayPerformance counts the play and fades through a dark screen. It
 * then locks the HUD into movie mode and runs a per-member timeline to 30% progress. There it
 * starts the mini-game, waits for the Sofa_GameEnd event, runs on to 95%, and calls EndPerformance
 * to restore everything. FixedUpdate clears the play count once a game day has passed since the
 * last play.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FMODUnity;
using Undying.Item;
using Undying.Service;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Playables;
using Undying.GameCharacter;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Debug = UnityEngine.Debug;

namespace Undying.Actors
{
    public class SofaBehaviour : MonoActorBehaviour<Sofa>, IInteractTarget, IPointOfInterest
    {
        [SerializeField] private GameObject anchor;

        [SerializeField] private AnimationPlayer anlingPlayGameAnimationPlayer;
        [SerializeField] private AnimationPlayer anlingReadBookAnimationPlayer;
        [SerializeField] private AnimationPlayer anlingPlayMusicAnimationPlayer;

        [SerializeField] private AnimationPlayer codyPlayGameAnimationPlayer;
        [SerializeField] private AnimationPlayer codyReadBookAnimationPlayer;
        [SerializeField] private AnimationPlayer codyPlayMusicAnimationPlayer;

        /// <summary>
        /// Its timeRange holds the first and last hour, both inclusive, that CheckInPlayTime
        /// accepts.
        /// </summary>
        [SerializeField] private DoubleTalkConf config;

        /// <summary>
        /// True during the animated part of PlayPerformance, and set back to false in
        /// EndPerformance.
        /// </summary>
        [SerializeField] private UnityAtomsCustom.BoolVariable movieMode;
        /// <summary>
        /// Raised when a performance starts; exitDarkCommand follows after half a second and again
        /// in EndPerformance.
        /// </summary>
        [SerializeField] private VoidEvent enterDarkCommand;
        [SerializeField] private VoidEvent exitDarkCommand;

        [SerializeField] private SofaPlayEffectConfigAsset sofaPlayEffectConfig;

        private Sofa sofa;
        private bool interacting;
        private SofaGameType _gameType;
        private bool _played;
        private float _affectionChange;

        /// <summary>
        /// 86400 game seconds, the window used both by InteractedToday and by the play-count reset.
        /// </summary>
        private const uint OneDaySeconds = 24 * 3600;

        [HeaderAttribute("GameRelevant")]
        private bool waitingMiniGame;

        /// <summary>
        /// Registered in Start and unregistered in OnDestroy; the event's first argument carries
        /// the affection change.
        /// </summary>
        private const string MiniGameEndEvent = "Sofa_GameEnd";

        #region IInteractTarget

        /// <summary>
        /// Always offered for interaction, and TryCast below never yields a target.
        /// </summary>
        public bool Available => true;
        public float InteractDistance => 10f;
        public int Priority => 0;

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        #endregion

        #region IInteractable

        public override void Bind(Sofa actor) => sofa = actor;

        /// <summary>
        /// A new save entry starts with zero stamps and count, so InteractedToday reads false and
        /// no plays are counted.
        /// </summary>
        public override Sofa Get_NewActor()
        {
            return new Sofa
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                lastInteractTimeStamp = 0,
                lastPlayTimeStamp = 0,
                counter = 0,
            };
        }

        #endregion

        #region IPartnerInteractTarget

        public bool UseCommonAnimation => false;
        public PointOfInterestType PointOfInterestType => PointOfInterestType.Sofa;

        /// <summary>
        /// Returns -1 to rule the sofa out on day 1, within a game day of the last interaction,
        /// after two counted plays, or while Anling is mad; otherwise it returns 1.
        /// </summary>
        public int GetPriority()
        {
            if (TimeService.GetCurrentDay() == 1)
            {
                return -1;
            }

            if (InteractedToday)
            {
                return -1;
            }

            if (HasPlayedCount >= 2)
            {
                return -1;
            }

            // A result that isn't an IAnling just skips the mood check.
            if (CharacterService.GetAnling() is IAnling anling)
            {
                if (anling.IsMad)
                {
                    return -1;
                }
            }

            return 1;
        }

        public void PartnerInteractStart(CancellationToken token)
        {
            interacting = true;
            _played = false;
            // This stamp makes InteractedToday true for the next 86400 game seconds, so
            // GetPriority refuses the sofa until then.
            sofa.lastInteractTimeStamp = TimeService.GetGameTotalSeconds();
            PartnerWaitOnSofa = true;
        }

        /// <summary>
        /// The interaction ends once PartnerInteractFinish or PartnerInteractInterrupt clears
        /// interacting.
        /// </summary>
        public bool CheckInteractFinish()
        {
            return !interacting;
        }

        public void PartnerInteractFinish()
        {
            PartnerWaitOnSofa = false;
            interacting = false;
        }

        /// <summary>
        /// An interrupt is handled exactly like a normal finish.
        /// </summary>
        public void PartnerInteractInterrupt()
        {
            PartnerInteractFinish();
        }

        #endregion

        #region Sofa

        private void ResetInteractTime()
        {
            sofa.lastInteractTimeStamp = 0;
        }

        #endregion

        #region Unity_Life_Cycle

        private void Start()
        {
            // Start registers and OnDestroy unregisters the same method group, so the two calls
            // match.
            EventService.Register(MiniGameEndEvent, OnMiniGameEnd);
        }

        private void OnDestroy()
        {
            EventService.UnRegister(MiniGameEndEvent, OnMiniGameEnd);
        }

        private void FixedUpdate()
        {
            // Skipped until Bind supplies the saved sofa.
            if (sofa == null)
            {
                return;
            }

            //遍历定义游戏次数清零的定时器（N天）
            if (TimeService.GetGameTotalSeconds() - sofa.lastPlayTimeStamp > OneDaySeconds && sofa.counter > 0)
            {
                // Example: last play at 100000 and now 186401 gives 86401, which is above 86400,
                // so the count resets.
                sofa.counter = 0;
            }
        }

        #endregion

        #region Interface

        public bool PartnerWaitOnSofa { get; set; } = false;

        public uint HasPlayedCount => sofa.counter;

        public bool InPlayTime => CheckInPlayTime();

        public float AffectionChange => _affectionChange;

        /// <summary>
        /// A zero stamp means no interaction yet. Otherwise this is true while fewer than 86400
        /// game seconds have passed since PartnerInteractStart.
        /// </summary>
        public bool InteractedToday =>
            sofa.lastInteractTimeStamp != 0 && TimeService.GetGameTotalSeconds() - sofa.lastInteractTimeStamp < OneDaySeconds;

        public SofaGameType GameType => _gameType;
        public bool PerformancePlaying => _played;

        public uint LastPlayTime => sofa.lastPlayTimeStamp;
        
        /// <summary>
        /// Every wait yields one frame per step and returns early on cancellation. A cancel in the
        /// first dark wait returns before any HUD change; later cancels go through EndPerformance.
        /// </summary>
        public async UniTask PlayPerformance(SofaGameBase game, IMainPlayer mainPlayer, IPartner partner, CancellationToken token)
        {
            _played = true;

            CodyPlay animationType = CodyPlay.None;

            // Music maps to the music animation, and book and story games to reading. Any other
            // game leaves None, for which GetAnimationPlayer returns null.
            switch (game)
            {
                case MusicGame musicGame:
                    animationType = CodyPlay.PlayMusic;
                    break;
                case ComicBookGame comicBookGame:
                case SkillBookGame skillBookGame:
                    animationType = CodyPlay.ReadBook;
                    break;
                case StoryGame storyGame:
                    animationType = CodyPlay.ReadBook;
                    break;
            }

            // The play is counted and stamped before the first wait, so a cancelled performance
            // still counts toward the two-play limit.
            sofa.counter++;
            sofa.lastPlayTimeStamp = TimeService.GetGameTotalSeconds();
            PartnerWaitOnSofa = false;

            enterDarkCommand.Raise();
            float timer = 0f;

            // Half a second of frame time under the dark screen, summed from Time.deltaTime.
            while (timer < 0.5f)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                timer += Time.deltaTime;
                await Task.Yield();
            }

            exitDarkCommand.Raise();
            GameUI.Instance.LockHud(true);
            movieMode.Value = true;
            GameUI.Instance.HideHUD();
            
            AnimationPlayer animationPlayer = GetAnimationPlayer(mainPlayer.GetMemberType(), animationType);

            // Theme music is paused only for story games, and EndPerformance resumes it under the
            // same check.
            if (_gameType == SofaGameType.Story)
            {
                SoundService.PauseTheme(true);
            }

            animationPlayer.Play(default, mainPlayer);
            float progress = 0;
            // Progress is the timeline's time over its asset's duration: 3 s into a 10 s timeline
            // gives 0.3, which ends this wait.
            var director = animationPlayer.GetComponent<PlayableDirector>();
            
            while (progress < 0.3)
            {
                if (token.IsCancellationRequested)
                {
                    EndPerformance(animationPlayer, partner);
                    return;
                }
                
                progress = (float)(director.time / director.playableAsset.duration);
                await Task.Yield();
            }

            // Setting the flag before the call means an end event raised during StartSofaMiniGame
            // still clears it.
            waitingMiniGame = true;
            MiniGameService.StartSofaMiniGame(game);

            // waitingMiniGame is set before the mini-game starts and cleared by OnMiniGameEnd, so
            // this loop waits for the mini-game to finish.
            while (waitingMiniGame)
            {
                if (token.IsCancellationRequested)
                {
                    EndPerformance(animationPlayer, partner);
                    return;
                }
                
                await Task.Yield();
            }

            // progress keeps its last value of at least 0.3 and is refreshed each frame until the
            // timeline passes 95%.
            while (progress < 0.95)
            {
                if (token.IsCancellationRequested)
                {
                    EndPerformance(animationPlayer, partner);
                    return;
                }
                
                progress = (float)(director.time / director.playableAsset.duration);
                await Task.Yield();
            }

            EndPerformance(animationPlayer, partner);
        }

        public void OnPlayed(SofaGameBase game)
        {
            // Shows a finish bubble for book and music games only.
            ShowPlayFinishDialogueBubble(game);
        }

        /// <summary>
        /// Falls back to the sofa's own object when no anchor is assigned.
        /// </summary>
        public GameObject GetAnchor()
        {
            if (anchor != null)
            {
                return anchor;
            }
            return gameObject;
        }

        #endregion

        #region Method

        private void ShowPlayFinishDialogueBubble(SofaGameBase game)
        {
            string characterBubbleConfigString = string.Empty;

            switch (game)
            {
                case ComicBookGame comicBookGame:
                case SkillBookGame skillBookGame:
                    characterBubbleConfigString = "Book";
                    break;
                case MusicGame musicGame:
                    characterBubbleConfigString = "Organ";
                    break;
                // Story games and any others return here without a bubble.
                default:
                    return;
            }

            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.GameFinish,
                characterBubbleConfigString);
        }

        /// <summary>
        /// Anling gets her own players and every other member type uses the Cody set; None returns
        /// null.
        /// </summary>
        private AnimationPlayer GetAnimationPlayer(MemberType memberType, CodyPlay animationType)
        {
            if (memberType == MemberType.Anling)
            {
                switch (animationType)
                {
                    case CodyPlay.ReadBook:
                        return anlingReadBookAnimationPlayer;
                    case CodyPlay.PlayGame:
                        return anlingPlayGameAnimationPlayer;
                    case CodyPlay.PlayMusic:
                        return anlingPlayMusicAnimationPlayer;
                }
            }
            else
            {
                switch (animationType)
                {
                    case CodyPlay.ReadBook:
                        return codyReadBookAnimationPlayer;
                    case CodyPlay.PlayGame:
                        return codyPlayGameAnimationPlayer;
                    case CodyPlay.PlayMusic:
                        return codyPlayMusicAnimationPlayer;
                }
            }

            return null;
        }

        private bool CheckInPlayTime()
        {
            uint currentHour = TimeService.GetCurrentHour();
            // Inclusive on both ends: with timeRange 8 and 20, hours 8 through 20 count as play
            // time.
            return !(currentHour < config.timeRange[0]) && !(currentHour > config.timeRange[1]);
        }

        private void LetPartnerExitSofa(IPartner partner)
        {
            partner.AfterSofaPlay(gameObject);
        }

        /// <summary>
        /// Undoes the performance's dark screen, timeline, paused theme, movie mode and HUD lock,
        /// then sends the partner off through AfterSofaPlay.
        /// </summary>
        private void EndPerformance(AnimationPlayer animationPlayer, IPartner partner)
        {
            exitDarkCommand.Raise();
            animationPlayer.Stop();

            if (_gameType == SofaGameType.Story)
            {
                SoundService.PauseTheme(false);
            }

            movieMode.Value = false;
            GameUI.Instance.LockHud(false);
            GameUI.Instance.ShowHUD();
            LetPartnerExitSofa(partner);
        }

        /// <summary>
        /// Clearing the flag releases the mini-game wait in PlayPerformance. args[0] must be a
        /// boxed float, or the unboxing cast throws.
        /// </summary>
        private void OnMiniGameEnd(object[] args)
        {
            waitingMiniGame = false;
            _affectionChange = (float) args[0];
        }

        #endregion
    }
}

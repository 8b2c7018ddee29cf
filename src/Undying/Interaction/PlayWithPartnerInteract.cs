/*
 * Lets the main player start a sofa game with the partner. OnInteract runs the refusal checks in a
 * fixed order, and the first one that fails shows a bubble term and stops. If all pass, it pushes
 * a command whose SofaInteractAsync opens the sofa mini-game picker and polls each frame until the
 * "Sofa_SelectGame" event, handled by OnSelectGame, sets selected and _selectedResult. A chosen
 * game is then queued as a performance that plays it with the partner and raises a
 * play-with-partner event when it stops. The sofa object, the flag and the result are shared
 * component state across these methods, so one selection is handled at a time.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.Actors;
using Undying.Dialogue;
using Undying.GameCharacter;
using Undying.GameCharacter.Performance;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;

namespace Undying.Interaction
{
    public class PlayWithPartnerInteract : InteractOptionProvider
    {
        /// <summary>
        /// Yarn bubble terms passed to CheckAndStartYarnBubbleTalk, one for each refusal reason.
        /// </summary>
        private const string playEnoughTerm = "DailyLimit";
        private const string notPlayTimeTerm = "TimeLimit";
        private const string momTooFarTerm = "FarFromMom";
        private const string sonTooFarTerm = "FarFromCody";
        private const string lowHpTerm = "CodyLowHp";
        private const string lowHungerTerm = "CodyLowHunger";
        private const string lowThirstyTerm = "CodyLowThirsty";
        private const string lowHealthTerm = "CodyLowHealth";
        private const string codyNotInterested = "CodyNotInterested";
        private const string cantPlayTermWhenAnlingControl = "Anling_MomState";
        private const string cantPlayTermWhenCodyControl = "Cody_MomState";

        /// <summary>
        /// Created in Start, so CheckInteract and Description depend on Start having run first.
        /// </summary>
        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        private GameObject _sofaObj;
        private bool selected;
        /// <summary>
        /// Filled by OnSelectGame and read by both the performance's start and its stop callbacks.
        /// </summary>
        private SofaGameBase _selectedResult;
        

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_Sofa_Join");
        }

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();

            // Registered in Start and removed in OnDestroy, so a destroyed component no longer
            // receives selections.
            EventService.Register("Sofa_SelectGame", OnSelectGame);
        }

        private void OnDestroy()
        {
            EventService.UnRegister("Sofa_SelectGame", OnSelectGame);
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is SofaBehaviour)
            {
                // The tip is spoken by the other member: an Anling main player gets a Cody tip,
                // and anyone else gets an Anling tip.
                _tipGenerator.MemberType =
                    CharacterService.GetMainPlayer().GetMemberType() == MemberType.Anling
                        ? MemberType.Cody
                        : MemberType.Anling;

                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_Sofa_Join");
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            var behaviour = interactTarget as SofaBehaviour;
            if (behaviour == null)
                return;

            _sofaObj = behaviour.gameObject;
            MemberType memType;
            IPlayerControlledMainCharacter mainPlayer = CharacterService.GetMainPlayer() as IPlayerControlledMainCharacter;
            if (mainPlayer == null)
                return;
            memType = mainPlayer.GetMemberType();
            
            // A count of 0 or 1 passes; once the sofa has been played twice, further tries get the
            // limit bubble.
            if (behaviour.HasPlayedCount >= 2)
            {
                DialogueService.CheckAndStartYarnBubbleTalk(
                    BubbleTalkTriggerType.InteractSofa, playEnoughTerm);
                return;
            }

            if (!behaviour.InPlayTime)
            {
                DialogueService.CheckAndStartYarnBubbleTalk(
                    BubbleTalkTriggerType.InteractSofa, notPlayTimeTerm);
                return;
            }

            // Under Anling, the buff check comes first, then Cody's sickness; under Cody, only the
            // buff is checked, with a different term.
            if (mainPlayer is IAnling)
            {
                if (AnlingService.GetBuff("CantSofaPlayBuff") != null)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(
                        BubbleTalkTriggerType.InteractSofa, cantPlayTermWhenAnlingControl);
                    return;
                }

                if (CodyService.IsSickness)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(
                        BubbleTalkTriggerType.InteractSofa, "CodySick");
                    return;
                }
            }

            if (mainPlayer is ICody)
            {
                if (AnlingService.GetBuff("CantSofaPlayBuff") != null)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(
                        BubbleTalkTriggerType.InteractSofa, cantPlayTermWhenCodyControl);
                    return;
                }
            }

            IPartner partner = CharacterService.GetPartnerPlayer();
            ICody cody = CharacterService.GetCody() as ICody;
            if (cody != null)
            {
                // Cody's refusal reason chooses the term; an unmatched reason shows no bubble but
                // still ends the interaction.
                var (wantSofaPlay, why) = cody.WantSofaPlay;
                if (!wantSofaPlay)
                {
                    switch (why)
                    {
                        case "LowHp":
                            DialogueService.CheckAndStartYarnBubbleTalk(
                                BubbleTalkTriggerType.InteractSofa, lowHpTerm);
                            break;
                        case "LowHunger":
                            DialogueService.CheckAndStartYarnBubbleTalk(
                                BubbleTalkTriggerType.InteractSofa, lowHungerTerm);
                            break;
                        case "LowThirsty":
                            DialogueService.CheckAndStartYarnBubbleTalk(
                                BubbleTalkTriggerType.InteractSofa, lowThirstyTerm);
                            break;
                        case "LowHealth":
                            DialogueService.CheckAndStartYarnBubbleTalk(
                                BubbleTalkTriggerType.InteractSofa, lowHealthTerm);
                            break;
                    }

                    return;
                }
            }

            // A missing partner, or one more than 5 units away, gets the bubble naming the other
            // character: Anling sees the Cody term.
            if (partner == null || 
                Vector3.Distance(mainPlayer.Position, partner.Position) > 5f)
            {
                string tooFarTerm = memType == MemberType.Anling
                    ? sonTooFarTerm
                    : momTooFarTerm;
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.InteractSofa, tooFarTerm);
                return;
            }

            string commandType = "PlayWithPartner";
            // The task's token comes from this component's destruction, not from the tokenSource
            // passed to OnInteract.
            var command =
                new InterruptableGeneralCommand(mainPlayer, partner.Entity)
                {
                    CommandType = commandType,
                    LazyTask = UniTask.Lazy(() => SofaInteractAsync(mainPlayer, partner,
                        this.GetCancellationTokenOnDestroy()))
                };

            if (mainPlayer.CheckCanPushCommand(command))
            {
                mainPlayer.PushCommand(command);
            }
        }

        private async UniTask SofaInteractAsync(IPlayerControlledMainCharacter mainPlayer, IPartner partner, CancellationToken token)
        {
            // These are cleared first so a selection left over from an earlier run can't end this
            // wait at once.
            selected = false;
            _selectedResult = null;
            
            MiniGameService.StartInteractSofa(mainPlayer.GetMemberType());
            while (!selected)
            {
                // Throws OperationCanceledException once the component is destroyed, leaving the
                // loop before a choice is made.
                token.ThrowIfCancellationRequested();
                
                await Task.Yield();
            }

            // A null result, from an event argument that isn't a SofaGameBase, skips the game and
            // only drops the bubbles.
            if (_selectedResult != null)
            {
                UniTask sofaTask = default;
                PerformanceService.AddPerformanceToQueue(new CustomPerformance().OnStart(() =>
                {
                    partner.PreSofaPlay();
                    
                    SofaGameContext context = new SofaGameContext(mainPlayer, partner);
                    // sofaTask is captured by the closures so OnCheckComplete can watch the game
                    // started here.
                    sofaTask = context.PlayWithPartnerOnSofaAsync(_sofaObj, _selectedResult, token);
                }).OnCheckComplete(() =>
                {
                    // Any non-pending status counts as complete, whether the game succeeded,
                    // failed or was cancelled.
                    return sofaTask.Status != UniTaskStatus.Pending;
                }).OnStop(() =>
                {
                    //见着这个StopEvent的时候，小游戏应该早就已经打完了
                    EventService.TriggerPlayWithPartner(_selectedResult.GameType);
                }));
            }

            // The queue call is not awaited, so this runs as soon as the performance has been
            // queued.
            DialogueBubbleService.DropAllBubble();
        }


        private void OnSelectGame(object[] args)
        {
            selected = true;
            // Any selection ends the wait; an argument that isn't a SofaGameBase becomes null.
            _selectedResult = args[0] as SofaGameBase;
        }
    }
}

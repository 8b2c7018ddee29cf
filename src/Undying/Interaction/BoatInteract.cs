/*
 * Lets the main player prepare a staged boat represented by a BoatPrepareBehaviour. CheckInteract
 * accepts only such targets that can currently be interacted with, and it fills the tip generator
 * that backs Description. OnInteract then opens the boat-prepare dialog with the target as its
 * data. MainPlayerPrepareBoat wraps the timed work in a cancellable command pushed to the player.
 * That command's lazy task takes the required items, plays the fix or hoarding timeline and copies
 * its progress into Progress, into the player as worker and into the behaviour. On cancellation
 * the items are returned and the behaviour is told of failure; otherwise it is told the
 * preparation is done.
 */
using System.Threading;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;
using Undying.UI;

namespace Undying.Interaction
{
    public class BoatInteract : InteractOptionProvider, IProgressSource
    {
        [SerializeField] private TimelineAnimationPlayerV2 fixAnimationPlayer;
        [SerializeField] private TimelineAnimationPlayerV2 hoardingAnimationPlayer;
        
        /// <summary>
        /// Created in Start, so CheckInteract and Description expect Start to have run; it holds
        /// the member type and term set on the latest successful check.
        /// </summary>
        private InteractTipGenerator _tipGenerator;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton(
            InteractType.InteractData_SpecialRepair_Boat.ToString());

        /// <summary>
        /// Returns whatever the tip generator composed from the values CheckInteract last assigned.
        /// </summary>
        public override string Description => _tipGenerator.Result;

        /// <summary>
        /// Goes from 0 up to the timeline's progress while the work runs, then ends at -1 when
        /// finished or -2 when cancelled; the same values are written to the worker and the
        /// behaviour.
        /// </summary>
        public float Progress { get; private set; }

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is BoatPrepareBehaviour target)
            {
                //分阶段的新boat.
                if (!target.CanInteract)
                {
                    return false;
                }

                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(
                    InteractType.InteractData_SpecialRepair_Boat.ToString());

                return true;
            }

            return false;
        }

        public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is BoatPrepareBehaviour target)
            {
                // Yields once before opening the dialog, so the dialog appears after the
                // interaction call has returned.
                await Task.Yield();
                GameUI.Instance.Dialog.Show("Dialog_BoatPrepare")
                    .SendData(target);
            }
        }

        public void MainPlayerPrepareBoat(GameObject boatPrepareObj)
        {
            var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            var player = CharacterService.GetMainPlayer();
            // The token is taken from the source stored on the command, so cancelling the
            // command's CancelTokenSource sends the async work down the refund path. UniTask.Lazy
            // delays MainPlayerPrepareBoatAsync until the command's task is first awaited.
            var command = new LearnableInterruptableGeneralCommand(player, boatPrepareObj)
            {
                CommandType = InteractType.InteractData_SpecialRepair_Boat.ToString(),
                LazyTask = UniTask.Lazy(() => MainPlayerPrepareBoatAsync(player, boatPrepareObj, token)),
                CancelTokenSource = tokenSource,
            };
            // If the player refuses the command, the lazy task never starts, so no items are
            // taken.
            if (player.CheckCanPushCommand(command))
            {
                player.PushCommand(command);
            }
        }

        private async UniTask MainPlayerPrepareBoatAsync(
            IMainPlayer mainPlayer, GameObject boatPrepareObj, CancellationToken token)
        {
            // Does nothing when the object has no BoatPrepareBehaviour: no items are taken and
            // neither done nor fail is signalled.
            if (boatPrepareObj.TryGetComponent<BoatPrepareBehaviour>(out var boatPrepareBehaviour))
            {
                var requirementItems = boatPrepareBehaviour.RequirementArea;
                foreach (var requirementItem in requirementItems)
                {
                    // Entries with a zero or negative count are skipped here and again when
                    // refunding, so both loops act on the same entries.
                    if (requirementItem.count > 0)
                    {
                        InventoryService.TryProvideInventoryItem(requirementItem.itemId, requirementItem.count, null, out _);
                    }
                }

                Progress = 0f;
                var worker = mainPlayer as IWorker;
                worker.WorkProgress = Progress;
                boatPrepareBehaviour._Progress = Progress;
                // Any level other than Fix uses the hoarding timeline.
                var animationPlayer = boatPrepareBehaviour.Level == BoatPrepareLevel.Fix ? fixAnimationPlayer : hoardingAnimationPlayer;
                animationPlayer.Play(default, mainPlayer);
                animationPlayer.SetSpeed(mainPlayer.GetActionSpeedRate());
                // Polls once per frame. The loop ends either when the timeline stops playing or
                // when cancellation is seen, and the check after the loop tells the two apart.
                while (animationPlayer.Playing)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    Progress = animationPlayer.GetProgress();
                    worker.WorkProgress = Progress;
                    boatPrepareBehaviour._Progress = Progress;
                    await Task.Yield();
                }

                // Checked again because the token may have been cancelled in the same frame the
                // timeline finished; in that case the run still counts as cancelled and the items
                // are returned.
                if (token.IsCancellationRequested)
                {
                    animationPlayer.Stop();
                    Progress = -2f;
                    worker.WorkProgress = Progress;
                    boatPrepareBehaviour._Progress = Progress;
                    foreach (var requirementItem in requirementItems)
                    {
                        if (requirementItem.count > 0)
                        {
                            ItemService.ReturnItem(requirementItem, mainPlayer);
                        }
                    }
                    boatPrepareBehaviour.MainPlayerPrepareBoatFail();
                    return;
                }
                //工作进度被用于Mono类强制更新进度条以更新交互
                Progress = -1f;
                worker.WorkProgress = Progress;
                boatPrepareBehaviour._Progress = Progress;
                boatPrepareBehaviour.MainPlayerPrepareBoatDone();
            }
        }
    }
}

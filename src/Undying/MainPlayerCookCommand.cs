/*
 * Drives the timed part of a cook run for the main player. After accept it starts one async loop
 * that joins the platform as main worker, plays the looping cook animation, and advances progress
 * on both worker and platform until it reaches 1 or the command stops running. Abort cancels the
 * token, so the loop skips the outro and completion. A finished loop ends the animation loop and
 * marks the command complete, which runs the base completion.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
namespace Undying
{
    public abstract class MainPlayerCookCommand : CookCommand
    {
        protected readonly IMainPlayer _mainPlayer;
        private readonly TimelineAnimationPlayerV2 _cookAnimationPlayer;
        /// <summary>
        /// Cancelled on abort; after the loop exits, the token decides between stopping and
        /// completing.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        protected UniTask Task { get; set; }
        protected MainPlayerCookCommand(IPlayer owner, UnityEngine.GameObject targetGameObject, bool isCleanWater, IMainPlayer mainPlayer, ICookPlatform cookPlatform, bool usePower, TimelineAnimationPlayerV2 animationPlayer)
            : base(owner, targetGameObject, isCleanWater, cookPlatform, usePower)
        {
            _mainPlayer = mainPlayer;
            _cookAnimationPlayer = animationPlayer;
            _tokenSource = new CancellationTokenSource();
        }
        protected override void AfterAccept()
        {
            base.AfterAccept();
            // Both branches run the same common routine; the clean-water flag reaches the platform
            // through MainWorkerJoin.
            if (!_isCleanWater)
            {
                Task = CookAsync(_cookPlatform);
            }
            else
            {
                Task = CleanWaterAsync(_cookPlatform);
            }
        }
        protected override void OnAbort()
        {
            base.OnAbort();
            _tokenSource.Cancel();
        }
        private async UniTask CommonAsync(ICookPlatform cookPlatform, IMainPlayer mainPlayer, CancellationToken token)
        {
            cookPlatform.CraftingRecipeId = output.itemId;
            cookPlatform.MainWorkerJoin(mainPlayer as IWorker, output.count, false, _isCleanWater);
            _cookAnimationPlayer.SetAnchor(cookPlatform.AnlingAnchor);
            float Progress = 0f;
            IWorker worker = mainPlayer as IWorker;
            worker.WorkProgress = Progress;
            cookPlatform.SetProgress(Progress);
            _cookAnimationPlayer.Play(default(CancellationToken), mainPlayer);
            _cookAnimationPlayer.StartLoop();
            // Duration scales with the output count and is then divided by speed. Example: base
            // 12, speed 1.5 and a Cody scale of 2 gives 12 / 3 = 4.
            float duration = cookPlatform.GetCraftDuration(string.Empty, output.count);
            float speedRate = mainPlayer.GetActionSpeedRate();
            if (mainPlayer is ICody)
            {
                speedRate *= CodyService.CookSpeedScale;
            }
            duration /= speedRate;
            Progress = 0f;
            while (Progress < 1f)
            {
                // Leaving the Running state, as on abort, ends the loop early.
                if (CommandState != CharacterCommandState.Running)
                {
                    break;
                }
                // Each awaited GameTimeTicks result divided by the duration is added to progress.
                Progress += (float)(await GameTask.GameTimeTicks() / duration);
                worker.WorkProgress = Progress;
                cookPlatform.SetProgress(Progress);
            }
            // Progress is set to -1 on every exit, finished or not, before the cancel check.
            Progress = -1f;
            worker.WorkProgress = Progress;
            cookPlatform.SetProgress(Progress);
            // On cancel the animation stops at once and SetComplete is skipped, leaving cleanup to
            // OnAbort.
            if (token.IsCancellationRequested)
            {
                _cookAnimationPlayer.Stop();
                return;
            }
            // The outro is awaited before completion, so rewards arrive only after the animation
            // loop ends.
            await _cookAnimationPlayer.StopLoop();
            SetComplete();
        }
        private async UniTask CookAsync(ICookPlatform cookPlatform)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            await CommonAsync(cookPlatform, mainPlayer, _tokenSource.Token);
        }
        private async UniTask CleanWaterAsync(ICookPlatform cookPlatform)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            await CommonAsync(cookPlatform, mainPlayer, _tokenSource.Token);
        }
    }
}

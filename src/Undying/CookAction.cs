/*
 * Implements a GOAP action in which Cody works on a cook platform for a running CookCommand.
 * PrePerform joins the platform as main or partner worker, starts a looping timeline at the
 * platform's Cody anchor, and launches ProgressUpdateAsync, which adds game-time ticks divided by
 * _duration to Progress until its token is cancelled. As main worker, Perform waits for Progress
 * to reach 1, then stops the loop and waits for the timeline to end; as partner, it waits for the
 * main player's work progress. PostPerform completes the command and OnFailed aborts it.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using Undying;
using Undying.Actor;
using Undying.Constants;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.GameData;
using Undying.Inventory.Core;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using SGoap;
using System.Collections;

namespace Undying
{
    public class CookAction : AIBasicAction,IProgressSource,IPerformingAction
    {
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                return (CookPlatform.CodyAnchor.position,CookPlatform.CodyAnchor.forward,ArriveDistance);
            }
        }
        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => false;

        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        /// <summary>
        /// 制作该物品理论时间
        /// </summary>
        private float _duration;

        /// <summary>
        /// 计算CodY制作进度的任务
        /// </summary>
        private CancellationTokenSource _tokenSource;

        /// <summary>
        /// Result Perform returns for the main worker once progress is full; OnComplete switches it
        /// to Success.
        /// </summary>
        private SGoap.EActionStatus completeStatus = SGoap.EActionStatus.Running;

        
        public float Progress { get; private set; }

        public CookCommand Command { get; set; }

        private bool CostPower => Command.UsePower;

        private bool CodyIsMainWorker => Command.Owner is ICody;

        private ICookPlatform CookPlatform => Command.CookPlatform;



        public override bool IsUsable()
        {
            return Command is { Running: true } && base.IsUsable();
        }

        public override bool PrePerform()
        {
            var progressReader = Command.TargetGameObject.GetComponent<IProgressReader>();
            var cody = CharacterService.GetCody();
            var codyWorker = cody as IWorker;
            bool cleaningWater = false;
            if (CookPlatform is CookPlatformBehaviour behaviour)
            {
                cleaningWater = behaviour.CurrentRecipeType == RecipeType.CleaningWater;
            }
            //加入任务
            if (CodyIsMainWorker)
            {
                // The main worker joins with the output count, while a partner worker leaves
                // progressReader null so nothing is written to the platform's reader.
                CookPlatform.MainWorkerJoin(codyWorker, CookPlatform.GetOutput(out var v).count, false, cleaningWater);
            }
            else
            {
                CookPlatform.PartnerWorkerJoin(codyWorker);
                progressReader = null;//非主制作者不需要de进度
            }
            
            //播放动画
            animationPlayer.SetAnchor(CookPlatform.CodyAnchor);
            animationPlayer.Play(default(CancellationToken), cody);
            animationPlayer.GetComponent<TimelineLooper>().StartLoop();
            if (CodyIsMainWorker)
            {
                Progress = 0;
            }
            else
            {
                // -1 marks a partner run; the update loop still adds to it but writes to no
                // reader.
                Progress = -1;
            }

            var output = CookPlatform.GetOutput(out _);
            
            
            // Duration is the platform's craft time for the output count, divided by Cody's action
            // speed rate times the cook speed scale; for example, a base of 6000 with rate 1.5 and
            // scale 2 becomes 2000.
            _duration = CookPlatform.GetCraftDuration( string.Empty, output.count, CostPower);

            float rate = cody.GetActionSpeedRate();
            rate *= CodyService.CookSpeedScale;
            _duration /= rate;

            _tokenSource = new CancellationTokenSource();
            ProgressUpdateAsync(progressReader, _tokenSource.Token).Forget();
            completeStatus = EActionStatus.Running;
            completeCoroution = null;
            return true;
        }
        

        //每帧制作完成进度
        private async UniTask ProgressUpdateAsync(IProgressReader reader, CancellationToken token)
        {
            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    // On cancellation the reader is reset to -1 before the loop ends.
                    if (reader != null)
                    {
                        reader._Progress = -1;
                    }
                    break;
                }
                uint deltaMilliSeconds = await GameTask.GameTimeTicks();
                // Progress reaches 1 when the summed tick deltas equal _duration; with 2000 and 16
                // per tick, that takes 125 ticks.
                Progress += deltaMilliSeconds / _duration;
                if (reader != null)
                {
                    reader._Progress = Progress;
                }
            }
        }
        

        public override EActionStatus Perform()
        {
            var p = CharacterService.GetCody();
            if (CodyIsMainWorker)
            {
                if (Progress < 1)
                {
                    return EActionStatus.Running;
                }
                else
                {
                    _tokenSource?.Cancel();
                    
                    // The guard keeps a single OnComplete coroutine per finish, since Perform is
                    // called again each tick while the loop winds down.
                    if (completeCoroution == null)
                    {
                        completeCoroution = StartCoroutine(OnComplete());
                    }
                    return completeStatus;
                }
            }
            else
            {
                // Partner completion follows the main player's work progress, not this action's
                // own counter.
                if ((CharacterService.GetMainPlayer() as IWorker).WorkProgress >= 1)
                {
                    _tokenSource?.Cancel();
                    return EActionStatus.Success;
                }
                else
                {
                    return EActionStatus.Running;
                }
            }
        }


        public override bool PostPerform()
        {
            Command.SetComplete();
            return true;
        }

        private Coroutine completeCoroution;
        private IEnumerator OnComplete()
        {
            // Asks the looper to stop and polls each frame until the timeline stops, then reports
            // Success.
            animationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();
            while (animationPlayer.Playing)
            {
                yield return null;
            }

            completeStatus = EActionStatus.Success;
            completeCoroution = null;
        }

        public override void OnFailed()
        {
            Command.SetAborted();
            
            // Cancelling ends the progress loop, which resets the reader to -1.
            _tokenSource?.Cancel();
            animationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();
        }
    }
}

/*
 * Harvests a FishingCageBehaviour. OnInteract warns when nothing has been caught; otherwise it
 * queues an interruptable command that runs GatherAsync lazily. GatherAsync plays an animation and
 * sends its progress to the cage through the Progress setter. Unless cancelled, it collects the
 * cage's items and gives each one to the player or drops it nearby.
 */
using Bolt;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter;
using Undying.Item;
using Undying.Service;

namespace Undying.Interaction
{
     public class GatherFishInteract : InteractOptionProvider
     {
          [SerializeField] AnimationPlayer animationPlayer = null;
          private InteractTipGenerator _tipGenerator;
          private IProgressReader _reader = null;

          private float _progress = 0;
          
          protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Harvest_FishNet");
          public override bool IsHold => true;
          public override string Description => _tipGenerator.Result;

          /// <summary>
          /// Each write is also forwarded to the cage's progress reader once GatherAsync has set
          /// it.
          /// </summary>
          private float Progress
          {
               get => _progress;
               set
               {
                    _progress = value;
                    if (_reader != null)
                    {
                         _reader._Progress = value;
                    }
               }
          }

          private void Start()
          {
               _tipGenerator = new InteractTipGenerator();
          }

          public override bool CheckInteract(IInteractTarget interactTarget)
          {
               return false;
          }

          public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
          {
               if (interactTarget is Actor.FishingCageBehaviour behaviour)
               {
                    var mainPlayer = CharacterService.GetMainPlayer();
                    if (!behaviour.Caught)
                    {
                         DialogueService.ShowCommonWarningBubble("Tips_NoFish");
                         return;
                    }
                    
                    var commandKey = "InteractData_Harvest_FishNet";
                    // UniTask.Lazy defers GatherAsync until the command runs. The same tokenSource
                    // goes to the command and the task, so cancelling the command is seen by the
                    // loop.
                    InterruptableGeneralCommand c = new(mainPlayer, behaviour.GameObject)
                    {
                         CommandType = commandKey,
                         LazyTask = UniTask.Lazy(() => GatherAsync(tokenSource, mainPlayer, behaviour)),
                         CancelTokenSource = tokenSource
                    };
                    if (mainPlayer.CheckCanPushCommand(c))
                    {
                         mainPlayer.PushCommand(c);
                    }
               }
          }

          private async UniTask GatherAsync(CancellationTokenSource tokenSource, IMainPlayer player, Actor.FishingCageBehaviour behaviour)
          {
               // The animation receives a default token, so a cancel is handled only by the loop
               // check and the Stop call below.
               animationPlayer.Play(default(CancellationToken), player);
               _reader = behaviour;
               while (animationPlayer.Playing)
               {
                    if (tokenSource.IsCancellationRequested) break;
                    Progress = animationPlayer.GetProgress();
                    await Task.Yield();
               }

               // Setting -1 resets the cage's progress after either ending.
               Progress = -1f;

               if (tokenSource.IsCancellationRequested)
               {
                    animationPlayer.Stop();
               }
               else
               {
                    // Gather runs only on completion. Each item goes to the player first and is
                    // dropped at a random point around the player if refused.
                    var items = behaviour.Gather();
                    foreach (var item in items)
                    {
                         if (!player.TryReceiveItem(item, out _))
                         {
                              ItemService.DropItemAtCircleRandom(item, player.Position);   
                         }
                    }
               }
          }
     }
}

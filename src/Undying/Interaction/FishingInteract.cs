/*
 * Runs held fishing at FishingSpotBehaviour targets and reports the spot's tool as a one-item
 * requirement through IInteractItemProvider. CheckInteract caches the spot, sets up the tip and
 * refreshes HaveCount, and OnInteract reads that cache. OnInteract checks the tool and skill,
 * decides the catch ahead of time and shows its model on the float, then queues a command that
 * runs FishingAsync lazily. FishingAsync locks the tool, plays a speed-scaled animation and sends
 * progress to both the worker and the spot. On success it spends endurance, may double the catch
 * and drops it. On cancel it reports failure. Both endings clear the bait model.
 */
using Bolt;
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Random = UnityEngine.Random;
using Undying.Inventory;
using Undying.Item;
using Undying.GameCharacter;
using Undying.Service;

namespace Undying.Interaction
{
     public class FishingInteract : InteractOptionProvider, IInteractItemProvider
     {
          [SerializeField] TimelineAnimationPlayerV2 animationPlayer = null;
          [SerializeField] Transform fishingFloatOutput = null;
          [SerializeField] ParticleSystem rippleEffect = null;

          public InteractItemProvideType Type => InteractItemProvideType.IndependentConsumable;

          public bool IsGroup => false;

          /// <summary>
          /// This follows whichever spot CheckInteract cached last, and is null while none is
          /// cached.
          /// </summary>
          public string NeedItemId => fishingSpotCache != null ? fishingSpotCache.ToolItemId : null;

          public int NeedCount => 1;

          public float EnduranceCost => 0;

          public string NeedItemId2 => null;
          public int NeedCount2 => 0;
          public string NeedItemId3 => null;
          public int NeedCount3 => 0;
          public bool UseHomeResource => false;

          public bool Active => true;

          /// <summary>
          /// This returns the live array that SetHaveItemCount refills.
          /// </summary>
          public int[] HaveCount => itemHaveCount;

          #region Private Field

          /// <summary>
          /// CheckInteract sets this and clears it for non-spot targets. OnInteract uses it without
          /// a null check, so CheckInteract must have accepted the same target first.
          /// </summary>
          private Actor.FishingSpotBehaviour fishingSpotCache = null;
          protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Fishing_FishSpot");
          public override bool IsHold => true;
          /// <summary>
          /// The generator is created in Start, so Description can only be read after Start has
          /// run.
          /// </summary>
          public override string Description => _tipGenerator.Result;
          /// <summary>
          /// Slots 0, 1 and 2 correspond to NeedItemId, NeedItemId2 and NeedItemId3.
          /// </summary>
          private int[] itemHaveCount = new int[3];
          private InteractTipGenerator _tipGenerator = null;
          private IProgressReader _readerCache = null;

          #endregion

          private void Start()
          {
               _tipGenerator = new InteractTipGenerator();
          }

          public override bool CheckInteract(IInteractTarget interactTarget)
          {
               if (interactTarget is Actor.FishingSpotBehaviour fishingSpot)
               {
                    var mainPlayer = CharacterService.GetMainPlayer();
                    // Cody players also need CodyService.CanFishing. Returning here does not clear
                    // fishingSpotCache, so the previously cached spot stays in place.
                    if (mainPlayer is ICody && !CodyService.CanFishing)
                    {
                         return false;
                    }
                    fishingSpotCache = fishingSpot;
                    _tipGenerator.MemberType = mainPlayer.GetMemberType();
                    _tipGenerator.IsHold = IsHold;
                    _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Fishing_FishSpot");
                    SetHaveItemCount();
                    return true;
               }

               fishingSpotCache = null;
               return false;
          }

          public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
          {
               IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
               // This needs a tool with this id that can pay the spot's endurance cost. On failure
               // it shows a need-item bubble with the tool's name and stops.
               if (!mainPlayer.FindToolWithItemId(fishingSpotCache.ToolItemId, fishingSpotCache.CostEndurance, out ItemReference toolItemRef))
               {
                    string toolName = ItemService.GetItemName(fishingSpotCache.ToolItemId);
                    DialogueService.ShowNeedItemBubble(MemberType.AnLing, toolName);
                    return;
               }
               
               if (!CodyService.CheckSkillUnlockedOrShowTip(CodyService.FishingSkillLimit))
               {
                    return;
               }
               
               // The catch is decided once and kept on the spot. A cancelled run does not reset
               // it, so the next attempt reuses the same catch instead of calling GetOutput again.
               if (fishingSpotCache.outputCache.Equals(ItemInfo.Null))
               {
                    fishingSpotCache.outputCache = fishingSpotCache.GetOutput();
               }
               
               if (!fishingSpotCache.outputCache.Equals(ItemInfo.Null))
               {
                    var outputItem = ItemService.GetItemPrototypeByItemId(fishingSpotCache.outputCache.itemId);
                    // The catch model is parented under the float as visible bait; ClearBait
                    // removes it.
                    ItemService.CreateItemModel(outputItem, fishingFloatOutput.transform);
               }

               // The token and spot are copied into locals so the lazy closure keeps these values
               // even if fishingSpotCache changes before the command runs.
               CancellationToken token = tokenSource.Token; 
               var spot = fishingSpotCache;
               InterruptableGeneralCommand c = new(mainPlayer, fishingSpotCache.gameObject)
               {
                    CommandType = "InteractData_Fishing_FishSpot",
                    LazyTask = UniTask.Lazy(() => FishingAsync(token, mainPlayer, spot, toolItemRef)),
                    CancelTokenSource = tokenSource
               };
               if (mainPlayer.CheckCanPushCommand(c))
               {
                    mainPlayer.PushCommand(c);
               }
          }

          private async UniTask FishingAsync(CancellationToken token, IMainPlayer mainPlayer, Actor.FishingSpotBehaviour fishingSpot, ItemReference toolItemRef)
          {
               // The tool stays locked for the whole animation and is unlocked after the loop on
               // both endings.
               toolItemRef.Lock();
               fishingSpot.PlayerFishingStart(mainPlayer);
               animationPlayer.SetAnchor(fishingSpot.Anchor);
               animationPlayer.Play(token, mainPlayer);
               // For example, an action speed rate of 1.2 and a FishingSpeedScale of 0.5 give a
               // playback speed of 0.6.
               var speed = mainPlayer.GetActionSpeedRate() * CodyService.FishingSpeedScale;
               animationPlayer.SetSpeed(speed);
               this._readerCache = fishingSpot;
               // The cast result is used without a null check, so the main player must implement
               // IWorker.
               var worker = mainPlayer as IWorker;
               while (animationPlayer.Playing)
               {
                    // Progress is published before the cancellation check, so the last frame's
                    // value is still sent on a cancelled run.
                    var progress = animationPlayer.GetProgress();
                    worker.WorkProgress = progress;
                    if (_readerCache != null)
                    {
                         _readerCache._Progress = progress;
                    }
                    if (token.IsCancellationRequested)
                    {
                         break;
                    }
                    await Task.Yield();
               }

               toolItemRef.Unlock();

               if (token.IsCancellationRequested)
               {
                    animationPlayer.Stop();
                    // -2 marks a cancelled run and -1 below marks a finished one, for both the
                    // worker and the spot.
                    worker.WorkProgress = -2;
                    if (_readerCache != null)
                    {
                         _readerCache._Progress = -2;
                    }
                    fishingSpot.PlayerFishingFail();
                    ClearBait();
               }
               else
               {
                    worker.WorkProgress = -1;
                    if (_readerCache != null)
                    {
                         _readerCache._Progress = -1;
                    }
                    fishingSpot.PlayerFishingFinish();
                    // Endurance is spent only when fishing completes.
                    InventoryService.TryCostEnduranceTeam(fishingSpot.ToolItemId, fishingSpot.CostEndurance);
                    // The chance of doubling is FishingTwoFishPossibility; for example, 0.25 sets
                    // the catch count to 2 on roughly a quarter of completed runs.
                    if (Random.Range(0f, 1f) < CodyService.FishingTwoFishPossibility)
                    {
                         fishingSpot.outputCache.count = 2;
                    }
                    if (!fishingSpot.outputCache.Equals(ItemInfo.Null))
                    {
                         // The catch is dropped at the player's position rather than put into the
                         // inventory, then cleared so the next attempt decides a new catch.
                         ItemService.DropItem(fishingSpot.outputCache, mainPlayer.Position);
                         fishingSpot.outputCache = ItemInfo.Null;
                    }
                    ClearBait();
               }
          }

          private void ClearBait()
          {
               // Destroy is deferred until the end of the frame, so childCount and the child
               // indices do not shift while this loop runs.
               for (int i = 0; i < fishingFloatOutput.childCount; i++)
               {
                    Destroy(fishingFloatOutput.GetChild(i).gameObject);
               }
          }

          public void PlayerRippleEffect()
          {
               rippleEffect.Play();
          }

          /// <summary>
          /// Fills the slots in order and stops after the first slot whose id is null or empty.
          /// Here IsGroup is false, so plain inventory counts are used and storageLevels is
          /// ignored. Because NeedItemId2 is null, the loop ends after slot 1, and slot 2 keeps its
          /// earlier value, which starts at 0.
          /// </summary>
          public void SetHaveItemCount(string[] storageLevels = null)
          {
               for (int i = 0; i < 3; i++)
               {
                    string itemId;
                    switch (i)
                    {
                         case 0:
                              itemId = NeedItemId;
                              itemHaveCount[0] = IsGroup
                                   ? InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels)
                                   : InventoryService.GetInventoryItemCount(itemId);
                              break;
                         case 1:
                              itemId = NeedItemId2;
                              itemHaveCount[1] = IsGroup
                                   ? InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels)
                                   : InventoryService.GetInventoryItemCount(itemId);
                              break;
                         case 2:
                              itemId = NeedItemId3;
                              itemHaveCount[2] = IsGroup
                                   ? InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels)
                                   : InventoryService.GetInventoryItemCount(itemId);
                              break;
                         default:
                              itemId = null;
                              break;
                    }

                    if (String.IsNullOrEmpty(itemId))
                    {
                         break;
                    }
               }
          }
     }
}

/*
 * Drives the hold-to-reclaim action on a plant platform for the main player. CheckInteract
 * validates and caches the target platform and prepares the tip and item counts. OnInteract then
 * turns that cached platform into a queued player command. The command's deferred task,
 * ReclaimAsync, plays a timeline and polls it into a progress value until the action is done or
 * cancelled. Progress is mirrored into both the worker and the platform, so both caches must be
 * set before it is assigned. The player either uses a tool, which is locked during the action and
 * loses endurance afterwards, or, under the CantUseTool buff, works bare-handed at a fixed Hp
 * cost.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using SF;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Playables;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;

namespace Undying.Interaction
{
    /// <summary>
    /// Besides offering the option, it reports reclaim progress and tells the item UI which tool
    /// the platform needs.
    /// </summary>
    public class ReclaimInteract : InteractOptionProvider, IProgressSource, IInteractItemProvider
    {
        /// <summary>
        /// Marks the action as held; CheckInteract also copies this flag into the tip generator.
        /// </summary>
        public override bool IsHold => true;

        /// <summary>
        /// The text comes from the tip generator built in Start and configured in CheckInteract.
        /// </summary>
        public override string Description => _tipGenerator.Result;

        [SerializeField]
        private TimelineAnimationPlayerV2 reclaimAnimationPlayer;
        [SerializeField]
        private PlayableDirector spatulaReclaim;
        [SerializeField]
        private PlayableDirector freeHandReclaim;
        /// <summary>
        /// Hp spent by a bare-handed reclaim, and also the threshold: the action is refused when
        /// current Hp is at or below it.
        /// </summary>
        [SerializeField]
        private FloatConstant freehandOperationCostHp;

        /// <summary>
        /// Holds 0 to 1 while reclaiming; negative values mark other states: -1 after the loop
        /// ends, -2 written by Exit, -3 written by HoldCancel while winding down.
        /// </summary>
        private float progress;

        private IPlantPlatformBehaviour _plantPlatformCache;
        private IWorker _mainPlayerCache;
        private InteractTipGenerator _tipGenerator;

        public float Progress
        {
            get => this.progress;
            // Each write is pushed to the cached worker and platform, so both must be non-null
            // before any assignment; ReclaimAsync sets them first.
            private set
            {
                this.progress = value;
                this._mainPlayerCache.WorkProgress    = this.progress;
                this._plantPlatformCache.PlantProgress = this.progress;
            }
        }
        
        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IPlantPlatformBehaviour plantPlatformBehaviour)
            {
                InteractService.GetMainPlayerInteractButton(plantPlatformBehaviour.ReclaimInteractId);
            }
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (!(interactTarget is IPlantPlatformBehaviour plantPlatformBehaviour)) return false;
            
            // Refuses a new reclaim while the shared timeline director is still playing.
            if(reclaimAnimationPlayer.Director != null && reclaimAnimationPlayer.Director.state == PlayState.Playing)
                return false;

            if (plantPlatformBehaviour.CanReclaim)
            {
                // OnInteract and NeedItemId later read this cache, so it must be set before
                // SetHaveItemCount, which reads NeedItemId.
                _plantPlatformCache = plantPlatformBehaviour;
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.IsHold = IsHold;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_plantPlatformCache.ReclaimInteractId);
                SetHaveItemCount(null);
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            // Acts on the platform cached by the last successful CheckInteract rather than on the
            // passed target.
            if(_plantPlatformCache != null)
                MainPlayerReclaim(_plantPlatformCache, tokenSource);
        }

        public void MainPlayerReclaim(IPlantPlatformBehaviour plantPlatform,CancellationTokenSource tokenSource)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            GameCharacter.Buff.ICharacterBuff buff = mainPlayer.GetBuff("CantUseTool");
            // The CantUseTool buff switches to a bare-handed reclaim that costs Hp instead of tool
            // endurance.
            bool freeHand = buff != null;
            string symptomId = string.Empty;
            // Only the refusal branch below overwrites this level, so a bare-handed reclaim that
            // proceeds passes Level2 on.
            SymptomLevelType level = SymptomLevelType.Level2;
            if(freeHand)
            {
                symptomId = buff.BuffSource;
                // Example: with a cost of 10, Hp 10 is refused and Hp 10.5 proceeds; a refusal
                // shows the symptom title for the buff's source and level.
                if (mainPlayer.GetAttributeValue("Hp") <= freehandOperationCostHp.Value)
                {
                    level = AnlingService.GetBuffSourceLevel(buff);
                    string msg = AnlingService.GetSymptomTitle(symptomId, level);
                    var icon = AnlingService.GetSymptomIcon(symptomId);
                    UIService.ShowInformWithSprite("BuffBanBehavior", new[] { msg }, icon);
                    return;
                }
            }
            
            ItemReference toolItemRef = ItemReference.Null;
            // Tool path only: looks for a tool with the platform's item id that can pay the
            // endurance cost; on failure the player names the missing item.
            if (!freeHand && !mainPlayer.FindToolWithItemId(plantPlatform.ToolItemId,plantPlatform.ToolEnduranceCost,out toolItemRef))
            {
                var itemData = ItemService.GetItemName(plantPlatform.ToolItemId);
                DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(),new []{itemData});
                return;
            }
            
            // Cody characters also need the independent-reclaim skill unlocked; the check shows
            // its own tip when it is not.
            if (mainPlayer is ICody && !CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyReclaimSkillLimit))
                return;
            
            CancellationToken token = tokenSource.Token;
            // UniTask.Lazy defers ReclaimAsync until the command runs, and the captured token ties
            // it to the caller's source, which the command also holds for cancelling.
            LearnableGeneralCommand reclaimCommand = new LearnableGeneralCommand(mainPlayer, plantPlatform.Entity)
            {
                CommandType = "InteractData_Lose_PotatoField",
                LazyTask = UniTask.Lazy(() => ReclaimAsync(token, mainPlayer, plantPlatform, toolItemRef, freeHand, symptomId, level)),
                CancelTokenSource = tokenSource
            };
            // If the player cannot take the command nothing starts, and no tool has been locked,
            // because locking happens inside ReclaimAsync.
            if (mainPlayer.CheckCanPushCommand(reclaimCommand))
            {
                mainPlayer.PushCommand(reclaimCommand);
            }
        }
        
        private async UniTask ReclaimAsync(CancellationToken token, IMainPlayer mainPlayer, IPlantPlatformBehaviour plantPlatform,
            ItemReference toolItemRef, bool freeHand, string symptomId, SymptomLevelType level)
        {
            // The tool stays locked for the whole action and is unlocked after the loop, whether
            // the reclaim succeeds or is cancelled.
            if(!freeHand)
                toolItemRef.Lock();
            _mainPlayerCache = mainPlayer as IWorker;
            _plantPlatformCache = plantPlatform;
            plantPlatform.PlayerStartReclaim(_mainPlayerCache);
            reclaimAnimationPlayer.SetAnchor(plantPlatform.Anchor);
            reclaimAnimationPlayer.SetDirector(freeHand ? freeHandReclaim : spatulaReclaim);
            // The timeline is played with a fresh token, so cancellation is handled by the polling
            // loop below rather than by the player.
            reclaimAnimationPlayer.Play(new CancellationToken(), mainPlayer);
            // Speed scales the timeline; Cody characters get an extra farming multiplier.
            float speedRate = mainPlayer.GetActionSpeedRate();
            if (mainPlayer is ICody)
            {
                speedRate *= CodyService.FarmingSpeedScale;
            }
            reclaimAnimationPlayer.SetSpeed(speedRate);
            Progress = 0f;
            
            // Polls the director once per yield until progress reaches 1 or the token is
            // cancelled; on cancellation Exit stops the animation and fails the platform.
            while (Progress < 1f)
            {
                if (token.IsCancellationRequested)
                {
                    Exit();
                    break;
                }
                
                Progress = GetAnimationProgress();
                await Task.Yield();
            }
            
            // Set to -1 on both paths, overwriting the -2 that Exit wrote.
            Progress = -1f;
            
            if(!freeHand)
                toolItemRef.Unlock();
            
            // Cancellation stops the player again. Otherwise the platform is finished and the cost
            // is paid, Hp for bare hands or endurance for the tool, before the interaction event
            // fires with the player's member type.
            if(token.IsCancellationRequested)
            {
                reclaimAnimationPlayer.Stop();
            }
            else
            {
                plantPlatform.PlayerReclaimFinish();
                if (freeHand)
                {
                    float costHp = -freehandOperationCostHp.Value;
                    mainPlayer.AddAttributeValue("Hp", costHp, AttributeChangeType.Temporary);
                    AnlingService.ShowReduceHpInform(symptomId, level, freehandOperationCostHp.Value);
                }
                else
                    CostEndurance(toolItemRef,plantPlatform.ToolEnduranceCost);
                EventService.TriggerInteract(InteractService.GetReclaimInteractId(plantPlatform), mainPlayer.GetMemberType().ToString());
            }
        }
        
        /// <summary>
        /// Divides by 90% of the duration, so the action counts as complete before the timeline
        /// ends; with a duration of 10 s, a time of 4.5 s gives 0.5 and 9 s gives 1.
        /// </summary>
        private float GetAnimationProgress()
        {
            return (float) (reclaimAnimationPlayer.Director.time / (reclaimAnimationPlayer.Director.duration * 0.9f));
        }
        
        /// <summary>
        /// Marks the cancelled state, stops the timeline and tells the cached platform the reclaim
        /// failed.
        /// </summary>
        private void Exit()
        {
            Progress = -2f;
            reclaimAnimationPlayer.Stop();
            _plantPlatformCache.PlayerReclaimFail();
        }

        /// <summary>
        /// Cancels a held reclaim. With no progress it exits at once; otherwise it jumps the
        /// timeline near its end and waits for the tail to play before cancelling the command and
        /// failing the platform.
        /// </summary>
        private async Task HoldCancel()
        {
            IWorker worker = _mainPlayerCache;
            // Continues only when the cached worker is a main player, since that is the type whose
            // command gets cancelled.
            if (!(worker is IMainPlayer mainPlayer)) return;
            
            if (Progress == 0f)
            {
                // 进度为0时不开启悬挂
                Exit();
                mainPlayer.CancelCurrentCommand();
                return;
            }

            Progress = -3f;
            // Seeks to half a second before the end; the loop then waits while the player's
            // progress lies between 0 and 0.98.
            reclaimAnimationPlayer.Director.time = reclaimAnimationPlayer.Director.duration - 0.5f;
            while (reclaimAnimationPlayer.GetProgress() > 0 && reclaimAnimationPlayer.GetProgress() < 0.98f)
            {
                await Task.Yield();
            }
            
            mainPlayer.CancelCurrentCommand();
            _plantPlatformCache.PlayerReclaimFail();
        }
        
        /// <summary>
        /// Negates the cost for the endurance change, then raises the Refresh_Status event.
        /// </summary>
        public void CostEndurance(ItemReference itemRef,float enduranceCost)
        {
            itemRef.ChangeEndurance(-(enduranceCost));
            SEventManager.Instance.TriggerEvent("Refresh_Status");
        }

        public InteractItemProvideType Type => InteractItemProvideType.PlantReclaim;
        
        /// <summary>
        /// Counts for up to three needed items, filled by SetHaveItemCount and exposed as
        /// HaveCount.
        /// </summary>
        private int[] itemHaveCount = new int[3];
        
        public bool IsGroup => false;
        
        public string NeedItemId
        {
            get
            {
                // Returns null without a cached platform, when the platform cannot be reclaimed,
                // or once it has been reclaimed.
                if (this._plantPlatformCache == null) return null;
                if (!this._plantPlatformCache.CanReclaim || this._plantPlatformCache.HasReclaim) return null;
                return _plantPlatformCache.ToolItemId;
            }
        }
        
        public int NeedCount => 1;
        
        /// <summary>
        /// Reads the cached platform, so CheckInteract must have succeeded first.
        /// </summary>
        public float EnduranceCost => this._plantPlatformCache.ToolEnduranceCost;

        public string NeedItemId2 => null;
        
        public int NeedCount2 => 0;
        
        public string NeedItemId3 => null;
        
        public int NeedCount3 => 0;
        
        public bool UseHomeResource => false;

        public bool Active => true;
        
        public int[] HaveCount => this.itemHaveCount;
        
        /// <summary>
        /// Fills slots in order and stops at the first slot whose id is null or empty, after
        /// writing that slot. Here slot 0 gets the tool count, and slot 1 is written for the null
        /// second id before the loop stops. storageLevels is only used by the group branch, which
        /// IsGroup never picks here.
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
                        itemHaveCount[0] = !IsGroup ? 
                            InventoryService.GetInventoryItemCount(itemId, true, null) :
                            InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
                        break;
                    case 1:
                        itemId = NeedItemId2;
                        itemHaveCount[1] = !IsGroup ? 
                            InventoryService.GetInventoryItemCount(itemId, true, null) :
                            InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
                        break;
                    case 2:
                        itemId = NeedItemId3;
                        itemHaveCount[2] = !IsGroup ? 
                            InventoryService.GetInventoryItemCount(itemId, true, null) :
                            InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
                        break;
                    default:
                        itemId = null;
                        break;
                }
                if(String.IsNullOrEmpty(itemId))
                    break;
            }
        }
    }
}

/*
 * Offers a hold interaction for removing a part object and exposes its tool requirement through
 * IInteractItemProvider. CheckInteract needs a partner player to exist; it caches the part, fills
 * the tip and refreshes HaveCount. OnInteract first checks that the team's most durable tool of
 * the required kind has enough endurance. When the main player is Anling, the command is queued
 * only if the partner is Cody and agrees through BeCallToRemovePart; any other main player queues
 * it directly. RemovePartAsync plays the anchored timeline, streams progress through Progress into
 * the part's reader, and on completion removes the part and gives or drops the resulting item.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class RemovePartInteract : InteractOptionProvider, IInteractItemProvider
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        /// <summary>
        /// Holds the last accepted part; NeedItemId and EnduranceCost read through it, so they are
        /// only valid while a check has succeeded.
        /// </summary>
        private IPartObject partCache;
        private InteractTipGenerator _tipGenerator;
        
        /// <summary>
        /// Set by RemovePartAsync so the Progress setter can forward values to the part.
        /// </summary>
        protected IProgressReader _reader;
        private float _progress;
        
        /// <summary>
        /// Only the first requirement slot comes from the cached part; NeedCount and the second and
        /// third slots are get-only properties without initialisers, so they stay 0 or null.
        /// </summary>
        public InteractItemProvideType Type => InteractItemProvideType.Tool;
        public bool IsGroup => false;
        public string NeedItemId => partCache.ToolItemId;
        public int NeedCount { get; }
        public float EnduranceCost => partCache.ToolEnduranceCost;
        public string NeedItemId2 { get; }
        public int NeedCount2 { get; }
        public string NeedItemId3 { get; }
        public int NeedCount3 { get; }
        public bool UseHomeResource => false;
        public bool Active => false;
        public int[] HaveCount => itemHaveCount;
        /// <summary>
        /// One count per requirement slot, filled by SetHaveItemCount and exposed through
        /// HaveCount.
        /// </summary>
        private int[] itemHaveCount = new int[3];

        /// <summary>
        /// Each slot is counted before its id is tested, so the first empty slot is still written
        /// and then the loop stops; with only NeedItemId set, slots 0 and 1 are written and slot 2
        /// keeps its old value. IsGroup is false here, so storageLevels goes unused.
        /// </summary>
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            for (int i = 0; i < 3; i++)
            {
                string item = i switch
                {
                    0 => NeedItemId,
                    1 => NeedItemId2,
                    2 => NeedItemId3,
                    _ => null
                };

                itemHaveCount[i] = IsGroup
                    ? InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(item, storageLevels)
                    : InventoryService.GetInventoryItemCount(item, true);
                
                if(string.IsNullOrEmpty(item))
                    break;
            }
        }
        
        public override bool IsHold => true;

        public override string Description => _tipGenerator.Result;
        
        public float Progress
        {
            get => _progress;
            // Every assignment also reaches the reader; RemovePartAsync writes -1 once its loop
            // ends, whether or not it was cancelled.
            set
            {
                _progress = value;
                if (_reader is not null)
                    _reader._Progress = value;
            }
        }

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IPartObject partObject)
            {
                return InteractService.GetMainPlayerInteractButton(partObject.InteractId);
            }
            
            return "FirstAction";
        }
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // Without a partner player, part removal is not offered at all, whoever the main
            // player is.
            if (CharacterService.GetPartnerPlayer() == null)
            {
                return false;
            }
            
            if (interactTarget.TryCast<IPartObject>(out var partObject))
            {
                partCache = partObject;

                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.IsHold = IsHold;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(partCache.InteractId);

                SetHaveItemCount();

                return true;
            }
            
            // The cache is cleared on rejection, so item-provider members must not be read after a
            // failed check.
            partCache = null;
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget.TryCast<IPartObject>(out var removableObject))
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                
                // An empty tool id means no tool is needed and the endurance check is skipped.
                if (!string.IsNullOrEmpty(removableObject.ToolItemId))
                {
                    var item = InventoryService.FindFirstMostDurableItemFromTeam(removableObject.ToolItemId);
                    // Only the most durable matching tool in the team is compared against the
                    // cost; if it falls short, a bubble asking for one of the tool is shown and
                    // nothing is queued.
                    if (item.Endurance < removableObject.ToolEnduranceCost)
                    {
                        string count = 1.ToString();
                        string name = ItemService.GetItemName(removableObject.ToolItemId);
                        
                        DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), count, name);
                        
                        return;
                    }
                }

                // For Anling the push check runs before BeCallToRemovePart, so Cody is called only
                // for a command that will be accepted; a non-Cody partner leaves the interaction
                // doing nothing.
                if (mainPlayer is IAnling)
                {
                    if (CharacterService.GetPartnerPlayer() is IPartnerCody cody)
                    {
                        InterruptableGeneralCommand cmd =
                            new InterruptableGeneralCommand(mainPlayer, removableObject.Entity)
                            {
                                CommandType = "InteractData_Dismantle_Plat_Grind",
                                LazyTask = UniTask.Lazy(() => RemovePartAsync(tokenSource, mainPlayer, removableObject)),
                                CancelTokenSource = null
                            };

                        if (mainPlayer.CheckCanPushCommand(cmd))
                        {
                            if (cody.BeCallToRemovePart(removableObject.Entity))
                            {
                                mainPlayer.PushCommand(cmd);
                            }
                        }
                    }
                }
                else
                {
                    // Any other main player queues the command directly and attaches the token
                    // source, so cancelling the command cancels the loop.
                    InterruptableGeneralCommand cmd =
                        new InterruptableGeneralCommand(mainPlayer, removableObject.Entity)
                        {
                            CommandType = "InteractData_Dismantle_Plat_Grind",
                            LazyTask = UniTask.Lazy(() => RemovePartAsync(tokenSource, mainPlayer, removableObject)),
                            CancelTokenSource = tokenSource
                        };

                    if (mainPlayer.CheckCanPushCommand(cmd))
                    {
                        mainPlayer.PushCommand(cmd);
                    }
                }
            }
        }

        private async UniTask RemovePartAsync(CancellationTokenSource tokenSource, IMainPlayer mainPlayer, IPartObject partObject)
        {
            // The AnlingAnchor is used whichever character is playing.
            animationPlayer.SetAnchor(partObject.AnlingAnchor);
            animationPlayer.Play(default, mainPlayer);
            // Cody plays at the build speed scale; others keep the timeline's current speed.
            if(mainPlayer is ICody)
                animationPlayer.SetSpeed(CodyService.BuildSpeedScale);
            _reader = partObject as IProgressReader;
            // The loop polls until the timeline stops playing or cancellation is requested,
            // pushing progress each frame.
            while (animationPlayer.Playing)
            {
                if (tokenSource.IsCancellationRequested)
                {
                    break;
                }
                Progress = animationPlayer.GetProgress();
                await Task.Yield();
            }
            Progress = -1;
            
            // On cancel the animation stops and the part is neither removed nor rewarded.
            if (tokenSource.IsCancellationRequested)
            {
                animationPlayer.Stop();
                return;
            }
            
            // Remove returns the item to give; if the player cannot hold it, it drops at a random
            // spot nearby, and an interact event is sent with the member type.
            var itemInfo = partObject.Remove();
            if(!mainPlayer.TryReceiveItem(itemInfo, out _))
                ItemService.DropItemAtCircleRandom(itemInfo, mainPlayer.Position, 1, true);

            EventService.TriggerInteract(partObject.InteractId, mainPlayer.GetMemberType().ToString());
        }
    }
}

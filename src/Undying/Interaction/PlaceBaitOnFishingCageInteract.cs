/*
 * Lets the main player put bait into a fixed fishing cage as a hold interaction. CheckInteract
 * accepts cages that are fixed, and accepts Cody only while CodyService allows bait. It also fills
 * the prompt and refreshes how many of the required items the player holds. OnInteract queues a
 * command with the caller's token source. The command takes one bait from the player and plays the
 * animation while streaming its progress into the cage. After that, it either returns the bait on
 * cancel, or hands out a random cage output, spends cage endurance and fires an interact event.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Actor;
using Undying.Inventory;
using Undying.Service;

namespace Undying.Interaction
{
    public class PlaceBaitOnFishingCageInteract : InteractOptionProvider, IInteractItemProvider
    {
        [SerializeField]
        private AnimationPlayer placeBaitAnimationPlayer;
        
        private InteractTipGenerator _tipGenerator;

        public InteractItemProvideType Type => InteractItemProvideType.Required;

        public bool IsGroup => false;
        public string NeedItemId => "Item_Material_Fish_Bait_T01";
        public int NeedCount => 1;
        public float EnduranceCost { get; }
        public string NeedItemId2 { get; }
        public int NeedCount2 { get; }
        public string NeedItemId3 { get; }
        public int NeedCount3 { get; }
        public bool UseHomeResource => false;
        public bool Active => true;
        public int[] HaveCount => itemHaveCount;

        /// <summary>
        /// Writes each slot in order and stops after the first slot whose id is null or empty; that
        /// slot's count is still written. NeedItemId2 has no setter and stays null, so slots 0 and
        /// 1 are written and slot 2 keeps its old value.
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
                        itemHaveCount[0] = !IsGroup ? InventoryService.GetInventoryItemCount(itemId, true) : InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
                        break;
                    case 1:
                        itemId = NeedItemId2;
                        itemHaveCount[1] = !IsGroup ? InventoryService.GetInventoryItemCount(itemId, true) : InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
                        break;
                    case 2:
                        itemId = NeedItemId3;
                        itemHaveCount[2] = !IsGroup ? InventoryService.GetInventoryItemCount(itemId, true) : InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
                        break;
                    default:
                        itemId = null;
                        break;
                }

                if (string.IsNullOrEmpty(itemId)) break;
            }
        }

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Put_FishNet_Bait");

        public override bool IsHold => true;
        
        public override string Description => _tipGenerator.Result;
        
        private IProgressReader _reader;

        private float _progress;

        /// <summary>
        /// The setter mirrors every value into the current reader, so the cage sees the animation
        /// progress as it changes.
        /// </summary>
        private float Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                if(_reader != null) _reader._Progress = value;
            }
        }

        /// <summary>
        /// There are three slots, one per needed item. HaveCount returns this same array, so
        /// callers see each refresh.
        /// </summary>
        private int[] itemHaveCount = new int[3];
        
        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is FishingCageBehaviour cage)
            {
                if(!cage.HasFixed) return false;
                
                // Cody needs CodyService.CanPlaceBait as well as a fixed cage; other players only
                // need the cage fixed.
                if (CharacterService.GetMainPlayer() is ICody && !CodyService.CanPlaceBait) return false;

                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.IsHold = IsHold;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Put_FishNet_Bait");

                // Counts are refreshed on every check, so HaveCount matches the inventory when the
                // prompt is shown.
                SetHaveItemCount();
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is not FishingCageBehaviour fishingCage) return;

            var player = CharacterService.GetMainPlayer();
            // The command reuses the caller's token source, so cancelling the interaction also
            // ends the bait routine.
            var command = new LearnableInterruptableGeneralCommand(player, fishingCage.GameObject)
            {
                CommandType = "InteractData_Put_FishNet_Bait",
                LazyTask = UniTask.Lazy(() => PlayBaitAsync(tokenSource, player, fishingCage)),
                CancelTokenSource = tokenSource
            };
            
            if(player.CheckCanPushCommand(command))
                player.PushCommand(command);
        }

        private async UniTask PlayBaitAsync(CancellationTokenSource tokenSource, IMainPlayer player, FishingCageBehaviour fishingCage)
        {
            // The bait id comes from the cage. If the player cannot provide one, nothing plays and
            // nothing changes.
            if (player.TryProvideItem(fishingCage.BaitItemId, 1, out var baitItem))
            {
                // The command's token lets the animation stop on cancel. The
                // loop below is what watches the command's token.
                placeBaitAnimationPlayer.Play(tokenSource.Token, player);

                // The cage becomes the progress reader only once playback has started, and it
                // stays assigned after the routine ends.
                _reader = fishingCage;
                // Progress is polled once per yield until playback ends or the command is
                // cancelled.
                while (placeBaitAnimationPlayer.Playing)
                {
                    if (tokenSource.IsCancellationRequested) break;
                    Progress = placeBaitAnimationPlayer.GetProgress();
                    await Task.Yield();
                }
                
                // -1 is sent to the cage whether the routine finished or was cancelled.
                Progress = -1;
                if (tokenSource.IsCancellationRequested)
                {
                    // On cancel the bait already taken is given back, and the cage gets no output
                    // or endurance cost.
                    ItemService.ReturnItem(baitItem, player);
                }
                else
                {
                    // The output goes to the player if they can receive it; otherwise it is
                    // dropped at a random point around the player.
                    var item = fishingCage.RandomOutput();
                    if (!player.TryReceiveItem(item, out _))
                        ItemService.DropItemAtCircleRandom(item, player.Position);
                    
                    fishingCage.CostEndurance();
                    
                    EventService.TriggerInteract("InteractData_Put_FishNet_Bait", player.GetMemberType().ToString());
                }
            }
        }
    }
}

/*
 * Lets the main player water a planted field that has no crop and lacks water, using one item from
 * the "Water" group. CheckInteract caches the field and prepares the tip and owned counts, and the
 * item-provider members report one water item needed while that cached field lacks water.
 * OnInteract either shows a need-item bubble or pushes a command whose lazy task, WateringAsync,
 * takes the water and plays the animation while writing progress to the field. On cancel it
 * returns the water; on success it hands over an empty bottle and adds water.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.Item;
using UnityEngine;

namespace Undying.Interaction
{
    public class WateringInteract : InteractOptionProvider, IProgressSource, IInteractItemProvider
    {
        public override bool IsHold => true;

        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        /// <summary>
        /// Item handed over after a successful watering; dropped near the player when it cannot be
        /// received.
        /// </summary>
        [SerializeField] private string emptyBottleItemId = "Item_Material_EmptyBottle_T01";

        private IPlantPlatformBehaviour _plantPlatformCache;
        private InteractTipGenerator _tipGenerator;
        private IProgressReader _reader;
        
        public override string Description => _tipGenerator.Result;

        public float Progress { get; private set; }
        
        #region Interact Item Provider
        public InteractItemProvideType Type => InteractItemProvideType.Watering;
        public bool IsGroup => true;

        public string NeedItemId => "Water";
        /// <summary>
        /// One item is needed only while the cached field still lacks water; with no cached field
        /// the count is zero.
        /// </summary>
        public int NeedCount {get {
            if (_plantPlatformCache is null || !_plantPlatformCache.LackWater) { return 0; }
            return 1;
        }}
        public float EnduranceCost => 0;
        public string NeedItemId2 => null;
        public int NeedCount2 => 0;
        public string NeedItemId3 => null;
        public int NeedCount3 => 0;
        public bool UseHomeResource => false;
        public bool Active => true;

        /// <summary>
        /// Owned counts for up to three needed items, filled by SetHaveItemCount.
        /// </summary>
        private int[] itemHaveCount = new int[3];
        public int[] HaveCount => itemHaveCount;
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            // Each slot's count is written before its id is checked, so the first slot whose id is
            // null still gets the service's result for a null id and the loop stops there; with
            // these ids that is slot 1, and slot 2 stays 0.
            for (int i = 0; i < 3; i++) {
                string itemId = null;
                switch(i) {
                    case 0:
                        itemId = NeedItemId;
                        itemHaveCount[i] = IsGroup ? Service.InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels) : Service.InventoryService.GetInventoryItemCount(itemId);
                        break;
                    case 1:
                        itemId = NeedItemId2;
                        itemHaveCount[i] = IsGroup ? Service.InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels) : Service.InventoryService.GetInventoryItemCount(itemId);
                        break;
                    case 2:
                        itemId = NeedItemId3;
                        itemHaveCount[i] = IsGroup ? Service.InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels) : Service.InventoryService.GetInventoryItemCount(itemId);
                        break;
                }
                if (string.IsNullOrEmpty(itemId)) { break; }
            }
        }
        #endregion

        private void Start()
        {
            Progress = -1;
            _tipGenerator = new InteractTipGenerator();
        }
        
        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IPlantPlatformBehaviour plantPlatform) {
                return InteractService.GetMainPlayerInteractButton(plantPlatform.WateringInteractId);
            }
            // Falls back to a fixed button name when the target is not a field.
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget) {
            if (interactTarget is IPlantPlatformBehaviour plantPlatform) {
                // Each failed field condition clears the cache, so NeedCount and OnInteract see no
                // field.
                if (!plantPlatform.Planted) { 
                    _plantPlatformCache = null;
                    return false; 
                }

                if (plantPlatform.HasCrop) {
                    _plantPlatformCache = null;
                    return false;
                }

                if (!plantPlatform.LackWater) {
                    _plantPlatformCache = null;
                    return false;
                }

                // This rejection returns without clearing the cache, so an earlier cached field
                // stays in place.
                if (Service.CharacterService.GetMainPlayer() is ICody && !CodyService.CanWatering) {
                    return false;
                }

                _plantPlatformCache = plantPlatform;
                _tipGenerator.MemberType = Service.CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.IsHold = IsHold;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_plantPlatformCache.WateringInteractId);
                // Owned counts are refreshed here without storage levels.
                SetHaveItemCount();
                return true;
            }

            _plantPlatformCache = null;
            return false;
        }
        
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource) {
            if (_plantPlatformCache != null) {
                // Only the common inventory's water count is checked here, and the bubble always
                // asks for one item.
                if (Service.InventoryService.GetCommonInventoryItemCountWithGroupId("Water") < NeedCount) {
                    string itemCount = 1.ToString();
                    string itemName = Service.ItemService.GetItemName(Service.ItemService.GetGroupFirstItem("Water"));
                    DialogueService.ShowNeedItemBubble(Service.CharacterService.MainPlayerMemberType, itemCount, itemName);
                }
                else {
                    var mainPlayer = Service.CharacterService.GetMainPlayer();
                    MainPlayerWatering(tokenSource, mainPlayer, _plantPlatformCache);
                }
            }
        }
        
        #region Main Player Watering

        private void MainPlayerWatering(CancellationTokenSource tokenSource, IMainPlayer mainPlayer, IPlantPlatformBehaviour plantPlatform) {
            // Watering starts only when the command's lazy task is awaited, and the interaction's
            // token source becomes the command's cancel source.
            LearnableGeneralCommand command = new LearnableGeneralCommand(mainPlayer, plantPlatform.Entity) {
                CommandType = "InteractData_Water_PotatoField",
                LazyTask = UniTask.Lazy(() => WateringAsync(tokenSource.Token, mainPlayer, plantPlatform)),
                CancelTokenSource = tokenSource
            };

            if (mainPlayer.CheckCanPushCommand(command)) {
                mainPlayer.PushCommand(command);
            }
        }

        private async UniTask WateringAsync(CancellationToken token, IMainPlayer mainPlayer, IPlantPlatformBehaviour plantPlatform) {
            // Water is taken before the animation starts, so a cancel can give the same items back
            // below.
            var items = Service.InventoryService.ProvideInventoryGroupItem("Water", 1);
            animationPlayer.SetAnchor(plantPlatform.Anchor);
            animationPlayer.Play(token, mainPlayer);
            var rate = mainPlayer.GetActionSpeedRate();
            // Cody's rate is further scaled by FarmingSpeedScale.
            if (mainPlayer is ICody) { rate *= CodyService.FarmingSpeedScale; }
            animationPlayer.SetSpeed(rate);
            // Kept in a field, so the last watered field's reader stays referenced after the run.
            _reader = plantPlatform as IProgressReader;
            while (animationPlayer.Playing) {
                if (token.IsCancellationRequested) { break; }
                if (_reader is not null) { _reader._Progress = animationPlayer.GetProgress(); }
                await Task.Yield();
            }
            // Reset to -1 on both outcomes before branching.
            if (_reader is not null) { _reader._Progress = -1; }
            
            if (token.IsCancellationRequested) {
                // On cancel the animation is stopped and each taken item goes back to the player.
                animationPlayer.Stop();
                foreach (var item in items) {
                    Service.ItemService.ReturnItem(item, mainPlayer);
                }
            }
            else {
                var bottle = Service.ItemService.CreateItemInfo(emptyBottleItemId, 1);
                if (!mainPlayer.TryReceiveItem(bottle, out var res)) {
                    Service.ItemService.DropItemAtCircleRandom(bottle, mainPlayer.Position, 1, true);
                }
                // The amount added is the field's own WateringValue.
                plantPlatform.AddWater(plantPlatform.WateringValue);
                // Uses the field that was watered for the event id.
                Service.EventService.TriggerInteract(InteractService.GetWateringInteractId(plantPlatform), mainPlayer.GetMemberType().ToString());
            }
        }
        #endregion
    }
}

/*
 * Lets the main player place a trap on a nest as a hold interaction. OnInteract needs a cached
 * nest and at least one of that nest's trap item. Without the item, it shows a need-item bubble
 * instead. Otherwise it queues a command running PlaceTrapAsync under the caller's token source.
 * PlaceTrapAsync anchors the player to the nest, plays the animation, then takes one trap from
 * inventory and places it at the player's position. The provider members describe a single
 * required item: the nest's trap id.
 */
using System;
using System.Threading;
using UnityEngine;
using DG.Tweening;
using Undying.GameCharacter;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using Undying.Animal;
using Undying.Inventory;
using Undying.Service;

namespace Undying.Interaction
{
    public class PlaceTrapInteract : InteractOptionProvider, IInteractItemProvider
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;
        
        private NestBehaviour _nestCache;

        private string _interactTerm;

        public override bool IsHold => true;

        public override string Description => LanguageService.GetTranslation(_interactTerm);

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return "F";
        }

        private void Start()
        {
            var interactData = SingletonData.InteractDatabase.GetData("InteractData_Place_SimpleTrap");
            // Falls back to a fixed translation key when the interact database has no entry for
            // placing a trap.
            _interactTerm = interactData != null ? interactData.Loclizationkey : "UI/Craft/Operate";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            // The Unity object check fails both when no nest is cached and when the cached nest
            // has been destroyed.
            if (_nestCache)
            {
                var mainPlayer = CharacterService.GetMainPlayer();
                // NeedItemId resolves to the cached nest's trap item id here.
                int trapCount = InventoryService.GetInventoryItemCount(NeedItemId);
                if (trapCount == 0)
                {
                    // The bubble asks for one item, matching NeedCount.
                    string numText = 1.ToString();
                    string itemName = ItemService.GetItemName(NeedItemId);
                    DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), numText, itemName);
                    return;
                }

                // The token is taken from the caller's source, and the command holds that same
                // source, so cancelling either ends the routine.
                var token = tokenSource.Token;
                var command = new InterruptableGeneralCommand(mainPlayer, _nestCache.GameObject)
                {
                    CommandType = "InteractData_Place_SimpleTrap",
                    LazyTask = UniTask.Lazy(() => PlaceTrapAsync(mainPlayer, _nestCache, token)),
                    CancelTokenSource = tokenSource
                };
                
                if (mainPlayer.CheckCanPushCommand(command))
                {
                    mainPlayer.PushCommand(command);
                }
            }
        }

        /// <summary>
        /// The trap is taken from inventory only after playback returns, and Stop is called only
        /// when a trap was provided and placed.
        /// </summary>
        private async UniTask PlaceTrapAsync(IMainPlayer mainPlayer, NestBehaviour nest, CancellationToken token)
        {
            animationPlayer.SetAnchor(nest.Anchor);
            await animationPlayer.Play(token, mainPlayer);
            if (InventoryService.TryProvideInventoryItem(nest.TrapItemId, 1, null, out var item))
            {
                _nestCache.PlaceTrap(item, mainPlayer.Position);
                animationPlayer.Stop();
            }
        }

        public InteractItemProvideType Type => InteractItemProvideType.Simple;

        public bool IsGroup => false;

        /// <summary>
        /// Null while no nest is cached, so counts and bubbles have no item id to use.
        /// </summary>
        public string NeedItemId => _nestCache ? _nestCache.TrapItemId : null;

        public int NeedCount => 1;

        public float EnduranceCost => 0;

        public string NeedItemId2 => null;

        public int NeedCount2 => 0;

        public string NeedItemId3 => null;

        public int NeedCount3 => 0;

        public bool UseHomeResource => false;

        public bool Active => true;

        public int[] HaveCount => itemHaveCount;

        private int[] itemHaveCount = new int[3];

        /// <summary>
        /// Same slot scheme as the bait provider, but bounded by the array length and counted
        /// without the endurance-aware group query. NeedItemId2 is null, so the loop ends after
        /// slot 1, or after slot 0 when no nest is cached.
        /// </summary>
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            for (int i = 0; i < itemHaveCount.Length; i++)
            {
                string itemId;
                switch (i)
                {
                    case 0:
                        itemId = NeedItemId;
                        itemHaveCount[0] = !IsGroup ? InventoryService.GetInventoryItemCount(itemId) : InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels);
                        break;
                    case 1:
                        itemId = NeedItemId2;
                        itemHaveCount[1] = !IsGroup ? InventoryService.GetInventoryItemCount(itemId) : InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels);
                        break;
                    case 2:
                        itemId = NeedItemId3;
                        itemHaveCount[2] = !IsGroup ? InventoryService.GetInventoryItemCount(itemId) : InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels);
                        break;
                    default:
                        itemId = null;
                        break;
                }

                if (string.IsNullOrEmpty(itemId)) break;
            }
        }
    }
}

/*
 * Offers refuelling of a gasoline receiver with one gasoline item taken from the player's
 * inventory or from home storage. CheckInteract caches the receiver, reads the storage levels of
 * any UseHomeResources component on it and refreshes the item counts. OnInteract takes the item
 * immediately and queues a player command, whose deferred RefuelAsync plays the animation and
 * hands the item over. If the command is refused or the animation is cancelled after the item is
 * taken, the item is returned to the player, so it ends up either received or given back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Item;
using Undying.Service;

namespace Undying.Interaction
{
    public class RefuelInteract : InteractOptionProvider, IInteractItemProvider
    {
        [SerializeField]
        private AnimationPlayer actionAnimationPlayer;
        
        /// <summary>
        /// The interaction id reported when the fuel has been handed over.
        /// </summary>
        [SerializeField]
        private string anchorId = "InteractData_Refule_Generator";

        public string AnchorId => anchorId;

        private IGasolineReceiver target;

        private List<string> whichStorageLevel;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Refule_Generator");

        public override string Description
        {
            get
            {
                // Empty until CheckInteract has seen a receiver; falls back to a fixed translation
                // key when the database has no entry.
                if(target == null)
                    return String.Empty;
                var data = SingletonData.InteractDatabase.GetData("InteractData_Refule_Generator");
                return data == null ?
                    Language.GetTheTranslation("Interact_Electricity_AddGasoline") :
                    LanguageService.GetTranslation(data.Loclizationkey);
            }
        }
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IGasolineReceiver receiver)
            {
                // The receiver is cached before the checks, so NeedItemId reports gasoline even
                // when the interaction is refused.
                if (target != receiver)
                    target = receiver;
                if (!receiver.CanReceive) return false;
                if (actionAnimationPlayer.Playing) return false;
                var useHR = receiver.GameObject.GetComponent<UseHomeResources>();
                // Receivers without a UseHomeResources component leave the storage levels empty.
                storageLevels = useHR != null ? useHR.GetStoragesLevel() : Array.Empty<string>();
                SetHaveItemCount(storageLevels);
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource _)
        {
            if (interactTarget is IGasolineReceiver receiver)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                // Chooses where the item comes from. With home resources it uses the storage
                // levels, or the current level when there are none; without them it passes null.
                // Example: on AnLing_House_L1 with no component only the current level id is used,
                // and on another level with none it passes null.
                if (InventoryService.TryProvideInventoryItem("Item_Material_Gasoline_T01", 1,
                     UseHomeResource ? storageLevels.Length == 0 ? new[] { LevelService.GetCurrentLevelId() } : storageLevels :
                                       storageLevels.Length == 0 ? null : storageLevels, out var item))
                {
                    string key = "InteractData_Refule_Generator";
                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                    InterruptableGeneralCommand addGasolineCommand =
                        new InterruptableGeneralCommand(mainPlayer, (receiver as MonoBehaviour).gameObject)
                        {
                            CommandType = key,
                            LazyTask = UniTask.Lazy(() => RefuelAsync(tokenSource.Token, receiver, item)),
                            CancelTokenSource = tokenSource
                        };
                    if (mainPlayer.CheckCanPushCommand(addGasolineCommand))
                    {
                        mainPlayer.PushCommand(addGasolineCommand);
                    }
                    else
                    {
                        // A refused command gives the item back, since the item has already left
                        // the inventory.
                        ItemService.ReturnItem(item, mainPlayer);
                    }
                }
                else
                {
                    // The bubble takes the count and the item name as its arguments.
                    var countString = 1.ToString();
                    var itemData = ItemService.GetItemName("Item_Material_Gasoline_T01");
                    DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(),
                        new[]{countString,itemData});
                }
            }
        }
        
        private async UniTask RefuelAsync(CancellationToken token,IGasolineReceiver receiver,ItemInfo item)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            // Cancellation is checked once the animation await returns. If cancelled, the
            // animation stops and the item is returned; otherwise the receiver takes the item and
            // the interaction event fires under AnchorId.
            await actionAnimationPlayer.Play(token, mainPlayer);
            if (token.IsCancellationRequested)
            {
                actionAnimationPlayer.Stop();
                ItemService.ReturnItem(item, mainPlayer);
            }
            else
            {
                receiver.Receive(item);
                EventService.TriggerInteract(this.AnchorId, mainPlayer.GetMemberType().ToString());
            }
        }

        public InteractItemProvideType Type => InteractItemProvideType.Fuel;

        /// <summary>
        /// Storage levels of the current receiver, set in CheckInteract and used both for counting
        /// and for taking the item.
        /// </summary>
        private string[] storageLevels = Array.Empty<string>();
        private int[] itemHaveCount = new int[3];

        public bool IsGroup => false;
        
        public string NeedItemId
        {
            get
            {
                if (target == null) return null;
                return "Item_Material_Gasoline_T01";
            }
        }
        public int NeedCount => 1;
        public float EnduranceCost => 0f;

        public string NeedItemId2 => null;
        
        public int NeedCount2 => 0;
        
        public string NeedItemId3 => null;
        
        public int NeedCount3 => 0;
        
        /// <summary>
        /// True on the two named house levels, or whenever the receiver listed storage levels.
        /// </summary>
        public bool UseHomeResource => LevelService.GetCurrentLevelId() == "AnLing_House_L1" || 
                                       LevelService.GetCurrentLevelId() == "AnLing_House_L2" || storageLevels.Length != 0;

        public bool Active => true;

        public int[] HaveCount => this.itemHaveCount;

        /// <summary>
        /// Same slot-filling loop: slot 0 gets the gasoline count, and slot 1 is written for the
        /// null second id before the loop ends. The parameter shadows the field and, unlike
        /// OnInteract, treats null as empty.
        /// </summary>
        public void SetHaveItemCount(string[] storageLevels)
        {
            for (int i = 0; i < 3; i++)
            {
                string itemId;
                switch (i)
                {
                    case 0:
                        itemId = NeedItemId;
                        itemHaveCount[0] = !IsGroup ? 
                            InventoryService.GetInventoryItemCount(itemId, 
                                UseHomeResource ? (storageLevels==null||storageLevels.Length==0) ? 
                                new[]{LevelService.GetCurrentLevelId()} : storageLevels :
                                (storageLevels==null||storageLevels.Length==0) ? null : storageLevels) :
                            InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels);
                        break;
                    case 1:
                        itemId = NeedItemId2;
                        itemHaveCount[1] = !IsGroup ? 
                            InventoryService.GetInventoryItemCount(itemId, 
                                UseHomeResource ? (storageLevels==null||storageLevels.Length==0) ? 
                                    new[]{LevelService.GetCurrentLevelId()} : storageLevels :
                                (storageLevels==null||storageLevels.Length==0) ? null : storageLevels) :
                            InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels);
                        break;
                    case 2:
                        itemId = NeedItemId3;
                        itemHaveCount[2] = !IsGroup ? 
                            InventoryService.GetInventoryItemCount(itemId, 
                                UseHomeResource ? (storageLevels==null||storageLevels.Length==0) ? 
                                    new[]{LevelService.GetCurrentLevelId()} : storageLevels :
                                (storageLevels==null||storageLevels.Length==0) ? null : storageLevels) :
                            InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels);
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

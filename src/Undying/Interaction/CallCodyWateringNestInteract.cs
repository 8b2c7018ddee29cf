/*
 * Lets the player ask Cody to pour water into a nest that has not been checked yet. It also
 * reports the water it needs through IInteractItemProvider. CheckInteract caches the nest on
 * success, clears the cache on refusal, and refreshes the have-counts. NeedItemId depends on that
 * cache, so it is null while no nest is cached. OnCodyInteract acts only on the cached nest and
 * needs at least one dirty water item before Cody is called.
 */
using System;
using System.Threading;
using Undying.Animal;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;

namespace Undying.Interaction
{
    public class CallCodyWateringNestInteract : CallCodyInteractBase, IInteractItemProvider
    {
        private NestBehaviour nestCache;
        private InteractTipGenerator _tipGenerator;

        /// <summary>
        /// One have-count slot per possible required item, filled by SetHaveItemCount and exposed
        /// through HaveCount.
        /// </summary>
        private int[] itemHaveCount = new int[3];

        public override string Description => _tipGenerator.Result;
        
        public override string GetButtonString(IInteractTarget interactTarget)
        {
            // The button ignores the target and always uses the fixed rabbit-hole pour-water
            // interact data, which the description term also uses.
            return InteractService.GetMainPlayerInteractButton("InteractData_PourWater_RabbitHole");
        }

        void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is NestBehaviour champion)
            {
                if (champion.IsChecked)
                {
                    // Clearing the cache here makes NeedItemId report null and makes
                    // OnCodyInteract do nothing.
                    nestCache = null;
                    return false;
                }
                
                nestCache = champion;

                _tipGenerator.MemberType = MemberType.CODY;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_PourWater_RabbitHole");
                
                // Runs after the nest is cached, so slot 0 counts the water item rather than a
                // null id.
                SetHaveItemCount();

                return true;
            }
                
            nestCache = null;
            return false;
        }
        
        protected override void OnCodyInteract(IInteractTarget interactTarget,
            CancellationTokenSource tokenSource)
        {
            // Acts on the nest from the last CheckInteract, not on the target passed in.
            if (nestCache != null)
            {
                // Cody is fetched with GetCody, and the need bubble uses Cody's member type.
                var cody = CharacterService.GetCody();

                if (cody is IPartnerCody partnerCody)
                {
                    // 确认库存道具数量是否足够
                    if (InventoryService.GetInventoryItemCount(NeedItemId) == 0)
                    {
                        DialogueService.ShowNeedItemBubble(cody.GetMemberType(),
                            (1).ToString(),
                            ItemService.GetItemName(NeedItemId));
                        return;
                    }
                    
                    partnerCody.BeCallToWateringNest(nestCache.gameObject);
                }
            }
        }
        
        public InteractItemProvideType Type => InteractItemProvideType.WATER_ITEM;
        public bool IsGroup => false;

        public string NeedItemId
        {
            get
            {
                if (nestCache != null)
                {
                    return "Item_Material_Water_Dirty_T01";
                }

                return null;
            }
        }

        public int NeedCount => 1;
        public float EnduranceCost => 0;
        public string NeedItemId2 => null;
        public int NeedCount2 => 0;
        public string NeedItemId3 => null;
        public int NeedCount3 => 0;
        public bool UseHomeResource => false;
        public bool Active => true;
        public int[] HaveCount => itemHaveCount; 
        
        /// <summary>
        /// Walks slots 0 to 2, and each slot reads its matching NeedItemId property. The count is
        /// stored before the id is tested, so the first empty slot still receives a count, and then
        /// the loop stops. Example with a nest cached: slot 0 counts the dirty water, slot 1 has a
        /// null id and ends the loop. storageLevels only reaches the group lookup, which is not
        /// taken while IsGroup is false.
        /// </summary>
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            for (var i = 0; i < 3; i++)
            {
                var itemId = i == 0 ? NeedItemId : i == 1 ? NeedItemId2 : NeedItemId3;

                itemHaveCount[i] = IsGroup
                    ? InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels)
                    : InventoryService.GetInventoryItemCount(itemId);

                if (string.IsNullOrEmpty(itemId))
                {
                    break;
                }
            }
        }
    }
}

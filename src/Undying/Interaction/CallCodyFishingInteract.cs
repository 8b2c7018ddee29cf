/*
 * Lets the main player send the partner character to fish at a FishingSpotBehaviour, and reports
 * the fishing tool as the required item through IInteractItemProvider. CheckInteract caches the
 * spot, fills the tip generator and refreshes the owned-tool count. OnCodyInteract then reads that
 * cached spot, tests the team's most durable tool against the spot's endurance cost, and only then
 * calls BeCallToFishing. The cache is shared state: OnCodyInteract, NeedItemId and EnduranceCost
 * all depend on CheckInteract having succeeded for the same spot first.
 */
using System.Threading;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter;

namespace Undying.Interaction
{
    using CharService = Undying.Service.CharacterService;
    using ItemService = Undying.Service.ItemService;
    using InventoryService = Undying.Service.InventoryService;
    using DialogueService = Undying.DialogueService;

    public class CallCodyFishingInteract : CallCodyInteractBase, IInteractItemProvider
    {
        /// <summary>
        /// Set only by a successful CheckInteract and cleared for any other target. NeedItemId
        /// returns null while it is unset, but EnduranceCost reads it without a null check.
        /// </summary>
        private FishingSpotBehaviour fishingSpotCache;
        protected override string ButtonString => InteractService.GetPartnerInteractButton("InteractData_Fishing_FishSpot");
        public override string Description => _tipGenerator.Result;

        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            // The generator is created in Start, so Description and CheckInteract depend on Start
            // having run.
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is FishingSpotBehaviour fishSpot)
            {
                fishingSpotCache = fishSpot;
                _tipGenerator.MemberType = MemberType.Undead;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Fishing_FishSpot");
                // Runs after fishingSpotCache is assigned so that NeedItemId resolves to this
                // spot's tool when the counts are filled.
                SetHaveItemCount();
                return true;
            }

            fishingSpotCache = null;
            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is FishingSpotBehaviour)
            {
                // Reads the cached spot rather than the pattern-matched target, so the tool check
                // uses whichever spot CheckInteract saw last.
                var item = InventoryService.FindFirstMostDurableItemFromTeam(fishingSpotCache.ToolItemId);
                // Example: a tool with endurance 3 against a CostEndurance of 5 shows the
                // need-item bubble naming the tool, and the partner is not sent.
                if (item.Endurance < fishingSpotCache.CostEndurance)
                {
                    string tool = ItemService.GetItemName(fishingSpotCache.ToolItemId);
                    DialogueService.ShowNeedItemBubble(MemberType.Undead, tool);
                    return;
                }

                IPartnerCody player = CharService.GetPartnerPlayer() as IPartnerCody;
                // Nothing happens when the partner does not implement IPartnerCody.
                player?.BeCallToFishing(fishingSpotCache.gameObject);
            }
        }

        #region ItemProvider

        /// <summary>
        /// Holds one count per requirement slot. Only slot 0 can hold a real requirement here,
        /// because NeedItemId2 and NeedItemId3 are null.
        /// </summary>
        private readonly int[] itemHaveCount = new int[3];

        public InteractItemProvideType Type => InteractItemProvideType.CallCody;
        public bool IsGroup => false;

        public string NeedItemId => fishingSpotCache == null ? null : fishingSpotCache.ToolItemId;
        public int NeedCount => 1;
        public float EnduranceCost => fishingSpotCache.CostEndurance;
        public string NeedItemId2 => null;
        public int NeedCount2 => 0;
        public string NeedItemId3 => null;
        public int NeedCount3 => 0;

        public bool UseHomeResource => false;
        public bool Active => true;

        public int[] HaveCount => itemHaveCount;
        
        #endregion

        /// <summary>
        /// For up to three slots, reads each slot's id and stores its inventory count. It uses the
        /// group lookup when IsGroup is true, which it never is here, and the plain count
        /// otherwise; storageLevels reaches only the group lookup. The loop stops at the first null
        /// or empty id, but only after that slot's count has been written. With a spot cached, slot
        /// 0 gets the tool count, slot 1 is written from a null id and slot 2 keeps its old value.
        /// With no spot cached, slot 0 is written from null and the loop ends at once.
        /// </summary>
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            for (int i = 0; i < 3; i++)
            {
                string inputItemId;
                switch (i)
                {
                    case 0:
                        inputItemId = NeedItemId;
                        itemHaveCount[0] = IsGroup
                            ? InventoryService.GetInventoryItemCountWithGroupId(inputItemId, storageLevels)
                            : InventoryService.GetInventoryItemCount(inputItemId);
                        break;
                    case 1:
                        inputItemId = NeedItemId2;
                        itemHaveCount[1] = IsGroup
                            ? InventoryService.GetInventoryItemCountWithGroupId(inputItemId, storageLevels)
                            : InventoryService.GetInventoryItemCount(inputItemId);
                        break;
                    case 2:
                        inputItemId = NeedItemId3;
                        itemHaveCount[2] = IsGroup
                            ? InventoryService.GetInventoryItemCountWithGroupId(inputItemId, storageLevels)
                            : InventoryService.GetInventoryItemCount(inputItemId);
                        break;
                    default:
                        inputItemId = null;
                        break;
                }

                if (string.IsNullOrEmpty(inputItemId))
                    break;
            }
        }
    }
}

/*
 * Lets the player ask Cody to water a plant platform that is planted, has no crop and lacks water.
 * CheckInteract applies those three tests, caches the accepted platform and sets the tip text that
 * Description reads. OnCodyInteract first requires Cody's watering ability and enough water in the
 * common inventory. It then hands the platform's entity to Cody.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

namespace Undying.Interaction
{
    public class CallCodyWateringInteract : CallCodyInteractBase
    {
        private PlantPlatformBehaviour _plantPlatformCache;
        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            // The button comes from the platform's watering interact id; other targets get
            // "FirstAction".
            if (interactTarget is IPlantPlatformBehaviour plantPlatform)
            {
                return InteractService.GetPartnerInteractButton(plantPlatform.WateringInteractId);
            }

            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // Any failed test returns false without touching the cache, so a platform accepted
            // earlier stays cached.
            if (interactTarget is PlantPlatformBehaviour champion)
            {
                if (!champion.Planted)
                {
                    return false;
                }

                if (champion.HasCrop)
                {
                    return false;
                }

                if (!champion.LackWater)
                {
                    return false;
                }

                _plantPlatformCache = champion;

                _tipGenerator.MemberType = MemberType.CODY;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_plantPlatformCache.WateringInteractId);

                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget,
            CancellationTokenSource tokenSource)
        {
            if (interactTarget is PlantPlatformBehaviour plantPlatform)
            {
                // A missing ability shows Cody's no-ability bubble before any inventory check
                // runs.
                if (!CodyService.CanWatering)
                {
                    DialogueService.ShowCodyNoAbilityBubble();
                    return;
                }

                // The requirement is read from the cached platform, not from the target passed in.
                // It is 1 while that platform still lacks water, and 0 when nothing is cached or
                // the platform no longer lacks water. With 0, the stock test below always passes.
                var requireWater = _plantPlatformCache != null && _plantPlatformCache.LackWater ? 1 : 0;
                
                // 确认库存道具数量是否足够
                if (InventoryService.GetCommonInventoryItemCountWithGroupId("Water") < requireWater)
                {
                    // The bubble asks for one of the first item of the "Water" group and is spoken
                    // by the main player's member type.
                    DialogueService.ShowNeedItemBubble(CharacterService.MainPlayerMemberType,
                        (1).ToString(),
                        ItemService.GetItemName(ItemService.GetGroupFirstItem("Water")));

                    return;
                }
                
                if (CharacterService.GetPartnerPlayer() is IPartnerCody cody)
                {
                    cody.BeCallToWatering(plantPlatform.Entity);
                }
            }
        }
    }
}

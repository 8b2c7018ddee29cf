/*
 * Lets the main player send the partner to harvest a plant platform or a fish cage. CheckInteract
 * accepts only Harvestable platforms and caches the platform to look up the description term.
 * OnCodyInteract checks the partner's skill for that kind of platform and shows a no-skill notice
 * when the skill is missing; otherwise it calls BeCallToHarvest with the platform's Entity.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;

namespace Undying.Interaction
{
    using CharService = Undying.Service.CharacterService;

    public class CallCodyHarvestInteract : CallCodyInteractBase
    {
        /// <summary>
        /// Written by a successful CheckInteract and read only there to fetch the harvest term.
        /// </summary>
        private IPlantPlatformBehaviour _plantPlatformCache;

        public override string Description => _tipGenerator.Result;
        
        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IPlantPlatformBehaviour plant)
            {
                // The button text comes from each platform's HarvestInteractId, so different
                // platforms can show different labels.
                return InteractService.GetPartnerInteractButton(plant.HarvestInteractId);
            }

            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IPlantPlatformBehaviour plat)
            {
                if (!plat.Harvestable)
                {
                    return false;
                }

                _plantPlatformCache = plat;
                _tipGenerator.MemberType = MemberType.Undead;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_plantPlatformCache.HarvestInteractId);
                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IPlantPlatformBehaviour plant)
            {
                // 判断技能
                if (CharService.GetPartnerPlayer() is IPartnerCody pCody)
                {
                    // Fish cages need the bait skill and every other platform needs the harvest
                    // skill. A missing skill shows the notice for that skill's key and returns
                    // without commanding the partner.
                    if (plant.IsFishCage)
                    {
                        if (!CodyService.CanPlaceBait)
                        {
                            CodyService.ShowNoSkillInformAndBubble("Survival_FishNHunt_Bait");
                            return;
                        }
                    }
                    else
                    {
                        if (!CodyService.CanHarvest)
                        {
                            CodyService.ShowNoSkillInformAndBubble("Survival_Farming_Harvest");
                            return;
                        }
                    }

                    pCody.BeCallToHarvest(plant.Entity);
                }
            }
        }
    }
}

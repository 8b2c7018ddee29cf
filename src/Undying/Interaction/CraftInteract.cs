/*
 * Offers the craft option on craft platforms that are not cook platforms, and queues the player's
 * craft, either alone or together with the partner. CheckInteract fills the tip generator and
 * caches the platform. OnInteract then opens the craft dialog with that platform and whether power
 * will be used. Craft and CraftTogether each check power, overwrite the cached platform from the
 * given GameObject and push a command onto the main player. AssistSkillLimit, CommandId and
 * InteractEffectSend read whichever platform was cached last. Awake registers this component's
 * power-cost lookup with the craft service, and OnDestroy clears it.
 */
using System.Threading;
using System.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying.Interaction
{
    public class CraftInteract : InteractOptionProvider, Actor.IInteractEffectSender
    {
        [SerializeField] 
        private TimelineAnimationPlayerV2 animationPlayer;

        [SerializeField]
        private PlayableDirector craftFoodDirector;

        [SerializeField]
        private PlayableDirector craftToolDirector;

        [SerializeField]
        private PlayableDirector craftMedicineDirector;

        [SerializeField]
        private PlayableDirector useMachineDirector;

        [SerializeField]
        private CraftDatabase craftDatabase;
        
        /// <summary>
        /// Written by CheckInteract (only when it returns true), Craft and CraftTogether, so its
        /// value is whichever platform one of them saw most recently.
        /// </summary>
        private ICraftPlatform _craftPlatformCache;

        private InteractTipGenerator _tipGenerator;

        /// <summary>
        /// Gives an empty string when no platform is cached or when the platform type is neither
        /// Tool nor Medicine.
        /// </summary>
        public string AssistSkillLimit
        {
            get
            {
                if (_craftPlatformCache == null)
                {
                    return string.Empty;
                }

                switch (_craftPlatformCache.PlatformType)
                {
                    case Actor.CraftPlatformType.Tool:
                        return "Craft_Tool_Assist";
                    case Actor.CraftPlatformType.Medicine:
                        return "Craft_Med_Assist";
                    default:
                        return string.Empty;
                }
            }
        }

        public string CommandId => InteractId;

        public override string Description => _tipGenerator.Result;

        /// <summary>
        /// Dereferences the cache directly, so reading this, or CommandId, before any platform has
        /// been cached throws a NullReferenceException.
        /// </summary>
        private string InteractId => _craftPlatformCache.InteractId;

        private void Awake()
        {
            // Registering in Awake lets the craft service compute power costs before this
            // component is ever used for an interaction.
            RegisterServiceImpl();
            _tipGenerator = new InteractTipGenerator();
        }

        private void OnDestroy()
        {
            // Clears the delegate unconditionally, even if another instance registered afterwards,
            // so service cost lookups stop working once this component is destroyed.
            Service.CraftService.GetCraftPowerCostImpl = null;
        }
        
        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is ICraftPlatform craftPlatform)
            {
                return InteractService.GetMainPlayerInteractButton(craftPlatform.InteractId);
            }

            // Targets that are not craft platforms fall back to the generic first-action button.
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // Cook platforms also implement ICraftPlatform, so they are excluded here.
            if (interactTarget.TryCast<ICraftPlatform>(out var craftPlatform) &&
                !interactTarget.TryCast<ICookPlatform>(out _))
            {
                if (craftPlatform.CraftStarted)
                {
                    return false;
                }

                var partnerPlayerCharacter = Service.CharacterService.GetPartnerPlayer();

                if (partnerPlayerCharacter is IPartnerCody partnerPlayer)
                {
                    // The option is hidden when the partner's Work goal target is this platform's
                    // entity.
                    var goalObj = partnerPlayer.GetGoalTarget("Work");
                    if (goalObj is GameObject go)
                    {
                        if (go == craftPlatform.Entity)
                        {
                            return false;
                        }
                    }
                }
                
                // The platform is cached and the tip refreshed only on the accepting path, so a
                // rejected target leaves the previous cache in place.
                _craftPlatformCache = craftPlatform;
                
                _tipGenerator.MemberType = Service.CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_craftPlatformCache.InteractId);

                return true;
            }

            return false;
        }

        public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget.TryCast<ICraftPlatform>(out var platform))
            {
                // Yields once so the dialog opens in a continuation rather than inside the
                // interaction call. Because the method is async void, the caller cannot await it
                // or observe its exceptions.
                await Task.Yield();

                // Power is offered only when world power is not infinite and the platform allows
                // spending it.
                bool costPower = !ElectricityService.InfinitePower && platform.CanCostPower;
                GameUI.Instance.Dialog.Show("Dialog_Craft").SendData(platform, costPower);
            }
        }

        private void RegisterServiceImpl()
        {
            Service.CraftService.GetCraftPowerCostImpl = GetCraftPowerCost;
        }

        public (CraftResult res, string errValue) Craft(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount)
        {
            _craftPlatformCache = craftPlatformObj.GetComponent<ICraftPlatform>();

            if (costPower)
            {
                // The cost is the platform's own figure for this recipe and count. If the platform
                // reports 6 and RemainPower is 5, the method returns RemindPowerNotEnough before
                // any animation or command is set up.
                var craftPowerCost = _craftPlatformCache.GetCraftPowerCost(recipeId, craftCount);
                if (Service.WorldService.RemainPower < craftPowerCost)
                {
                    return (
                        res: CraftResult.RemindPowerNotEnough,
                        errValue: string.Empty
                    );
                }
            }

            var mainPlayer = Service.CharacterService.GetMainPlayer();

            InteractService.GetCraftInteractId(_craftPlatformCache);

            //获取动画
            var craftAnimationType = _craftPlatformCache.CraftAnimationType;
            var dest = _craftPlatformCache.AnlingAnchor;

            // Animation types outside these four cases keep whichever director the player was last
            // given.
            switch (craftAnimationType)
            {
                case Actor.CraftAnimationType.Food:
                    animationPlayer.SetDirector(craftFoodDirector);
                    break;
                case Actor.CraftAnimationType.Tool:
                    animationPlayer.SetDirector(craftToolDirector);
                    break;
                case Actor.CraftAnimationType.Medicine:
                    animationPlayer.SetDirector(craftMedicineDirector);
                    break;
                case Actor.CraftAnimationType.Machine:
                    animationPlayer.SetDirector(useMachineDirector);
                    break;
            }

            animationPlayer.SetAnchor(dest);

            var command = new MainCharacterCraftCommand(mainPlayer, craftPlatformObj,
                mainPlayer, _craftPlatformCache, recipeId, costPower, craftCount, animationPlayer);

            // A command the player refuses is dropped without notice; the result below is
            // NotCrafting whether or not it was pushed.
            if (mainPlayer.CheckCanPushCommand(command))
            {
                mainPlayer.PushCommand(command);
            }

            return (
                res: CraftResult.NotCrafting,
                errValue: string.Empty
            );
        }
        
        public void CraftTogether(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount)
        {
            if (costPower)
            {
                // Unlike Craft, the cost here comes through the craft service delegate, which is
                // this component's GetCraftPowerCost while registered. A shortage returns
                // silently.
                float workCost = Service.CraftService.GetCraftPowerCost(recipeId, craftCount);
                if (Service.WorldService.RemainPower < workCost)
                {
                    return;
                }
            }
            
            var mainPlayer = Service.CharacterService.GetMainPlayer();

            _craftPlatformCache = craftPlatformObj.GetComponent<ICraftPlatform>();
            
            var partner = Service.CharacterService.GetPartnerPlayer();

            // Only an IPartnerCody partner can craft together; with any other partner nothing
            // happens.
            if (partner is IPartnerCody codyPlayer)
            {
                var craftTogetherCommand = new CraftTogetherCommand(mainPlayer, craftPlatformObj,
                    mainPlayer, partner, _craftPlatformCache, recipeId, costPower, craftCount, animationPlayer);
                
                // The main player's acceptance is checked before the partner is called, and the
                // command is pushed only after the partner agrees. The partner is therefore never
                // summoned for a command the main player would refuse.
                if (!mainPlayer.CheckCanPushCommand(craftTogetherCommand))
                {
                    return;
                }

                if (!codyPlayer.BeCallToHelpCraft(craftPlatformObj, recipeId, costPower, craftCount))
                {
                    return;
                }

                mainPlayer.PushCommand(craftTogetherCommand);
            }
        }

        private float GetCraftPowerCost(string recipeId, int craftCount)
        {
            var craftData = craftDatabase.GetData(recipeId);
            // Example: a recipe with _powerCost 2 and craftCount 3 costs 6.
            return craftData._powerCost * craftCount;
        }

        public void InteractEffectSend(int type)
        {
            if (_craftPlatformCache is Actor.IInteractEffectReceiver effectReceiver)
            {
                // The integer is cast straight to InteractEffectType and forwarded only if the
                // cached platform can receive effects.
                var effectType = (InteractEffectType)type;
                effectReceiver.InteractEffectReceive(effectType);
            }
        }
    }
}

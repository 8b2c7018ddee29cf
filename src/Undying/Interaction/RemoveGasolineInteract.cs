/*
 * Lets the main player draw one gasoline item out of an electricity generator. CheckInteract
 * accepts a generator only when its remaining power covers at least one item's worth. OnInteract
 * then queues an interruptable command whose deferred task plays the animation, removes the item
 * and gives it to the team.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Item;
using Undying.Service;

namespace Undying.Interaction
{
    public class RemoveGasolineInteract : InteractOptionProvider
    {
        private const string InteractId = "InteractData_Extract_Gasoline";

        [SerializeField]
        private AnimationPlayer animationPlayer;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton(InteractId);

        public override string Description => LanguageService.GetTranslation(
            InteractService.GetInteractDescriptionTerm(InteractId));
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // Example: with 100 power per item, 250 remaining qualifies and 80 does not.
            if (interactTarget is ElectricityGeneratorBehaviour generator &&
                generator.RemainingPower >= generator.PowerPerItem)
            {
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource _)
        {
            if (interactTarget is ElectricityGeneratorBehaviour generator)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                string key = InteractId;

                CancellationTokenSource tokenSource = new CancellationTokenSource();
                InterruptableGeneralCommand addGasolineCommand =
                    new InterruptableGeneralCommand(mainPlayer, generator.gameObject)
                    {
                        CommandType = key,
                        LazyTask = UniTask.Lazy(() => RemoveGasolineAsync(tokenSource.Token, mainPlayer, generator)),
                        CancelTokenSource = tokenSource
                    };
                if (mainPlayer.CheckCanPushCommand(addGasolineCommand))
                {
                    mainPlayer.PushCommand(addGasolineCommand);
                }
            }
        }

        private async UniTask RemoveGasolineAsync(CancellationToken token,IMainPlayer mainPlayer,
            ElectricityGeneratorBehaviour generator)
        {
            await animationPlayer.Play(token, mainPlayer);

            // A non-null item goes to the team inventory; if the inventory refuses it, the item is
            // dropped in a circle around this object's position.
            ItemInfo item = generator.RemoveGasoline();
            if (!item.Equals(ItemInfo.Null) && !InventoryService.TryReceiveTeamItem(item))
            {
                ItemService.DropItemAtCircleRandom(item, transform.position, 1);
            }
        }
    }
}

/*
 * Offers and applies symptom medicine to Anling. CheckInteract hides it during command choosing
 * and when Anling is missing, cannot use items or is dying. It shows the option only for symptom
 * medicine while the main player is the main-player Anling kind. OnInteract starts HealingAsync,
 * which builds an effect operation from the item's healing effect type and lets AnlingService heal
 * a symptom. The item is spent only on a Healed result.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using Undying.GameCharacter;

namespace Undying
{
    public class AnlingUseMedicineInteract : ItemInteractBase
    {
        public override (bool show, string name) CheckInteract(ItemReference itemRef)
        {
            // Unlike the food interaction, this hides the option during command choosing whoever
            // the main player is.
            if (GameStateService.CurrentGameState == GameState.CommandChoosingBegin)
            {
                return (false, string.Empty);
            }
            var anlingPlayer = CharacterService.GetAnling();

            if (anlingPlayer == null)
            {
                return (false, string.Empty);
            }

            if (!anlingPlayer.CanUseItem)
            {
                return (false, string.Empty);
            }
            if (anlingPlayer.IsDying)
            {
                return (false, string.Empty);
            }
            var itemId = itemRef.ItemId;
            var mainPlayer = CharacterService.GetMainPlayer();
            if (ItemService.CheckIsSymptomMedicine(itemId) && mainPlayer is IMainPlayerAnling)
            {
                var usePrefix = LanguageService.GetTranslation("UI/Inventory/Use");
                return (true, Language.GetTheTranslation("Anling") + " " + usePrefix);
            }
            return (false, string.Empty);
        }

        public override (bool show, bool consumed) OnInteract(ItemReference itemRef)
        {
            var itemId = itemRef.ItemId;
            // The task is not awaited. If it has already completed with NoEffect, the result is
            // shown but not consumed. If it is still pending, consumed is reported before the
            // outcome is known, and the real count change happens inside HealingAsync.
            var healingTask = HealingAsync(itemId, itemRef, this.GetCancellationTokenOnDestroy());
            
            if (healingTask.IsCompleted && healingTask.Result == HealResultType.NoEffect)
            {
                return (true, false);
            }

            return (true, true);
        }

        private async Task<HealResultType> HealingAsync(string itemId, ItemReference itemRef, System.Threading.CancellationToken token)
        {
            var healingEffectType = AnlingService.GetHealingEffectType(itemId);
            // Read for every item: used as the duration of ProlongedDuration and also passed to
            // HealSymptomAsync.
            var time = AnlingService.GetProlongedDurationTimeInHour(itemId);
            EffectOperationBase operation;
            // Each healing effect type picks one operation; RemoveSymptomBuffAndSideEffectBuff
            // maps to RemoveSymptomBuff.
            switch (healingEffectType)
            {
                case HealingEffectType.RemoveSymptomBuffAndAdditionEffectBuff:
                    operation = new RemoveSymptomBuffAndAdditionEffectBuff();
                    break;
                case HealingEffectType.RemoveSymptomBuffAndSideEffectBuff:
                    operation = new RemoveSymptomBuff();
                    break;
                case HealingEffectType.ProlongedDuration:
                    operation = new ProlongedDuration((int)time);
                    break;
                case HealingEffectType.PauseDecline:
                    operation = new PauseDecline();
                    break;
                default:
                    // In an async method this exception is stored in the returned task rather than
                    // thrown at the call.
                    throw new ArgumentOutOfRangeException();
            }
            
            var healingTargetType = AnlingService.GetHealingTargetType(itemId);
            // RandomTarget lets the operation pick its symptom at random; any other target type
            // leaves the choice to the player.
            operation.RandomSelect = healingTargetType == HealingTargetType.RandomTarget;

            var result = await AnlingService.HealSymptomAsync(operation, time, token);

            switch (result)
            {
                case HealResultType.Healed:
                    // Only Healed spends the item. NoEffect keeps it and shows a tip, and any
                    // other result keeps it silently.
                    itemRef.ChangeCount(-1);
                    break;
                case HealResultType.NoEffect:
                    UIService.ShowHudTip(LanguageService.GetTranslation("UI/Symptom/Med/NoEffect"));
                    break;
            }

            return result;
        }
    }
}

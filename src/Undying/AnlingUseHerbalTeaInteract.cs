/*
 * Lets Anling drink herbal tea to shorten a symptom the player picks. CheckInteract shows the
 * option only for the herbal tea item id. OnInteract starts an asynchronous selection and reports
 * the item as consumed at once. The count is actually reduced only after a symptom has been chosen
 * and the shortening applied.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class AnlingUseHerbalTeaInteract : ItemInteractBase
    {
        /// <summary>
        /// Supplies ReduceHour, the number of hours the chosen symptom is shortened by.
        /// </summary>
        [SerializeField] private HerbalTeaConfig herbalTeaConfig;
        public override (bool show, string name) CheckInteract(ItemReference itemRef)
        { 
            if (itemRef.ItemId == "Item_Medicine_HerbalTea_T01")
            {
                var usePrefix = Language.GetTheTranslation("UI/Inventory/Use");
                return (true, Language.GetTheTranslation(nameof(MemberType.Anling)) + " " + usePrefix);
            }
            return (false, string.Empty);
        }

        public override (bool show, bool consumed) OnInteract(ItemReference itemRef)
        {
            // The token is cancelled when this component is destroyed; the result is returned
            // before the selection finishes.
            UseAsync(itemRef, this.GetCancellationTokenOnDestroy()).Forget();
            return (true, true);
        }

        private async UniTask UseAsync(ItemReference itemRef, CancellationToken token)
        {
            var operation = new ReducedDuration(herbalTeaConfig.ReduceHour);
            await AnlingService.WaitSelectEffectAsync(operation,token);
            // A null Target means nothing was chosen, so no effect is applied and the tea is kept.
            if (operation.Target != null)
            {
                // A target that is not a Symptom only logs a warning and keeps the item.
                if (operation.Target is not Symptom symptom)
                {
                    Debug.LogWarning("symptom == null");
                    return;
                }

                operation.Do();
                
                operation.PostOperation();
                
                itemRef.ChangeCount(-1);
            }
        }
    }
}

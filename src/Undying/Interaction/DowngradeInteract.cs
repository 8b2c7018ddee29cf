/*
 * Offers a tap option that lowers the level of an upgradable target and returns materials for the
 * downgrade. OnInteract asks the target for its return materials and opens a downgrade dialog with
 * two confirm callbacks. One callback queues a command on the main player. That command runs
 * MainPlayerDowngradeAsync, which plays a timeline animation, sends its progress to the target,
 * and then either refunds the materials and downgrades the target or gives up on cancel. The other
 * callback passes the job to the partner, but only when the partner is an IPartnerCody.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Random = UnityEngine.Random;
using Undying.Inventory;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;

namespace Undying.Interaction
{
    public class DowngradeInteract : InteractOptionProvider
    {
        [SerializeField] TimelineAnimationPlayerV2 animationPlayer = null;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Downgrade");

        public override bool IsHold => false;

        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Downgrade"));

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // A target qualifies only if it is IUpgradable, has CanDowngrade set and is at level 1
            // or higher; at level 0 or below there is nothing left to remove.
            if (interactTarget is IUpgradable upgradable)
            {
                if (!upgradable.CanDowngrade) return false;
                if (upgradable.GetCurrentLevel() <= 0) return false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is an async void method, so the caller cannot await it. The tokenSource passed in
        /// is not what cancels the work; the main-player confirm path creates its own source.
        /// </summary>
        public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IUpgradable upgradable)
            {
                // Yielding moves the rest of the method to a later continuation, so the dialog
                // opens after the current interact call has returned.
                await Task.Yield();
                ItemMaterial[] returnMaterials = upgradable.GetDowngradeMaterials();
                // Both confirm callbacks capture the same returnMaterials array, so the refund
                // matches exactly what the dialog showed.
                GameUI.Instance.Dialog.Show("Dialog_DowngradePanel").SendData(returnMaterials, new ActionVoidContainer(() => OnAnlingDowngradeConfirm(upgradable, returnMaterials)), new ActionVoidContainer(() => OnCodyDowngradeConfirm(upgradable, returnMaterials)), upgradable.ActorName);
            }
        }

        /// <summary>
        /// UniTask.Lazy defers MainPlayerDowngradeAsync until the command actually runs. The new
        /// token source goes to the command and, through its Token, to the task, so cancelling the
        /// command stops the loop. If CheckCanPushCommand refuses, the command is dropped silently.
        /// </summary>
        private void OnAnlingDowngradeConfirm(IUpgradable upgradable, ItemMaterial[] materials)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            CancellationTokenSource tokenSource = new ();
            DowngradeCommand c = new(mainPlayer, upgradable.Entity, upgradable)
            {
                CommandType = "InteractData_Downgrade",
                LazyTask = UniTask.Lazy(() => MainPlayerDowngradeAsync(mainPlayer, upgradable, tokenSource.Token, materials)),
                CancelTokenSource = tokenSource
            };
            if (mainPlayer.CheckCanPushCommand(c))
            {
                mainPlayer.PushCommand(c);
            }
        }

        private void OnCodyDowngradeConfirm(IUpgradable upgradable, ItemMaterial[] materials)
        {
            // For any other partner type, or no partner, this confirm does nothing.
            if (CharacterService.GetPartnerPlayer() is IPartnerCody codyPartner)
            {
                codyPartner.BeCallToDowngrade(upgradable.Entity, materials);
            }
        }

        private async UniTask MainPlayerDowngradeAsync(IMainPlayer mainPlayer, IUpgradable upgradable, CancellationToken token, ItemMaterial[] materials)
        {
            // The anchor is set before Play, so the animation starts already placed at the target.
            animationPlayer.SetAnchor(upgradable.Anchor);
            animationPlayer.Play(token, mainPlayer);
            if (mainPlayer is ICody)
            {
                animationPlayer.SetSpeed(CodyService.BuildSpeedScale);
            }

            // The reader is null when the target does not implement IProgressReader, so every use
            // below checks for null.
            var reader = upgradable as IProgressReader;

            upgradable.PlayUpgradeSound(true, mainPlayer.GetTransform().position, 1);
            // This runs once per frame and copies animation progress into the target. Cancellation
            // is checked at the top of each pass, so the loop ends at most one frame after the
            // request.
            while (animationPlayer.Playing)
            {
                if (token.IsCancellationRequested) break;
                if (reader != null)
                {
                    reader._Progress = animationPlayer.GetProgress();
                }
                await Task.Yield();
            }

            if (reader != null)
            {
                // Setting -1 resets the target's progress display, whether the run finished or was
                // cancelled.
                reader._Progress = -1f;
            }

            // The refund and the downgrade happen only when the run was not cancelled. A cancelled
            // run plays the sound with false and leaves the level and the inventory unchanged.
            if (!token.IsCancellationRequested)
            {
                foreach (ItemMaterial m in materials)
                {
                    ItemInfo item = ItemService.CreateItemInfo(m.itemId, m.count);
                    // Each material goes to the team inventory first. If the inventory refuses it,
                    // the item is dropped around this component's own position rather than the
                    // player's.
                    if (!InventoryService.TryReceiveTeamItem(item))
                    {
                        ItemService.DropItemAtCircleRandom(item, transform.position);
                    }
                }
                
                // The level is lowered only after all materials have been handed out.
                upgradable.Downgrade();
                upgradable.PlayUpgradeSound(true, mainPlayer.GetTransform().position, 0);
            }
            else
            {
                upgradable.PlayUpgradeSound(false, mainPlayer.GetTransform().position, 0);
            }
        }
    }
}

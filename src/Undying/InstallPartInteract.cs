/*
 * Interaction for installing a part on an IPartOwner target. GetButtonString caches the owner, and
 * Description uses that cache to fetch the localized text of the owner's interact entry.
 * OnInteract opens an item requirement dialog asking for one unit of the part item, with separate
 * confirm callbacks for Anling and Cody. A confirmation installs the part and triggers the
 * interact event.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class InstallPartInteract : InteractOptionProvider
    {
        private IPartOwner _partOwnerCache;

        public override string Description
        {
            get
            {
                // Reads the cached owner, set when the button string is requested.
                var interact = _partOwnerCache != null
                    ? SingletonData.InteractDatabase.GetData(_partOwnerCache.ExpandInteractId)
                    : null;
                if (interact != null)
                {
                    return LanguageService.GetTranslation(interact.Loclizationkey);
                }

                return "增加配方";
            }
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IPartOwner partOwner)
            {
                _partOwnerCache = partOwner;
                return InteractService.GetMainPlayerInteractButton(partOwner.ExpandInteractId);
            }

            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IPartOwner partOwner)
            {
                // Each member's option is enabled by whether that character exists. The consume
                // list pairs the current inventory count of the part with a need of one.
                GameUI.Instance.Dialog.Show("Dialog_ItemRequirement").SendData(
                    ItemRequirementType.EquipmentRepair,
                    CharacterService.GetAnling() != null,
                    CharacterService.GetCody() != null,
                    new ActionVoidContainer(() => OnInstallConfirmed(partOwner, MemberType.Anling)),
                    new ActionVoidContainer(() => OnInstallConfirmed(partOwner, MemberType.Cody)),
                    new List<ConsumeItemData>()
                    {
                        new ConsumeItemData(partOwner.PartItemId, InventoryService.GetInventoryItemCount(partOwner.PartItemId), 1)
                    },
                    interactTarget.GetDialogTitle(), string.Empty);
            }
        }

        private void OnInstallConfirmed(IPartOwner partOwner, MemberType memberType)
        {
            // Resolves the chosen member to a player. Cody may only proceed when CodyService
            // allows independent expansion.
            var player = memberType == MemberType.Anling
                ? CharacterService.GetAnling() as IPlayer
                : CharacterService.GetCody() as IPlayer;
            if (player is ICody && !CodyService.CanIndependentlyExpansion) return;

            // Installation only happens when the chosen player is the main player; otherwise the
            // confirmation does nothing.
            if (player is IMainPlayer)
            {
                partOwner.Install();
                // The event carries the owner's interact id and the name of the member type.
                EventService.TriggerInteract(partOwner.ExpandInteractId, player.GetMemberType().ToString());
            }
        }
    }
}

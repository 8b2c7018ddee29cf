/*
 * Offers the inventory to the main player while the take-care flag is set and the target is a sick
 * partner. Interacting opens the inventory directly, without queuing a command or playing an
 * animation. The button text and description come from the same interaction key.
 */
using UnityEngine;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using Undying;
using I2.Loc;
using Undying.Weather;
using Undying.Service;
using Undying.AI;
using Undying.Actor;
using Undying.Interaction;
using Undying.GameCharacter;

public class TakeCareBagInteract : InteractOptionProvider
{
    [SerializeField]
    private BoolReference inTakeCareState;

    protected override string ButtonString
    {
        get
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_PartnerSick_Inventory");
        }
    }

    public override string Description
    {
        get
        {
            return LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_PartnerSick_Inventory"));
        }
    }

    public override bool CheckInteract(IInteractTarget interactTarget)
    {
        // The flag is checked before the target type, so while it is false no target qualifies.
        if (!inTakeCareState.Value)
        {
            return false;
        }

        if (interactTarget is ISickPartner sickPartner)
        {
            return true;
        }

        return false;
    }

    public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
    {
        if (interactTarget is ISickPartner sickPartner)
        {
            UIService.OpenInventory();
        }
    }
}

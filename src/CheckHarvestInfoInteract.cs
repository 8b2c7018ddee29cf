/*
 * Offers a non-hold "check" interaction on plant platforms, available only while the plant is
 * neither harvestable nor needing water. When triggered, it opens the "Dialog_HarvestTip" dialog
 * with the plant's title, growth progress and remaining days to harvest. CheckInteract gates when
 * the option appears. OnInteract casts the target again on its own, so it does not depend on
 * CheckInteract having run first.
 */
using System.Threading;
using Undying;
using Undying.Interaction;
using Undying.Actor;

public class CheckHarvestInfoInteract : InteractOptionProvider
{
    public override bool IsHold => false;
    public override string Description => LanguageService.GetTranslation("Interact_Check");
    
    private PlantPlatformBehaviour _plantPlatformCache;

    public override string GetButtonString(IInteractTarget interactTarget)
    {
        // Only plant platforms get a looked-up button; every other target gets the fixed string
        // "FirstAction".
        if (interactTarget is IPlantPlatformBehaviour)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_Check");
        }

        return "FirstAction";
    }

    public override bool CheckInteract(IInteractTarget interactTarget)
    {
        if (interactTarget.TryCast(out IPlantPlatformBehaviour plantPlatformBehaviour))
        {
            // A plant that is ready to harvest or waiting for water hides this option, so only a
            // growing, watered plant can be checked.
            if (plantPlatformBehaviour.Harvestable)
            {
                return false;
            }
            if (plantPlatformBehaviour.NeedWater)
            {
                return false;
            }
            
            // The `as` cast gives null when the platform is not the concrete
            // PlantPlatformBehaviour, but true is still returned.
            _plantPlatformCache = plantPlatformBehaviour as PlantPlatformBehaviour;
            return true;
        }

        return false;
    }

    public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
    {
        if (!interactTarget.TryCast(out IPlantPlatformBehaviour plantPlatformBehaviour))
        {
            return;
        }

        // Reads the platform passed in as the argument.
        if (!(plantPlatformBehaviour is PlantPlatformBehaviour plantPlatform))
        {
            return;
        }
        var plantName = plantPlatform.GetDialogTitle();
        var growPercent = plantPlatform.GrowProgress;
        // PlantService works out the remaining days from the plant id, its start time and its
        // current progress.
        var remainDays = PlantService.GetHarvestRemainingDays(plantPlatform.PlantId, plantPlatform.StartTime, plantPlatform.GrowProgress);
        GameUI.Instance.Dialog.Show("Dialog_HarvestTip").SendData(plantName, growPercent, remainDays);
    }
}

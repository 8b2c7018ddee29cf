/*
 * On start, it installs its own check and set functions into HalloweenService and makes sure the
 * blackboard flag exists. It then shows or hides every registered HalloweenElement to match the
 * flag. Setting the flag later stores the new value and refreshes the elements again.
 */
using Undying.GameSystem;
using Undying.Service;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(menuName = "Undying/Systems/MapStyleSystem")]
public class MapStyleSystem : GameSystemBase
{
    [SerializeField]
    bool forceEnableHalloweenStyle;

    protected override void OnMonoStart()
    {
        HalloweenService.CheckHalloweenStyleEnableImpl = CheckHalloweenStyleEnable;
        HalloweenService.SetHalloweenStyleEnableImpl = SetHalloweenStyleEnable;

        // Seeds the flag as false only when it is absent, so a value already on the blackboard is
        // kept.
        if (!BlackboardService.HasPublicBool("HalloweenStyleEnable"))
        {
            BlackboardService.SetPublicBool("HalloweenStyleEnable", false);
        }

        RefreshAllHalloweenElement();
    }

    private bool CheckHalloweenStyleEnable()
    {
        // The inspector flag overrides the blackboard, so elements stay on even after the flag is
        // set to false.
        if (forceEnableHalloweenStyle)
        {
            return true;
        }
        return BlackboardService.GetPublicBool("HalloweenStyleEnable");
    }


    private void SetHalloweenStyleEnable(bool value)
    {
        BlackboardService.SetPublicBool("HalloweenStyleEnable", value);
        RefreshAllHalloweenElement();
    }

    void RefreshAllHalloweenElement()
    {
        bool enableHalloween = HalloweenService.CheckHalloweenStyleEnable();
        foreach (HalloweenElement element in HalloweenElement.Elements)
        {
            if (enableHalloween)
            {
                element.TurnOn();
            }
            else
            {
                element.TurnOff();
            }
        }
    }
}

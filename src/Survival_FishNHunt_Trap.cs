using Undying;
using Undying.Service;
using UnityEngine;

/// <summary>
/// From Start until OnDestroy, each trap put-away event advances one counter on the SkillHandler of
/// the same GameObject; the event's arguments are ignored.
/// </summary>
public class Survival_FishNHunt_Trap : MonoBehaviour
{
    private void Start()
    {
        EventService.Register("CodyPutAwayTrap", OnCodyPutAwayTrap);
    }

    private void OnDestroy()
    {
        EventService.UnRegister("CodyPutAwayTrap", OnCodyPutAwayTrap);
    }

    private void OnCodyPutAwayTrap(object[] args)
    {
        GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalFishNHuntTrap");
    }
}

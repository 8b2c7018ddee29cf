/*
 * The player actions input can trigger; values count up from 0 in declared order, so inserting a
 * member renumbers every one after it.
 */
namespace Undying
{
    public enum MainPlayerInputActionType
    {
        FirstAction,
        SecondAction,
        ThirdAction,
        Shoot,
        Bag,
        Map,
        CheckSkill,
        CheckNote,
        Pause,
        Cancel,
        AimSwitchTarget,
        Rescue,
        CallPartnerHelp,
        Sneak,
        CheckMission,
        CheckMiniMap,
        CodySkill_Whistling,
        AnlingSkill_Whistling,
        TryLockOn,
        AimSwitchTarget_ConsoleOnly,
        AICommand
    }
}

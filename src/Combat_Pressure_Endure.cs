/*
 * On each OnPerHalfHour call, counts "CodyHide" if Cody is at a hide point and "CodyStay" if
 * StayHome is set; both can count in the same call.
 */
using UnityEngine;
using Undying;
using Undying.GameCharacter;

public class Combat_Pressure_Endure : MonoBehaviour
{
    public void OnPerHalfHour()
    {
        if (CodyService.CheckCodyInHidePoint())
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyHide");
        }
        if (CodyService.StayHome)
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyStay");
        }
    }
}

/*
 * Reports true while the partner, seen as ICody, is at a hide point, and false once it has left;
 * the flag is updated on each physics step.
 */
using UnityEngine;
using Undying;
using Undying.GameCharacter;

public class NeedOutSensor : AIBasicSensor
{
    [SerializeField]
    private NeedHideSensor needHideSensor;
    [SerializeField]
    private EnemySensor enemySensor;
    private bool needOut;

    public override bool Value
    {
        get
        {
            return needOut;
        }
    }

    private void FixedUpdate()
    {
        ICody cody = Undying.Service.CharacterService.GetPartnerPlayer() as ICody;
        // If the partner is missing or is not an ICody, needOut keeps its last value.
        if (cody != null)
        {
            if (cody.CheckInHidePoint())
            {
                needOut = true;
                return;
            }
            if (needOut)
            {
                needOut = false;
            }
        }
    }
}

/*
 * Reports whether the partner must hide and, when it must, picks a hide point for the "KeepSafe"
 * goal. Each physics step recomputes the flag from the virus state and the fight sensor. It
 * searches nearby colliders for a hide point only when no KeepSafe target is set yet.
 */
using UnityEngine;
using Undying;
using Undying.Actor;

public class NeedHideSensor : AIBasicSensor
{
    [SerializeField]
    private FightSensor fightSensor;
    private bool needHide;

    public override bool Value
    {
        get
        {
            return needHide;
        }
    }

    private void FixedUpdate()
    {
        IPartner partner = Undying.Service.CharacterService.GetPartnerPlayer();
        if (partner == null)
        {
            // With no partner, the previous value of needHide is kept rather than reset.
            return;
        }
        needHide = CheckNeedHide(partner);
        // An existing KeepSafe target is left in place; this sensor only ever sets the target and
        // never clears it.
        if (needHide && Agent.GetGoalTarget("KeepSafe") == null)
        {
            HidePointBehaviour hidePoint = SearchSurroundingHidePoint();
            if (hidePoint != null)
            {
                Agent.SetGoalTarget("KeepSafe", hidePoint.gameObject);
            }
        }
    }

    private HidePointBehaviour SearchSurroundingHidePoint()
    {
        float radius = searchRaidus;
        // Each overlapped collider is checked in turn; the first one carrying a hide point is returned.
        int count = Physics.OverlapSphereNonAlloc(transform.position, radius, _tempCollider, Undying.Constants.GameConstants.ACTOR_LAYER_MASK);
        if (count == 0)
        {
            return null;
        }
        // Results are not sorted by distance here, so the chosen hide point is not necessarily the
        // nearest one.
        for (int i = 0; i < count; i++)
        {
            if (_tempCollider[i].TryGetComponent<HidePointBehaviour>(out HidePointBehaviour hidePoint))
            {
                return hidePoint;
            }
        }
        return null;
    }

    private bool CheckNeedHide(IPartner partner)
    {
        // Both must hold: a virus state other than None and an active fight.
        if (MotherStateService.GetAnlingVirusState() != AnlingVirusState.None && fightSensor.InFightState)
        {
            return true;
        }
        return false;
    }

    [SerializeField]
    private float searchRaidus = 5f;
    /// <summary>
    /// Fixed buffer of 16; when more colliders overlap, the extra ones are not seen by the search.
    /// </summary>
    private Collider[] _tempCollider = new Collider[16];
}

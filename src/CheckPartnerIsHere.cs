/*
 * Fires inspector-assigned events when a collider belonging to the Cody member enters or leaves
 * this object's trigger.
 */
using Undying;
using Undying.GameCharacter.Player;
using UnityEngine;
using UnityEngine.Events;

public class CheckPartnerIsHere : MonoBehaviour
{
    [SerializeField]
    UnityEvent OnPartnerEnter;

    [SerializeField]
    UnityEvent OnPartnerExit;

    void OnTriggerEnter(Collider other)
    {
        if (CheckIsPartner(other))
        {
            OnPartnerEnter.Invoke();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (CheckIsPartner(other))
        {
            OnPartnerExit.Invoke();
        }
    }

    bool CheckIsPartner(Collider other)
    {
        // Only counts colliders whose own GameObject has an IPlayer component, because
        // TryGetComponent does not search parents.
        if (other.TryGetComponent<IPlayer>(out var player)
            && player.GetMemberType() == MemberType.Cody)
        {
            return true;
        }
        return false;
    }
}

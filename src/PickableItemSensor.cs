/*
 * Finds the first active object on the "Actor" layer within radius of a given point that carries
 * an IPickable component, and returns that pickable's Entity. The search uses radius, not
 * pickableSearchRadius. OverlapSphere results are not ordered by distance, so the match returned
 * need not be the nearest.
 */
using UnityEngine;
using Undying;
using Undying.Actor;

public class PickableItemSensor : MonoBehaviour
{
    private void Awake()
    {
    }

    public bool SearchGroundItem(Vector3 startPos, out GameObject _pickableItem)
    {
        _pickableItem = null;
        var colliders = Physics.OverlapSphere(startPos, radius, LayerMask.GetMask("Actor"));
        foreach (var c in colliders)
        {
            IPickable pick;
            // activeSelf checks only the collider's own GameObject, not its parents.
            if (c != null && c.gameObject.activeSelf
                && c.TryGetComponent(out pick))
            {
                _pickableItem = pick.Entity;
                return true;
            }
        }

        return false;
    }

    [SerializeField] public float pickableSearchRadius = 5f;
    [SerializeField] public float radius = 5f;
}

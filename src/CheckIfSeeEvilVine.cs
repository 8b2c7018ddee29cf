/*
 * Succeeds when a collider on the Actor layer within 5 units of this object has an IHurtBox whose
 * owner is active and is an EvilVineBehaviour; otherwise it fails.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class CheckIfSeeEvilVine : Conditional
{
    /// <summary>
    /// Fixed buffer of 8, so at most 8 colliders are inspected per update and further hits in range
    /// are not seen.
    /// </summary>
    private readonly Collider[] _overLapResults = new Collider[8];
    private LayerMask _evilVineLayerMask;

    public override void OnStart()
    {
        _evilVineLayerMask = LayerMask.GetMask(new string[] { "Actor" });
    }

    public override TaskStatus OnUpdate()
    {
        int hitCount = Physics.OverlapSphereNonAlloc(transform.position, 5f, _overLapResults, (int)_evilVineLayerMask);

        if (hitCount > 0)
        {
            for (int i = 0; i < hitCount; i++)
            {
                // Colliders without an IHurtBox are skipped, and the first matching owner ends the
                // scan.
                if (_overLapResults[i].TryGetComponent<IHurtBox>(out IHurtBox outBox))
                {
                    if (outBox.Owner.IsActive && outBox.Owner is EvilVineBehaviour)
                    {
                        return TaskStatus.Success;
                    }
                }
            }
        }

        return TaskStatus.Failure;
    }
}

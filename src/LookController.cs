using UnityEngine;

/// <summary>
/// Turns a character's head toward the object it aims at while looking is enabled, and back to
/// rest when it is not.
/// </summary>
public class LookController : MonoBehaviour
{
    [SerializeField]
    private Transform head;

    [SerializeField]
    private float turnSpeed = 8f;

    public bool LookEnable { get; set; }

    public GameObject AimTarget { get; set; }

    private void LateUpdate()
    {
        var lookHead = head != null ? head : transform;
        Quaternion target = lookHead.parent != null ? lookHead.parent.rotation : Quaternion.identity;
        if (LookEnable && AimTarget != null)
        {
            Vector3 direction = AimTarget.transform.position - lookHead.position;
            if (direction.sqrMagnitude > 0.0001f)
            {
                target = Quaternion.LookRotation(direction);
            }
        }
        lookHead.rotation = Quaternion.Slerp(lookHead.rotation, target, Mathf.Clamp01(turnSpeed * Time.deltaTime));
    }
}

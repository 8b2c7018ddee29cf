/*
 * Copies only the follow target's yaw onto this transform every frame, keeping its own pitch and
 * roll.
 */
using UnityEngine;

public class CameraRotationFollower : MonoBehaviour
{
    [SerializeField]
    private Transform followTarget;

    void Update()
    {
        var euler = this.transform.eulerAngles;
        euler.y = this.followTarget.transform.eulerAngles.y;
        this.transform.eulerAngles = euler;
    }
}

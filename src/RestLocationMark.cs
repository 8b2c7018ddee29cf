/*
 * Rotates the arrow so that its local right axis points along the given direction vector.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class RestLocationMark : MonoBehaviour
{
    [SerializeField]
    private Transform arrow;

    [SerializeField]
    private Image icon;

    public void SetArrowRotatation(Vector3 target)
    {
        arrow.transform.localRotation = Quaternion.FromToRotation(Vector3.right, target);
    }
}

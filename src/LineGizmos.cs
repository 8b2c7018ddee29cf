/*
 * Treats the anchors as a polyline: Distance sums the lengths of consecutive segments and the
 * editor gizmo draws those same segments. A null array or fewer than two anchors gives 0 and draws
 * nothing.
 */
using UnityEngine;

public class LineGizmos : MonoBehaviour
{
    [SerializeField]
    private Transform[] anchors;

    public float Distance
    {
        get 
        {
            if (anchors == null)
            {
                return 0;
            }

            if (anchors.Length < 2)
            {
                return 0;
            }

            float distance = 0;
            // Example: three anchors at x = 0, 3 and 7 give segments of 3 and 4, so Distance is 7.
            for (int i = 0; i < anchors.Length - 1; i++)
            {
                distance += Vector3.Distance(anchors[i].position, anchors[i + 1].position);
            }

            return distance;
        }
    }

    private void OnDrawGizmos()
    {
        if (anchors == null)
        {
            return;
        }

        if (anchors.Length < 2)
        {
            return;
        }

        for (int i = 0; i < anchors.Length - 1; i++)
        {
            Gizmos.DrawLine(anchors[i].position, anchors[i+1].position);
        }
    }
}

/*
 * Draws a projectile trajectory with a LineRenderer. It places the 2D arc points from
 * ProjectileMath in the local Y–Z plane and turns the object to face the launch direction. The
 * line color switches to errorColor when the shot is invalid.
 */
using UnityEngine;

public class ProjectileArc : MonoBehaviour
{
    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        // Captured once so that a valid shot can restore the original color.
        initialColor = lineRenderer.material.color;
    }

    [SerializeField]
    private int iterations = 20;

    [SerializeField]
    private Color errorColor;

    private Color initialColor;

    private LineRenderer lineRenderer;

    public void UpdateArc(float speed, float distance, float gravity, float angle,
    Vector3 direction, bool valid)
    {
        Vector2[] arcPoints =
        ProjectileMath.ProjectileArcPoints(iterations, speed, distance, gravity, angle);

        Vector3[] points = new Vector3[arcPoints.Length];
        for (int i = 0; i < arcPoints.Length; i++)
        {
            points[i] = new Vector3(0, arcPoints[i].y, arcPoints[i].x);
        }
        lineRenderer.positionCount = arcPoints.Length;
        lineRenderer.SetPositions(points);

        this.transform.rotation = Quaternion.LookRotation(direction);

        lineRenderer.material.color = valid ? initialColor : errorColor;
    }
}

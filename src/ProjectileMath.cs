/*
 * Closed-form projectile formulas, working in radians, for launch angle, launch speed, flight time
 * and sampled arc points.
 */
using UnityEngine;

public static class ProjectileMath
{
    // return true if launch angle is possible
    public static bool LaunchAngle(float speed, float distance, float yOffset,
    float gravity, out float angle0, out float angle1)
    {
        angle0 = angle1 = 0;
        float speed2 = speed * speed;
        float speed4 = Mathf.Pow(speed, 4);
        // gravity2 is g(g·d² + 2·y·v²); if it exceeds v⁴ the square root would be imaginary, so no
        // angle reaches the target at this speed.
        float gravity2 = gravity * (gravity * (distance * distance)
        + 2 * yOffset * speed2);
        if (gravity2 > speed4)
        {
            // The target is too far away
            return false;
        }
        float underTheSqrt = Mathf.Sqrt(speed4 - gravity2);
        // angle0 is the high lob and angle1 the flat shot; with v=10, g=10, d=10 and y=0 the root
        // is 0, so both are atan(1) = 45°.
        angle0 = Mathf.Atan((speed2 + underTheSqrt) / (gravity * distance));
        angle1 = Mathf.Atan((speed2 - underTheSqrt) / (gravity * distance));
        return true;
    }
    public static float LaunchSpeed(float distance, float yOffset,
        float gravity, float angle)
    {
        return distance * Mathf.Sqrt(gravity) * Mathf.Sqrt(1 / Mathf.Cos(angle))
        / Mathf.Sqrt(2 * distance * Mathf.Sin(angle) +
        2 * yOffset * Mathf.Cos(angle));
    }
    public static float TimeOfFlight(float speed, float angle, float yOffset,
    float gravity)
    {
        float v0y = speed * Mathf.Sin(angle);
        return (v0y + Mathf.Sqrt(v0y * v0y + 2 * gravity * yOffset)) / gravity;
    }

    public static Vector2[] ProjectileArcPoints(int iterations, float speed,
    float distance, float gravity, float angle)
    {
        // Samples iterations+1 evenly spaced x values from 0 to distance and computes each height
        // from the time needed to cover that horizontal distance.
        float step = distance / iterations;
        float angleInRadians = angle;
        Vector2[] arcArray = new Vector2[iterations + 1];
        for (int i = 0; i <= iterations; i++)
        {
            float x = step * i;
            float t = x / (speed * Mathf.Cos(angleInRadians));
            float y = -0.5f * gravity * t * t + speed * Mathf.Sin(angleInRadians) * t;
            Vector2 point = new Vector2(x, y);
            arcArray[i] = point;
        }
        return arcArray;
    }
}

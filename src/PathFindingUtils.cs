using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Empty component; its static helper steps an agent along a computed path.
/// </summary>
public class PathFindingUtils : MonoBehaviour
{
    /// <summary>
    /// Moves the agent one step of speed * deltaTime toward its next corner on the way to the
    /// destination, turning rotation toward the step. The path is recomputed only when the
    /// destination moves more than 0.1 m. True once within stopDistance of the path's end.
    /// </summary>
    public static bool MoveToward(NavMeshAgent agent, Vector3 position, Vector3 destination, float speed,
        float deltaTime, float stopDistance, ref Undying.PathInfo pathInfo, ref Quaternion rotation)
    {
        if (agent == null || !agent.isActiveAndEnabled)
        {
            return false;
        }

        if (Vector3.Distance(destination, pathInfo.Destination) > 0.1f && agent.CalculatePath(destination, pathInfo.Path))
        {
            agent.ResetPath();
            pathInfo.Destination = destination;
            pathInfo.CornerCount = pathInfo.Path.GetCornersNonAlloc(pathInfo.Corners);
            agent.SetPath(pathInfo.Path);
        }

        Vector3 toward = agent.steeringTarget - position;
        Vector3 direction = toward.normalized;
        float dis = Mathf.Min(speed * deltaTime, toward.magnitude);
        agent.Move(direction * dis);
        direction.y = 0f;
        if (direction.magnitude > 0f)
        {
            rotation = Quaternion.RotateTowards(rotation, Quaternion.LookRotation(direction, Vector3.up), 360f * deltaTime);
        }

        bool arrived = Vector3.Distance(agent.transform.position, pathInfo.PathEndPos) < stopDistance;
        if (arrived)
        {
            agent.ResetPath();
        }
        return arrived;
    }
}

/*
 * Finds a point on the NavMesh away from nearby zombies. The escape direction is the normalized
 * sum of horizontal unit vectors pointing from each IZombie on the Enemy layer within SafeRadius
 * toward the center. The tool then tries five distances along that direction and takes the first
 * one whose complete NavMesh path is not much longer than the straight line. Buffers are allocated
 * once and reused across calls.
 */
using UnityEngine;
using UnityEngine.AI;
using Undying;
using Undying.Actor;
using Undying.Service;

/// <summary>
/// 建议获取逃离方向的工具类
/// </summary>
public class SafePositionTool
{
    /// <summary>
    /// 最小安全半径
    /// </summary>
    const float SafeRadius = 5f;

    /// <summary>
    /// 用于碰撞检测的数组
    /// </summary>
    Collider[] zombieColliderArray;

    /// <summary>
    /// 用于存储路径拐线
    /// </summary>
    Vector3[] corners;

    /// <summary>
    /// 用于计算路径的NavMesh路线
    /// </summary>
    NavMeshPath navMeshPath;

    /// <summary>
    /// 最小安全距离
    /// </summary>
    float baseLength;

    LayerMask enemyLayer;

    public SafePositionTool(float minMoveDistance)
    {
        // At most 16 enemy colliders and 16 path corners are read per query, because the non-alloc
        // calls fill no more than the array length.
        zombieColliderArray = new Collider[16];
        corners = new Vector3[16];
        navMeshPath = new NavMeshPath();
        baseLength = minMoveDistance;
        enemyLayer = LayerMask.GetMask("Enemy");
    }

    public bool Find(Vector3 center, out Vector3 position)
    {
        return CalculateSafePosition(center, out position);
    }

    bool CalculateSafePosition(Vector3 center, out Vector3 position)
    {
        var dir = GetSafeDirection(center);
        position = center;
        // No enemies, or enemies whose directions cancel out, give a zero direction, and the
        // center itself is returned as safe.
        if (dir == Vector3.zero)
        {
            return true;
        }

        var success = false;
        var addMoveLength = 0.5f;
        // Distances are baseLength + 0.5·i, so with baseLength 1 they are 1, 1.5, 2, 2.5 and 3. A
        // distance of 1.5 is accepted only if its path is shorter than 2. If all five fail, the
        // result is false and position is left at the center.
        for (var i = 0; i < 5; i++)
        {
            var moveLength = baseLength + addMoveLength * i;
            var pos = center + dir * moveLength;
            if (NavMesh.CalculatePath(center, pos, 1, navMeshPath) && navMeshPath.status == NavMeshPathStatus.PathComplete)
            {
                var count = navMeshPath.GetCornersNonAlloc(corners);
                var pathLength = CalculatePathLength(corners, count);
                if (pathLength < moveLength + 0.5f)
                {
                    position = pos;
                    success = true;
                    break;
                }
            }
        }

        return success;
    }

    Vector3 GetSafeDirection(Vector3 center)
    {
        var count = Physics.OverlapSphereNonAlloc(center, SafeRadius, zombieColliderArray, enemyLayer);
        var dir = Vector3.zero;
        for (var i = 0; i < count; i++)
        {
            if (zombieColliderArray[i].gameObject.TryGetComponent<IZombie>(out _))
            {
                var enemyPosition = zombieColliderArray[i].transform.position;
                var enemyDir = center - enemyPosition;
                enemyDir.y = 0;
                var normalized = enemyDir.normalized;
                dir += normalized;
            }
        }

        if (dir.magnitude != 0)
        {
            dir.Normalize();
        }

        return dir;
    }

    float CalculatePathLength(Vector3[] corners, int count)
    {
        var length = 0f;

        // Sums the segment lengths between consecutive corners, so fewer than two corners give 0.
        for (var i = 1; i < count; i++)
        {
            length += (corners[i] - corners[i - 1]).magnitude;
        }

        return length;
    }
}

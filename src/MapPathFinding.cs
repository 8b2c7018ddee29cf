/*
 * Runs A*-style searches in two forms: over LocationSlot nodes linked by neighbour lists with
 * straight-line distance costs, and over an int grid with unit steps in four directions. Both keep
 * cost-so-far and came-from tables. Whenever a cheaper cost is found, the node is enqueued with
 * priority equal to cost plus an estimate to the goal. The search stops when the goal is dequeued,
 * and the path is rebuilt by walking came-from back to start. Each returns the path from start to
 * goal inclusive, or null when the goal was never reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying;
using UnityEngine;

public class MapPathFinding
{
    public static List<LocationSlot> FindPath(LocationSlot start, LocationSlot goal)
    {
        // 初始化优先队列和访问记录
        var queue = new PriorityQueue<LocationSlot>();
        queue.Enqueue(start, 0);

        var cameFrom = new Dictionary<LocationSlot, LocationSlot>();
        // The start maps to itself; that entry ends the backward walk when the path is rebuilt.
        cameFrom[start] = start;

        var costSoFar = new Dictionary<LocationSlot, float>();
        costSoFar[start] = 0;

        // 开始搜索
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (current == goal)
                break;

            foreach (var next in current.neighbour)
            {
                float newCost = costSoFar[current] + Vector3.Distance(current.transform.position, next.transform.position);
                // A node is enqueued again when a cheaper route appears. Older queue entries are
                // not removed, so a node can be dequeued and expanded more than once.
                if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
                {
                    costSoFar[next] = newCost;
                    float priority = newCost + Vector3.Distance(next.transform.position, goal.transform.position);
                    queue.Enqueue(next, priority);
                    cameFrom[next] = current;
                }
            }
        }

        // 构建路径
        List<LocationSlot> path = null;
        // The goal enters cameFrom as soon as it is discovered. When start equals goal, the loop
        // below is skipped and the path is just [start].
        if (cameFrom.ContainsKey(goal))
        {
            path = new List<LocationSlot>();
            LocationSlot current = goal;
            while (current != start)
            {
                path.Add(current);
                current = cameFrom[current];
            }
            path.Add(start);
            path.Reverse();
        }

        return path;
    }

    /// <summary>
    /// The four axis-aligned unit offsets; no diagonal moves.
    /// </summary>
    static Vector2Int[] _neighborOffset = { new Vector2Int(0, 1), new Vector2Int(0, -1), new Vector2Int(-1, 0), new Vector2Int(1, 0) };
    public static List<Vector2Int> FindPath(int[,] graph, Vector2Int start, Vector2Int goal)
    {
        // 初始化优先队列和访问记录
        var queue = new PriorityQueue<Vector2Int>();
        queue.Enqueue(start, 0);

        var cameFrom = new Dictionary<Vector2Int, Vector2Int>();
        cameFrom[start] = start;

        var costSoFar = new Dictionary<Vector2Int, int>();
        costSoFar[start] = 0;
        // The first dimension is x and the second is y, so cells are read as graph[x, y].
        var col = graph.GetLength(0);
        var row = graph.GetLength(1);
        // 开始搜索
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (current == goal)
                break;

            foreach (var offset in _neighborOffset)
            {
                var next = current + offset;
                //是否在数组内
                if (next.x >= 0 && next.x < col && next.y >= 0 && next.y < row)
                {
                    // Cells holding 0 are impassable; the start cell itself is not checked.
                    if (graph[next.x, next.y] == 0) continue;
                    //可以行进的区域

                    var nextloc = next;
                    // Every step costs 1.
                    int newCost = costSoFar[current] + 1;

                    //下一格并没有记录过，或者记录的值大于当前值

                    if (!costSoFar.ContainsKey(nextloc) || newCost < costSoFar[nextloc])
                    {
                        costSoFar[nextloc] = newCost;
                        // For example, a cell 3 steps from start and 4 cells along one axis from
                        // the goal gets priority 3 + 4 = 7.
                        int priority = newCost + ManDist(nextloc, goal);
                        queue.Enqueue(nextloc, priority);
                        cameFrom[nextloc] = current;
                    }
                }
            }
        }

        // 构建路径
        List<Vector2Int> path = null;
        if (cameFrom.ContainsKey(goal))
        {
            path = new List<Vector2Int>();
            Vector2Int current = goal;
            while (current != start)
            {
                path.Add(current);
                current = cameFrom[current];
            }
            path.Add(start);
            path.Reverse();
        }

        return path;
    }
    /// <summary>
    /// Returns the straight-line length between the cells truncated to an int. (0,0) to (3,4) gives
    /// 5, and (0,0) to (1,1) gives 1.
    /// </summary>
    static int ManDist(Vector2Int src,Vector2Int dst)
    {
        return (int)(src - dst).magnitude;
    }
}

/*
 * Draws a route across the map as one pooled segment object per step between consecutive path
 * points. Refresh grows the pool as needed, places each segment midway between its two points and
 * rotates it to the step's direction. When the direction turns, it tells the previous segment
 * which way it bends. The last direction lives in a static field, so it is shared by every
 * instance and carries over between Refresh calls, and OutOfArea and InArea recolor the whole
 * pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    // 两地之间路的显示
    public class MapPathView : MonoBehaviour
    {
        /// <summary>
        /// Pooled segments: the pool only grows, and surplus ones are deactivated rather than
        /// destroyed.
        /// </summary>
        List<GameObject> _segments = new List<GameObject>();

        [SerializeField]
        LineRenderer lineRenderer;

        [SerializeField]
        GameObject lineSegmentPrefab;

        public enum MovedDirection
        {
            right,
            left,
            up,
            down,
        }

        /// <summary>
        /// Read at the start of each step to detect a turn, then set to the step's own direction.
        /// </summary>
        public static MovedDirection _lastDirection;
        public MovedDirection _currentDirection;

        /// <summary>
        /// path must hold at least pathLength points; a path of 4 points makes 3 segments.
        /// </summary>
        public void Refresh(Vector3[] path, int pathLength, Dialog_Map2.Selection selection, Dictionary<Vector2Int, MapTileView> s)
        {
            //create or modify lineSegment
            int segementCount = pathLength - 1;
            // In view mode no segments are created, and the loop below hides all existing ones.
            while (_segments.Count < segementCount && !Dialog_Map2.isViewMode)
            {
                var lineSegmentObj = Instantiate(lineSegmentPrefab, transform);
                _segments.Add(lineSegmentObj);
            }

            for (int i = 0; i < _segments.Count; i++)
            {
                var segment = _segments[i];
                if (i < pathLength - 1 && !Dialog_Map2.isViewMode)
                {
                    segment.SetActive(true);
                    var minPoint = path[i];
                    var maxPoint = path[i + 1];

                    bool isMax = false;

                    // The selected cell's type styles every segment alike: one look for an empty
                    // cell, another for a dungeon or city.
                    if(selection.cellType == Dialog_Map2.CellType.Empty)
                    {
                        segment.GetComponent<LineSegement>().ToEmpty ();
                    }
                    else if (selection.cellType != Dialog_Map2.CellType.Empty)
                        segment.GetComponent<LineSegement>().ToDungeonOrCity ();

                    // 判断连接点。I型连接点无需判断
                    // 判断原行进方向
                    if (i > 0)
                    {
                        // Only the first segment is marked with isMax, so Passed(true) goes to
                        // segment 0 and Passed(false) to later ones; the last segment is never
                        // marked passed here.
                        if (i == 1)
                            isMax = true;

                        _segments[i - 1].GetComponent<LineSegement>().Passed(isMax);
                    }

                    // 设置segment绘制位置
                    segment.transform.localPosition = Vector3.Lerp(minPoint, maxPoint, 0.5f);

                    // 确定方向
                    if (maxPoint.x - minPoint.x > 0)
                    {
                        // Horizontal movement is tested before vertical, so a step that changes
                        // both x and y counts as horizontal, and a step between equal points
                        // changes nothing; _currentDirection keeps the previous step's direction,
                        // not this one.
                        _currentDirection = _lastDirection;
                        if (_lastDirection == MovedDirection.up)
                        {
                            // Turn example: moving up then right bends the previous segment right,
                            // while down then right bends it left. The i > 0 guard skips this for
                            // the first segment, whose previous direction comes from an earlier
                            // call.
                            if (i > 0)
                                _segments[i - 1].GetComponent<LineSegement>().PassToRight(isMax);
                        }
                        else if (_lastDirection == MovedDirection.down)
                        {
                            if (i > 0)
                                _segments[i - 1].GetComponent<LineSegement>().PassToLeft(isMax);
                        }
                        segment.transform.eulerAngles = new Vector3(0, 0, 0);
                        _lastDirection = MovedDirection.right;
                    }
                    else if (maxPoint.x - minPoint.x < 0)
                    {
                        _currentDirection = _lastDirection;
                        if (_lastDirection == MovedDirection.up)
                        {
                            if (i > 0)
                                _segments[i - 1].GetComponent<LineSegement>().PassToLeft(isMax);
                        }
                        else if (_lastDirection == MovedDirection.down)
                        {
                            if (i > 0)
                                _segments[i - 1].GetComponent<LineSegement>().PassToRight(isMax);
                        }
                        segment.transform.eulerAngles = new Vector3(0, 0, 180);
                        _lastDirection = MovedDirection.left;
                    }
                    else if (maxPoint.y - minPoint.y > 0)
                    {
                        _currentDirection = _lastDirection;
                        // Going up after moving right bends the previous segment left; after
                        // moving left it bends right.
                        if (_lastDirection == MovedDirection.right)
                        {
                            if(i > 0)
                                _segments[i - 1].GetComponent<LineSegement>().PassToLeft(isMax);
                            
                        }
                        else if (_lastDirection == MovedDirection.left)
                        {
                            if (i > 0)
                                _segments[i - 1].GetComponent<LineSegement>().PassToRight(isMax);
                        }
                            
                        _lastDirection = MovedDirection.up;
                        segment.transform.eulerAngles = new Vector3(0, 0, 90);
                    }
                    else if (maxPoint.y - minPoint.y < 0)
                    {
                        _currentDirection = _lastDirection;
                        // Going down mirrors going up: after right it bends right, after left it
                        // bends left.
                        if (_lastDirection == MovedDirection.right)
                        {
                            if (i > 0)
                                _segments[i - 1].GetComponent<LineSegement>().PassToRight(isMax);
                        }
                        else if (_lastDirection == MovedDirection.left)
                        {
                            if (i > 0)
                                _segments[i - 1].GetComponent<LineSegement>().PassToLeft(isMax);
                        }
                            
                        _lastDirection = MovedDirection.down;
                        segment.transform.eulerAngles = new Vector3(0, 0, -90);
                    }

                }
                else
                {
                    segment.SetActive(false);
                }
            }
        }

        public void OutOfArea()
        {
            // Recolors every pooled segment, including hidden ones.
            foreach (var segment in _segments)
            {
                segment.GetComponent<LineSegement>().TurnRed();
            }
        }

        public void InArea()
        {
            // Restores the normal color on every pooled segment.
            foreach (var segment in _segments)
            {
                segment.GetComponent<LineSegement>().TurnWhite();
            }
        }
    }
}

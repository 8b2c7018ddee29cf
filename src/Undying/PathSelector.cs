/*
 * Holds several Bezier paths with an index that selects the active one, plus two inspector buttons
 * that edit the active path. ReversePath reads every anchor together with its neighbouring control
 * points into tuples, reverses their order and writes them back with the control points swapped,
 * logging all points before and after. SetNormal sets every anchor's normal angle to zero.
 */
using System;
using System.Linq;
using System.Text;
using PathCreation;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Undying
{
    public class PathSelector : MonoBehaviour
    {
        [SerializeField] private PathCreator[] paths;

        /// <summary>
        /// The setter below accepts any value; only this inspector attribute keeps the index
        /// non-negative, and GetPath indexes the array directly.
        /// </summary>
        [SerializeField, MinValue(0)] private int currentPathIndex;

        public Vector2 PathSwitchDistanceRange => new Vector2(0, 15);

        public int CurrentPathIndex
        {
            get => currentPathIndex;
            set => currentPathIndex = value;
        }

        public PathCreator GetPath() => paths[currentPathIndex];

        [Button]
        private void ReversePath()
        {
            var path = paths[currentPathIndex];
            PrintPoints(path);
            // Points are laid out three per segment, with anchor i at index 3i, its incoming
            // control at 3i-1 and its outgoing control at 3i+1. With 3 anchors (7 points), anchor
            // 0 reads points 0 and 1, anchor 1 reads 2, 3 and 4, and the last anchor reads 5 and
            // 6. The first and last tuples have only two real points, and their third slot is
            // zero.
            var anchorpoint = new (Vector3 p3, Vector3 p1, Vector3 p2)[path.bezierPath.NumAnchorPoints];
            for (var i = 0; i < path.bezierPath.NumAnchorPoints; i++)
            {
                if (i == 0)
                {
                    anchorpoint[i] = (path.bezierPath.GetPoint(0), path.bezierPath.GetPoint(1), Vector3.zero);
                }
                else if (i == path.bezierPath.NumAnchorPoints - 1)
                {
                    anchorpoint[i] = (path.bezierPath.GetPoint((i - 1) * 3 + 2), path.bezierPath.GetPoint((i - 1) * 3 + 2 + 1), Vector3.zero);
                }
                else
                {
                    anchorpoint[i] = (path.bezierPath.GetPoint((i - 1) * 3 + 2), path.bezierPath.GetPoint((i - 1) * 3 + 2 + 1), path.bezierPath.GetPoint((i - 1) * 3 + 2 + 2));
                }
            }


            // Reversing the anchor order and writing the tuples back with their control points
            // swapped flips the direction of travel along the path.
            var reversed = anchorpoint.Reverse().ToArray();
            Debug.Log($"reversed Length:{reversed.Length}");
            Debug.Log($"bezierPath Points Length:{path.bezierPath.NumPoints}");
            // Writes use the same index formula, with each tuple's order turned around. In the
            // 3-anchor example, point 0 gets the old anchor 6 and point 1 gets the old control 5.
            // The middle slot writes its old outgoing control to 2, the anchor to 3 and the old
            // incoming control to 4. Points 5 and 6 get the old control 1 and anchor 0.
            for (var i = 0; i < reversed.Length; i++)
            {
                var point = reversed[i];

                if (i == 0)
                {
                    path.bezierPath.SetPoint(0, point.Item2, false);
                    path.bezierPath.SetPoint(1, point.Item1, false);
                }
                else if (i == reversed.Length - 1)
                {
                    path.bezierPath.SetPoint((i - 1) * 3 + 2, point.Item2, false);
                    path.bezierPath.SetPoint((i - 1) * 3 + 2 + 1, point.Item1, false);
                }
                else
                {
                    path.bezierPath.SetPoint((i - 1) * 3 + 2, point.Item3, false);
                    path.bezierPath.SetPoint((i - 1) * 3 + 2 + 1, point.Item2, false);
                    path.bezierPath.SetPoint((i - 1) * 3 + 2 + 2, point.Item1, false);
                }
            }

            PrintPoints(path);
        }

        [Button]
        private void SetNormal()
        {
            var path = paths[currentPathIndex];
            for (var i = 0; i < path.bezierPath.NumAnchorPoints; i++)
            {
                // Resets each anchor's normal angle to 0, including the first and the last.
                path.bezierPath.SetAnchorNormalAngle(i, 0);
            }
        }

        private void PrintPoints(PathCreator pathCreator)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < pathCreator.bezierPath.NumPoints; i++)
            {
                sb.Append(pathCreator.bezierPath.GetPoint(i));
            }

            Debug.Log($"{sb}");
        }
    }
}

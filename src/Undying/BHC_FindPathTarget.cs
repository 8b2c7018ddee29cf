/*
 * Each update writes the next waypoint of the user's path, with a random horizontal offset, to
 * _outTargetPos. _currentPathIndex and _front persist between updates, so the path is walked
 * forward and then either wraps around (loop) or turns back. A one-way user stops at the last
 * point.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SF;
using UnityEngine;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHC_FindPathTarget : BHC_Base
    {
        public SharedVector3 _outTargetPos;
        //随机偏移路点位置
        public float _randomOffset;
        public SharedBool _ThisStateinitFlag;

        private int _currentPathIndex;
        bool _front = true;

        public override TaskStatus OnUpdate()
        {
            //获取SPath组件
            var path = user.Path;
            if (path == null)
            {
                return TaskStatus.Failure;
            }

            // The point at the current index is used before the index advances, so the first call
            // targets point 0.
            var pathPoint = path._points[_currentPathIndex];
            // Only X and Z get an offset, each drawn between minus and plus _randomOffset; Y keeps
            // the waypoint height.
            _outTargetPos.Value = pathPoint.position + new Vector3(Random.Range(-_randomOffset, _randomOffset), 0, Random.Range(-_randomOffset, _randomOffset));

            if (_front)
            {
                _currentPathIndex++;
                if (_currentPathIndex >= path._points.Count)
                {
                    //单程的话到头了就不走了
                    if (user._pathOneWay)
                    {
                        // The last point has just been written. Keeping the index there makes
                        // every later call write it again and fail again.
                        _currentPathIndex = path._points.Count - 1;
                        //到头走到绿色点，结束寻路状态，切换至待机
                        return TaskStatus.Failure;
                    }

                    if (path._loop)
                    {
                        _currentPathIndex = 0;
                    }
                    else
                    {
                        // Ping-pong: after the last point, the walk turns back at the one before
                        // it, so with 4 points the order is 0,1,2,3,2,1,0,1. A path with a single
                        // point stays at 0.
                        _currentPathIndex = Mathf.Max(0, path._points.Count - 2);
                        _front = path._points.Count < 2;
                    }

                }
            }
            else
            {
                _currentPathIndex--;
                if (_currentPathIndex < 0)
                {
                    // Stepping back past point 0 resumes forward at point 1, because point 0 was
                    // just targeted.
                    _currentPathIndex = 1;
                    _front = true;
                }
            }

            return TaskStatus.Success;
        }
    }

}

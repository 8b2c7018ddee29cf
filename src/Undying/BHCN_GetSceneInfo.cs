/*
 * A behavior tree task that copies a scene point, chosen by _dataType, from the owning NPC (user)
 * into two shared outputs: the point's Transform and its world position. It always reports
 * success, whether or not anything was written. Downstream tasks cannot treat success as proof
 * that the outputs were refreshed.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 获取当前场景相关信息
    /// </summary>
    [TaskCategory("AI")]
    public class BHCN_GetSceneInfo : BHCN_Base
    {
        /// <summary>
        /// 获取场景数据类型
        /// </summary>
        public enum DataType
        {
            NPCMark,
            ExitPoint,
            EscapePoint,
            AlarmPoint
        }
        
        /// <summary>
        /// 获取的数据类型
        /// </summary>
        public DataType _dataType;
        
        /// <summary>
        /// 输出目标坐标
        /// </summary>
        public SharedVector3 _outTargetPos;
        
        /// <summary>
        /// 输出目标Transform
        /// </summary>
        public SharedTransform _outTarget;

        public override TaskStatus OnUpdate()
        {
            switch (_dataType)
            {
                case DataType.EscapePoint:
                {
                    // When the NPC has no escape point, both outputs keep whatever values they
                    // held from earlier runs.
                    Transform escapePoint = user.EscapePoint;
                    if (escapePoint != null)
                    {
                        _outTarget.Value = escapePoint;
                        _outTargetPos.Value = escapePoint.position;
                    }
                    break;
                }
                case DataType.AlarmPoint:
                {
                    Transform alarmPoint = user.EscapePoint;
                    if (alarmPoint != null)
                    {
                        _outTarget.Value = alarmPoint;
                        _outTargetPos.Value = alarmPoint.position;
                    }
                    break;
                }
                // NPCMark and ExitPoint write nothing, so the outputs are left unchanged for these
                // types.
                case DataType.NPCMark:
                    break;
                case DataType.ExitPoint:
                    break;
            }
            
            
            // Success is returned even when a null point or an unhandled type left the outputs
            // untouched.
            return TaskStatus.Success;
        }
    }
}

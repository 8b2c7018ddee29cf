/*
 * Action that copies a target, held by the NPC's normal AI for the behaviour tree, into shared
 * variables, picking the source by _dataType. It always returns Success, even when nothing was
 * written, so Success does not mean the outputs were updated.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHCN_Find2BTData : BHCN_Base
    {
        public enum DataType
        {
            NPCMark,
            ExitPoint,
            EscapePoint,
        }

        public DataType _dataType;

        public SharedVector3 _outTargetPos;
        public SharedTransform _outTarget;

        public override TaskStatus OnUpdate()
        {
            var normalAI = user as NPCControllerNormalAI;
            if (normalAI != null)
            {
                // EscapePoint has no case here, so it leaves both outputs unchanged.
                switch (_dataType)
                {
                    case DataType.NPCMark:
                        {
                            // NPCMark: when the mark transform is set, it fills both outputs;
                            // otherwise only the position comes from the stored point, and
                            // _outTarget keeps its previous value.
                            if (normalAI._2BT_NPCMark != null)
                            {
                                _outTarget.Value = normalAI._2BT_NPCMark;
                                _outTargetPos.Value = _outTarget.Value.position;
                            }
                            else
                            {
                                _outTargetPos.Value = normalAI._2BT_NPCMarkPoint;
                            }
                        }
                        break;

                    case DataType.ExitPoint:
                        {
                            // ExitPoint writes nothing when no exit transform is set.
                            if (normalAI._2BT_EXIT_POINT != null)
                            {
                                _outTarget.Value = normalAI._2BT_EXIT_POINT;
                                _outTargetPos.Value = _outTarget.Value.position;
                            }
                        }
                        break;
                }
            }
            return TaskStatus.Success;
        }
    }
}

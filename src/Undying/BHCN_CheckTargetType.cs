/*
 * Conditional that succeeds when the shared integer, read as a SearchDetectorUserType, equals any
 * entry of _targetTypes.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHCN_CheckTargetType : BHCN_Base
    {
        enum TargetType { None, Enemy, Player, Animal, Robot };

        public SharedInt _enemyType;
        [SerializeField] TargetType _targetType;
        [SerializeField] SearchDetectorUserType[] _targetTypes;

        public override TaskStatus OnUpdate()
        {
            // The int is cast straight to the enum, and an empty _targetTypes array always gives
            // Failure.
            SearchDetectorUserType enemyType = (SearchDetectorUserType)_enemyType.Value;

            for (int i = 0; i < _targetTypes.Length; i++)
            {
                var targetType = _targetTypes[i];
                if (enemyType == targetType)
                {
                    return TaskStatus.Success;
                }
            }
            return TaskStatus.Failure;
        }
    }
}

/*
 * Behavior-tree condition that succeeds when the serialized enemy generator reports zero enemies
 * left, and fails otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying.BehaviorTreeNode
{
    [TaskCategory("Undying/Zombie")]
    public class CheckEnemyGroupEmpty : Conditional
    {
        [SerializeField] private EnemyGroupGenrator enemyGroupGenrator;
        [SerializeField] private EnemySleepTriggerControl estc;
        [SerializeField] private EnemyGeneratorBase genBase;
        public override TaskStatus OnUpdate()
        {
            // Only the count from genBase decides the result, so the node fails on every tick
            // while any enemy is still counted.
            if (genBase.GetEnemyCount == 0)
            {
                return TaskStatus.Success;
            }
            
            return TaskStatus.Failure;
        }
    }
}

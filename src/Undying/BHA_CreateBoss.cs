/*
 * A behavior-tree action that asks the serialized boss generator to create a boss once, at task
 * start, and reports success on each update after that.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHA_CreateBoss : BHA_Base
    {
        [SerializeField]
        BossGenerator _bossGenerator;

        TaskStatus result;

        public override void OnStart()
        {
            result = TaskStatus.Running;

            _bossGenerator.CreateBoss();

           result = TaskStatus.Success; 
        }

        public override TaskStatus OnUpdate()
        {
            return result;
        }  
    }
}

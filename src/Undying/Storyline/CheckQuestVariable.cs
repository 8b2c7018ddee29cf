/*
 * Serializable config pointing at a quest graph, plus a behavior tree conditional that holds that
 * config. The conditional's update returns Success on every call.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying.Storyline
{
    [Serializable]
    public class CheckQuestVariableConfig
    {
        public QuestGraph questGraph;
    }

    [global::BehaviorDesigner.Runtime.Tasks.TaskCategoryAttribute("Undying/Story")]
    public class CheckQuestVariable : Conditional
    {
        public CheckQuestVariableConfig config;

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}

/*
 * Behavior tree action that writes the requested sound name to the error log, or logs a different
 * error when the name is empty, and always reports Success.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;

namespace Undying
{
    /// <summary>
    /// 播放音效
    /// </summary>
    [TaskCategory("Sound")]
    public class Action_PlaySound : Action
    {
        public SharedString SoundName;

        public override TaskStatus OnUpdate()
        {
            if (!string.IsNullOrEmpty(SoundName.Value))
            {
                Debug.LogError("Require Play Sound:" + SoundName.Value);
            }
            else
            {
                Debug.LogError("找不到要播放的音效:" + SoundName.Value);
            }
            return TaskStatus.Success;
        }
    }
}

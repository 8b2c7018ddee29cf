/*
 * Behavior tree action that starts or drops a 3D sound instance for this object, depending on
 * play, and always reports Success. An empty sound name only logs an error.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SF;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// 播放3D音效
    /// </summary>
    [TaskCategory("Sound")]
    public class Action_Play3DSound : Action
    {
        public SharedString SoundName;
        public bool play;

        public override TaskStatus OnUpdate()
        {
            if (!string.IsNullOrEmpty(SoundName.Value))
            {
                // Both calls use the object's name as the instance key, so a drop only reaches a
                // sound started with the same object name and sound name.
                if(play) SoundService.PlaySFXInstance(transform.name, SoundName.Value, transform.position);
                else SoundService.DropSFXInstance(transform.name, SoundName.Value);
            }
            else
            {
                Debug.LogError("找不到要播放的音效:" + SoundName.Value);
            }
            return TaskStatus.Success;
        }
    }
}

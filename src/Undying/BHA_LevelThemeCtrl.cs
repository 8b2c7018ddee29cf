/*
 * At task start, pauses the level's sound through SoundConfig when pauseLevelTheme is set and
 * resumes it otherwise. It then reports success on each update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Sound;

namespace Undying
{
    public class BHA_LevelThemeCtrl : Action
    {
        [SerializeField]
        bool pauseLevelTheme;

        TaskStatus taskStatus;
        public override void OnStart()
        {
            taskStatus = TaskStatus.Running;
            // Left at its default of false, the flag resumes the sound.
            if (pauseLevelTheme)
            {
                SoundConfig.Pause();
            } else
            {
                SoundConfig.UnPause();
            }
            taskStatus = TaskStatus.Success;
        }

        public override TaskStatus OnUpdate()
        {

            return taskStatus;
        }


    }
}

/*
 * Behavior-tree task that, when it starts, tells the level theme system to set the FMOD Progress
 * parameter to a configured value, optionally saving it.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying.Sound
{
    [TaskCategory("Theme")]
    public class BHA_Theme_SetProgress : BHMA_Base
    {
        [SerializeField] private bool saveProgress = true;
        [SerializeField] private float targetProgress = 1;
        
        public override void OnStart()
        {
            LevelThemeSystem.Instance.TriggerChangeParameters(FMODParameter.Progress, targetProgress, saveProgress);
        }
    }
}

/*
 * Each time the component is enabled, stores the level theme system's current main theme FMOD
 * event instance in a field.
 */
using UnityEngine;

namespace Undying.Sound
{
    public class LevelThemeDebugger : MonoBehaviour
    {
        private FMOD.Studio.EventInstance mainThemeEvent;
        private float lastMusicInfo, curMusicInfo;
        
        private void OnEnable()
        {
            mainThemeEvent = LevelThemeSystem.Instance.mainThemeEvent;
        }
    }
}

/*
 * Keeps this object's AudioSource volume in step with the sound effect volume setting. Start
 * applies the current value and registers for the volume change event on the event bus, which
 * re-reads the setting each time it fires. The handler is unregistered when the component is
 * disabled.
 */
using UnityEngine;
using Undying.EventBus;
using Undying.Sound;

namespace Undying
{
    /// <summary>
    /// 音频组件刷新器
    /// </summary>
    public class AudioSourceRefresh : MonoBehaviour
    {
        private void Start()
        {
            GetComponent<AudioSource>().volume = SoundConfig.SoundEffectVolume;
            EventBusSystem.Instance.Register("SoundEffectVolumeChanged", OnSoundEffectVolumeChanged);
        }

        void OnSoundEffectVolumeChanged(params object[] args)
        {
            GetComponent<AudioSource>().volume = SoundConfig.SoundEffectVolume;
        }

        private void OnDisable()
        {
            EventBusSystem.Instance.Unregister("SoundEffectVolumeChanged", OnSoundEffectVolumeChanged);
        }

        private void Update()
        {
            
        }
    }
}

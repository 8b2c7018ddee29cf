/*
 * Drives one FMOD event instance through a start, parameter-update and stop cycle. OnStartPlaying
 * creates the instance from _themeId, applies the stored progress, a volume chosen by isBGM and
 * the global language parameter, then starts it. OnChangeProgress and OnChangeThreatLevel write
 * parameters on that instance, so they need a prior start. OnStopPlaying and OnDestroy stop it,
 * release it and clear the handle.
 */
using FMODUnity;
using Undying.Service;
using Undying.Sound;
using UnityEngine;

namespace Undying
{
    public class FMODTimelineListener : MonoBehaviour
    {
        FMOD.Studio.EventInstance timelineFmod;

        [SerializeField]
        private string _themeId;

        /// <summary>
        /// Kept between cycles: OnChangeProgress updates it, so the next OnStartPlaying begins at
        /// the last progress value.
        /// </summary>
        [SerializeField]
        private float _progress = 0f;

        [SerializeField]
        private FMOD.Studio.STOP_MODE _stopMode;

        [SerializeField]
        private bool isBGM;

        private const string para_progress = "Progress";
        private const string para_Threat = "Threat";
        private const string para_Language = "Language";

        public void OnStopPlaying()
        {
            timelineFmod.stop(_stopMode);
            timelineFmod.release();
            timelineFmod.clearHandle();
        }


        public void OnStartPlaying()
        {
            timelineFmod = RuntimeManager.CreateInstance(_themeId);
            timelineFmod.setParameterByName(para_progress, _progress);
            float soundVolume = isBGM ? SoundConfig.BGMVolume : SoundConfig.SoundEffectVolume;
            timelineFmod.setVolume(soundVolume);
            // Set on the studio system rather than on this instance, so it reaches every event
            // that reads that parameter.
            RuntimeManager.StudioSystem.setParameterByName(para_Language, SoundService.GetFmodVoiceLangugagePara());
            timelineFmod.start();
        }

        public void OnChangeProgress(float targetProgress)
        {
            _progress = targetProgress;
            timelineFmod.setParameterByName(para_progress, _progress);
        }

        public void OnChangeThreatLevel(float targetThreatLevel)
        {
            timelineFmod.setParameterByName(para_Threat, targetThreatLevel);
        }

        private void OnDestroy()
        {
            if (timelineFmod.isValid())
            {
                timelineFmod.stop(_stopMode);
                timelineFmod.release();
                timelineFmod.clearHandle();
            }
        }
    }
}

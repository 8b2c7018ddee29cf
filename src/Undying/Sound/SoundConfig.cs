using System;
using UnityEngine;

namespace Undying.Sound
{
    /// <summary>
    /// The player's sound settings: the music and effect levels (kept in the player's
    /// settings), the volumes they give, and the hooks through which the playing music is
    /// paused, resumed and re-levelled.
    /// </summary>
    public static class SoundConfig
    {
        private const string BGMLevelKey = "BGMLevel";
        private const string SoundEffectLevelKey = "SoundEffectLevel";
        private const int DefaultLevel = 3;

        public static float BGMVolume = 1f;
        public static float SoundEffectVolume = 1f;

        public static Action pauseBGMAction;
        public static Action resumeBGMAction;
        public static Action refreshBGMVolumeAction;
        public static Action refreshSFXVolumeAction;

        public static int BGMLevel
        {
            get => PlayerPrefs.GetInt(BGMLevelKey, DefaultLevel);
            set => PlayerPrefs.SetInt(BGMLevelKey, value);
        }

        public static int SoundEffectLevel
        {
            get => PlayerPrefs.GetInt(SoundEffectLevelKey, DefaultLevel);
            set => PlayerPrefs.SetInt(SoundEffectLevelKey, value);
        }

        public static void SetPauseBGM(bool pause)
        {
            if (pause)
            {
                pauseBGMAction?.Invoke();
            }
            else
            {
                resumeBGMAction?.Invoke();
            }
        }

        public static void Pause()
        {
            SetPauseBGM(true);
        }

        public static void UnPause()
        {
            SetPauseBGM(false);
        }

        /// <summary>
        /// Holds or releases the playing sound effects (while a dialog is open).
        /// </summary>
        public static void SetPauseSoundEffect(bool pause)
        {
            SoundPlayer.SetAllInstancePaused(pause);
        }
    }
}

/*
 * Sound settings dialog. It has BGM and SFX volume switches over four fixed levels and, only when
 * the UI language is Chinese, a voice-language switch. Each OnOpen maps the stored volumes to
 * level indexes, initialises the OptionSwitch controls with callbacks, and rebuilds the navigation
 * group. Vertical input moves between rows; horizontal input changes the option of the row picked
 * by index. Volume changes are written to SoundConfig and previewed with a menu sound whose FMOD
 * event instance lives from OnInit to OnDestroy.
 */
using FMOD.Studio;
using FMODUnity;
using MiniUI;
using Undying.Sound;
using Undying.Locolization;
using Undying.Service;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Undying
{
    public class SoundSettingPage : UIPage
    {
        [SerializeField] MouseKeyButtonGroup _buttonGroup;
        [SerializeField] Animator _animator;
        [SerializeField] OptionSwitch _optionBgm;
        [SerializeField] OptionSwitch _optionSfx;
        [SerializeField] OptionSwitch _optionVoiceLanguage;
        [SerializeField] GameObject _optionVoiceLanguageRoot;
        /// <summary>
        /// Level index i maps to volumes[i] and to label volumeKeys[i], so the two arrays must keep
        /// the same length and order.
        /// </summary>
        float[] volumes = { 0f, 0.2f, 0.5f, 1.0f };
        string[] volumeKeys = { "UI/Pause/VolumeZero", "UI/Pause/VolumeLow", "UI/Pause/VolumeMiddle", "UI/Pause/VolumeHigh" };
        /// <summary>
        /// Index 0 is Chinese and index 1 is English, matching DoInit and OnVoiceLangSwitched.
        /// </summary>
        string[] voiceLangKeys = { "UI/VO_Language_CN", "UI/VO_Language_EN" };

        private FMOD.Studio.EventInstance _menuSFX;

        public override void OnInit()
        {
            // One event instance is reused for every preview and released in OnDestroy.
            _menuSFX = FMODUnity.RuntimeManager.CreateInstance("event:/SFX/UI/MenuHighlight");
        }

        private void OnDestroy()
        {
            _menuSFX.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _menuSFX.release();
        }

        public void PlayMenuSfx(float volume)
        {
            _menuSFX.setVolume(volume);
            _menuSFX.start();
        }

        void DoInit()
        {
            int currBgmIndex = 0;
            int currSfxIndex = 0;

            // Each level is found by approximate float match. A stored volume that matches no
            // entry leaves index 0. Example: BGMVolume 0.5 gives index 2.
            for (var i = 0; i < volumes.Length; i++)
            {
                if (Mathf.Approximately(volumes[i], SoundConfig.BGMVolume))
                    currBgmIndex = i;
                if (Mathf.Approximately(volumes[i], SoundConfig.SoundEffectVolume))
                    currSfxIndex = i;
            }

            _optionBgm?.Init(currBgmIndex, volumes.Length, OnBgmVolumeSwitched);
            _optionSfx?.Init(currSfxIndex, volumes.Length, OnSfxVolumeSwitched);

            // The voice-language row exists only for a Chinese UI; otherwise its root is hidden
            // and its switch is not initialised.
            if (LanguageService.IsCurrentLanguageChinese())
            {
                int currVoiceIndex = 0;
                if (LanguageService.GetCurrentVoiceLanguage() == GameLanguage.English)
                {
                    currVoiceIndex = 1;
                }
                _optionVoiceLanguage?.Init(currVoiceIndex, voiceLangKeys.Length, OnVoiceLangSwitched);
                _optionVoiceLanguageRoot.SetActive(true);
            }
            else
            {
                _optionVoiceLanguageRoot.SetActive(false);
            }

            // Buttons are gathered after the voice root is shown or hidden.
            // GetComponentsInChildren skips inactive objects by default, so the voice row joins
            // navigation only when visible.
            var buttons = base.gameObject.GetComponentsInChildren<HorverButton>();
            _buttonGroup.Clear();

            for (int i = 0; i < buttons.Length; i++)
            {
                var btn = buttons[i];
                _buttonGroup.AddButton(btn);
            }
        }

        public override void OnCancelButton()
        {
            Close();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            if (diry != 0)
            {
                _buttonGroup.OnNavigateButton(0, diry);
                return;
            }
            if (dirx != 0)
            {
                // Depends on the rows being BGM, SFX, voice in hierarchy order, because
                // CurrentBtnIndex picks which switch receives the input.
                if (_buttonGroup.CurrentBtnIndex == 0)
                    _optionBgm.OnNavigateX(dirx);
                else if (_buttonGroup.CurrentBtnIndex == 1)
                    _optionSfx.OnNavigateX(dirx);
                else if (_buttonGroup.CurrentBtnIndex == 2)
                    _optionVoiceLanguage.OnNavigateX(dirx);
            }
        }

        void OnBgmVolumeSwitched(int idx, Text textOptionValue, bool isInit)
        {
            // With isInit true only the label is set, so opening the page neither re-applies the
            // volume nor plays the preview.
            if (!isInit)
                RefreshBGMVolume(idx);
            textOptionValue.text = Language.GetTheTranslation(volumeKeys[idx]);
        }
        void OnSfxVolumeSwitched(int idx, Text textOptionValue, bool isInit)
        {
            if (!isInit)
                RefreshSoundEffectVolume(idx);
            textOptionValue.text = Language.GetTheTranslation(volumeKeys[idx]);
        }
        void OnVoiceLangSwitched(int idx, Text textOptionValue, bool isInit)
        {
            if (!isInit)
                LocalizationSystem.SaveVoiceLanguageSetting(idx == 0 ? GameLanguage.ChineseSimplified : GameLanguage.English);
            textOptionValue.text = Language.GetTheTranslation(voiceLangKeys[idx]);
            // The FMOD global "Language" parameter is set on every call, including initialisation.
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Language", SoundService.GetFmodVoiceLangugagePara());
        }

        void PauseAllSounds()
        {
            SoundConfig.SetPauseBGM(true);
        }

        void UnPauseAllSounds()
        {
            SoundConfig.SetPauseBGM(false);
        }

        void RefreshBGMVolume(int curIdx)
        {
            SoundConfig.BGMVolume = volumes[curIdx];
            SoundConfig.BGMLevel = curIdx;
            SoundConfig.refreshBGMVolumeAction();
            // The preview plays at the current sound-effect level, not at the new music level.
            PlayMenuSfx(volumes[SoundConfig.SoundEffectLevel]);
        }

        void RefreshSoundEffectVolume(int curIdx)
        {
            SoundConfig.SoundEffectVolume = volumes[curIdx];
            SoundConfig.SoundEffectLevel = curIdx;
            SoundConfig.refreshSFXVolumeAction?.Invoke();
            // The preview plays at the newly chosen effect level.
            PlayMenuSfx(volumes[curIdx]);
        }

        public override void OnOpen()
        {
            _animator?.Play("open");
            DoInit();
            _buttonGroup.SelectFirst();
        }

        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }

        public override void OnClose()
        {
            base.OnClose();
        }
    }
}

/*
 * Static front for audio built on FMOD Studio: 2D and 3D sound effects, keyed effect instances,
 * footstep sound lookup, the theme and ambient tracks, and the end-game theme. Most calls forward
 * to delegates assigned elsewhere, and those using ?. do nothing while unset. CreateSound,
 * SetVolumeFromSetting, CreateAndPlaySFXInstance, DropAllSound, CheckThemePaused and
 * SetEndGameVolume throw instead. The string constants are FMOD event paths, and
 * GetFmodVoiceLangugagePara derives an FMOD parameter value from the voice language.
 */
using FMODUnity;
using System;
using UnityEngine;
using Undying;
using FMOD.Studio;

namespace Undying.Service
{
    public static class SoundService
    {
        #region Fields

        public static Action<string, Transform, float> CreateSoundImpl;
        public static Action<string> PlaySFX2DImpl;

        public static Action SetVolumeFromSettingImpl;
        public static Action<string, Vector3> PlaySFX3DOneShotImpl; //soundName, pos

        public static Action<string, string, Vector3, int> PlaySFXInstanceImpl; //holder, soundName, pos, progress

        public static Func<string, string, Vector3, int, FMOD.Studio.EventInstance> CreateAndPlaySFXInstanceImpl;
        public static Action<string, string> DropSFXInstanceImpl;

        /// <summary>
        /// FMOD Studio event paths, in the form the soundName parameters take.
        /// </summary>
        public const string SFX_FootStep_City = "event:/SFXV2/Environment/FootStep/FootStep_City";
        public const string SFX_FootStep_Indoor = "event:/SFXV2/Environment/FootStep/FootStep_Indoor";
        public const string SFX_FootStep_Lawn = "event:/SFXV2/Environment/FootStep/FootStep_Lawn";
        public static Func<string> GetAnlingStepSoundImpl;
        public static Func<string> GetCodyStepSoundImpl;

        public static Action PauseThemeAndAmbientImpl;
        public static Action<bool> PauseThemeImpl;
        public static Func<bool> CheckThemePausedImpl;

        public const string SFX_UI_Inventory_ItemToBackPack = "event:/SFXV2/UI/InventoryUI/ItemIntoInventory";
        public const string SFX_UI_Inventory_OpenBag = "event:/SFXV2/UI/InventoryUI/OpenInventory";
        public const string SFX_UI_Inventory_CloseBag = "event:/SFXV2/UI/InventoryUI/CloseInventory";

        public const string SFX_ChBehaviour_Sneak = "event:/SFXV2/CharBehavior/EnterIntoStealth";

        public const string SFX_Item_Trap_BearTrap = "event:/SFXV2/Item/BeerTrap";
        public const string SFX_Item_Trap_Mine = "event:/SFXV2/Item/BeerTrap";
        public const string SFX_Item_Trap_FlourMine = "event:/SFXV2/Item/BeerTrap";
        public const string SFX_KickableItem = "event:/SFXV2/CharPlayerInteract/Knockable";

        public const string SFX_Operate_CraftPlatform = "event:/SFX/AnlingCody/Crafting";
        public const string SFX_Operate_UpgradeInventory = "event:/SFXV2/CharPlayerInteract/BackPackUpgrade";
        public const string SFX_Operate_CarEngine = "event:/SFXV2/CharPlayerInteract/CarUpgrade";

        public static Action PlayEndGameThemeImpl;

        public static Action StopEndGameThemeImpl;
        public static Action<float> SetEndGameVolumeImpl;

        public const string SFX_Cody_Hurt = "event:/VO/Cody/Combat/hurt";

        #endregion

        #region General Utils

        public static void CreateSound(string soundName, Transform position, float radius)
        {
            CreateSoundImpl(soundName, position, radius);
        }

        public static void PlaySFX2D(string soundName)
        {
            // Does nothing while PlaySFX2DImpl is unassigned.
            PlaySFX2DImpl?.Invoke(soundName);
        }

        public static void SetVolumeFromSetting()
        {
            SetVolumeFromSettingImpl();
        }

        #endregion

        #region SFX

        public static void PlaySFX3DOneShot(string soundName, Vector3 pos)
        {
            PlaySFX3DOneShotImpl?.Invoke(soundName, pos);
        }

        public static void PlaySFXInstance(string holder, string soundName, Vector3 pos, int progress = 0)
        {
            // The holder string together with soundName names the instance; progress defaults to
            // 0.
            PlaySFXInstanceImpl?.Invoke(holder, soundName, pos, progress);
        }

        public static EventInstance CreateAndPlaySFXInstance(string holder, string soundName, Vector3 pos, int progress = 0)
        {
            // Returns the FMOD EventInstance the delegate creates, so the caller can control that
            // playback.
            return CreateAndPlaySFXInstanceImpl(holder, soundName, pos, progress);
        }

        public static void DropSFXInstance(string holder, string soundName)
        {
            // Takes the same holder and soundName pair as PlaySFXInstance.
            DropSFXInstanceImpl?.Invoke(holder, soundName);
        }

        public static string GetAnlingStepSound()
        {
            // Returns null instead of throwing when no step-sound delegate is assigned.
            return GetAnlingStepSoundImpl?.Invoke();
        }

        public static string GetCodyStepSound()
        {
            return GetCodyStepSoundImpl?.Invoke();
        }

        public static int GetFmodVoiceLangugagePara()
        {
            var language = LanguageService.GetCurrentVoiceLanguage();
            // Gives 1 when the voice language is GameLanguage.EN or GameLanguage.SIM_CN, and 0 for
            // every other value.
            if (language == GameLanguage.EN || language == GameLanguage.SIM_CN)
                return 1;
            return 0;
        }

        #endregion

        #region Background Sounds

        public static void DropAllSound()
        {
            // Forwards to PauseThemeAndAmbientImpl, the theme-and-ambient delegate, and throws if
            // it is unassigned.
            PauseThemeAndAmbientImpl.Invoke();
        }


        public static void PauseTheme(bool pause)
        {
            // Passes the flag straight through; nothing happens while the delegate is unassigned.
            PauseThemeImpl?.Invoke(pause);
        }

        public static bool CheckThemePaused()
        {
            return CheckThemePausedImpl();
        }
        #endregion

        
    #region End Game

        public static void PlayEndGameTheme()
        {
            // Playing and stopping the end-game theme are null-safe, unlike SetEndGameVolume.
            PlayEndGameThemeImpl?.Invoke();
        }

        public static void SetEndGameVolume(float value)
        {
            // Passes the value through unchanged with no range check here, and throws if the
            // delegate is unassigned.
            SetEndGameVolumeImpl(value);
        }

        public static void StopEndGameTheme()
        {
            StopEndGameThemeImpl?.Invoke();
        }

    #endregion

    }
}

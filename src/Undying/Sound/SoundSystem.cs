/*
 * Connects SoundService and FmodSoundService to SoundPlayer and FMOD, turns saved volume levels
 * into volumes, and keeps those volumes in step with window focus. OnLoad sets FMOD's Language
 * parameter, clears SoundPlayer's caches, registers the delegates and applies volumes, all before
 * the base load runs. OnUpdate mutes everything while the window is unfocused. Otherwise it
 * rebuilds the volumes from settings and pushes them to the level themes, the end-game sound and
 * all instances.
 */
using System;
using Cinemachine;
using FMOD.Studio;
using FMODUnity;
using SF;
using Undying.GameData;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = System.Object;

namespace Undying.Sound
{
    [CreateAssetMenu(menuName = "Undying/Systems/SoundSystem")]
    public class SoundSystem : GameSystem.GameSystemBase
    {
        [SerializeField] private AssetReferenceGameObject soundPrefab;
        /// <summary>
        /// Volume for each setting level: level 0 is silent and level 3 is full, so every level
        /// must stay within 0 to 3.
        /// </summary>
        private float[] volumes = { 0, 0.2f, 0.5f, 1f };

        protected override void OnLoad()
        {
            // 语言读取
            RuntimeManager.StudioSystem.setParameterByName("Language",
                SoundService.GetFmodVoiceLangugagePara());
            // 更新缓存
            SoundPlayer.dic.Clear();
            SoundPlayer.singleDic.Clear();
            SoundPlayer.hashSet_Instance.Clear();
            RegisterServiceImpl();
            
            SetVolume();

            base.OnLoad();
        }

        void RegisterServiceImpl()
        {
            SoundService.CreateSoundImpl = CreateSound;
            SoundService.PlaySFX2DImpl = PlaySFX2D;
            SoundService.PlaySFX3DOneShotImpl = PlaySFX3DOneShot;
            SoundService.PlaySFXInstanceImpl = PlaySFXInstance;
            SoundService.DropSFXInstanceImpl = DropSFXInstance;
            FmodSoundService.RegistSoundInstanceImpl = RegistInstance;
            FmodSoundService.UnRegistSoundInstanceImpl = UnRegistInstance;
            SoundService.CreateAndPlaySFXInstanceImpl = CreateAndPlaySFXInstance;
            SoundService.SetVolumeFromSettingImpl = SetVolume;
        }

        protected override void OnUpdate()
        {
            if (Application.isFocused == false)
            {
                // Once both volumes are zero, the mute steps are skipped, so they run on the first
                // unfocused frame rather than on every frame.
                if (SoundConfig.BGMVolume == 0 && SoundConfig.SoundEffectVolume == 0) return;
                SoundConfig.BGMVolume = 0;
                SoundConfig.SoundEffectVolume = 0;
                LevelThemeSystem.Instance.RefreshBGMVolume(0);
                LevelThemeSystem.Instance.RefreshSFXVolume(0);
                SoundService.SetEndGameVolume(0);
                SoundPlayer.SetAllInstanceVolume(0);
                return;
            }
            
            SoundService.SetVolumeFromSetting();
            // A true result skips the refresh below for this frame.
            if(CheckNeedRefresh()) return;
            
            LevelThemeSystem.Instance.RefreshBGMVolume(SoundConfig.BGMVolume);
            LevelThemeSystem.Instance.RefreshSFXVolume(SoundConfig.SoundEffectVolume);
            SoundService.SetEndGameVolume(SoundConfig.BGMVolume);
            SoundPlayer.SetAllInstanceVolume(SoundConfig.SoundEffectVolume);
        }

        void CreateSound(string soundName, Transform position, float radius)
        {
            // A sound target is spawned at the transform on every call, even when the sound name
            // is empty, and it is destroyed after 3 seconds.
            var go = GameSpawn.CreateSoundTarget(radius, position.position);
            Destroy(go.gameObject,3f);
            if (string.IsNullOrEmpty(soundName)) return;
            SoundPlayer.PlayOneShotAttached(soundName, position.gameObject);
        }

        void SetVolume()
        {
            // Each level indexes the table directly; for example, SoundEffectLevel 1 gives 0.2. A
            // level outside 0 to 3 throws IndexOutOfRangeException.
            SoundConfig.SoundEffectVolume = volumes[SoundConfig.SoundEffectLevel];
            SoundConfig.BGMVolume = volumes[SoundConfig.BGMLevel];

            // The same values are mirrored into FMODEventMixerBehaviour's static fields.
            FMODEventMixerBehaviour.sfxVolume = SoundConfig.SoundEffectVolume;
            FMODEventMixerBehaviour.bgmVolume = SoundConfig.BGMVolume;
        }

        /// <summary>
        /// Returns true only when both the effect volume and the music volume differ from their
        /// table values. If the effect volume matches, it returns false whatever the music volume
        /// is. For example, with levels 2 and 3 and both volumes at 0, it returns true.
        /// </summary>
        bool CheckNeedRefresh()
        {
            if(SoundConfig.SoundEffectVolume == volumes[SoundConfig.SoundEffectLevel]) return false;
            return SoundConfig.BGMVolume != volumes[SoundConfig.BGMLevel];
        }

        void PlaySFX2D(string eventName)
        {
            SoundPlayer.PlayOneShot2D(eventName);
        }

        void PlaySFX3DOneShot(string eventName, Vector3 pos)
        {
            SoundPlayer.PlayOneShot(eventName,pos);
        }

        void PlaySFXInstance(string holder, string soundName,Vector3 pos,int progress)
        {
            SoundPlayer.PlayWithInstance(holder,soundName,pos,progress);
        }

        EventInstance CreateAndPlaySFXInstance(string holder, string soundName, Vector3 pos, int progress)
        {
            return SoundPlayer.CreateAndPlayWithInstance(holder, soundName, pos, progress);
        }

        /// <summary>
        /// This one is static and gets no delegate in RegisterServiceImpl, so callers use it
        /// directly.
        /// </summary>
        public static void StopSFXInstance(string eventId)
        {
            SoundPlayer.StopInstance(eventId);
        }
        
        void DropSFXInstance(string holder, string soundName)
        {
            SoundPlayer.DropInstance(holder,soundName);
        }

        void RegistInstance(Object _instanceOb)
        {
            SoundPlayer.AddInstance(_instanceOb);
        }

        void UnRegistInstance(Object _instanceOb)
        {
            SoundPlayer.RemoveInstance(_instanceOb);
        }
    }
}

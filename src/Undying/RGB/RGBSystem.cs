/*
 * Chooses the lighting color shown on RGB peripherals from the main character's state and forwards
 * it to RazorRGBController. Every sixty ticks, OnUpdate_CheckBase picks a base-layer config by
 * priority and plays it only when the chosen config changes. Damage and weapon-charge events flash
 * a one-shot config, and its completion callback replays the base. On load the system subscribes
 * the events and RGBService delegates and makes sure a controller instance exists; unload removes
 * the same subscriptions.
 */
using UnityEngine;
using Undying.GameSystem;
using Undying.Service;
using System;

namespace Undying.RGB
{
    [CreateAssetMenu(menuName = "Undying/Systems/RGBSystem")]
    public class RGBSystem : GameSystemBase
    {
        /// <summary>
        /// Exposed through RGBIsEnable, which the controller's InitController checks through
        /// RGBService before starting the SDK.
        /// </summary>
        public bool _enableRGB;

        public enum RGBEvent
        {
            Timeline = 0, CodyNeedHelp, MainCharacterLowHp, Weak, LockTarget, MainAnling, MainCody,
            /// <summary>
            /// One-shot events are numbered from 100, apart from the base-layer events.
            /// </summary>
            OneShot_MainCharacterOnDamage = 100, OneShot_WeaponCharged,
        }

        [System.Serializable]
        public class RGBConfig
        {
            public RGBEvent _event;
            public UnityEngine.Color _rgbColor;
            /// <summary>
            /// For base configs this is the breathing period passed to PlayBaseLayer, where a value
            /// of 0 or less gives a steady color. For one-shot configs it is passed as the blink
            /// duration.
            /// </summary>
            public float _breathInterval = -1;
        }

        [SerializeField] RGBConfig[] rgb_base;
        [SerializeField] RGBConfig[] rgb_oneShot;
        [SerializeField] RazorRGBController prefab_razor;

        RazorRGBController _razorRGB => RazorRGBController.Instance;
        RGBConfig _currentBase;

        protected override void OnLoad()
        {
            EventService.Register("MainPlayerOnDamage", OnMainPlayerDamaged);
            EventService.Register("WeaponCharged", OnWeaponCharged);
            EventService.Register("MovieModeChange", OnMovieModeChange);
            RGBService.CheckRGBBrandExistImpl += CheckRGBBrandExist;
            RGBService.TurnOnOffRGBBrandImpl += TurnOnOffBrand;
            RGBService.RGBIsEnableImpl += RGBIsEnable;

            // Instantiating the prefab lets its Awake register the instance and initialize. An
            // existing instance that never finished initializing gets another InitController
            // attempt.
            if (RazorRGBController.Instance == null)
            {
                Instantiate(prefab_razor);
            }
            else
            {
                if (!_razorRGB.Existed)
                {
                    _razorRGB.InitController();
                }
            }
        }

        protected override void OnUnload()
        {
            EventService.UnRegister("MainPlayerOnDamage", OnMainPlayerDamaged);
            EventService.UnRegister("WeaponCharged", OnWeaponCharged);
            EventService.UnRegister("MovieModeChange", OnMovieModeChange);
            RGBService.CheckRGBBrandExistImpl -= CheckRGBBrandExist;
            RGBService.TurnOnOffRGBBrandImpl -= TurnOnOffBrand;
            RGBService.RGBIsEnableImpl -= RGBIsEnable;
        }

        protected override void OnUpdatePerSixtyTick()
        {
            OnUpdate_CheckBase();
        }

        void OnUpdate_CheckBase()
        {
            // Priority order: Cody needing help, then low HP, then weak, then a lock-on target. If
            // none apply, the main player's type chooses between the Anling and Cody colors.
            RGBConfig config = null;
            if (CharacterService.CallCodyNeedHelp())
            {
                config = GetBaseConfig(RGBEvent.CodyNeedHelp);
            }
            else if (CharacterService.MainPlayerIsLowHp())
            {
                config = GetBaseConfig(RGBEvent.MainCharacterLowHp);
            }
            else if (CharacterService.MainCharacterIsWeak())
            {
                config = GetBaseConfig(RGBEvent.Weak);
            }
            else
            {
                var mainPlayer = CharacterService.GetMainPlayer() as IFightable;
                if (mainPlayer != null && mainPlayer.GetLockOnTarget() != null)
                {
                    config = GetBaseConfig(RGBEvent.LockTarget);
                }
                else
                {
                    if (WorldService.GetMainPlayerType() == MemberType.Anling)
                    {
                        config = GetBaseConfig(RGBEvent.MainAnling);
                    }
                    else
                    {
                        config = GetBaseConfig(RGBEvent.MainCody);
                    }
                }
            }

            // A reference comparison. GetBaseConfig returns array elements, so the same event
            // yields the same object, and the controller only receives a new base when the choice
            // changes.
            if (config != _currentBase)
            {
                _currentBase = config;
                PlayBase();
            }
        }

        void PlayBase()
        {
            if (_razorRGB != null && _currentBase != null)
            {
                _razorRGB.PlayBaseLayer(_currentBase._rgbColor, _currentBase._breathInterval);
            }
        }

        RGBConfig GetBaseConfig(RGBEvent eventName)
        {
            for (int i = 0; i < rgb_base.Length; i++)
            {
                RGBConfig config = rgb_base[i];
                if (config._event == eventName)
                {
                    return config;
                }
            }

            // The first matching entry wins; with no match the first entry is used, so rgb_base
            // must hold at least one config.
            return rgb_base[0];
        }

        void PlayOneShot(RGBConfig config)
        {
            if (_razorRGB != null)
            {
                Action callBack = () =>
                {
                    PlayBase();
                };
                // The callback runs once the flash coroutine finishes and restores the current
                // base color.
                _razorRGB.PlayOneShot(config._rgbColor, callBack, config._breathInterval);
            }
        }

        RGBConfig GetOneShotConfig(RGBEvent eventName)
        {
            for (int i = 0; i < rgb_oneShot.Length; i++)
            {
                RGBConfig config = rgb_oneShot[i];
                if (config._event == eventName)
                {
                    return config;
                }
            }

            return rgb_oneShot[0];
        }

        void OnMainPlayerDamaged(params object[] args)
        {
            PlayOneShot(GetOneShotConfig(RGBEvent.OneShot_MainCharacterOnDamage));
        }

        void OnWeaponCharged(params object[] args)
        {
            PlayOneShot(GetOneShotConfig(RGBEvent.OneShot_WeaponCharged));
        }

        void OnMovieModeChange(params object[] args)
        {
            if ((bool)args[0])
            {
                // Only entering movie mode is handled here. On leaving, the next periodic check
                // compares its state-based choice with Timeline and replaces it when they differ.
                _currentBase = GetBaseConfig(RGBEvent.Timeline);
                PlayBase();
            }
        }

        bool RGBIsEnable()
        {
            return _enableRGB;
        }

        public bool CheckRGBBrandExist(RGBBrandType brand)
        {
            switch (brand)
            {
                case RGBBrandType.Razer:
                    // Only Razer can report presence; ASUS, Logitech and any other value return
                    // false.
                    return HaveRazor();
                case RGBBrandType.ASUS:
                    return false;
                case RGBBrandType.Logitech:
                    return false;
            }

            return false;
        }

        public void TurnOnOffBrand(RGBBrandType brand, bool turnOn)
        {
            switch (brand)
            {
                case RGBBrandType.Razer:
                    TurnOnOffRazor(turnOn);
                    break;
                case RGBBrandType.ASUS:
                    break;
                case RGBBrandType.Logitech:
                    break;
            }
        }

        void TurnOnOffRazor(bool turnOn)
        {
            _razorRGB.TurnOnOff(turnOn);
            // Clearing the cached base makes the next periodic check see a change and resend the
            // base color to the newly opened device.
            if (turnOn) _currentBase = null;
        }

        bool HaveRazor()
        {
            return _razorRGB.Existed;
        }

        void DeleteSaveKey()
        {
            // Deletes the saved preference for brand values 0 to 2, keyed by each value's enum
            // name, which is also the key the controller checks for a stored state.
            for (int i=0, length = 3; i < length; i++)
            {
                PlayerPrefs.DeleteKey(((RGBBrandType)i).ToString());
            }
        }
    }
}

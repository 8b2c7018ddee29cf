/*
 * Sets post-processing volume weights from the game state. FixedUpdate samples weather, poison fog
 * and Anling's weak or mad state into fields, and Update applies them: rain fades gradually, while
 * the other three volumes switch fully on or off.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Undying.GameCharacter;

namespace Undying {
    public class VolumeController : MonoBehaviour
    {
        [SerializeField] Volume poisonFog;
        [SerializeField] Volume rain;
        [SerializeField] Volume weak;
        [SerializeField] Volume mad;
        
        [SerializeField] Undying.Weather.RainEffectConfig[] rainEffectConfigs;

        float _targetCloudyValue = 0f;
        bool _hasPoisonFog;
        bool _isWeak;
        bool _isMad;
        bool _disableRainEffect;

        private void Start()
        {
            // Rain post-processing is turned off for the whole level when the level object carries
            // a NoRainPostProcessing component.
            _disableRainEffect = LevelBase.Instance.TryGetComponent<NoRainPostProcessing>(
                out NoRainPostProcessing noRainPostProcessingComponent);
        }

        private void FixedUpdate()
        {
            // These are reset every step, so skipped steps and weather states not handled below
            // leave the rain target at 0 and poison fog off. The weak and mad flags keep their
            // last values.
            _targetCloudyValue = 0f;
            _hasPoisonFog = false;

            if (Undying.GameSystem.SpecifiedModeSystemGroup.Instance == null)
            {
                return;
            }

            if (Service.GameStateService.CurrentGameState == Service.GameState.MAIN_MENU)
            {
                return;
            }

            var weatherState = Service.WeatherService.GetCurrentWeatherState();

            switch (weatherState)
            {
                case Weather.WeatherStateType.None:
                    _targetCloudyValue = 0;
                    break;

                case Weather.WeatherStateType.Wind:
                case Weather.WeatherStateType.Rain:
                    if (_disableRainEffect)
                    {
                        _targetCloudyValue = 0;
                        _maxVolumeWeight = 1;
                    }
                    else
                    {
                        var rainLv = Service.WeatherService.GetCurrentRainLevel();

                        // The rain level indexes the config array directly, so each level that is
                        // reported needs an entry.
                        var rainConfig = rainEffectConfigs[rainLv];

                        _targetCloudyValue = rainConfig.volumeWeight;

                        _maxVolumeWeight = rainConfig.volumeWeight;
                    }
                    break;

                case Weather.WeatherStateType.NorthWind:
                    _targetCloudyValue = 0;
                    break;
            }

            _hasPoisonFog = PoisonFogService.CheckCurrentLevelHasPoisonFog();
            _isWeak = Service.CharacterService.GetAnling() is Undying.GameCharacter.Player.IPlayer { IsWeak: true };
            _isMad = Service.CharacterService.GetAnling() is Undying.GameCharacter.IAnling { IsMad: true };
        }

        /// <summary>
        /// The fade rate in weight per second. It keeps its last value for states that do not set
        /// it.
        /// </summary>
        float _maxVolumeWeight = 1;

        void Update()
        {
            // With a config weight of 0.4, the rain weight moves 0.4 per second, so it reaches 0.4
            // from 0 in about one second.
            rain.weight = Mathf.MoveTowards(rain.weight, _targetCloudyValue, Time.deltaTime * _maxVolumeWeight);
            poisonFog.weight = _hasPoisonFog ? 1 : 0;
            weak.weight = _isWeak ? 1 : 0;
            mad.weight = _isMad ? 1 : 0;
        }
    }

     

}

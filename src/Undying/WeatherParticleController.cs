/*
 * Drives the rain particles, the rain fog and a poison-fog particle system from the weather, level
 * and poison-fog services. Each physics step, FixedUpdate resets the targets and recomputes them;
 * every frame, Update moves the rain controller toward them. While no SpecifiedModeSystemGroup
 * instance exists or the zombie editor is active, the targets stay at zero, so the rain fades out
 * and both fogs turn off.
 */
using Undying.GameSystem;
using Undying.Service;
using Undying.Weather;
using UnityAtoms;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Undying
{
    public class WeatherParticleController : MonoBehaviour
    {
        [SerializeField] private RainController rainController;

        [SerializeField] private Undying.Weather.RainEffectConfig[] rainEffectConfigs;
        [SerializeField] private ParticleSystem poisonFogParticle;//紫雾
        private float _targetDropRate;
        /// <summary>
        /// Per-second step for the rain rate; each rainy step sets it to the current target, so a
        /// fade in or out takes about one second.
        /// </summary>
        private float _maxDropRate = 4500;
        private bool _hasRainFog;
        private bool _hasPoisonFog;

        private void Start()
        {
            rainController.rainDropRate = 0;
            rainController.rainDropSpeed = 0;
            rainController.Foging = false;
            rainController.fogDensity = 0;
            rainController.Rainnig = true;
        }

        private void FixedUpdate()
        {
            _targetDropRate = 0;
            _hasRainFog = false;
            _hasPoisonFog = false;
            if (SpecifiedModeSystemGroup.Instance == null)
            {
                return;
                
            }

            if (GameStateService.CurrentGameState == Service.GameState.ZombieEditor)
            {
                return;
            }


            if (WeatherService.GetCurrentWeatherState() == WeatherStateType.Raining)
            {
                if (LevelService.CurrentLevelIsInDoorLevel)
                {
                    _targetDropRate = 0;
                    _hasRainFog = false;
                }
                else
                {
                    // The rain level indexes rainEffectConfigs, so the array needs an entry for
                    // every level the service can return.
                    _targetDropRate = rainEffectConfigs[WeatherService.GetCurrentRainLevel()].rainParticleEmissionRate;
                    _maxDropRate = _targetDropRate;
                    _hasRainFog = true;
                }
            }
            else
            {
                _targetDropRate = 0;
                _hasRainFog = false;
            }

            _hasPoisonFog = PoisonFogService.CheckCurrentLevelHasPoisonFog();
        }

        private void Update()
        {
            rainController.rainDropRate =
                Mathf.MoveTowards(rainController.rainDropRate, _targetDropRate, Time.deltaTime * _maxDropRate);
            // Speed and fog density are rewritten every frame with fixed values; only fog on or
            // off follows the weather.
            rainController.rainDropSpeed = 24;
            rainController.Foging = _hasRainFog;
            rainController.fogDensity = 200f;

            if (_hasPoisonFog && !poisonFogParticle.isPlaying)
            {
                poisonFogParticle.Play();
            }
            else if(!_hasPoisonFog && poisonFogParticle.isPlaying)
            {
                poisonFogParticle.Stop();
            }
        }
        
    }
}

/*
 * Camera game system stored as an asset that finds the scene's main camera and drives framing and
 * post-effects from game state each frame. OnLoad sets the static Instance, subscribes the crit
 * camera-shake handler and clears every cached scene reference. OnMonoStart then finds
 * Camera.main, publishes it to two camera variables and caches its brain, volume and impulse
 * source. OnUpdate moves the player proxy, eases the black-white volume weight, re-tracks the
 * default virtual camera and writes a framing distance chosen from zoom, caring, sneaking or
 * riding state. OnUnload resets the volume weight and unsubscribes the shake handler.
 */
using System;
using UnityAtomsCustom;
using Cinemachine;
using FMODUnity;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityAtoms;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/CameraGameSystem")]
    public class CameraGameSystem : GameSystem.GameSystemBase
    {
        /// <summary>
        /// Assigned in OnLoad, so GetMainCamera returns null until some instance has loaded.
        /// </summary>
        public static CameraGameSystem Instance;

        [FormerlySerializedAs("mainCamera")] [SerializeField] private UnityAtomsCustom.CameraVariable mainCameraVariableOld;

        [FormerlySerializedAs("mainCameraVariable")] [SerializeField] private GameObjectVariable mainCameraGameObjectVariable;

        [SerializeField] private UnityAtoms.CameraVariable mainCameraVariable;

        [SerializeField] private UnityAtomsCustom.StringConstant mainPlayerProxyTag;

        [SerializeField] private bool syncMainPlayerProxy;

        [SerializeField] private BoolVariable enableBlackWhiteEffect;

        [SerializeField] private float cameraDistanceWhenCare = 8;

        [SerializeField] private BoolVariable isCaringVariable;

        /// <summary>
        /// Baseline framing distance, zero until TrackVirtualCamera reads it from a default virtual
        /// camera.
        /// </summary>
        private float _originDistance;

        private UnityEngine.Vector3 _cameraOriginalSpeed;

        private Transform _mainPlayerProxy;

        private Camera _mainCamera;

        private CinemachineBrain _cinemachineBrain;

        private Volume _blackWhiteEffectVolume;

        /// <summary>
        /// Last tracked virtual camera, so its settings are read only when the brain's active
        /// camera changes.
        /// </summary>
        private ICinemachineCamera _virtualCameraCache;

        private CinemachineFramingTransposer _framingTransposerCache;

        private CinemachineImpulseSource _impulseSource;

        public Camera MainCamera => _mainCamera;

        private ZoomInEffect _zoomInEffect;

        protected override void OnLoad()
        {
            Instance = this;

            // Removed again in OnUnload, so each load/unload pair leaves no extra handler behind.
            CameraService.CameraShake_CritImpl += CameraShake_Crit;
            // Clearing these makes OnMonoStart look the scene objects up again after a reload.
            _mainPlayerProxy = null;
            _mainCamera = null;
            _cinemachineBrain = null;
            _blackWhiteEffectVolume = null;
            _virtualCameraCache = null;
            _framingTransposerCache = null;
            _impulseSource = null;
            _zoomInEffect = null;
        }

        protected override void OnMonoStart()
        {
            // If the camera hasn't been found, try to find it again
            if (_mainCamera == null)
            {
                if (TryGetMainCamera(out Camera mainCamera))
                {
                    _mainCamera = mainCamera;
                    // GetMainCamera reads this variable rather than the cached field.
                    mainCameraVariableOld.Value = mainCamera;
                    mainCameraVariable.Value = mainCamera;

                    _cinemachineBrain = mainCamera.GetComponent<CinemachineBrain>();
                    _blackWhiteEffectVolume = mainCamera.GetComponentInChildren<Volume>();
                    _impulseSource = mainCamera.GetComponent<CinemachineImpulseSource>();
                    // Stays zero until TrackVirtualCamera sees a default virtual camera.
                    _originDistance = 0;
                }
            }
        }

        protected override void OnUpdate()
        {
            // With no old camera variable assigned, nothing below runs.
            if (mainCameraVariableOld == null) return;

            var player = CharacterService.GetMainPlayer();
            if (syncMainPlayerProxy && player != null)
            {
                if (_mainPlayerProxy == null)
                {
                    // Retried every frame until found; copying the player's position starts on the
                    // frame after.
                    _mainPlayerProxy = GetMainPlayerProxy();
                }
                else
                {
                    _mainPlayerProxy.position = player.Position;
                }
            }

            if (_blackWhiteEffectVolume != null)
            {
                var weight = _blackWhiteEffectVolume.weight;
                int targetValue = enableBlackWhiteEffect.Value ? 1 : 0;
                // Steps 0.1 per frame, not per second: from 0 to 1 takes ten frames, and the 0.01
                // tolerance stops writes once the target is reached.
                if (Math.Abs(_blackWhiteEffectVolume.weight - targetValue) > 0.01f)
                {
                    _blackWhiteEffectVolume.weight = Mathf.MoveTowards(weight, targetValue, 0.1f);
                }
            }

            TrackVirtualCamera();

            if (_framingTransposerCache == null) return;
            float distanceWant;
            distanceWant = _originDistance;
            // A zoom-in effect or caring overrides everything; otherwise sneaking scales the
            // origin by the service multiplier, and riding a carrier scales it by 1.15, e.g.
            // origin 10 gives 11.5.
            if (_zoomInEffect != null || isCaringVariable.Value)
            {
                distanceWant = this.cameraDistanceWhenCare;
            }
            else if (player != null)
            {
                if (player.IsSneaking)
                {
                    distanceWant = _originDistance * CameraService.GetZoomOutMulti_Sneak();
                }
                else if (player is ICarrierUser carrierUser)
                {
                    if (carrierUser.IsRideOnCarrier)
                    {
                        distanceWant = _originDistance * 1.15f;
                    }
                }
            }

            // Written every frame, so a distance set elsewhere on this transposer is overwritten.
            _framingTransposerCache.m_CameraDistance = distanceWant;

            if (_zoomInEffect != null)
            {
                // This frame's distance has already been applied, so the effect still counts on
                // the frame it expires.
                _zoomInEffect.remainTime -= Time.deltaTime;
                if (_zoomInEffect.remainTime <= 0)
                {
                    _zoomInEffect = null;
                }
            }
        }

        /// <summary>
        /// The weight goes back to 0 so the black-white effect does not persist after unload.
        /// </summary>
        protected override void OnUnload()
        {
            _mainCamera = null;
            _cinemachineBrain = null;
            if (_blackWhiteEffectVolume != null)
            {
                _blackWhiteEffectVolume.weight = 0;
                _blackWhiteEffectVolume = null;
            }

            CameraService.CameraShake_CritImpl -= CameraShake_Crit;
        }

        public ZoomInEffect PushZoomInEffect()
        {
            // Replaces any running effect; the caller adjusts remainTime on the returned object.
            _zoomInEffect = new ZoomInEffect();
            return _zoomInEffect;
        }

        private bool TryGetMainCamera(out Camera camera)
        {
            camera = Camera.main;
            if (camera != null) return true;

            return false;
        }

        public static Camera GetMainCamera()
        {
            if (Instance == null) return null;

            if (Instance.mainCameraVariableOld != null)
                return Instance.mainCameraVariableOld.Value;

            return null;
        }

        public ICinemachineCamera GetActiveVirtualCamera()
        {
            if (_cinemachineBrain == null) return null;
            return _cinemachineBrain.ActiveVirtualCamera;
        }

        private void TrackVirtualCamera()
        {
            // Only cameras whose name contains "VC_Default" are tracked; while another camera is
            // active, the previous transposer keeps receiving distances.
            if (_cinemachineBrain != null && _cinemachineBrain.ActiveVirtualCamera != null && _virtualCameraCache != _cinemachineBrain.ActiveVirtualCamera &&
                _cinemachineBrain.ActiveVirtualCamera.Name.Contains("VC_Default"))
            {
                _virtualCameraCache = _cinemachineBrain.ActiveVirtualCamera;
                CinemachineVirtualCamera virtualCamera = _virtualCameraCache as CinemachineVirtualCamera;
                if (virtualCamera != null)
                {
                    _framingTransposerCache = virtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
                    DefaultCameraOriginDistance originDistance;
                    // A DefaultCameraOriginDistance component on the camera takes precedence over
                    // the transposer's current distance.
                    if (virtualCamera.TryGetComponent(out originDistance))
                    {
                        _originDistance = originDistance.OriginDistance;
                    }
                    else if (_framingTransposerCache != null)
                    {
                        _originDistance = _framingTransposerCache.m_CameraDistance;
                    }
                }
            }
        }

        private Transform GetMainPlayerProxy()
        {
            // Looks up the tag first, then falls back to a GameObject named "Target".
            GameObject htnProxyPosTarget = AtomicTags.FindByTag(mainPlayerProxyTag.Value);
            if (htnProxyPosTarget == null)
            {
                htnProxyPosTarget = GameObject.Find("Target");
            }

            if (htnProxyPosTarget != null)
            {
                return htnProxyPosTarget.transform;
            }

            return null;
        }

        private void CameraShake_Crit()
        {
            // Pushes the impulse along the camera's forward axis, and does nothing until
            // OnMonoStart has found a camera with an impulse source.
            if(_impulseSource != null)
                _impulseSource.GenerateImpulse(_impulseSource.transform.forward);
        }
    }
}

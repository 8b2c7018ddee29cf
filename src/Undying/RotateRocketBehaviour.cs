/*
 * Spins the rocket ride and drives its seats. StartRotate eases the speed up from 0 and starts the
 * looping ride sound. While running, Update turns rotateRoot and tilts every rocket seat.
 * StopRotate halts at once and drops the sound, and Reset then zeroes the rotation and the seats.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Undying.Service;

namespace Undying
{
    public class RotateRocketBehaviour : MonoBehaviour
    {
        [SerializeField]
        Transform rotateRoot;
        [SerializeField, Range(0, 40)]
        float rotationSpeedMax = 10;
        [SerializeField]
        RocketSeatBehaviour[] rockets;

        [SerializeField]
        RocketSeatBehaviour sitRocket;
        [SerializeField]
        UnityEvent onFinishPlay;

        bool _running;
        public bool Running => _running;
        public RocketSeatBehaviour SitRocket => sitRocket;

        private float _currentRotateSpeed;

        public void Reset()
        {
            rotateRoot.localEulerAngles = Vector3.zero;
            foreach (var seat in rockets)
            {
                seat.Reset();
            }
        }

        void Update()
        {
            if (_running)
            {
                var deltaTime = Time.deltaTime;
                rotateRoot.Rotate(Vector3.up, _currentRotateSpeed * deltaTime);
                foreach (var rocket in rockets)
                {
                    rocket.SeatUpdate(deltaTime);
                }
            }
        }

        public void StartRotate()
        {
            _running = true;
            _currentRotateSpeed = 0;
            // DOTween eases the speed from 0 to rotationSpeedMax over 5 seconds with an in-out
            // sine curve. With the default, that is 10 degrees per second.
            DOTween.To(() => _currentRotateSpeed, x => _currentRotateSpeed = x, rotationSpeedMax, 5).SetEase(Ease.InOutSine);
            SoundService.PlaySFXInstance("rocket", "event:/SFXV2/Environment/Rocket/RocketMusic", transform.position, 0);
        }

        public void StopRotate()
        {
            // There is no slowdown: clearing the flag stops Update from turning anything from the
            // next frame on.
            _running = false;
            SoundService.DropSFXInstance("rocket", "event:/SFXV2/Environment/Rocket/RocketMusic");
        }

        public void OnFinishPlay()
        {
            onFinishPlay?.Invoke();
        }
    }
}

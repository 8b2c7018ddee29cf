/*
 * Moves an object along a straight line from origin to end at constant speed and raises OnEnd once
 * it arrives. Init sets the path and resets progress, StartFly snaps the object to the origin, and
 * Update moves it forward each frame.
 */
using System;
using UnityEngine;

namespace Undying.Projectile
{
    public class ProjectileLineFly : MonoBehaviour
    {
        public event Action OnEnd;

        private Vector3 _origin;
        private Vector3 _end;
        private float _speed;

        private float _magnitude;
        private float _progress;

        private bool _finish;

        public void Init(Vector3 origin, Vector3 end, float speed)
        {
            _origin = origin;
            _end = end;
            _speed = speed;
            _magnitude = (_end - _origin).magnitude;
            _progress = 0f;
            _finish = false;
        }

        public void StartFly()
        {
            transform.position = _origin;
        }

        void Update()
        {
            if (_finish) return;
            
            var current = transform.position;

            // OnEnd fires on the frame after progress reaches 1.
            if (_progress >= 1)
            {
                _finish = true;
                OnEnd?.Invoke();
                return;
            }
            
            // Progress grows by deltaTime divided by the total flight time. For example, 10 units
            // at speed 5 takes 2 seconds, so progress rises 0.5 per second. Lerp clamps any
            // overshoot to the end point.
            _progress += Time.deltaTime * 1.0f / (_magnitude / _speed);
            var curTarget = Vector3.Lerp(_origin, _end, _progress);
            transform.position = curTarget;
        }
    }
}

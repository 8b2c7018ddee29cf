/*
 * Pooled trail effect that a shooter places at a start point and plays once. Play stores the
 * endpoints, restarts the particle system and arms the flag that Update reads. Update then moves
 * the object to the end point and deactivates it once 0.05 s of frame time has accumulated.
 */
using UnityEngine;
using SF;

// 子弹轨迹

namespace Undying
{
    public class BulletTrail : MonoBehaviour
    {
        public bool _inPool = true;

        public bool _playOnAwake = true;

        [SerializeField] private ParticleSystem _particleSystem;
        private SF.STimer _timer = new SF.STimer();
        private SF.STimer _timerForKeep = new SF.STimer();
        private Vector3 _startPos;
        private Vector3 _endPos;
        private bool play = false;

        private float totalFlyTime = 0f;
        private float flyTime = 0f;

        public void Play(Vector3 startPos, Vector3 endPos, float time, float keepTime)
        {
            _startPos = startPos;
            _endPos = endPos;

            _particleSystem.Stop();
            _timer.Restart(time);
            _timerForKeep.Restart(keepTime);

            totalFlyTime = 0.05f;
            flyTime = 0;
            transform.position = _startPos;
            _particleSystem.Play();
            play = true;
        }

        /// <summary>
        /// Falls back to the ParticleSystem on this object when none is assigned, and stops it so
        /// nothing plays before Play.
        /// </summary>
        private void Awake()
        {
            if (_particleSystem == null)
            {
                _particleSystem = GetComponent<ParticleSystem>();
            }

            _particleSystem.Stop();
        }

        void Update()
        {
            if (play)
            {
                flyTime += Time.deltaTime;
                var progress = flyTime / totalFlyTime;
                transform.position = _endPos;

                // With totalFlyTime at 0.05, progress reaches 1 after 0.05 s of accumulated
                // deltaTime, roughly three frames at 60 fps.
                if (progress >= 1)
                {
                    play = false;
                    gameObject.SetActive(false);
                }
            }
        }
    }
}

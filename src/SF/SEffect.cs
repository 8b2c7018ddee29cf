/*
 * Plays a particle effect and, when it ends, hands its object back to a PoolElement or deactivates
 * it. The end comes either from a timer (when _manualEndTime is positive) or from the particle
 * system reaching a stopped state, checked in FixedUpdate. With _playOnAwake, it plays every time
 * it is enabled, so reuse from a pool replays it.
 */
using UnityEngine;
using Undying;

namespace SF
{
	public class SEffect : MonoBehaviour
	{
		[SerializeField] private ParticleSystem _particleSystem;
        public bool _playOnAwake = true;
        public float _manualEndTime = -1f;
		private STimer _timerForEnd;
        public bool _disableParticle = false;

        public void SetPosition(Vector2 pos)
        {
            // Keeps the current z, so only x and y move.
            var position = transform.position; 
            position.x = pos.x;
            position.y = pos.y;
            transform.position = position;
        }

        public void Play()
        {
            if (_manualEndTime > 0f)
            {
                // One timer is created the first time it is needed and then restarted on every
                // Play.
                _timerForEnd ??= new STimer();
                _timerForEnd.Restart(_manualEndTime);
            }
			_particleSystem?.Play();
        }
	    public void pause()
	    {
            if (!_disableParticle)
                _particleSystem.Stop();
	    }
	    public void resume()
	    {
            if (!_disableParticle)
                _particleSystem.Play();
	    }

        void Awake()
        {
            // With _disableParticle set, no component lookup happens, and pause and resume do
            // nothing.
            if (!_disableParticle && _particleSystem == null)
            {
                _particleSystem = GetComponent<ParticleSystem>();
            }
        }
        void OnEnable()
        {
            if (_playOnAwake)
            {
                Play();
            }
        }
        void FixedUpdate()
        {
            // In timer mode the particle system's state is ignored, so the effect ends when the
            // timer runs out.
            if (_manualEndTime > 0f)
            {
                if (_timerForEnd != null && _timerForEnd.overTime)
                {
                    HandleDisable();
                }
            }
            else
            {
                // In stopped-state mode, a missing particle system or _disableParticle means the
                // effect never ends by itself.
                if (!_disableParticle && _particleSystem != null && _particleSystem.isStopped)
                {
                    HandleDisable();
                }
            }
        }

        /// <summary>
        /// A pooled object is returned through ReturnToPool; any other object is just deactivated,
        /// and OnEnable plays it again when it is reactivated.
        /// </summary>
        void HandleDisable()
        {
            var poolElement = default(PoolElement);
            if (TryGetComponent(out poolElement))
            {
                poolElement.ReturnToPool();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}

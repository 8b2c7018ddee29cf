/*
 * Wraps an Animator behind a mode switch and remembers the last state name played, so timing
 * queries can check that this state is the one running. Only Animator mode does anything; in
 * GPUAnimator mode the queries return zero or false. The mode defaults to Animator, but _animator
 * stays null until InitAsAnimator is called, so that call must come first. Every query reads layer
 * 0.
 */
using UnityEngine;

namespace SF.Ext
{
	public class AnimatorProxy
	{
		public enum AnimatorProxyMode
		{
			Animator,
			GPUAnimator
		}
		private Animator _animator;
		// The same animator, for the callers that read it as a field.
		public Animator animator;

		public Animator get_animator()
		{
			return _animator;
		}

		public AnimatorProxyMode proxyMode { get { return _proxyMode; } }
		private AnimatorProxyMode _proxyMode;

		//proxy
		private string _currName;
        /// <summary>
        /// Holds the last name passed to Play or CrossFade, whether or not the Animator has reached
        /// that state.
        /// </summary>
        public string GetCurrAnim { get { return _currName; } }

        public void InitAsAnimator(Animator animator)
		{
			_proxyMode = AnimatorProxyMode.Animator;
			_animator = animator;
			this.animator = animator;
		}

		public void Play(string name, float time = 0f)
		{
			_currName = name;

			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					// Plays on layer 0, starting at the given normalized time, so 0.5 starts
					// halfway through.
					_animator.Play(name, 0, time);
					break;
				default:
					break;
			}
		}

		public void CrossFade(string name, float duration)
		{
			_currName = name;
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					_animator.CrossFade(name, duration);
					break;
				default:
					break;
			}
		}


		public float Speed
		{
			get {
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					return _animator.speed;
				default:
					return 0f;
			}
			}

		}

		public void SetSpeed(float value)
		{
			// This is the only method that checks for a missing Animator.
			if(_animator == null)
				return;
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					_animator.speed = value;
					break;
                default:
                    break;
			}
		}



		/// <summary>
		/// Returns 0 unless the current or next state on layer 0 matches _currName. During a
		/// crossfade into that name the value still comes from the outgoing current state; for
		/// example, fading from Idle to Run, IsName("Run") is true via the next state but Idle's
		/// time is returned.
		/// </summary>
		public float GetAnimationNormalizedTime()
		{
			if (!IsName(_currName))
			{
				return 0f;
			}
			float spendTime = 0f;
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:

					spendTime = _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
					break;
				case AnimatorProxyMode.GPUAnimator:
					break;
			}
			return spendTime;
		}
		
		/// <summary>
		/// Stricter than GetAnimationNormalizedTime: this returns a time only when the current
		/// state itself matches.
		/// </summary>
		public float GetAnimationNormalizedTime_noNext()
		{
			if (!IsName_noNext(_currName))
			{
				return 0f;
			}
			float spendTime = 0f;
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					spendTime = _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
					break;
				case AnimatorProxyMode.GPUAnimator:
					break;
			}
			return spendTime;
		}
        /// <summary>
        /// Has no mode check. It uses the current state's time when the name matches, otherwise the
        /// next state's time, without checking that the next state matches.
        /// </summary>
        public float GetAnimationNomalizedTime_TargetAnim()
        {
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName(_currName))
            {
                return this.get_animator().GetCurrentAnimatorStateInfo(0).normalizedTime;
            }
            else
            {
                return this.get_animator().GetNextAnimatorStateInfo(0).normalizedTime;
            }
        }

		public float GetAnimationTime()
		{
			if (!IsName(_currName))
			{
				return 0f;
			}
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					var curState = _animator.GetCurrentAnimatorStateInfo(0);
					// For example, normalizedTime 2.5, length 2 s and speed 1 give 0.5 × 2 × 1 = 1
					// s into the current loop.
					return (curState.normalizedTime % 1f) * curState.length * _animator.speed;
				default:
					return 0f;
			}
		}

		public int GetAnimationPlayTimes()
		{
			if (!IsName(_currName))
			{
				return 0;
			}
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					// The integer part of normalizedTime counts completed loops; for example, 2.5
					// gives 2.
					return (int)_animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
				default:
					return 0;
			}
		}

		public bool IsAnimationLoop()
		{
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					// Reports the loop flag of whatever state is current, with no name check.
					return _animator.GetCurrentAnimatorStateInfo(0).loop;
				default:
					return false;
			}
		}

        public bool IsName(string name)
        {
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					var coreState = _animator.GetCurrentAnimatorStateInfo(0);
					var nextState = _animator.GetNextAnimatorStateInfo(0);
					return coreState.IsName(name) || nextState.IsName(name);
				default:
					return false;
			}
        }
        public bool IsName_noNext(string name)
        {
			switch (_proxyMode)
			{
				case AnimatorProxyMode.Animator:
					 return _animator.GetCurrentAnimatorStateInfo(0).IsName(name);
				default:
					return false;
			}
        }
        
        public void SetAnimPara(string paraName, float para)
        {
	        // Has no mode or null check; it writes straight to the Animator.
	        _animator.SetFloat(paraName, para);
        }
	}



}

/*
 * Base for animator state behaviours that play animations through an
 * AnlingMainCharacterController's Animator and report how far the played state has progressed.
 * Each Play call records the state name in _currAnima. The time queries read the layer's current
 * state info and return 0 unless it matches that name. OnStateUpdate passes the loop count and
 * normalized time to UpdateEvents every frame, and OnStateExit clears the name, so the queries
 * read 0 until the next Play call.
 */
using UnityEngine;
using UnityAtoms.BaseAtoms;
using Bolt;
using SF;
using Undying.Service;
using Undying.GameCharacter.Performance;
using DG.Tweening;
using Undying.Save;

namespace Undying
{	
	public class AnlingStateBase : StateBase
	{
		private Animator _animaController;
		public string _currAnima;

		public Animator AnimaController
		{
			get
			{
				if (!_animaController)
				{
					// The controller is cached only once it is found; while the user or its
					// controller is missing, each access retries the lookup.
					_animaController = getUser<AnlingMainCharacterController>()?.AnimaController;
				}
				return _animaController;
			}
		}
		public void PlayAnimationDirect(string anima)
		{
			// GetAnimName maps the given name to the state actually played, and that mapped name
			// is what the time queries later compare against.
			anima = user.GetAnimName(anima);
			AnimaController.Play(anima, 0, 0f);
			_currAnima = anima;
		}
		public void PlayAnimation(string anima, float crossTime = 0.1f)
		{
			anima = user?.GetAnimName(anima);
			_currAnima = anima;
			if(AnimaController!=null)
				AnimaController.CrossFade(anima, crossTime);
		}
		public void PlayAnimationWithRawName(string rawAnimationName, float crossTime = 0.1f)
		{
			AnimaController.CrossFade(rawAnimationName, crossTime);
			_currAnima = rawAnimationName;
		}
		/// <summary>
		/// 動畫的 normalized time
		/// </summary>
		public float animaNormalizedTime
		{
			get
			{
				return GetAnimationNormalizedTime(0);
			}
		}
		public int animaPlayTimes
		{
			get
			{
				return GetAnimationPlayTimes(0);
			}
		}
		public float GetAnimationNormalizedTime(int layer)
		{
			var info = AnimaController.GetCurrentAnimatorStateInfo(layer);
			// Returns 0 while another state is current, for example during a transition away, or
			// after OnStateExit has cleared _currAnima.
			if (!info.IsName(_currAnima))
			{
				return 0;
			}
			return info.normalizedTime;
		}
		public float GetAnimationTime(int layer)
		{
			var info = AnimaController.GetCurrentAnimatorStateInfo(layer);
			if (!info.IsName(_currAnima))
			{
				return 0;
			}
			// Example: normalizedTime 2.25, length 4 s and speed 1 give 0.25 × 4 × 1 = 1 s into
			// the third loop.
			return (info.normalizedTime % 1) * info.length * AnimaController.speed;
		}
		public int GetAnimationPlayTimes(int layer)
		{
			var info = AnimaController.GetCurrentAnimatorStateInfo(layer);
			if (!info.IsName(_currAnima))
			{
				return 0;
			}
			// Truncation counts completed loops, so 2.25 gives 2.
			return (int)info.normalizedTime;
		}

		AnlingMainCharacterController _user;
		EnemyController _enemyUser;
		public AnlingMainCharacterController user
		{
			get
			{
				if(_user == null)
				{
					_user = getUser<AnlingMainCharacterController>();
				}
				return _user;
			}
		}
		
		StateEvents _gameStateEvents;
		public void ClearEvents()
		{
			_gameStateEvents = null;
			SetStateEvents(null);
		}

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateUpdate(animator, stateInfo, layerIndex);
			UpdateEvents(animaPlayTimes, animaNormalizedTime);
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit(animator, stateInfo, layerIndex);
			_currAnima = null;
		}
	}
}

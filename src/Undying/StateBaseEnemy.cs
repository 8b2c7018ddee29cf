/*
 * Animator state base for legacy zombie and NPC characters. It maps die and hit actions to the
 * "lose" and "push" states and crossfades named animations, remembering the last one. Each frame
 * it passes that animation's loop count and in-loop time to the base event updater. On entering a
 * state it applies the weapon visibility flag; the user, animator and effect controller are
 * fetched lazily and cached.
 */
using UnityEngine;

namespace Undying
{
	
	public class StateBaseEnemy : global::SF.StateBase
	{
		public bool _weaponVisibleFlag;
		
		Animator _animaController;
		/// <summary>
		/// Unity's bool test on the cached animator fetches it again if it is missing or destroyed.
		/// </summary>
		Animator AnimaController
		{
			get
			{
				if (!_animaController)
					_animaController = getUser<LegacyZombieAndNPCCharacter>().AnimaController;

                return _animaController;
            }
		}

		/// <summary>
		/// Always returns 0; inputs other than die and hit are ignored.
		/// </summary>
		public override int OnActionTrans (Animator animator, AnimatorStateInfo stateInfo, int input)
		{
			switch (input)
			{
				case Action_Die:
					changeState("lose");
					break;
				case Action_OnHit:
					changeState("push");
					break;
			}
			return 0;
		}

        #region PlayAnimation
        string _currAnima;
        
        /// <summary>
        /// Call PlayAnimation("animaName",crossTime) to change animation
        /// </summary>
        /// <param name="anima"></param>
        /// <param name="crossTime"></param>
        protected void PlayAnimation(string anima, float crossTime = 0.1f)
        {
	        // The name is mapped through the user before the crossfade. The mapped name is what
	        // the later IsName checks compare against.
	        anima = user.GetAnimName(anima);
			user.AnimatorProxy.animator.CrossFade(anima, crossTime);
			_currAnima = anima;
        }

		float animaTime { get { return GetAnimationTime(0); } }
		int animaPlayTimes { get { return GetAnimationPlayTimes(0); } }

		/// <summary>
		/// Seconds into the current loop, scaled by animator speed. With normalizedTime 2.25 on a 4
		/// s clip at speed 1, the result is 0.25 × 4 = 1 s. It returns 0 while another state is
		/// playing.
		/// </summary>
		float GetAnimationTime(int layer)
		{
			var state = AnimaController.GetCurrentAnimatorStateInfo(layer);
            if (!state.IsName(_currAnima))
                return 0;

			return (state.normalizedTime % 1) * state.length * AnimaController.speed;
		}

        /// <summary>
        /// Completed loops, e.g. normalizedTime 2.25 gives 2; 0 while another state plays.
        /// </summary>
        int GetAnimationPlayTimes(int layer)
        {
            var state = AnimaController.GetCurrentAnimatorStateInfo(layer);
            if (!state.IsName(_currAnima))
                return 0;

            return (int)state.normalizedTime;
        }
        #endregion

		#region Event
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo,int layerIndex)
        {        
            base.OnStateEnter(animator, stateInfo, layerIndex);
            animator.GetComponent<LegacyZombieAndNPCCharacter>().EquipmentVisible = _weaponVisibleFlag;
        }

	    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator,stateInfo, layerIndex);
            // Events are timed from the tracked animation; while that animation is not current,
            // both values are 0.
            base.UpdateEvents(animaPlayTimes, animaTime);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            // Cleared so timing reads 0 until PlayAnimation is called again.
            _currAnima = null;
        }
        #endregion

        #region Basic
        /// <summary>
        /// Optionally calls other enemies, then runs popDetector. If the character has locomotion,
        /// it also halts XZ movement, pathfinding and Y rotation.
        /// </summary>
        protected void EnterSetting(string call)
        {
            if (!string.IsNullOrEmpty(call))
                user.callEnemy(call);
            user.popDetector();
			if(user.Locomotion != null)
			{
                user.Locomotion.StopDirectXZ();
				user.Locomotion.StopPathFind();
				user.Locomotion.StopRotYTo();
			}
        }

		/// <summary>
		/// Raw normalized time including completed loops, or 0 when the tracked animation is not
		/// current.
		/// </summary>
		protected float animaNormalizedTime { get { return GetAnimationNormalizedTime(0); } }

		float GetAnimationNormalizedTime(int layer)
		{
			var state = AnimaController.GetCurrentAnimatorStateInfo(layer);
            if (!state.IsName(_currAnima))
                return 0;

			return state.normalizedTime;
		}
		#endregion

		#region property
		protected LegacyZombieAndNPCCharacter user
        {
			get
			{
				if (_user == null)
					_user = getUser<LegacyZombieAndNPCCharacter>();
				return _user;
			}
		}

		/// <summary>
		/// Resolved through IEnemyController on the user. The cast yields null for other controller
		/// types, in which case lookup is retried on the next access.
		/// </summary>
		protected Undying.GameCharacter.Enemy.EnemyEffectStateController effectStateCtrl
        {
			get
			{
				if (_effectStateCtrl == null)
					_effectStateCtrl = user.GetComponent<Undying.GameCharacter.Enemy.IEnemyController>().GetEffectStateController
						as Undying.GameCharacter.Enemy.EnemyEffectStateController;
				return _effectStateCtrl;
            }
		}

		LegacyZombieAndNPCCharacter _user;

		Undying.GameCharacter.Enemy.EnemyEffectStateController _effectStateCtrl;
		#endregion
	}
}

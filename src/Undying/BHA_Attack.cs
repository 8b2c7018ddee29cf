/*
 * Runs one enemy or NPC attack as a state machine: an optional start-move animation, path finding
 * toward the target, a pre-attack wind-up, the attack animation with its frame events, and an
 * optional recovery. OnStart resolves the target, picks a weapon and sets the user's temp speed,
 * current weapon and the shared attacking flag. OnUpdate then advances the stage each frame
 * through update_state. A stage whose animation id is empty is skipped by falling through to the
 * next enter method. OnEnd resets toughness, armor, events and the target and starts the cooldown.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using Undying;
using Undying.Utils;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.Service;

namespace Undying
{
	[TaskCategory("AI")]
	public class BHA_Attack : BHA_PlayAnima
	{
		/// <summary>
		/// Declaration order differs from run order, which is PreMove, Move, AttackPre, Attack,
		/// AttackEnd; only the _state value matters.
		/// </summary>
		private enum AttackActionState
		{
			PreMove,
			Move,
			Attack,
			AttackPre,
			AttackEnd,
		}

		#region 字段

		public SharedBool _isAtk;
		public SharedTransform _attackTarget;
		public SharedFloat _share_arriveDistance;
		private EnemyAttackDef[] _attacks;
		public int _timerIndex;
		public float _maxMoveTime;
		public EnemyWeaponData specificWeapon;

		private AttackActionState _state;

		/// <summary>
		/// Throttles re-issuing the path toward the target during Move; it is constructed with 0.2.
		/// </summary>
		private SF.STimer _timerForRepath = new SF.STimer(0.2f);
		private SF.STimer _timerForMaxTime = new SF.STimer();
		/// <summary>
		/// Starts as Interval; GetAttackDefs overwrites it only for an EnemyController user, so an
		/// NPC keeps whatever value it held.
		/// </summary>
		private AttackDefSelectType _defSelectType = AttackDefSelectType.Interval;
		private float _totalWeight;
		private EnemyWeaponData _currEnemyWeapon;
		private Transform _tempAttackTarget;
		private bool _interrupt;

		#endregion

		#region 属性

		private Transform TempAttackTarget { get => _tempAttackTarget; set => _tempAttackTarget = value; }

		#endregion

		#region 方法

		/// <summary>
		/// Interval walks the attack list in order through the user's CurrentSkillIndex: with 3
		/// attacks and index 2 it returns attack 2 and wraps the index to 0. Weight picks by
		/// cumulative normalized weight: weights 1 and 3 (total 4) give thresholds 0.25 and 1.0, so
		/// a random value of 0.3 selects the second attack.
		/// </summary>
		private EnemyWeaponData SelectEnemyWeapon()
		{
			EnemyWeaponData enemyWeapon = null;
			switch (_defSelectType)
			{
				case AttackDefSelectType.Interval:
					int len = _attacks.Length;
					enemyWeapon = _attacks[user.CurrentSkillIndex]._enemyWeapon;
					user.CurrentSkillIndex++;
					if (user.CurrentSkillIndex >= len)
						user.CurrentSkillIndex = 0;
					break;
				case AttackDefSelectType.Weight:
					float rdValue = GameUtils.RandomValue;
					float sumingWeight = 0f;
					for (int i = 0; i < _attacks.Length; i++)
					{
						EnemyAttackDef attackDef = _attacks[i];
						sumingWeight += attackDef._weight / _totalWeight;
						if (rdValue <= sumingWeight)
						{
							enemyWeapon = attackDef._enemyWeapon;
							break;
						}
					}
					break; 
			}
			return enemyWeapon;
		}

		[SerializeField] private int usingAtkGroup = 0; //0是普通攻击 1是power攻击

		/// <summary>
		/// Chooses AttackDef when usingAtkGroup is 0 and AttackDefLight for any other value. The
		/// weight total is recomputed here so SelectEnemyWeapon can normalize each weight against
		/// it.
		/// </summary>
		private EnemyAttackDef[] GetAttackDefs(LegacyZombieAndNPCCharacter character)
        {
			EnemyAttackDef[] attacks = null;
			if (character is EnemyController controller)
			{
				attacks = usingAtkGroup == 0 ? controller.GetEnemyData().AttackDef : controller.GetEnemyData().AttackDefLight;
				_defSelectType = controller.GetEnemyData().AttackDefSelectType;
			}
			else if (character is NPCController npc)
			{
				attacks = npc.AttackDef;
			}

			if (_defSelectType == AttackDefSelectType.Weight)
			{
				_totalWeight = 0;
				for (int i = 0; i < attacks.Length; i++)
				{
					_totalWeight += attacks[i]._weight;
				}
			}
			return attacks;
		}

		#endregion

		#region Override

		/// <summary>
		/// async void: each Task.Yield hands control back until the user and its enemy data exist,
		/// and only then are base.OnAwake and the time limit set up.
		/// </summary>
		public override async void OnAwake()
		{
			while(this.user == null ||this.user.GetEnemyData() == null)
            {
				await System.Threading.Tasks.Task.Yield();
			}

			base.OnAwake();

            InitOverTime();
		}

		public override void OnStart()
		{
			// 让原来的逻辑一致。。
			_currEnemyWeapon = null;
			if (_attackTarget.Value == null)
				return;

			// A target that carries an ICharacter is used as is. Otherwise its parent is taken, or
			// the target itself when it has no parent, and that transform becomes the user's temp
			// target.
			if(_attackTarget.Value.TryGetComponent<ICharacter>(out ICharacter ic))
            {
				TempAttackTarget = _attackTarget.Value;
                user.set_tempTarget(TempAttackTarget.gameObject);
			}
			else
            {
				TempAttackTarget = (_attackTarget.Value.transform.parent == null) ? _attackTarget.Value.transform : _attackTarget.Value.transform.parent;
                user.set_tempTarget(TempAttackTarget.gameObject);
			}

			// All three locomotion drives are stopped before the attack takes over movement.
			user.Locomotion.StopMoveTo();
			user.Locomotion.StopDirectXZ();
			user.Locomotion.StopPathFind();

			// 选择攻击
			if (specificWeapon != null)
            {
				_currEnemyWeapon = specificWeapon;
            }
            else
            {
				// The order of priority is an assigned specificWeapon, then the EnemyController's
				// own SelectWeapon, and only for other users the attack defs from GetAttackDefs.
				if(user is EnemyController enemyController)
                {
					_currEnemyWeapon = enemyController.SelectWeapon();
				}
				else
                {
					_attacks = GetAttackDefs(user);
					if (_attacks == null || _attacks.Length == 0)
					{
						// 招式没有id等等报错
						Debug.LogError($"招式为空无法攻击,Object:{gameObject} Parent:{transform.parent}");
						return;
					}

					// 随机武器
					_currEnemyWeapon = SelectEnemyWeapon();

					// 近战角色 arriveDis取值应该和武器的attackStartDis一致
					if (user.CharacterType == CharacterType.Hero)
					{
						_share_arriveDistance.Value = _currEnemyWeapon._attackStartDistance;
					}
				}
			}

			// 后续都基于_currEnemyWeapon这个状态而不是User和基类的CurrAttackDef
			if (_currEnemyWeapon == null)
				return;

			user.set_tempSpeed(_currEnemyWeapon._attackVelo); // 指定速度
			user.set_CurrWeapon(_currEnemyWeapon);

            enter_state_premove();
			_interrupt = false;
			_isAtk.Value = true;
		}

		public override TaskStatus OnUpdate()
		{
			// _currEnemyWeapon is still null after any early return in OnStart (missing target,
			// empty attack list, no weapon picked), so those runs fail on the first update.
			if (_currEnemyWeapon == null)
				return TaskStatus.Failure;

			// 先检查打断是因为state.none为Running会卡死
			if (_interrupt)
				return TaskStatus.Success;

			if (update_state())
				return TaskStatus.Success;

			return TaskStatus.Running;
		}

		public override void OnEnd()
		{
			base.OnEnd();

			_isAtk.Value = false;
			user.popDetector();
			user.set_tempTarget(null);
			user.Locomotion.StopDirectXZ();
			// Unsubscribing here pairs with the -= then += done in each enter method, which keeps
			// at most one subscription of this handler.
			user._enemyCallbacks -= enemyEventsHandler;
			enemy_exit_state();

			// The cooldown at _timerIndex is started with the weapon's attack CD only when an
			// index is set (>= 0) and a weapon was chosen, so a start that picked no weapon costs
			// no cooldown.
			if (_timerIndex >= 0 && _currEnemyWeapon != null)
				user.GetCoolTimer(_timerIndex).StartCoolDown(_currEnemyWeapon._attackCD);

			user.set_CurrWeapon(null);
			TempAttackTarget = null;
        }

		#endregion

		#region 状态切换

		/// <summary>
		/// Returns true when the task should finish: the target was lost during Move, the attack
		/// completed with no recovery animation, or the recovery completed.
		/// </summary>
		private bool update_state()
		{
			switch (_state)
			{
				case AttackActionState.PreMove:
					if (update_state_premove())
						enter_state_move();
					break;

				case AttackActionState.Move:
					if (!updateTarget())
						return true;
					if (updte_state_move())
						enter_state_attackPre();
					break;

				case AttackActionState.AttackPre:
					if (update_state_attackPre())
						enter_state_attack();
					break;

				case AttackActionState.Attack:
					// enter_state_attackEnd returns false when there is no recovery animation, so
					// the end of the attack ends the task directly. Otherwise the recovery stage
					// starts and the task keeps running.
					if (update_state_attack() && !enter_state_attackEnd())
						return true; // not enter atk end
					break;

				case AttackActionState.AttackEnd:
					if (update_state_attackEnd())
					{
						// When the animator has extra layers, layer 1 is switched to its none
						// state as the recovery ends.
						if (user.AnimatorProxy.get_animator().layerCount > 1)
							user.AnimatorProxy.get_animator().Play("none", 1);
						return true;
					}
					break;
			}
			return false;
		}

        #region 开始移动

		private void enter_state_premove()
		{
			var animInfo = _currEnemyWeapon._animInfo_startMove;
			if (string.IsNullOrEmpty(animInfo.animId))
			{
				enter_state_move();
				return;
			}

			// With no start-move animation the method above went straight to the move stage
			// without ever setting PreMove.
			_state = AttackActionState.PreMove;
			_animaName = animInfo.animId;

			// 播放动作前先朝向目标
			user.Locomotion.StartRotYTo(TempAttackTarget.position, false);

			// The trapped branch repeats the setup below but returns before the toughness value
			// for this stage is set.
			if(user is { IsTrapped: true })
			{
                SetAnimPara("atk_weaponTakeOut", animInfo.animSpeed);
                PlayAnima(_animaName, 0.15f);
                if (_stopPathFinding)
					user.Locomotion.StopPathFind();

                _interrupt = false;
                user._enemyCallbacks -= enemyEventsHandler;
                user._enemyCallbacks += enemyEventsHandler;

                return;
			}

            SetAnimPara("atk_weaponTakeOut", animInfo.animSpeed);
            PlayAnima(_animaName, 0.15f);
			if (_stopPathFinding)
				user.Locomotion.StopPathFind();

            _interrupt = false;
            user._enemyCallbacks -= enemyEventsHandler;
            user._enemyCallbacks += enemyEventsHandler;

            // 顶条事件
            user.ToughValue = _currEnemyWeapon._toughDelta_startMove;
		}

		private bool update_state_premove()
		{
            CheckOverTime();
            // While animaLoop is set this stage does not complete by itself.
            if (animaLoop)
				return false;

            // Only time on the start-move clip itself counts, and the stage finishes once that
            // clip passes 0.99.
            if (CurrentAnimationIsName(_currEnemyWeapon._animInfo_startMove.animId) && animatorProxy.GetAnimationNormalizedTime_noNext() > 0.99f)
			{
				return true;
			}
			return false;
        }

        #endregion

        #region 移动

        private void enter_state_move()
		{
			// Move is skipped in favour of AttackPre when there is no target, when the target is
			// already within the attack start distance, when the user is trapped, or when the
			// weapon has no moving animation.
			if (TempAttackTarget == null)
			{
				enter_state_attackPre();
				return;
			}

			var animInfo = _currEnemyWeapon._animInfo_moving;
            // 距目标已经足够近
			if (func_check_dis())
			{
				enter_state_attackPre();
				return;
            }

			ICharacter ic = user;
			if (ic is { IsTrapped: true })
			{
				enter_state_attackPre();
				return;
			}

			if (string.IsNullOrEmpty(animInfo.animId))
			{
				enter_state_attackPre();
				return;
			}

			// 导航参数
			_state = AttackActionState.Move;

			InitEvents((StateEventsData)null);

			SetAnimPara("mm_multiFactor", animInfo.animSpeed);
            PlayAnima(animInfo.animId, 0.15f);

			// Path speed is the weapon's move velocity times the controller's speed scale, for
			// example 3 x 1.5 = 4.5.
			float velo = _currEnemyWeapon._moveVelo * user.GetComponent<IEnemyController>().MoveSpeedScale;
            user.Locomotion.SetPathFind(velo, 720, 120, 0);
            user.Locomotion.StartPathFind(TempAttackTarget.position);

            _timerForRepath.Restart(-1);

			// 顶条事件1
			user.ToughValue = _currEnemyWeapon._toughDelta_moving;
            user._enemyCallbacks -= enemyEventsHandler;
            user._enemyCallbacks += enemyEventsHandler;

			// 最多移动多长时间
			if (_currEnemyWeapon._maxMoveTime <= 0)
			{
				_maxMoveTime = 0;
				return;
			}
			_maxMoveTime = _currEnemyWeapon._maxMoveTime;
			_timerForMaxTime.Restart(_currEnemyWeapon._maxMoveTime);
        }

		/// <summary>
		/// Ends the move and stops path finding when the target is within attack start distance or
		/// the max move time has run out. Otherwise, on each repath tick, it refreshes the moving
		/// animation with scaled speed and re-targets the path to the target's current position.
		/// </summary>
		private bool updte_state_move()
		{
            // 检查距离是否足够近, 达到距离也要停止导航
            if (func_check_dis())
            {
                user.Locomotion.StopPathFind();
				return true;
            }

			// 检查导航是否在进行
			if (_maxMoveTime > 0 && _timerForMaxTime.overTime)
			{
                user.Locomotion.StopPathFind();
                return true;
            }

			if (_timerForRepath.overTime)
			{
                // A target lost between ticks ends the move, so the wind-up follows without a
                // path.
                if (TempAttackTarget == null)
                    return true;

                // 修复Bug 移动刚刚开始时动画不能及时切过来从而idle_battle的移动速度设置为走得速度   
                if (CheckAnimaCurrOrNext(_currEnemyWeapon._animInfo_moving.animId))
                {
                    var scale = user.GetComponent<IEnemyController>().MoveSpeedScale;
                    SetAnimPara("mm_multiFactor", _currEnemyWeapon._animInfo_moving.animSpeed * scale);
                    PlayAnima(_currEnemyWeapon._animInfo_moving.animId, 0.15f);
                }

                float velo = _currEnemyWeapon._moveVelo * user.GetComponent<IEnemyController>().MoveSpeedScale;
                // 修复掉头发生的Bug
                user.Locomotion.SetPathFind(velo, 720, 25, 0);
                user.Locomotion.StartPathFind(TempAttackTarget.position);
            }

			return false;
		}

		#endregion

		#region 动作前摇

		private void enter_state_attackPre()
		{
			var animInfo = _currEnemyWeapon._animInfo_beforeAtk;
			if (string.IsNullOrEmpty(animInfo.animId))
			{
				enter_state_attack();
				return;
			}

			_state = AttackActionState.AttackPre;
			_animaName = animInfo.animId;

            SetAnimPara("atk_weaponTakeOut", animInfo.animSpeed);
            PlayAnima(_animaName, 0.15f);
			if (_stopPathFinding)
				user.Locomotion.StopPathFind();

            _interrupt = false;
            user._enemyCallbacks -= enemyEventsHandler;
            user._enemyCallbacks += enemyEventsHandler;

            // 顶条事件
            user.ToughValue = _currEnemyWeapon._toughDelta_beforeAtk;
		}

		private bool update_state_attackPre()
		{
            CheckOverTime();
            // During the wind-up the user turns toward the target every frame when the weapon
            // enables it.
            if (TempAttackTarget != null && _currEnemyWeapon._doRot_beforeAtk)
            {
                user.Locomotion.StartRotYTo(TempAttackTarget.position, false);
            }

            if (animaLoop)
				return false;

            if (CurrentAnimationIsName(_currEnemyWeapon._animInfo_beforeAtk.animId) && animatorProxy.GetAnimationNormalizedTime_noNext() > 0.99f)
			{
				// A toss_prepare wind-up plays the grenade open sound as it completes.
				if(_currEnemyWeapon._animInfo_beforeAtk.animId == "toss_prepare")
                {
					SoundService.PlaySFX3DOneShot("event:/SFXV2/Item/Grenade_Open", this.transform.position);
				}
				return true;
            }

            return false;
        }

		#endregion

		#region 动作攻击

		/// <summary>
		/// This stage has no empty-id fallback. The attack animation is always played, its events
		/// are loaded from the weapon's event id when one is set, and the weapon's toughness and
		/// armor are applied.
		/// </summary>
		private void enter_state_attack()
		{
			var animInfo = _currEnemyWeapon._animInfo_Atk;

			_state = AttackActionState.Attack;
			_animaName = animInfo.animId;
			_eventsName = _currEnemyWeapon._eventId;

            SetAnimPara("atk_fireWeapon", animInfo.animSpeed);
            PlayAnima(_animaName, 0.1f);
            if (!string.IsNullOrEmpty(_eventsName))
			{
				InitEvents(_eventsName);
			}
			if (_stopPathFinding)
				user.Locomotion.StopPathFind();
			StartEvents();

            // 顶条事件
            user._enemyCallbacks -= enemyEventsHandler;
            user._enemyCallbacks += enemyEventsHandler;
			user.ToughValue = _currEnemyWeapon._toughDelta_Atk;

            // 护甲
			user.WeaponArmor = _currEnemyWeapon._armor;
			_interrupt = false;
		}

		private bool update_state_attack()
		{
			if(TempAttackTarget != null)
            {
				// 朝向目标
				if (_currEnemyWeapon._doRot_Atk)
				{
                    user.Locomotion.StartRotYTo(TempAttackTarget.position, false);
                }
            }

			if (animaLoop)
				return false;

            if (CurrentAnimationIsName(_currEnemyWeapon._animInfo_Atk.animId))
			{
				// 攻击图帧事件触发
				UpdateEvents(animaPlayTimes, animatorProxy.GetAnimationNomalizedTime_TargetAnim());

				if (animatorProxy.GetAnimationNormalizedTime_noNext() > 0.99f)
				{
					ClearEvents();
					return true;
				}
			}

			return false;
		}

		#endregion

		#region 动作后摇

		/// <summary>
		/// Returns whether a recovery stage was entered.
		/// </summary>
		private bool enter_state_attackEnd()
		{
			var animInfo = _currEnemyWeapon._animInfo_afterAtk;
			if (string.IsNullOrEmpty(animInfo.animId))
				return false;

			_state = AttackActionState.AttackEnd;
			_animaName = animInfo.animId;

            SetAnimPara("atk_weaponTakeOut", animInfo.animSpeed);
            PlayAnimaDirect(_animaName);

            if (_stopPathFinding)
				user.Locomotion.StopPathFind();
            _interrupt = false;
            user._enemyCallbacks -= enemyEventsHandler;
            user._enemyCallbacks += enemyEventsHandler;

			// 顶条事件1
			user.ToughValue = _currEnemyWeapon._toughDelta_afterAtk;
			return true;
		}

		private bool update_state_attackEnd()
		{
			// Uses the base animaNormalizedTime rather than the proxy time that the other stages
			// read.
			if (CurrentAnimationIsName(_currEnemyWeapon._animInfo_afterAtk.animId) && animaNormalizedTime > 0.99f)
			{
				return true;
			}

			return false;
		}

		#endregion

		#region 条件检测

		/// <summary>
		/// Measures horizontal distance only. A user at (0,5,0) and a target at (3,0,4) are 5
		/// apart, which passes for an attack start distance of 5 because the test is &lt;=.
		/// </summary>
		private bool func_check_dis()
		{
			Vector3 targetVec = user.transform.position - TempAttackTarget.position;
			targetVec.y = 0;
			if (targetVec.magnitude <= _currEnemyWeapon._attackStartDistance)
				return true;
			return false;
		}

		/// <summary>
		/// Follows a change of the shared target. A new non-null target restarts path finding
		/// toward it and may replay the moving animation. A null one returns false, which makes
		/// update_state end the task.
		/// </summary>
		private bool updateTarget()
		{
			if (_attackTarget.Value != TempAttackTarget)
			{
				TempAttackTarget = _attackTarget.Value;
				if (TempAttackTarget != null)
				{
                    if (CheckAnimaCurrOrNext(_currEnemyWeapon._animInfo_moving.animId))
                    {
                        SetAnimPara("mm_multiFactor", _currEnemyWeapon._animInfo_moving.animSpeed);
                        PlayAnima(_currEnemyWeapon._animInfo_moving.animId, 0.15f);
                    }
                    user.Locomotion.StartPathFind(TempAttackTarget.position);
                }
				else
				{
					return false;
				}
			}
			return true;
		}

		#endregion

		#region 顶条

		/// <summary>
		/// Clears the stage's toughness, armor and frame events; it runs on interrupt and again
		/// from OnEnd.
		/// </summary>
		private void enemy_exit_state()
		{
			user.ToughValue = 0;
			user.WeaponArmor = 0;
			ClearEvents();
		}

		private void enemyEventsHandler(string ev, object[] args)
		{
			// catch and the four hit or stop events all interrupt and clear stage state; the catch
			// branch only returns early.
			if (ev == "catch")
			{
				_interrupt = true;
				enemy_exit_state();
				return;
			}

			if ((ev == "hurt") || (ev == "enemy_stop") || (ev == "lose") || (ev == "zeroHurtLevelHurt"))
			{
				_interrupt = true;
				enemy_exit_state();
			}
		}

		#endregion

		#endregion
	}
}

/*
 * Base action for these tasks. It lazily finds and caches the character component on its game
 * object, sets weapon visibility from a flag on start and offers an optional time limit.
 * InitOverTime arms the timer and CheckOverTime reads it, and both act only when _maxTime is
 * positive.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using UnityEngine;

namespace Undying
{
	public class BHA_Base : BehaviorDesigner.Runtime.Tasks.Action
	{
		#region 字段

		public SharedInt _exit;

		private LegacyZombieAndNPCCharacter _user;

		// 是否要武器在开始和结束显示隐藏
		public bool _weaponVisibleFlag;

		// 是否要禁用状态下的Ik
		public bool _disableIKFlag;
		
		// 最长时间
		public float _maxTime;

		// 计时器
		private SF.STimer _timerForOverTime;

		#endregion

		#region 属性

		public LegacyZombieAndNPCCharacter user
		{
			get
			{
				// Caches the first hit. While no component is found, every read retries
				// TryGetComponent and returns null.
				if (_user == null && gameObject != null && gameObject.TryGetComponent<LegacyZombieAndNPCCharacter>(out LegacyZombieAndNPCCharacter iCharacter))
				{
					_user = iCharacter;
					return _user;
				}
				return _user;
			}
        }

        #endregion

        #region Override

		public override void OnAwake()
		{
			// _exit is reset to -1 each time the task wakes.
			_exit.Value = -1;
		}

        public override void OnStart()
        {
			base.OnStart();
			user.EquipmentVisible = _weaponVisibleFlag;
		}

		#endregion

		#region 方法

		public void InitOverTime()
		{
            if (_maxTime > 0)
            {
                if (_timerForOverTime == null)
                {
                    _timerForOverTime = new STimer();
                }
                _timerForOverTime.Restart(_maxTime);
            }
        }

        public bool CheckOverTime()
        {
            // Testing _maxTime first means a zero or negative limit never touches the timer, which
            // InitOverTime only creates for a positive limit.
            if (_maxTime > 0 && _timerForOverTime.overTime)
            {
                return true;
            }

            return false;
        }

		#endregion
	}
}

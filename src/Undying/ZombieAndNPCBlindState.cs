/*
 * Makes a blinded character wander and swing blindly until the state exits. On entry it records
 * the character's blind weapon and current position, spawns a blind effect, switches off search
 * detection and starts the first move. Each tick alternates between two phases, kept in
 * blind_isAtking. A move walks toward a random point near the recorded position. When the move
 * ends, an attack plays the weapon's attack clip and runs its animation event track, and the next
 * move starts as that clip ends. Exit removes the effect, restores detection and drops the event
 * track; Init must supply the character before any of this runs.
 */
using SF;
using Undying.HFSM;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class ZombieAndNPCBlindState : GeneralState
    {
        #region blind
		[Header("Blind")]
		private bool isBlindCounting;
		/// <summary>
		/// Restarted for time_blindMove seconds at the start of every move; when it expires, the
		/// move ends even if the path is still running.
		/// </summary>
		private readonly STimer timer_blindMove = new();
		private const float time_blindMove = 1f;
		private EnemyWeaponData blind_EnemyWeapon;
		/// <summary>
		/// Captured once on entry, so every wander target stays within the configured range of
		/// where blindness began rather than drifting from leg to leg.
		/// </summary>
		private Vector3 blind_oriPos;
		/// <summary>
		/// Selects the OnLogic branch: true while the attack clip plays, false while moving.
		/// </summary>
		private bool blind_isAtking;
		private string blind_atkAnimName;
		/// <summary>
		/// Null while no effect is shown, which is also what stops a second effect from being
		/// spawned.
		/// </summary>
		private GameObject particle_blind;
		#endregion
		
		#region event
		private LegacyZombieAndNPCCharacter _character;
		private StateEvents _gameStateEvents;
        protected IStateEvents _stateEvents;
        /// <summary>
        /// Whole loop count seen on the previous UpdateEvents call, used to detect that the clip
        /// has wrapped.
        /// </summary>
        private int _lastPlayTimes;
        /// <summary>
        /// Offset added to the in-loop play time handed to the events; nothing in this class
        /// changes it from 0.
        /// </summary>
        protected float _tempAnimaTime = 0.0f;
        /// <summary>
        /// Resolved state name of the last clip played here; the play time getters report 0 while
        /// any other state is current.
        /// </summary>
        private string _currAnima;
        
		/// <summary>
		/// Must run before the state is entered, since every other method reads _character.
		/// </summary>
		public void Init(LegacyZombieAndNPCCharacter character)
		{
			_character = character;
		}

		protected override void OnStateEnter(StateBase<string> state)
		{
			base.OnStateEnter(state);
			
			// blind
			isBlindCounting = true;
			EnableBlindParticle(true);

			// The blind weapon supplies the move speed, the moving and attack clips with their
			// speeds, and the event id.
			blind_EnemyWeapon = _character.BlindWeapon;
			blind_oriPos = _character.transform.position;
			StartMove_Blind();
		}
		
		protected override void OnLogic(StateBase<string> state)
		{
			base.OnLogic(state);
			// Events advance before the phase switch, so this tick's timing is judged against the
			// clip that was playing when the tick began.
			UpdateEvents(animaPlayTimes, animaTime);

			// While attacking, the next move begins once the current layer-0 clip passes 0.99
			// normalized time.
			if (blind_isAtking)
			{
				// Logic Blind
				if (GetAnimationNormalizedTime() > 0.99f)
					StartMove_Blind();
			}
			else if (timer_blindMove.OverTime() || !_character.Locomotion.IsPathFindRunning())
			{
				// A move ends on whichever comes first: the one-second timer expiring or
				// pathfinding no longer running, for example on arrival.
				StartAtk_Blind();
			}
		}
		
		
		protected override void OnStateExit(StateBase<string> state)
		{
			base.OnStateExit(state);
			
			// blind
			isBlindCounting = false;
			EnableBlindParticle(false);
			
			// Nulling the events object makes the next InitEvents build a fresh one.
			ClearEvents();
		}
		
        
		/// <summary>
		/// Detectors are always set to the opposite of enable, so the character cannot detect
		/// anything while the effect is up and detection returns when it is removed.
		/// </summary>
		private void EnableBlindParticle(bool enable)
		{
			if (!enable)
			{
				if (particle_blind != null)
				{
					// The effect is deactivated rather than destroyed, and then forgotten.
					particle_blind.SetActive(false);
					particle_blind = null;
				}
			}
			else
			{
				if (particle_blind == null)
				{
					PlayerConfig playerCfg = SingletonData.PlayerConfig;
					// Placed at the lock-on icon offset from the character and parented to it, so
					// it follows the character.
					Vector3 fxPos = _character.transform.position + playerCfg.Lock_On_Icon_Offset;
					particle_blind = FXService.CreateAnyFX("VFX_Gameplay_Blind", fxPos, _character.transform);
				}
			}
			SetSearchDetectorEnable(!enable);
		}

		/// <summary>
		/// Characters that are not ISearchDetectorProviders are skipped. Detectors are cleared and
		/// forced back to Normal before being toggled, so re-enabling starts from a reset state.
		/// </summary>
		private void SetSearchDetectorEnable(bool enable)
		{
			var searchDetectorProvider = _character as ISearchDetectorProvider;
			if (searchDetectorProvider == null) return;
			var searchDetectors = searchDetectorProvider.GetSearchDetector;
			searchDetectors.Clear();
			searchDetectors.ForceSwitchState(SearchDetectState.Normal);
			searchDetectors.enabled = enable;
		}

		private void StartMove_Blind()
		{
			Vector3 targetPos = GetPos_BlindMove();
			// The weapon's move velocity sets the wandering speed.
			float moveVelo = blind_EnemyWeapon._moveVelo;

			_character.Locomotion.SetPathFind(moveVelo, 720, 120, 0);
			_character.Locomotion.StartPathFind(targetPos);

			EnemyWeaponData.EnemyAnimInfo animInfo = blind_EnemyWeapon._animInfo_moving;
			string anim = animInfo.animId;
			// The moving clip's speed goes to the mm_multiFactor parameter before the clip is
			// played.
			_character.AnimatorProxy.SetAnimPara("mm_multiFactor", animInfo.animSpeed);

			PlayAnimationDirect(anim);
			timer_blindMove.Restart(time_blindMove);

			blind_isAtking = false;
		}

		/// <summary>
		/// Picks a point in a square of side 2×range centred on the recorded position, at its
		/// height. For example, origin (10, 0, 5) with range 3 gives x in 7..13 and z in 2..8.
		/// </summary>
		private Vector3 GetPos_BlindMove()
		{
			float range = SingletonData.EnemyConfig._blind_searchRange;
			return new Vector3(blind_oriPos.x + Random.Range(-range, range), blind_oriPos.y,
				blind_oriPos.z + Random.Range(-range, range));
		}

		private void StartAtk_Blind()
		{
			// Stopping the path keeps the character in place for the whole attack.
			_character.Locomotion.StopPathFind();

			// The blind weapon becomes the character's current weapon before the attack clip
			// starts.
			_character.set_CurrWeapon(blind_EnemyWeapon);
			blind_isAtking = true;

			// anim
			EnemyWeaponData.EnemyAnimInfo animInfo = blind_EnemyWeapon._animInfo_Atk;
			blind_atkAnimName = animInfo.animId;

			// event
			string eventId = blind_EnemyWeapon._eventId;

			_character.AnimatorProxy.SetAnimPara("atk_fireWeapon", animInfo.animSpeed);
			PlayAnimationDirect(blind_atkAnimName);

			// The track is initialised only when the weapon names one. StartEvents still runs and
			// does nothing while no events object exists.
			if (!string.IsNullOrEmpty(eventId))
				InitEvents(eventId);
			StartEvents();

			_character.EquipmentVisible = true;
		}
		#endregion

        /// <summary>
        /// Reads layer 0 without checking which state is current.
        /// </summary>
        private float GetAnimationNormalizedTime()
        {
            return _character.AnimaController.GetCurrentAnimatorStateInfo(0).normalizedTime;
        }
        
        /// <summary>
        /// The name is resolved through the character before playing, and stored so the time
        /// getters can match it.
        /// </summary>
        private void PlayAnimationDirect(string animName)
        {
            _currAnima = _character.GetAnimName(animName);
            _character.AnimaController.Play(_currAnima);
        }

        #region  event
        
        // when event changed. events must need clear before set.
        public void InitEvents(string id)
        {
            StateEventsData data = GameDataSystem.Instance.StateEvent[id];
            InitEvents(data);
        }

        public void InitEvents(StateEventsData data)
        {
            InitEvents(data._loop, data.events);
        }

        /// <summary>
        /// The events object is created lazily with the character and its OnStateEvent handler,
        /// then reused for each attack until ClearEvents drops it.
        /// </summary>
        public void InitEvents(bool loop, GameStateEvent[] events)
        {
            if (_gameStateEvents == null)
            {
                _gameStateEvents = new StateEvents();
                _gameStateEvents.SetCharacter(_character);
                _gameStateEvents.SetEventsHandler(_character.OnStateEvent);
            }
            SetStateEvents(_gameStateEvents);
            _gameStateEvents.InitData(loop, events);
        }

        public void ClearEvents()
        {
            _gameStateEvents = null;
            SetStateEvents(null);
        }

        public void StartEvents()
        {
            _gameStateEvents?.initEvents();
        }

        public void SetStateEvents(IStateEvents state)
        {
            _stateEvents = state;
        }

        /// <summary>
        /// The wrap flag is raised only when the loop count rises; for example, normalized time
        /// going from 0.98 to 1.02 moves the count from 0 to 1. A drop, such as a new clip starting
        /// at 0, just resets the stored count.
        /// </summary>
        public void UpdateEvents(int playTimes, float playTime)
        {
            bool playTimeChange = false;
            if (playTimes > _lastPlayTimes)
            {
                playTimeChange = true;
            }
            _lastPlayTimes = playTimes;
            _stateEvents?.updateEvents(_tempAnimaTime + playTime, playTimeChange);
        }
        #endregion

        #region  animation playtime
        
        public int animaPlayTimes => GetAnimationPlayTimes();
        
        /// <summary>
        /// The whole part of normalized time is the number of completed loops; for example, 2.7
        /// gives 2.
        /// </summary>
        public int GetAnimationPlayTimes(int layer = 0)
        {
            AnimatorStateInfo info = _character.AnimaController.GetCurrentAnimatorStateInfo(layer);
            if (!info.IsName(_currAnima))
                return 0;
            return (int)info.normalizedTime;
        }

        public float animaTime => GetAnimationTime();
        
        public float GetAnimationTime(int layer = 0)
        {
            AnimatorStateInfo info = _character.AnimaController.GetCurrentAnimatorStateInfo(layer);
            if (!info.IsName(_currAnima))
                return 0f;
            // Example: normalized time 2.25 with a clip length of 2 s and animator speed 1 gives
            // 0.25 × 2 × 1 = 0.5 s into the current loop.
            return (info.normalizedTime % 1) * info.length * _character.AnimaController.speed;
        }
        #endregion
    }
}

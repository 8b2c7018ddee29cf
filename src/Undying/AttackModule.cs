/*
 * Sequences one character's attacks on Animancer. OnAttackInput turns input into queued AttackUnit
 * objects, choosing a combo follow-up, a fresh first attack or nothing, based on the active unit's
 * windows. Update plays one unit at a time: it starts the queue head when idle and stops a unit
 * that has finished. When the cancel window is open and something is queued, it fades the active
 * unit out and parks it in an exit queue until its state can be stopped. Attack timelines come
 * from child AttackReference objects, looked up by GameObject name.
 */
using System;
using System.Collections.Generic;
using Animancer;
using Undying.Sound;
using UnityEngine;

namespace Undying
{
    public class AttackModule : MonoBehaviour
    {
        #region Inspector

        [SerializeField] private AnlingMainCharacterController user;
        /// <summary>
        /// When set, Update passes a zero delta to the active unit.
        /// </summary>
        [SerializeField] private bool pause;
        [SerializeField] private AnimancerComponent animancer;
        [SerializeField] private PlayableAssetTransitionAsset transitionAsset;
        /// <summary>
        /// Radius for the sound target created on the first qualifying attack.
        /// </summary>
        [SerializeField] private float attackVoRadius;

        #endregion

        /// <summary>
        /// Static, so every AttackModule shares it; it holds the asset of whichever module ran
        /// Start last. AttackUnit.Play reads its fade duration.
        /// </summary>
        public static PlayableAssetTransitionAsset CommonTransitionAsset;

        /// <summary>
        /// Maps each played attack state to the AttackPlayableBehaviour list gathered in
        /// AttackUnit.Play. It is static and shared by all modules, and each module's Start empties
        /// it.
        /// </summary>
        public static readonly Dictionary<AnimancerState, List<AttackPlayableBehaviour>> StateAndBehaviourDic = new();

        private AttackUnit _activeAttack;
        private readonly List<AttackUnit> _attackQueue = new();
        /// <summary>
        /// Holds units that have been faded out but whose states may still be playing. Each is
        /// stopped once its CanClear reports true.
        /// </summary>
        private readonly List<AttackUnit> _exitQueue = new();
        private Dictionary<string, AttackReference> _attackDic;
        private SearchTargetController _searchTargetController;

        /// <summary>
        /// True while an attack is playing or waiting; units in the exit queue don't count.
        /// </summary>
        public bool HasAttack => _activeAttack != null || _attackQueue.Count > 0;
        public IReadOnlyList<AttackUnit> AttackQueue => _attackQueue;

        public AttackUnit ActiveAttack => _activeAttack;

        private void Start()
        {
            CommonTransitionAsset = transitionAsset;
            _attackDic = new Dictionary<string, AttackReference>();
            var timelineReferences = gameObject.GetComponentsInChildren<AttackReference>();
            foreach (var timelineReference in timelineReferences)
            {
                // Keys are GameObject names, so of two references with the same name only the
                // later one found is kept.
                _attackDic[timelineReference.name] = timelineReference;
            }
            StateAndBehaviourDic.Clear();
        }

        private void Update()
        {
            var deltaTime = UnityEngine.Time.deltaTime;
            if (pause)
            {
                deltaTime = 0;
            }
            
            if (_activeAttack != null)
            {
                // Refreshed every frame so that changes to the user's animation speed scale reach
                // the playing state.
                _activeAttack.UserSpeedScale = user.AnimationSpeedScale;
                _activeAttack.Update(deltaTime);
                if (_activeAttack.Finished)
                {
                    // Stop tears the state down. The next queued unit starts only on the following
                    // frame, because the queue branch is an else.
                    _activeAttack.Stop();
                    _activeAttack = null;
                }
                else if (_activeAttack.CanExit && _attackQueue.Count > 0)
                {
                    // A queued attack replaces the active one only inside its cancel window. The
                    // active unit is faded and moved to _exitQueue rather than stopped, so the
                    // queued unit can start next frame while this one fades.
                    _activeAttack.Exit();
                    _exitQueue.Add(_activeAttack);
                    _activeAttack = null;
                }
            }
            else if (_attackQueue.Count > 0)
            {
                // First in, first out: the oldest queued unit plays first.
                var nextUnit = _attackQueue[0];
                _attackQueue.RemoveAt(0);
                _activeAttack = nextUnit;
                _activeAttack.Play();
                // 主角攻击播放音效
                if (_activeAttack.WeaponBehaviour.WeaponData.AnimaType == WeaponAnimaType.attack
                    || _activeAttack.WeaponBehaviour.WeaponData.AnimaType == WeaponAnimaType.shield_attack
                    || _activeAttack.WeaponBehaviour.WeaponData.AnimaType == WeaponAnimaType.dual_weapon_attack
                   )
                {
                    // Only the three weapon animation types above get the attack voice and the
                    // sound target.
                    SoundPlayer.PlayOneShotAttached("event:/VO/Anling/Combat/Attack", transform.gameObject);
                    if (_searchTargetController == null)
                    {
                        // The sound target is created once, parented here so it follows this
                        // object, and then reused. Each later qualifying attack only restarts its
                        // 0.5 s hatred window.
                        _searchTargetController = GameSpawn.CreateSoundTarget_AppointSearchType(attackVoRadius, transform.position, transform, SearchDetectorUserType.Player);
                        _searchTargetController.transform.SetParent(transform);
                        _searchTargetController.EnableHatredWithDuration(0.5f);
                    }
                    else
                    {
                        _searchTargetController.EnableHatredWithDuration(0.5f);
                    }
                }
            }
            // Iterates backwards so that RemoveAt does not shift entries not yet visited.
            for (int i = _exitQueue.Count - 1; i >= 0; i--)
            {
                if (_exitQueue[i].CanClear)
                {
                    _exitQueue[i].Stop();
                    _exitQueue.RemoveAt(i);
                }
            }
        }

        private void EnqueueAttack(AttackUnit unit)
        {
            // No length check here; OnAttackInput decides when a unit is added.
            _attackQueue.Add(unit);
        }

        /// <summary>
        /// 清空攻击（停止播放攻击，在后续帧进行清理）。
        /// </summary>
        public void Clear()
        {
            // The active unit takes the same fade-then-stop path as a cancel. Queued units never
            // played, so they are simply dropped.
            if (_activeAttack != null)
            {
                _activeAttack.Exit();
                _exitQueue.Add(_activeAttack);
                _activeAttack = null;
            }
            _attackQueue.Clear();
        }

        private AttackUnit CreateAttackUnit(string id, float attackSpeed, WeaponBehaviour weapon, IAttackTarget target, bool isCritical, bool isDown)
        {
            var attackReference = GetAttackReference(id);
            // The attackSpeed argument lands in AttackSpeedScale. Every caller in this class
            // passes 1 and then overwrites it with animationSpeed.
            var attack = new AttackUnit(this, id, animancer, attackReference)
            {
                AttackSpeedScale = attackSpeed, WeaponBehaviour = weapon, IsCritical = isCritical, IsDown = isDown,
                LockOnTarget = target
            };
            return attack;
        }

        private AttackReference GetAttackReference(string attackId)
        {
            if (_attackDic.TryGetValue(attackId, out var timelineRef))
            {
                return timelineRef;
            }

            // An unknown id throws rather than returning null, so a bad attack name fails at input
            // time.
            throw new Exception("无法找到招式:" + attackId);
        }

        public void OnAttackInput(WeaponBehaviour weapon, string firstAttackId, IAttackTarget target, bool isCritical, bool isDown, float animationSpeed)
        {
            // With nothing active, each call enqueues a fresh first attack whose isDown is forced
            // to false, even if the queue already holds one.
            if (_activeAttack == null)
            {
                var attack = CreateAttackUnit(firstAttackId, 1, weapon, target, isCritical, false);
                attack.AttackSpeedScale = animationSpeed;
                EnqueueAttack(attack);
            }
            else if(_attackQueue.Count == 0)
            {
                // With an active unit and an empty queue, a combo follow-up takes precedence over
                // a fresh attack. When the queue already holds a unit, the input is ignored.
                if (_activeAttack.CanCombo)
                {
                    // The follow-up keeps the active unit's weapon and lock-on target, takes
                    // NextAttackId as its id, and is never critical.
                    var attack = CreateAttackUnit(_activeAttack.NextAttackId, 1, _activeAttack.WeaponBehaviour, _activeAttack.LockOnTarget, false, isDown);
                    attack.AttackSpeedScale = animationSpeed;
                    EnqueueAttack(attack);
                }
                else if (_activeAttack.CanExit)
                {
                    // Outside a combo, a fresh first attack is queued only during the cancel
                    // window; Update then fades the active one out.
                    var attack = CreateAttackUnit(firstAttackId, 1, weapon, target, isCritical, isDown);
                    attack.AttackSpeedScale = animationSpeed;
                    EnqueueAttack(attack);
                }
            }
        }
    }
}

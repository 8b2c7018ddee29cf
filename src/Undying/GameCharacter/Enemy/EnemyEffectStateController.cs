/*
 * Tracks timed blind and slow effects on an enemy and drives its state machine. Update counts both
 * timers down each frame; once slowing runs out, it restores full movement speed and removes the
 * slow particle. TryChangeState forwards Normal, Confusion and Awaken to the StateController given
 * in Set, so Set must be called first. Awaken also resets the behavior tree of NPCController
 * enemies and is sent to the machine under the name Normal, while currentState still records
 * Awaken.
 */
using SF;
using UnityEngine;
using Undying.GameCharacter.Performance;
using Undying.Service;

namespace Undying.GameCharacter.Enemy
{
    public class EnemyEffectStateController : MonoBehaviour, IEnemyEffectStateController
    {
        [Header("Base")]
        StateController stateController;
        [SerializeField]
        EnemyState currentState;
        public EnemyState GetCurrentState => currentState;

        public float GetMovementFactor => factor_movement;


        [Header("Blind")]
        [SerializeField]
        float time_blind = 0;

        [Header("SlowDown")]
        [SerializeField]
        float time_slowDown = 0;
        [SerializeField]
        float factor_movement = 1f;
        GameObject tempParticle;

        [SerializeField] bool printLog;

        /// <summary>
        /// Set by Set together with stateController; TryChangeState reads it only for the Awaken
        /// case.
        /// </summary>
        IEnemyController _iec;
        public void Set(StateController _stateController, IEnemyController iec)
        {
            stateController = _stateController;
            _iec = iec;
        }

        void Update()
        {
            // A positive timer is reduced by deltaTime and may end slightly below zero on its last
            // frame; for example, 0.01 minus 0.016 gives -0.006, which the next frame pins to 0.
            time_blind = time_blind > 0 ? time_blind -= Time.deltaTime : 0;
            time_slowDown = time_slowDown > 0 ? time_slowDown -= Time.deltaTime : 0;
            // This runs every frame while the enemy is not slowed, so factor_movement returns to 1
            // at once even if SetSlowDown was just called with a zero time and a different factor.
            if (time_slowDown <= 0)
            {
                SetSlowDown(0, 1f);
            }
        }


        /// <summary>
        /// A positive time starts or replaces the slow, overwriting both time and factor rather
        /// than adding to them, and spawns the particle only if none exists. A zero or negative
        /// time destroys the particle.
        /// </summary>
        public void SetSlowDown(float time, float factor)
        {
            time_slowDown = time;
            factor_movement = factor;
            if (time > 0)
            {
                if (tempParticle == null)
                {
                    const string slowEffectPath = "Assets/_GameAssets/scenes/maps/common_fx_1/res/VFX_Gameplay_Slow.prefab";
                    tempParticle = SUtils.InstantiatePrefabAsset(slowEffectPath, null, true).gameObject;
                    // Parenting the particle to the enemy makes it follow the enemy, and lets it
                    // be found again through tempParticle until it is destroyed.
                    tempParticle.transform.SetParent(transform);
                    tempParticle.transform.position = transform.position + new Vector3(0, 0, 0);
                }
            }
            else
            {
                if (tempParticle != null)
                {
                    Object.Destroy(tempParticle);
                    tempParticle = null;
                }
            }
        }

        /// <summary>
        /// True while the blind timer is positive; nothing in this component sets time_blind, so it
        /// changes only through the serialized value.
        /// </summary>
        public bool isBlind => time_blind > 0;

        public bool IsBlind => isBlind;
        #region 状态机
        /// <summary>
        /// States other than the three listed fall to default and are ignored, which leaves both
        /// the machine and currentState unchanged.
        /// </summary>
        public void TryChangeState(EnemyState _toState, float time = 0)
        {
            switch (_toState)
            {
                case EnemyState.Normal:
                    ChangeState(_toState);
                    break;
                case EnemyState.Confusion:
                    ChangeState(_toState);
                    break;
                case EnemyState.Awaken:
                    if (_iec is NPCController nc)
                    {
                        nc.ResetBehaviorTree();
                    }
                    ChangeState(_toState);
                    break;
                default:
                    break;
            }

        }
        void ChangeState(EnemyState _state)
        {
            if (printLog)
            {
                UnityEngine.Debug.LogError("To State" + _state);
            }
            string stateName = _state.ToString();

            // The state machine has no Awaken state name, so Awaken reuses the Normal state while
            // currentState keeps Awaken for callers to read.
            if (_state == EnemyState.Awaken)
            {
                stateName = "Normal";
            }
            stateController.ChangeState(stateName);
            currentState = _state;
            
        }
        /// <summary>
        /// StateEnd always moves to Awaken and skips the behavior tree reset that TryChangeState
        /// performs for NPCController.
        /// </summary>
        public void StateEnd()
        {
            ChangeState(EnemyState.Awaken);
        }
        #endregion
    }
}

/*
 * Puts an enemy into its normal state: on entry it records Normal as the current performance
 * state, runs the base EnterSetting with null and asks the effect state controller to switch to
 * Normal.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying.EnemyNS
{
    public class Enemy_State_Normal : StateBaseEnemy
    {
        /// <summary>
        /// FormerlySerializedAs lets Unity load values saved under the field name given in the
        /// attribute.
        /// </summary>
        [FormerlySerializedAs("_currentPerfermenceState")] [Header("General")] [SerializeField]
        EnemyState _currentPerformanceState;

        [SerializeField]
        EnemyState currentPerformanceState
        {
            get { return _currentPerformanceState; }
            set { _currentPerformanceState = value; }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            EnterState(EnemyState.Normal);
        }
        
        void EnterState(EnemyState toState)
        {
            currentPerformanceState = toState;
            if (toState == EnemyState.Normal)
            {
                EnterSetting(null);
                effectStateCtrl.TryChangeState(EnemyState.Normal);
            }
        }

        void ExitState(EnemyState state)
        {
            currentPerformanceState = EnemyState.Normal;
            effectStateCtrl.TryChangeState((EnemyState.Normal));
            EnterState(EnemyState.Normal);
        }

        private void SetSearchDetectorEnable(bool enable)
        {
            var userSearchDetectProvider = user as ISearchDetectorProvider;
            if (userSearchDetectProvider != null)
            {
                // The detector is cleared and forced back to Normal before its enabled flag is
                // set, so it restarts from a blank normal state either way.
                var detect = userSearchDetectProvider.GetSearchDetector;
                detect.Clear();
                detect.ForceSwitchState(SearchDetectState.Normal);
                detect.enabled = enable;
            }
        }
    }
}

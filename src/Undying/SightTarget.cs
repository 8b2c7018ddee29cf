/*
 * Acts as a target for the sight system. It registers with SightSystem while enabled and relays
 * enter, update, exit and distance callbacks to inspector UnityEvents. Along the way it records
 * InSight and the latest Distance for other components to read.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
    public class SightTarget : MonoBehaviour, ISightTarget
    {
        /// <summary>
        /// Stays -1 until the first distance report arrives.
        /// </summary>
        public int Distance { get; private set; } = -1;

        [SerializeField]
        private UnityEvent onEnterSight;

        [SerializeField]
        private UnityEvent onSightUpdate;

        [SerializeField]
        private UnityEvent onExitSight;
        
        [SerializeField]
        private UnityEvent<int> onDistanceChanged;

        [SerializeField]
        private bool printLog;

        private bool _inSight;
        public bool InSight => _inSight;

        private void OnEnable()
        {
            // Registration follows the component's enabled state, so disabled targets receive no
            // sight callbacks.
            SightSystem.RegisterSightTarget(this);
        }

        private void OnDisable()
        {
            SightSystem.UnRegisterSightTarget(this);
        }

        public void EnterSight()
        {
            if (printLog)
                Debug.Log(gameObject.name + " EnterSight");
            
            // InSight is set before the event fires, so listeners already see the new state.
            _inSight = true;
            onEnterSight?.Invoke();
        }

        public void SightUpdate()
        {
            onSightUpdate?.Invoke();
        }

        public void ExitSight()
        {
            if (printLog)
                Debug.Log(gameObject.name + " ExitSight");
            
            _inSight = false;
            onExitSight?.Invoke();
        }

        public void OnDistanceChanged(int distance)
        {
            if (printLog)
                Debug.Log(string.Format("CurrentDistance:{0}", distance));
            
            // The stored distance is updated before listeners run, so they can read either the
            // property or the argument.
            Distance = distance;
            onDistanceChanged?.Invoke(distance);
        }
    }
}

/*
 * Turns a scene object into a one-time interaction target: the first interaction fires the scene's
 * UnityEvent, and the _drained flag then makes the target unavailable and blocks any later call.
 */
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
    /// <summary>
    /// A drain the player opens once; opening it runs what the scene hangs on it.
    /// </summary>
    public class DrainageBehaviour : MonoBehaviour, IInteractTarget
    {
        [SerializeField] private string titleTerm = "Drainage";
        [SerializeField] private UnityEvent onDrained;

        private bool _drained;

        public bool Available => !_drained;

        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            // The cast succeeds only when this component is a T, such as IInteractTarget or
            // DrainageBehaviour; otherwise target is null and false is returned.
            target = this as T;
            return target != null;
        }

        public void OnInteracted()
        {
            if (_drained)
            {
                return;
            }
            // The flag is set before the event is invoked, so a listener that causes another
            // interaction hits the guard and returns.
            _drained = true;
            onDrained?.Invoke();
        }
    }
}

using System;
using UnityEngine;

namespace Undying.Interaction
{
    /// <summary>
    /// A point in the scene the player can interact with, whose options and title come from the
    /// provider its owner sets. It tracks whether it is in sight (its EnterSight and ExitSight are
    /// wired to a SightTarget's events) and whether the player focuses on it.
    /// </summary>
    public class InteractionPointBase : MonoBehaviour, IInteractionPoint, ISightTarget
    {
        [SerializeField] private float interactDistance = 10f;
        [SerializeField] private int priority;

        private ILegacyInteractionOptionsProvider _optionProvider;

        public event Action OnEnterSight;
        public event Action OnExitSight;
        public event Action OnFocus;
        public event Action OnLoseFocus;

        public bool InSight { get; private set; }

        public bool IsFocus { get; private set; }

        public virtual bool Available => isActiveAndEnabled && _optionProvider != null;

        public float InteractDistance => interactDistance;

        public int Priority => priority;

        public void SetInteractOptionProvider(ILegacyInteractionOptionsProvider provider)
        {
            _optionProvider = provider;
        }

        public ILegacyInteractionOptionsProvider GetInteractOptionProvider()
        {
            return _optionProvider;
        }

        public string GetDialogTitle()
        {
            return _optionProvider?.GetInteractOptionTitle() ?? string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = _optionProvider as T;
            return target != null;
        }

        public void Focus(IMainPlayer player)
        {
            IsFocus = true;
            OnFocus?.Invoke();
        }

        public void LoseFocus(IMainPlayer player)
        {
            IsFocus = false;
            OnLoseFocus?.Invoke();
        }

        public void EnterSight()
        {
            InSight = true;
            OnEnterSight?.Invoke();
        }

        public void SightUpdate()
        {
        }

        public void ExitSight()
        {
            InSight = false;
            OnExitSight?.Invoke();
        }

        public void OnDistanceChanged(int distance)
        {
        }
    }
}

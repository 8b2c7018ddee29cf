using System.Collections.Generic;
using UnityEngine;
using Undying.Interaction;

namespace Undying
{
    /// <summary>
    /// One interaction target made of the targets on its children: it is available while any of
    /// them is, and its title is its own text key (null when it has none).
    /// </summary>
    public class CompositeInteractTarget : MonoBehaviour, IInteractTarget
    {
        [SerializeField] private string dialogTitle;
        [SerializeField] private float interactDistance = 2f;
        [SerializeField] private int priority;

        private readonly List<IInteractTarget> subTargets = new List<IInteractTarget>();

        public IEnumerable<IInteractTarget> SubTargets => subTargets;

        private void Awake()
        {
            foreach (var target in GetComponentsInChildren<IInteractTarget>(true))
            {
                if (!ReferenceEquals(target, this))
                {
                    subTargets.Add(target);
                }
            }
        }

        public bool Available
        {
            get
            {
                foreach (var target in subTargets)
                {
                    if (target.Available)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public float InteractDistance => interactDistance;

        public int Priority => priority;

        public string GetDialogTitle()
        {
            return string.IsNullOrEmpty(dialogTitle) ? null : dialogTitle;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// The composite itself when it is a T, otherwise the first sub-target that gives one.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = this as T;
            if (target != null)
            {
                return true;
            }

            foreach (var subTarget in subTargets)
            {
                if (subTarget.TryCast(out target))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

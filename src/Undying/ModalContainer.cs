/*
 * Tracks which modal containers are currently shown, using one static set. On Awake each instance
 * hooks its UIContainer's show and hidden callbacks to add itself to the set and remove itself
 * from it. It also adds a ContainerStateChangeNotifier to the same GameObject when one is not
 * already there.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class ModalContainer : MonoBehaviour
    {
        public static HashSet<object> Views = new HashSet<object>();

        /// <summary>
        /// Clears the static set at subsystem registration, so entries from an earlier play session
        /// do not persist when domain reload is disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reload()
        {
            Views.Clear();
        }

        private void Awake()
        {
            // Requires a UIContainer on the same GameObject, since its callbacks are subscribed
            // immediately.
            var container = GetComponent<UIContainer>();
            container.OnShowCallback.AddListener(() => { Register(this); });
            container.OnHiddenCallback.AddListener(() => { Unregister(this); });


            if (!TryGetComponent<ContainerStateChangeNotifier>(out var uiContainerHandler))
            {
                gameObject.AddComponent<ContainerStateChangeNotifier>();
            }
        }

        public static void Register(object key)
        {
            // Because this is a HashSet, registering the same key twice keeps one entry, and a
            // single Unregister removes it.
            Views.Add(key);
        }

        public static void Unregister(object key)
        {
            Views.Remove(key);
        }
    }
}

/*
 * Raises the global "OnUIStateChanged" event each time the UIContainer on the same GameObject
 * fires its show or hidden callback, so listeners can react to any change in that view.
 */
using static UnityEngine.UI.GridLayoutGroup;
using UnityEngine.Events;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class ContainerStateChangeNotifier : MonoBehaviour
    {
        private void Awake()
        {
            var sfContainer = GetComponent<UIContainer>();
            sfContainer.OnShowCallback.AddListener(OnViewStateChanged);
            sfContainer.OnHiddenCallback.AddListener(OnViewStateChanged);       
        }

        private void OnViewStateChanged()
        {
            EventService.Trigger("OnUIStateChanged");
        }
    }
}

using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
    /// <summary>
    /// A piece of UI that is shown and hidden: its callbacks run as showing starts (show), as it
    /// is fully shown (visible), as hiding starts (hide) and as it is fully hidden (hidden).
    /// </summary>
    public class UIContainer : MonoBehaviour
    {
        public UnityEvent OnShowCallback = new UnityEvent();
        public UnityEvent OnVisibleCallback = new UnityEvent();
        public UnityEvent OnHideCallback = new UnityEvent();
        public UnityEvent OnHiddenCallback = new UnityEvent();
    }
}

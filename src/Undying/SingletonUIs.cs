/*
 * Scene-wide HUD holder. It publishes itself through the static Instance in Awake and, through
 * ChangeHudSorting, switches sorting override on a set of canvases while fading the normal status
 * HUD in or out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Undying
{
    public class SingletonUIs : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake replaces any earlier one.
        /// </summary>
        public static SingletonUIs Instance;
        public Canvas[] canNotHideHud;
        public CanvasGroup[] statusHudNormal;
        [SerializeField]
        private UI_Chapter uiChapter;
        private Canvas _rootCanvas;
        public Canvas RootCanvas => _rootCanvas;

        void Awake()
        {
            Instance = this;
            _rootCanvas = GetComponent<Canvas>();
        }

        public void ChangeHudSorting(bool value)
        {
            for (int i = 0; i < canNotHideHud.Length; i++)
            {
                // Each canvas is briefly enabled while overrideSorting is written, then its
                // previous enabled state is restored, so its visibility is left as it was.
                var state = canNotHideHud[i].enabled;
                canNotHideHud[i].enabled = true;
                canNotHideHud[i].overrideSorting = value;
                canNotHideHud[i].enabled = state;
            }

            // Passing true hides the status HUD with alpha 0; passing false restores alpha 1.
            var alpha = value ? 0 : 1;
            for (int i = 0; i < statusHudNormal.Length; i++)
            {
                statusHudNormal[i].alpha = alpha;
            }
        }

    }
}

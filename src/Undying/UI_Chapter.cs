/*
 * The chapter title screen. On Awake it installs its own Show as UIService.ShowChapterImpl, so
 * calling that hook sets the title text and shows the UIView on this GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Undying
{
    public class UI_Chapter : MonoBehaviour
    {
        [SerializeField]
        private Text       chapterText;

        private UIView _uiView;

        void Awake()
        {
            _uiView = GetComponent<UIView>();
            Service.UIService.ShowChapterImpl = Show;
        }

        void OnDestroy()
        {
            // The hook is cleared only if it still targets this instance, so a chapter screen
            // registered later is not unhooked.
            if (Service.UIService.ShowChapterImpl != null &&
                ReferenceEquals(Service.UIService.ShowChapterImpl.Target, this))
            {
                Service.UIService.ShowChapterImpl = null;
            }
        }

        public void SetText(string text)
        {
            chapterText.text = text;
        }

        public void Show(string text)
        {
            SetText(text);
            _uiView.Show();
        }
    }
}

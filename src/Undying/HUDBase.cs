/*
 * Base for HUD panels that wrap a UIView: it caches the view in Awake, forwards Show, Hide and
 * InstantHide to it, and lets subclasses block showing through CheckShowCondition and add setup
 * through OnAwake. HUDViewController drives these calls.
 */
using UnityEngine;

namespace Undying
{
    public abstract class HUDBase : MonoBehaviour
    {
        private UIView _uiView;
        public UIView UIView
        {
            get
            {
                if (_uiView)
                    return _uiView;
                _uiView = GetComponent<UIView>();
                return _uiView;
            }
        }

        public virtual bool CheckShowCondition()
        {
            return true;
        }
        
        private void Awake()
        {
            _uiView = GetComponent<UIView>();
            OnAwake();
        }

        protected virtual void OnAwake()
        {
            
        }

        public bool IsVisible()
        {
            // PreShow counts as visible, so a panel that is partway through showing is not shown
            // again.
            return UIView.visibilityState == VisibilityState.Visible ||
                   _uiView.visibilityState == VisibilityState.PreShow;
        }

        public void Show()
        {
            _uiView.Show(true);
        }
        
        public virtual void Hide()
        {
            _uiView.Hide();
        }
        
        public void InstantHide()
        {
            _uiView.InstantHide(true);
        }
    }
}

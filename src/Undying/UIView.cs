/*
 * A canvas-backed view with a category and a name in Id and a four-step visibility state. Show and
 * Hide switch the Canvas and raise the show and visible, or the hide and hidden, callbacks. The
 * Instant variants switch the canvas and the state silently unless callbacks are asked for. Each
 * view handles the UIViewSignal events that name it from Awake until OnDestroy, and GetViews looks
 * up views in the shared database set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(RectTransform))]
    public class UIView : UIContainerComponent<UIView>
    {

        public UIViewId Id;

        /// <summary>
        /// Appear and Disappear are set only while the show or hide callback runs, so a callback
        /// that reads this property sees the transition.
        /// </summary>
        public VisibilityState visibilityState { get; private set; } = VisibilityState.Hidden;

        public bool isVisible => visibilityState == VisibilityState.Visible;

        /// <summary>
        /// Starts showing the view: the show callback, then the view is visible. There is no
        /// animation here, so an instant and an animated show end the same way.
        /// </summary>
        public void Show(bool instantAction = false)
        {
            // Only a view that is already visible is skipped, and any other state runs the full
            // sequence.
            if (visibilityState == VisibilityState.Visible)
            {
                return;
            }

            visibilityState = VisibilityState.Appear;
            SetCanvasEnabled(true);
            OnShowCallback.Invoke();
            visibilityState = VisibilityState.Visible;
            OnVisibleCallback.Invoke();
        }

        /// <summary>
        /// Starts hiding the view: the hide callback, then the view is hidden.
        /// </summary>
        public void Hide(bool instantAction = false)
        {
            if (visibilityState == VisibilityState.Hidden)
            {
                return;
            }

            visibilityState = VisibilityState.Disappear;
            // The hide callback runs while the canvas is still enabled, and the canvas is switched
            // off only afterwards.
            OnHideCallback.Invoke();
            SetCanvasEnabled(false);
            visibilityState = VisibilityState.Hidden;
            OnHiddenCallback.Invoke();
        }

        /// <summary>
        /// Shows the view at once; the callbacks run only when asked for.
        /// </summary>
        public void InstantShow(bool triggerCallbacks = false)
        {
            if (triggerCallbacks)
            {
                Show(true);
                return;
            }

            SetCanvasEnabled(true);
            // No callbacks run here, so listeners on OnShowCallback and OnVisibleCallback do not
            // see this change.
            visibilityState = VisibilityState.Visible;
        }

        /// <summary>
        /// Hides the view at once; the callbacks run only when asked for.
        /// </summary>
        public void InstantHide(bool triggerCallbacks = false)
        {
            if (triggerCallbacks)
            {
                Hide(true);
                return;
            }

            SetCanvasEnabled(false);
            visibilityState = VisibilityState.Hidden;
        }

        void SetCanvasEnabled(bool value)
        {
            // The Canvas is looked up on every call, and RequireComponent keeps one on the object.
            var canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.enabled = value;
            }
        }

        /// <summary>
        /// This runs at subsystem registration, before the first scene loads, so the static set
        /// starts empty each time play begins, even with domain reload turned off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reload()
        {
            database = new HashSet<UIView>(); 
        }

        protected override void Awake()
        {
            base.Awake();

            RegisterSignal();
        }

        protected override void OnDestroy()
        {
            UnRegisterSignal();
        }

        void RegisterSignal()
        {
            Service.EventService.Register("UIViewSignal", OnViewSignalEvent);
        }

        void UnRegisterSignal()
        {
            Service.EventService.UnRegister("UIViewSignal", OnViewSignalEvent);
        }

        void OnViewSignalEvent(params object[] args)
        {
            // The as cast makes an argument of any other type be ignored. The signal must match
            // both Id.Category and Id.Name.
            var data = args[0] as UIViewSignalData;
            if(data == null)
            {
                return;
            }

            if (!data.viewCategory.Equals(Id.Category))
            {
                return;
            }

            if (!data.viewName.Equals(Id.Name))
            {
                return;
            }

            switch (data.execute)
            {
                case ShowHideExecute.Show:
                    Show();
                    break;

                case ShowHideExecute.Hide:
                    Hide();
                    break;

                case ShowHideExecute.InstantShow:
                    InstantShow();
                    break;

                case ShowHideExecute.InstantHide:
                    InstantHide();
                    break;
            }
        }

        /// <summary>
        /// The filtering is lazy, so views are matched against the set as it is when the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<UIView> GetViews(string category, string name)
        {
            return database.Where(view => view.Id.Category.Equals(category))
                           .Where(view => view.Id.Name.Equals(name));
        }
    }
}

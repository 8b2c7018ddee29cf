using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A view addressed by its category and name. It reacts to broadcast "UIViewSignal" events that
    /// target that same pair.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(RectTransform))]
    public class UIView : UIContainerComponent<UIView>
    {

        public UIViewId Id;

        /// <summary>
        /// Resets the static view set when the subsystems register, so entries do not survive a
        /// play session when domain reload is off.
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

        /// <summary>
        /// Stops listening for signals. The base class is not called here.
        /// </summary>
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

        /// <summary>
        /// Ignores signals whose first argument is not UIViewSignalData, and signals meant for
        /// another category or name. An empty args array throws.
        /// </summary>
        void OnViewSignalEvent(params object[] args)
        {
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
        /// Returns every registered view that matches both category and name. The query is lazy and
        /// may be empty.
        /// </summary>
        public static IEnumerable<UIView> GetViews(string category, string name)
        {
            return database.Where(view => view.Id.Category.Equals(category))
                           .Where(view => view.Id.Name.Equals(name));
        }
    }
}

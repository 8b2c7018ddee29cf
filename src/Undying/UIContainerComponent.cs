using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A component that keeps every live instance of its type in a shared set: it joins the set on
    /// Awake and leaves it on OnDestroy.
    /// </summary>
    public class UIContainerComponent<T> : UIContainer where T : UIContainerComponent<T>
    {
        public static HashSet<T> database = new HashSet<T>();

        protected virtual void Awake()
        {
            database.Add((T)this);
        }

        protected virtual void OnDestroy()
        {
            database.Remove((T)this);
        }
    }
}

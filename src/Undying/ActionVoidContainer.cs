using System;

namespace Undying
{
    /// <summary>
    /// Holds a callback so it can be passed on as an object and run later.
    /// </summary>
    public class ActionVoidContainer
    {
        public Action action;

        public ActionVoidContainer(Action action)
        {
            this.action = action;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// A stack of windows: the windows pushed on it are shown, the last on top; popping one
    /// hides it.
    /// </summary>
    public class UIStack : MonoBehaviour
    {
        private readonly List<BaseUI> _stack = new List<BaseUI>();

        public BaseUI Top => _stack.Count > 0 ? _stack[_stack.Count - 1] : null;

        /// <summary>
        /// Shows the window at the given place of the stack (0 or past the end: on top).
        /// </summary>
        public BaseUI PushAt(BaseUI ui, int index)
        {
            _stack.Remove(ui);
            if (index <= 0 || index > _stack.Count)
            {
                index = _stack.Count;
            }

            _stack.Insert(index, ui);
            ui.Stack = this;
            ui.SetShow(true);
            return ui;
        }

        public void Remove(BaseUI ui)
        {
            _stack.Remove(ui);
            ui.SetShow(false);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// The game's UI root: the dialog stack with its windows cached by id, and the HUD. Button
    /// events go to the top dialog, or to the button input handler when no dialog is shown.
    /// </summary>
    public class SGameUI : SSingleton<SGameUI>
    {
        [SerializeField] private UIStack dialogUI;
        [SerializeField] private RectTransform hudUI;

        public readonly Dictionary<string, BaseUI> _gameUICaches = new Dictionary<string, BaseUI>();

        private Action<int> _buttonInputHandler;

        public UIStack DialogUI => dialogUI;

        public RectTransform HudUI => hudUI;

        /// <summary>
        /// Shows the cached dialog with the key on top of the dialogs; an unknown key throws
        /// KeyNotFoundException.
        /// </summary>
        public BaseUI PushDialog(string key)
        {
            return dialogUI.PushAt(_gameUICaches[key], 0);
        }

        public void PopDialog(string id)
        {
            var dialog = FindDialogUI(id);
            if (dialog != null)
            {
                dialog.PopSelf();
            }
        }

        public BaseUI FindDialogUI(string id)
        {
            return id != null && _gameUICaches.TryGetValue(id, out var dialog) ? dialog : null;
        }

        public void SetButtonInputHandler(Action<int> handler)
        {
            _buttonInputHandler = handler;
        }

        /// <summary>
        /// Passes a button event (GameUI.EV_*) on.
        /// </summary>
        public void OnButtonInput(int ev)
        {
            var top = dialogUI != null ? dialogUI.Top : null;
            if (top != null)
            {
                top.SendInput(ev);
            }
            else
            {
                _buttonInputHandler?.Invoke(ev);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// A window of the UI stack: shown when pushed on a stack, hidden when popped. It passes the
    /// data sent to it to its data handlers, and the button events it gets to its input
    /// handlers.
    /// </summary>
    public class BaseUI : MonoBehaviour
    {
        public delegate void OnReciveData(object[] args);

        [SerializeField] private string uiId;

        private readonly List<OnReciveData> _dataHandlers = new List<OnReciveData>();
        private readonly List<Action<int>> _inputHandlers = new List<Action<int>>();

        /// <summary>
        /// The window's id: its set id, or its object's name.
        /// </summary>
        public string UIId => string.IsNullOrEmpty(uiId) ? gameObject.name : uiId;

        public bool IsShow { get; private set; }

        internal UIStack Stack { get; set; }

        public void AddReciveDataHandler(OnReciveData handler)
        {
            if (!_dataHandlers.Contains(handler))
            {
                _dataHandlers.Add(handler);
            }
        }

        public void RemoveReciveDataHandler(OnReciveData handler)
        {
            _dataHandlers.Remove(handler);
        }

        public void AddInputHandle(Action<int> handler)
        {
            if (!_inputHandlers.Contains(handler))
            {
                _inputHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Hands the data to every data handler.
        /// </summary>
        public void SendData(params object[] args)
        {
            foreach (var handler in _dataHandlers.ToArray())
            {
                handler(args);
            }
        }

        /// <summary>
        /// Hands a button event (GameUI.EV_*) to every input handler.
        /// </summary>
        public void SendInput(int ev)
        {
            foreach (var handler in _inputHandlers.ToArray())
            {
                handler(ev);
            }
        }

        internal void SetShow(bool show)
        {
            IsShow = show;
            gameObject.SetActive(show);
        }

        /// <summary>
        /// Hides the window and takes it off its stack.
        /// </summary>
        public void PopSelf()
        {
            if (Stack != null)
            {
                Stack.Remove(this);
            }
            else
            {
                SetShow(false);
            }
        }
    }
}

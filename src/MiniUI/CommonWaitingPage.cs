using System;
using UnityEngine;
using UnityEngine.UI;

namespace MiniUI
{
    public class CommonWaitingPage : UIPage
    {
        [SerializeField] private Text _txtTitle;
        [SerializeField] private GameObject _closeButton;
        [SerializeField] private float _timeToShowClose = 10f;
        private Action _onClose;
        private float _timer;

        public void Init(string title, Action onClose = null)
        {
            _txtTitle.text = title;
            _onClose = onClose;
        }

        public void UpdateTitle(string title)
        {
            _txtTitle.text = title;
        }

        public override void OnOpen()
        {
            base.OnOpen();
            _timer = _timeToShowClose;
            _closeButton.SetActive(false);
        }
    
        public override void OnCancelButton()
        {
            if(_closeButton.activeInHierarchy)
            {
                Close();
                _onClose?.Invoke();
            }
        }

        private void Update() {
            #if UNITY_EDITOR
                return;
            #endif
            if (_timer > 0f)
            {
                _timer -= Time.unscaledDeltaTime;
                if (_timer <= 0f)
                {
                    _closeButton.SetActive(true);
                }
            }
        }
    }
}

/*
 * Runs a quick-time event; only the Beat mode has real logic. StartQTE_Beat sets the mode, goal
 * and timer and shows a HUD icon above the user. Each press of the QTE input, or a count added
 * through AddQTECount, raises the beat value. The per-frame update draws the press and time
 * progress on the icon. It sets Lose when the timer runs out and Win once the beat value reaches
 * the goal. Callers poll CheckQTEState, which hides the icon once the result is Win or Lose. All
 * entry points are published through QTEService on load.
 */
using SF;
using UnityEngine.InputSystem;
using UnityEngine;
using System.Linq;
using Undying.GameCharacter;
using Undying.GameSystem;
using Undying.Service;

namespace Undying.Systems
{
    [CreateAssetMenu(menuName = "Undying/Systems/QTESystem")]
    public class QTESystem : GameSystemBase
    {
        /// <summary>
        /// CheckQTEState is static and reaches the running system through this field, so it only
        /// works after OnLoad has set it.
        /// </summary>
        static QTESystem Instance;

        private QTEMode _mode;
        private QTEState _state;
        private QTEState _stateBeforePause;
        private HUD_QTE _hudIcon;
        private float _delayTime;
        private float _delayTimer;
        private float _beatValue;
        private float _targetValue;

        #region GameSystemBase
        
        private STimer _timer = new STimer(0F);
        
        protected override void OnLoad()
        {
            Instance = this;
            _mode = QTEMode.Lottery;
            _state = QTEState.NotStart;
            RegisterServiceImpl();
            // The input handler is detached in OnUnload when PlayerInput still exists, so it is
            // not attached twice after a reload.
            InputService.PlayerInput.MainPlayer.QTE.performed += OnQTEButton;
        }

        protected override void OnUnload()
        {
            _state = QTEState.NotStart;
            if (InputService.PlayerInput != null)
            {
                InputService.PlayerInput.MainPlayer.QTE.performed -= OnQTEButton;
            }

            StopQte();
        }
        
        #endregion

        protected override void OnUpdate()
        {
            if (_state == QTEState.InProcess)
            {
                switch (_mode)
                {
                    case QTEMode.Beat:
                        OnUpdate_QteBeat();
                        break;
                    case QTEMode.Spline:
                        break;
                    case QTEMode.Lottery:
                        break;
                }

                // The win check runs after the mode update in every mode. If the timer runs out on
                // the same frame the goal is reached, Win replaces the Lose set by StopQte, and a
                // goal of 0 wins on the first update.
                if (_beatValue >= _targetValue)
                {
                    _state = QTEState.Win;
                }
            }
        }

        private void RegisterServiceImpl()
        {
            QTEService.StartQTEBeatImpl = StartQTE_Beat;
            QTEService.CheckQteStateImpl = CheckQTEState;
            QTEService.StopQteImpl = StopQte;
            QTEService.AddQTECountImpl = AddQTECount;
            QTEService.HideQTEImpl = HideQTE;
            QTEService.ShowQTEImpl = ShowQTE;
        }

        void ShowHUDIcon(Transform user, QTEType qteType)
        {
            if (_hudIcon != null)
            {
                _hudIcon.Hide();
            }
            
            // The first registered view is used as the QTE icon, and any icon already shown is
            // hidden first.
            _hudIcon = UIView.GetViews("HUD", "QTE").First().GetComponent<HUD_QTE>();
            // Places the icon 2.5 units above the user's transform.
            Vector3 offset = new Vector3(0, 2.5f, 0);
            _hudIcon.ShowQTE(user, offset, qteType);
        }

        void HideHUDIcon()
        {
            if (_hudIcon != null)
            {
                _hudIcon.Hide();
                _hudIcon = null;
            }
        }

        public void HideQTE()
        {
            if (_hudIcon != null)
            {
                // Only deactivates the object and keeps the reference, so ShowQTE can bring the
                // same icon back.
                _hudIcon.gameObject.SetActive(false);
            }
        }

        public void ShowQTE()
        {
            if (_hudIcon != null)
            {
                _hudIcon.gameObject.SetActive(true);
            }
        }

        void OnQTEButton(InputAction.CallbackContext context)
        {
            // A left mouse click over the HUD is ignored, so clicking interface elements does not
            // count as a press.
            if (context.action.activeControl.displayName == "Left Button" && InputService.CheckMouseHoverHud())
            {
                return;
            }
            if (_state == QTEState.InProcess)
            {
                switch (_mode)
                {
                    case QTEMode.Beat:
                        OnQTEButton_Beat();
                        break;
                    case QTEMode.Spline:
                        break;
                    case QTEMode.Lottery:
                        break;
                }
            }
        }

        public static QTEState CheckQTEState()
        {
            // The state is not reset here, so repeated polls keep returning the same Win or Lose
            // until the next StartQTE_Beat.
            if (Instance._state == QTEState.Win ||
                Instance._state == QTEState.Lose)
            {
                Instance.HideHUDIcon();
            }
            return Instance._state;
        }
        
        public void StartQTE_Beat(float time, ICharacter user, float targetValue, QTEType qteType)
        {
            _mode = QTEMode.Beat;
            _state = QTEState.InProcess;
            _timer.Restart(time);
            ShowHUDIcon(user.GetTransform(), qteType);
            _targetValue = targetValue;
            _beatValue = 0;
        }

        void OnQTEButton_Beat()
        {
            _beatValue++;
        }

        void OnUpdate_QteBeat()
        {
            if (_state == QTEState.InProcess)
            {
                // A goal of 0 would divide by zero. Otherwise the outer ring shows the share of
                // presses done, for example 3 of 6 gives 0.5.
                if (_targetValue == 0)
                {
                    _hudIcon.SetOuterProgress(0);   
                }
                else
                {
                    _hudIcon.SetOuterProgress(_beatValue / _targetValue);
                }
                _hudIcon.SetInnerProgress(_timer.GetTimeRate());
                if (_timer.overTime)
                {
                    // When time runs out the QTE ends as Lose and the icon is hidden.
                    StopQte();
                }
            }
        }

        void StopQte()
        {
            _state = QTEState.Lose;
            HideHUDIcon();
        }

        void AddQTECount(int count)
        {
            // Presses added from outside count toward the goal in the same way as button presses.
            _beatValue += count;
        }
    }
}

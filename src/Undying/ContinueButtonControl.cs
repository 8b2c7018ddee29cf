/*
 * Shows a continue button only while the performancePause atom value is true, and clicking it
 * resumes the timeline through CutsceneService. Update polls the value every frame and toggles the
 * button when it changes.
 */
using UnityEngine;
using UnityAtoms.BaseAtoms;

using UnityEngine.UI;


namespace Undying
{
    public class ContinueButtonControl : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private BoolReference performancePause;

        private bool _buttonEnable = false;
        
        private void Start()
        {
            button.onClick.AddListener(OnClick);
            // The button starts hidden, so it first appears on the first frame where the pause
            // value reads true.
            ControlButtonEnable(false);
        }

        private void Update()
        {
            // _buttonEnable holds the state last applied, so SetActive runs only when the pause
            // value and the button disagree, not on every frame.
            if (performancePause.Value && !_buttonEnable)
            {
                ControlButtonEnable(true);
            }
            else if (!performancePause.Value && _buttonEnable)
            {
                ControlButtonEnable(false);

            }
        }

        private void ControlButtonEnable(bool value)
        {
            button.gameObject.SetActive(value);
            _buttonEnable = value;
        }
        
        private void OnClick()
        {
            CutsceneService.ResumeTimelineDirector();
              
        }
    }
}

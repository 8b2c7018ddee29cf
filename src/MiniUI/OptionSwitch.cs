/*
 * Holds a clamped option index for a left/right selector and hands label updates to a callback.
 * Init stores the range and calls the callback with true as its last argument. Each arrow step
 * that actually changes the index calls it with false, passing along the Text to write into.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MiniUI
{
    public class OptionSwitch : MonoBehaviour
    {
        [SerializeField]
        private Text _text;

        private int _curOptionIdx;
        private int _optionCount;
        private bool _viewOnly;
        
        private OptionSwitchedDelegate _onOptionSwitched;

        public int CurrentOptionIndex { get { return _curOptionIdx; } }

        public bool ViewOnlyMode { get { return _viewOnly; } set { _viewOnly = value; } }

        public void Init(int curOptionIdx, int optionCount, OptionSwitchedDelegate callback)
        {
            _curOptionIdx = curOptionIdx;
            _optionCount = optionCount;
            _onOptionSwitched = callback;
            if (_onOptionSwitched != null)
            {
                _onOptionSwitched(_curOptionIdx, _text, true);
            }
        }

        /// <summary>
        /// Sets the index and label directly, without the callback or any range check.
        /// </summary>
        public void SetCurrentOption(int curOptionIdx, string optionText )
        {
            _curOptionIdx = curOptionIdx;
            _text.text = optionText;
        }

        public void OnNavigateX(int dir)
        {
            if (_viewOnly)
            {
                return;
            }
            int lastIdx = _curOptionIdx;
            // Steps are clamped, not wrapped: at index 0 a left step leaves the index unchanged
            // and no callback fires. Any dir of zero or above counts as a right step.
            if (dir < 0)
            {
                _curOptionIdx--;
                if (_curOptionIdx < 0)
                {
                    _curOptionIdx = 0;
                }
            }
            else
            {
                _curOptionIdx++;
                if (_curOptionIdx > _optionCount - 1)
                {
                    _curOptionIdx = _optionCount - 1;
                }
            }

            if (_curOptionIdx != lastIdx)
            {
                if (_onOptionSwitched != null)
                {
                    _onOptionSwitched(_curOptionIdx, _text, false);
                }
            }
        }

        public void OnLeftArrow()
        {
            OnNavigateX(-1);
        }

        public void OnRightArrow()
        {
            OnNavigateX(1);
        }
    }
}

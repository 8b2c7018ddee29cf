/*
 * Keeps an ordered list of HorverButtons laid out as a grid and tracks which one is selected. The
 * selection moves from directional input, pointer hover and auto-repeat while a direction is held.
 * A list index maps to a grid cell as index = major * _secondAxisButtonCount + second, and
 * ColumnMajor swaps the x and y inputs before that mapping. DoChangeButton and SelectByIndex
 * unselect the old button, select the new one and fire the delegates. CanChangeButtonDelegate can
 * veto moves made by navigation or hover.
 */
namespace MiniUI
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class MouseKeyButtonGroup : MonoBehaviour
    {
        [SerializeField]
        private ButtonLayoutMajorAxis _majorAxis;
        [SerializeField]
        private bool _wrapMajorAxis = false;
        public OnButtonUnSelected OnUnSelectButtonDelegate;
        public System.Action OnSelectButtonDelegate;
        public System.Action OnNavigateDelegate;
        public CanChangeButton CanChangeButtonDelegate;

        private List<HorverButton> _buttons = new List<HorverButton>();
        private int _curBtnIdx = -1;
        [SerializeField]
        private int _secondAxisButtonCount = 1;
        /// <summary>
        /// The number of major-axis lines, ceil(count / _secondAxisButtonCount): 7 buttons with 3
        /// per line give 3.
        /// </summary>
        private int _majorAxisCount = 1;

        /// <summary>
        /// Reading this with nothing selected selects the first button as a side effect, firing its
        /// OnSelect.
        /// </summary>
        public int CurrentBtnIndex { get { if (_curBtnIdx < 0) { SelectFirst(); } return _curBtnIdx; } }
        public int BtnCount { get { return _buttons.Count; } }
        public int SecondAxisButtonCount => _secondAxisButtonCount;

        public void Clear()
        {
            _buttons.Clear();
            _curBtnIdx = -1;
        }

        public void AddButton(HorverButton button)
        {
            // Buttons on inactive or disabled objects are skipped, and so are buttons already in
            // the list.
            if (!button.isActiveAndEnabled)
                return;
            
            if (_buttons.Contains(button))
                return;
            
            _buttons.Add(button);
            // The index is the position at insertion time. RemoveButton renumbers the buttons
            // after it.
            button.SetGroup(this, _buttons.Count - 1);

            _majorAxisCount = Mathf.CeilToInt((float)_buttons.Count / (float)_secondAxisButtonCount);
        }
        
        public void RemoveButton(HorverButton button)
        {
            int removedIdx = _buttons.IndexOf(button);
            if (removedIdx >= 0)
            {
                _buttons.RemoveAt(removedIdx);
                for (int i = removedIdx; i < _buttons.Count; i++)
                    _buttons[i].SetGroup(this, i);
                // Keeps the selection on the same button: with index 4 selected, removing index 2
                // leaves it at 3. Removing the selected button clears the selection without
                // calling OnUnSelect on it.
                if (removedIdx < _curBtnIdx)
                    _curBtnIdx--;
                else if (removedIdx == _curBtnIdx)
                    _curBtnIdx = -1;
            }

            _majorAxisCount = Mathf.CeilToInt((float)_buttons.Count / (float)_secondAxisButtonCount);
        }

        public void AutoAddButtons()
        {
            // GetComponentsInChildren skips inactive objects and returns buttons in hierarchy
            // order, which becomes their index order.
            HorverButton[] assets = gameObject.GetComponentsInChildren<HorverButton>();
            // Clear drops the old selection without any unselect callbacks.
            Clear();
            for (int i = 0; i < assets.Length; ++i)
            {
                HorverButton button = assets[i];
                AddButton(button);
            }
        }

        public void OnNavigateButton(int dirx, int diry)
        {
            if (_buttons.Count == 0) return;

            // With nothing selected, the move is computed from index 0.
            if (_curBtnIdx < 0)
            {
                _curBtnIdx = 0;
            }

            if (_majorAxis == ButtonLayoutMajorAxis.ColumnMajor)
            {
                int tmp = diry;
                diry = dirx;
                dirx = tmp;
            }

            int secondAxisCount = _secondAxisButtonCount;
            int majorAxisCount = _majorAxisCount;

            int currentMajorAxisIndex = _curBtnIdx / _secondAxisButtonCount;
            int currentSecondAxisIndex = _curBtnIdx % _secondAxisButtonCount;
            int lastButtonIdx = _buttons.Count - 1;
            // Only the axis with the larger magnitude moves. A tie goes to the second axis, and a
            // value such as 2 moves two lines at once.
            if (Mathf.Abs(diry) > Mathf.Abs(dirx))
            {
                currentMajorAxisIndex += diry;
                if (currentMajorAxisIndex < 0)
                {
                    if (_wrapMajorAxis)
                    {
                        currentMajorAxisIndex = majorAxisCount - 1;
                    }
                    else
                    {
                        currentMajorAxisIndex = 0;
                    }
                }
                else if (currentMajorAxisIndex >= majorAxisCount)
                {
                    if (_wrapMajorAxis)
                    {
                        currentMajorAxisIndex = 0;
                    }
                    else
                    {
                        currentMajorAxisIndex = majorAxisCount - 1;
                    }
                }
                else if (currentMajorAxisIndex * secondAxisCount + currentSecondAxisIndex > lastButtonIdx)
                {
                    currentMajorAxisIndex -= 1;
                }
            }
            else
            {
                // The second axis clamps and never wraps.
                currentSecondAxisIndex += dirx;
                if (currentSecondAxisIndex < 0)
                {
                    currentSecondAxisIndex = 0;
                }
                else if (currentSecondAxisIndex >= secondAxisCount)
                {
                    currentSecondAxisIndex = secondAxisCount - 1;
                }
            }

            int idx = currentMajorAxisIndex * secondAxisCount + currentSecondAxisIndex;
            if (idx < 0)
            {
                idx = 0;
            }
            else if (idx > lastButtonIdx)
            {
                idx = lastButtonIdx;
            }

            if (_curBtnIdx != idx)
            {
                // A false result from the delegate cancels the move before any callbacks run.
                if (CanChangeButtonDelegate != null)
                {
                    if (!CanChangeButtonDelegate(idx))
                    {
                        return;
                    }
                }
                DoChangeButton(idx);
                
                // Fires only for navigation moves, not for hover or direct selection.
                OnNavigateDelegate?.Invoke();
            }
        }

        /// <summary>
        /// Does no bounds check, so newIdx must be a valid index. The old button is unselected
        /// before the new one is selected and the index is updated.
        /// </summary>
        public void DoChangeButton(int newIdx)
        {
            if (_curBtnIdx >= 0)
            {
                _buttons[_curBtnIdx].OnUnSelect();
                OnUnSelectButton(_buttons[_curBtnIdx]);
            }
            _buttons[newIdx].OnSelect();
            _curBtnIdx = newIdx;
            OnSelectButton();
        }

        public void OnButtonHorvedIn(int newIdx)
        {
            // Uses the same veto as navigation, but OnNavigateDelegate is not raised.
            if (_curBtnIdx != newIdx)
            {
                if (CanChangeButtonDelegate != null)
                {
                    if (!CanChangeButtonDelegate(newIdx))
                    {
                        return;
                    }
                }
                DoChangeButton(newIdx);
            }
        }
        
        public HorverButton CurrentSelectedButton
        {
            get 
            {
                if (_curBtnIdx < 0)
                {
                    SelectFirst();
                }

                // With an empty list, SelectFirst does nothing and the index stays -1, so callers
                // need at least one button here.
                return _buttons[_curBtnIdx];
            }
        }

        public HorverButton GetButton(int idx)
        {
            if (idx < 0 || idx >= _buttons.Count)
            {
                return null;
            }
            return _buttons[idx];
        }

        /// <summary>
        /// 查找当前按钮中，UserData属性对应传入变量的按钮下标
        /// </summary>
        public int FindIndexEqualsUserData(object userData)
        {
            for (int i = 0; i < _buttons.Count; i++)
            {
                // object.Equals treats two nulls as equal, so passing null finds the first button
                // whose UserData is null.
                if (object.Equals(_buttons[i].UserData, userData))
                {
                    return i;
                }
            }
            return -1;
        }
        
        public void SelectByIndex(int index)
        {
            // Unlike DoChangeButton, this ignores out-of-range indices and skips
            // CanChangeButtonDelegate. It still unselects and reselects when the index is already
            // current.
            if (index < _buttons.Count && index >= 0)
            {
                if (_curBtnIdx >= 0)
                {
                    _buttons[_curBtnIdx].OnUnSelect();
                    OnUnSelectButton(_buttons[_curBtnIdx]);
                }
                _curBtnIdx = index;
                _buttons[_curBtnIdx].OnSelect();
                OnSelectButton();
            }
        }

        public void SelectFirst()
        {
            if (_buttons.Count > 0)
            {
                // Any previous selection is not unselected here.
                _curBtnIdx = 0;
                _buttons[_curBtnIdx].OnSelect();
                OnSelectButton();
            }
        }

        public void ClearSelected()
        {
            // Unselects the button but keeps _curBtnIdx, so ReselectCurrent can select it again
            // later.
            if (_curBtnIdx >= 0 && _buttons.Count > 0)
            {
                _buttons[_curBtnIdx].OnUnSelect();
                OnUnSelectButton(_buttons[_curBtnIdx]);
            }
        }
        
        public void ReselectCurrent()
        {
            if (_curBtnIdx >= 0)
            {
                _buttons[_curBtnIdx].OnSelect();
                OnSelectButton();
            }
        }

        public void OnUnSelectButton(HorverButton button)
        {
            if (OnUnSelectButtonDelegate != null)
            {
                OnUnSelectButtonDelegate(button);
            }
        }

        public void OnSelectButton()
        {
            OnSelectButtonDelegate?.Invoke();
        }

        enum PressingDir
        {
            None,
            Left,
            Right,
            Up,
            Down,
        }

        [SerializeField]
        private bool _enablePressingMove = true;
        [SerializeField]
        private float _pressingWaitTime = 0.3f;
        [SerializeField]
        private float _pressingMoveTime = 0.2f;
        private PressingDir _pressingDir;
        private float _pressingTimer;

        public void OnNavigatePressingPerformed(int dirx, int diry)
        {
            if (!_enablePressingMove)
            {
                return;
            }
            // Horizontal input wins when both axes are nonzero. Input that is zero on both axes
            // leaves the current direction in place.
            if (dirx != 0)
            {
                _pressingDir = dirx > 0 ? PressingDir.Right : PressingDir.Left;
                _pressingTimer = 0;
            }
            else if (diry != 0)
            {
                // Down maps to +1 on y, which advances to higher major-axis lines.
                _pressingDir = diry > 0 ? PressingDir.Down : PressingDir.Up;
                _pressingTimer = 0;
            }
        }

        public void OnNavigatePressingCancelled()
        {
            if (!_enablePressingMove)
            {
                return;
            }
            _pressingDir = PressingDir.None;
            _pressingTimer = 0;
        }

        void Update()
        {   
            if (!_enablePressingMove)
            {
                return;
            }

            if (_pressingDir != PressingDir.None)
            {
                var dt = Time.unscaledDeltaTime;

                _pressingTimer += dt;

                // Repeats start once the hold passes the wait time plus the move time, then come
                // every move time. With 0.3 and 0.2, the first step comes after 0.5 s. Subtracting
                // 0.2 puts the timer back near 0.3, so the next step comes 0.2 s later. At most
                // one step happens per frame.
                if (_pressingTimer > _pressingWaitTime && _pressingTimer - _pressingWaitTime - _pressingMoveTime > 0f)
                {
                    _pressingTimer -= _pressingMoveTime;
                    switch (_pressingDir)
                    {
                        case PressingDir.Left:
                            OnNavigateButton(-1, 0);
                            break;
                        case PressingDir.Right:
                            OnNavigateButton(1, 0);
                            break;
                        case PressingDir.Up:
                            OnNavigateButton(0, -1);
                            break;
                        case PressingDir.Down:
                            OnNavigateButton(0, 1);
                            break;
                    }
                }
            }
        }
    }
}

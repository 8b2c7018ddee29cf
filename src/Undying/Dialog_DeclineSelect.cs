using SF;
using Undying.UI;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;
using Undying.GameCharacter;

namespace Undying
{
    /// <summary>
    /// Dialog where the player picks one of two afflictions by click, left/right navigation or
    /// submit, and the picked one is added on confirm.
    /// </summary>
    public class Dialog_DeclineSelect : MonoBehaviour, IInputDeviceChangeListener
    {
        [SerializeField] private UIPanelDeclineInfo[] _panels;
        [SerializeField] private Button btn_confirm;
        
        private int _currentIndex;
        private UIPanelDeclineInfo _currentPanel;

        #region UnityEvents
        private void Awake(){
            GetComponent<BaseUI>().AddReciveDataHandler(OnReciveData);
            btn_confirm.onClick.AddListener(OnSubmit);
        }
        private void Start(){
            OnInitInputDeviceListen();
        }
        
        /// <summary>
        /// Applies the current device once before registering, so the dialog matches the device in
        /// use before any change event arrives.
        /// </summary>
        private void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }
        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }
        private void OnEnable()
        {
            UISystem.SubmitEvent += OnSubmit;
            UISystem.NavigateEvent += OnNavigate;
        }
        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.NavigateEvent -= OnNavigate;
        }
        #endregion

        /// <summary>
        /// Confirm button and UI submit both come here; the affliction added is the one on the
        /// currently selected panel.
        /// </summary>
        private void OnSubmit(){
            //检查当前面板上的内容转成用于选择了的内容到底是什么
            AnlingService.AddDecline(_currentPanel.GetDeclineInfo.symptom);
            Close();
        }
        private void OnNavigate(Vector2 value){
            if (value.x < 0){
                _currentIndex--;
            } else if (value.x > 0){
                _currentIndex++;
            }
            // Clamp01 keeps the index at 0 or 1, so navigating past either end stays on the edge
            // panel instead of wrapping; this assumes exactly two panels.
            _currentIndex = (int)Mathf.Clamp01(_currentIndex);
            SetSelect(_currentIndex);
        }
        
        /// <summary>
        /// Expects args[0] to be a DeclineSelectInfo whose option1 and option2 are symptom keys;
        /// panel 0 shows option1 and panel 1 shows option2.
        /// </summary>
        private void OnReciveData(object[] args)
        {
            //选择节点会传入两个debuff的key，根据选项的debuff进行ui上debuff的替换显示。
            var decline = args[0] as DeclineSelectInfo;
            
            var option1 = decline.option1;
            var option2 = decline.option2;

            _panels[0].SetInfo(CreateInfo(option1));
            _panels[0].SetClickAction(SetSelect, 0);
            _panels[1].SetInfo(CreateInfo(option2));
            _panels[1].SetClickAction(SetSelect, 1);
            // Every panel is deselected first so no highlight carries over from an earlier opening
            // of the dialog.
            foreach (UIPanelDeclineInfo uiPanelDecline in _panels){
                uiPanelDecline.OnSelect(false);
            }
            _currentIndex = 0;
            SetSelect(_currentIndex);
        }

        /// <summary>
        /// Only the previously selected panel is turned off before the new one is turned on, so
        /// exactly one panel is highlighted.
        /// </summary>
        public void SetSelect(int index){
            if (_currentPanel != null){
                _currentPanel.OnSelect(false);
            }

            _currentPanel = _panels[index];
            _currentPanel.OnSelect(true);
            _currentIndex = index;
        }

        /// <summary>
        /// A duration of -1 is passed for every offered affliction.
        /// </summary>
        private SymptomIconInfo CreateInfo(string decline){
            var desInfo = (AnlingService.GetSymptomPlainTitle(decline, SymptomLevelType.UIGlobal), AnlingService.GetSymptomDescription(decline, SymptomLevelType.UIGlobal), AnlingService.GetSymptomIcon(decline));
            return new SymptomIconInfo(){
                _name = desInfo.Item1,
                categoryType = AnlingService.GetDeclineCategoryType(decline).ToString(),
                symptom = decline,
                symptomDuration = -1,
                symptom_description = desInfo.Item2,
                symptom_image = desInfo.Item3,
            };
        }

        private void Close(){
            GameUI.Instance.Dialog.Hide("Dialog_DeclineSelect");
        }

        #region Input
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {

        }
        #endregion
    }
}

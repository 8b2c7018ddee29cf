/*
 * Settings page with an on/off switch for the Halloween festival DLC. OnInit fills the button
 * group from child buttons; each open rereads the saved enable state into the switch and selects
 * the first button. Vertical input moves between buttons, horizontal input changes the option at
 * the selected button, and the switch callback saves the choice and writes the On/Off label.
 */
using MiniUI;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    public class DLCSettingPage : UIPage
    {
        /// <summary>
        /// Index 0 is Off and 1 is On; the switch index is mapped to the enabled flag with idx ==
        /// 1.
        /// </summary>
        private string[] _OnOffKeys = {"UI/Setting/GraphicsSetting/Off", "UI/Setting/GraphicsSetting/On"};

        public override void OnInit()
        {
            // The group is rebuilt from every HorverButton found under this object, so button 0 is
            // the first one found.
            var btns = this.gameObject.GetComponentsInChildren<HorverButton>();
            _buttonGroup.Clear();
            for (int i = 0; i < btns.Length; i++)
            {
                var btn = btns[i];
                _buttonGroup.AddButton(btn);
            }
        }

        private void DoInit()
        {
            // Runs on every open so the switch reflects the saved state; the null-conditional
            // skips an unassigned switch.
            bool onOff;

            onOff = DLCManager.Instance.CheckDlcEnable(FestivalDlc.Halloween);
            _optionDLCHalloween?.Init(onOff ? 1 : 0, _OnOffKeys.Length, OnDLCHalloweenSwitched);
        }

        public override void OnCancelButton()
        {
            this.Close();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            // Vertical input takes precedence: any nonzero diry only moves the selection, even
            // when dirx is also set.
            if (diry != 0)
            {
                _buttonGroup.OnNavigateButton(0, diry);
                return;
            }

            int btnIdx = _buttonGroup.CurrentBtnIndex;
            if (dirx != 0)
            {
                _OnNavigateOptions(dirx, btnIdx);
            }
        }

        #region options

        private void OnDLCHalloweenSwitched(int idx, Text textOptionValue, bool isInit)
        {
            // The choice is saved immediately, and the label is translated from the key at the
            // same index.
            DLCManager.Instance.ChangeFesDlcEnableSave(FestivalDlc.Halloween, idx == 1);
            textOptionValue.text = Language.GetTheTranslation(_OnOffKeys[idx]);
        }

        private void _OnNavigateOptions(int dirX, int buttonIndex)
        {
            // Only button index 0 has an option; horizontal input at other buttons is ignored.
            if (buttonIndex == 0)
                _optionDLCHalloween.OnNavigateX(dirX);
        }

        #endregion

        public override void OnOpen()
        {
            _animator?.Play("open");

            DoInit();

            _buttonGroup.SelectFirst();
        }

        public void OnOpenAnimationFinish()
        {
            this.IsOpened = true;
        }

        public override void OnClose()
        {
            base.OnClose();
        }

        #region private veribales

        [SerializeField] private Animator _animator = null;

        [SerializeField] private MouseKeyButtonGroup _buttonGroup;
        [SerializeField] private OptionSwitch _optionDLCHalloween;
        
        #endregion
    }
}

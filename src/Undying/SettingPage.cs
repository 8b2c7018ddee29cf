/*
 * Settings hub page. OnInit wires each child HorverButton to a handler chosen by its name and
 * shows the version string from the game settings. Each OnOpen decides whether the DLC and RGB
 * buttons are visible and then rebuilds the navigation group, so hidden buttons cannot be reached.
 * Most handlers open a dialog page by id on top of this one. OnCorvered hides the page while a
 * dialog covers it, and OnUnCorvered shows it again with the last selection. Closing the page also
 * writes player prefs through PlatformFiles.
 */
using System;
using FMODUnity;
using MiniUI;
using Undying.Sound;
using Undying.Locolization;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class SettingPage : UIPage
    {
        [SerializeField] private MouseKeyButtonGroup _buttonGroup;
        [SerializeField] private Animator _animator;
        [SerializeField] private Text _textVersion;
        [SerializeField] private GameObject _btnDLC;
        [SerializeField] private GameObject _btnRGB;
        [SerializeField] private GameObject[] _hideForConsolePlatform;

        public override void OnInit()
        {
            // GetComponentsInChildren without includeInactive returns only buttons active at this
            // point.
            var btns = base.gameObject.GetComponentsInChildren<HorverButton>();

            foreach (var button in btns)
            {
                // Matching is by exact name; a button whose name fits no case gets no listener.
                switch (button.GetName())
                {
                    case "btnSound":
                        button.Button.onClick.AddListener(OnSound);
                        break;
                    case "btnGraphics":
                        button.Button.onClick.AddListener(OnGraphics);
                        break;
                    case "btnBrightness":
                        button.Button.onClick.AddListener(OnBrightness);
                        break;
                    case "btnKeyboard":
                        button.Button.onClick.AddListener(OnKeyboard);
                        break;
                    case "btnController":
                        button.Button.onClick.AddListener(OnControllerBinding);
                        break;
                    case "btnCredit":
                        button.Button.onClick.AddListener(OnCredit);
                        break;
                    case "btnDLC":
                        button.Button.onClick.AddListener(OnDLC);
                        break;
                    case "btnRGB":
                        button.Button.onClick.AddListener(OnRGB);
                        break;
                    case "btnReward":
                        button.Button.onClick.AddListener(OnReward);
                        break;
                }
            }
            GameSetting data = SingletonData.GameSetting;
            // The version label is filled once at init from GameSetting._ver and not refreshed on
            // open.
            _textVersion.text = data._ver;
        }

        private void InitButtonGroup()
        {
            var pageId = UIManager.Instance.CurrentMasterPage.PageId;

            // When the current master page is "PausePage", the DLC button is hidden. Anywhere else
            // it shows only if DLCManager reports any DLC.
            if (pageId.Equals("PausePage"))
                _btnDLC.SetActive(false);
            else
                _btnDLC.SetActive(DLCManager.Instance.HaveAnyDlc);

            // The RGB button shows only when RGBService finds a supported brand.
            _btnRGB.SetActive(RGBService.IsAnyRGBBrandExist());

            // The group is rebuilt after the SetActive calls on purpose: GetComponentsInChildren
            // skips inactive objects by default, so a hidden DLC or RGB button is left out of
            // navigation.
            _buttonGroup.Clear();
            var btns = base.gameObject.GetComponentsInChildren<HorverButton>();
            foreach (var item in btns)
            {
                _buttonGroup.AddButton(item);
            }
        }

        public override void OnOpen()
        {
            _animator?.Play("open");
            // InitButtonGroup must run before SelectFirst so the first selection comes from the
            // rebuilt group.
            InitButtonGroup();
            _buttonGroup.SelectFirst();
        }

        public override void OnClose()
        {
            base.OnClose();
            // Player prefs are saved every time this page closes, after the base close logic.
            PlatformFiles.SavePlayerPrefsData();
        }

        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }

        public override void OnCorvered()
        {
            gameObject.SetActive(false);
        }
        public override void OnUnCorvered()
        {
            gameObject.SetActive(true);
            _buttonGroup.ReselectCurrent();
        }

        public override void OnCancelButton()
        {
            OnBack();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            // Only vertical input moves between buttons; the list is a single column.
            if (diry != 0)
                _buttonGroup.OnNavigateButton(0, diry);
        }

        public override void OnSubmitButton()
        {
            // Submit goes through the same click path as a mouse press.
            _buttonGroup.CurrentSelectedButton.OnClick();
        }

        /// <summary>
        /// This handler and the ones after it open a dialog page by id with no argument, stacked
        /// over this page.
        /// </summary>
        public void OnSound()
        {
            var page = UIManager.Instance.OpenDialogPage("Sound", null) as SoundSettingPage;
        }

        public void OnGraphics()
        {
            var page = UIManager.Instance.OpenDialogPage("Graphics", null) as GraphicsSettingPage;
        }

        public void OnBrightness()
        {
            var page = UIManager.Instance.OpenDialogPage("GammaAdjust", null) as GammaAdjustPage;
        }

        public void OnKeyboard()
        {
            var page = UIManager.Instance.OpenDialogPage("KeySetting", null) as KeySettingPage;
        }

        public void OnControllerBinding()
        {
            var page = UIManager.Instance.OpenDialogPage("ControllerBinding", null) as ControllerBindingPage;
        }

        public void OnCredit()
        {
            var page = UIManager.Instance.OpenDialogPage("Credit", null) as CreditPage;
        }

        public void OnDLC()
        {
            var page = UIManager.Instance.OpenDialogPage("DLCSetting", null) as DLCSettingPage;
        }

        public void OnRGB()
        {
            var page = UIManager.Instance.OpenDialogPage("RGBSetting", null) as RGBSettingPage;
        }

        /// <summary>
        /// Unlike the other handlers, this one opens no dialog by id and calls
        /// UIManager.ShowTwitchDrop instead.
        /// </summary>
        public void OnReward()
        {
            UIManager.Instance.ShowTwitchDrop();
        }

        public void OnBack()
        {
            // Closing also runs OnClose, which saves player prefs.
            Close();
        }

        public void OnOpenBugReport()
        {
            var page = UIManager.Instance.OpenDialogPage("BugReport", null) as BugReportPage;
        }
    }
}

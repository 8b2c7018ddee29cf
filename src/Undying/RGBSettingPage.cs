/*
 * Shows an on/off switch for each of three RGB lighting brands that the RGB service reports as
 * present, and hides the rows of absent ones. Each switch starts from the stored brand state and
 * gets a callback that stores the new state, applies it to the device and writes a translated Off
 * or On label. After that, every active HorverButton under the page joins the navigation group
 * with its child OptionSwitch kept in UserData. Vertical input moves between rows, and horizontal
 * input flips the selected row's switch. Setup runs on every open, so states are read again each
 * time.
 */
using MiniUI;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class RGBSettingPage : UIPage
    {
        [SerializeField]
        private MouseKeyButtonGroup _buttonGroup;
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private GameObject[] _optionRGBBrandRoots;
        private OptionSwitch[] _optionRGBBrands;

		private readonly string[] _OnOffKeys = new string[] { "UI/Setting/GraphicsSetting/Off", "UI/Setting/GraphicsSetting/On" };

        /// <summary>
		/// Init setting options buttons
		/// </summary>
		private void InitButtonGroup()
        {
            // Brand i is the enum value cast from i, so roots must be ordered to match brand
            // values 0, 1 and 2; the LogError only reports and the loop still runs.
            int count = 3;
            if (count > _optionRGBBrandRoots.Length)
            {
                Debug.LogError("Error! RGB Options count is less than RGB brand count.");
            }
            // init roots
            _optionRGBBrands = new OptionSwitch[_optionRGBBrandRoots.Length];
            for (int i = 0; i < count; ++i)
            {
                var rgbBrand = (Service.RGBBrandType)i;
                bool isBrandExist = Service.RGBService.CheckRGBBrandExist(rgbBrand);
                // Rows for absent brands are deactivated here, which also keeps them out of the
                // button group gathered below.
                _optionRGBBrandRoots[i].SetActive(isBrandExist);
                if (isBrandExist)
                {
                    // got stored setting
                    int seting = Service.RGBService.GetRGBBrandState(rgbBrand) ? 1 : 0;
                    var callback = GetSwitchDelegat(rgbBrand);
                    _optionRGBBrands[i] = _optionRGBBrandRoots[i].GetComponentInChildren<OptionSwitch>();
                    // Two options, where index 0 is off and 1 is on, matching the order of
                    // _OnOffKeys.
                    _optionRGBBrands[i].Init(seting, 2, callback);
                }
            }

            _buttonGroup.Clear();
            var buttons = base.gameObject.GetComponentsInChildren<HorverButton>();
            foreach (var button in buttons)
            {
                // The switch is stored so OnNavigateButton can reach it from the selected button
                // without another lookup.
                button.UserData = button.GetComponentInChildren<OptionSwitch>();
                _buttonGroup.AddButton(button);
            }
        }

        public override void OnOpen()
        {
            _animator?.Play("open");
            InitButtonGroup();
            _buttonGroup.SelectFirst();
        }
        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }

        private OptionSwitchedDelegate GetSwitchDelegat(Service.RGBBrandType brand)
        {
            return (int idx, Text textOptionValue, bool isInit) =>
            {
                Debug.Log(string.Format("on switch:{0},{1},{2}", idx, brand, isInit));

                // Index 1 means on and 0 means off; the same index picks the label key below.
                bool bTurnOn = idx == 1;

                // The state is stored first and then sent to the device, so the saved setting and
                // the hardware change together.
                Service.RGBService.SetRGBBrandState(brand, bTurnOn);
                Service.RGBService.TurnOnOffRGBBrand(brand, bTurnOn);

                textOptionValue.text = Language.GetTheTranslation(_OnOffKeys[idx]);
            };
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            if (diry != 0)
            {
                _buttonGroup.OnNavigateButton(0, diry);
            }
            else if (dirx != 0 && _buttonGroup.CurrentBtnIndex >= 0)
            {
                var btn = _buttonGroup.CurrentSelectedButton;
                var optionSwitch = (OptionSwitch)btn.UserData;
                optionSwitch.OnNavigateX(dirx);
            }
        }
        public override void OnCancelButton()
        {
            Close();
        }

        public override void OnClose()
        {
            base.OnClose();
        }
    }
}

/*
 * Shows the endless-mode difficulty page. Each difficulty setting has a row with its own option
 * switch, and a preset switch sits above the rows as button 0 of the shared button group. In
 * Choose mode the rows start from the Normal preset, and picking a preset rewrites every row.
 * Changing any row moves the preset to the custom slot, whose per-row levels are kept in each
 * option's CustomLevel. In View mode the rows show the current world's settings and cannot be
 * edited. Confirming builds a WorldSetting from the preset or the custom levels, stores it on
 * GameBoot and opens the next page, while keyboard navigation and the mouse wheel both move a
 * tweened scrollbar.
 */
using Sirenix.OdinInspector;
using MiniUI;
using UnityEngine;
using Bolt;
using Undying;
using Undying.Save;
using Undying.Service;
using Undying.World;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Language = Undying.Language;

namespace Undying
{
    public class DifficulityChooseEndlessPage : UIPage
    {
        /// <summary>
        /// Passed as the page's open parameter: Choose lets the player edit and confirm, and View
        /// only displays the running world's settings and hides the confirm button.
        /// </summary>
        public enum Mode
        {
            Choose,
            View
        }

        /// <summary>
        /// Filled once in OnInit with a translated title; nothing else in this class writes it.
        /// </summary>
        public Text _codySkillCountText;
        /// <summary>
        /// Fraction of the scrollbar's 0..1 range moved per wheel step; with 0.5, two steps cross
        /// the whole list.
        /// </summary>
        [SerializeField]
        private float _scrollSpeed = 0.5f;

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private OptionSwitch _optionPresetSwitch;
        [SerializeField]
		private HorverButton _optionPresetButton;
        [SerializeField]
        private Text _txtDesp;
        
        [SerializeField]
        private MouseKeyButtonGroup _buttonGroup;
        /// <summary>
        /// Rows found under the button group in OnInit. Row i is button i+1 in the group because
        /// the preset button is added first.
        /// </summary>
        private  EndlessDifficulityOption[] _options;

        [SerializeField]
        private Scrollbar _scrollBar;
        [SerializeField]
        private GameObject _btnConfirm;


        private Mode _mode;

        /// <summary>
        /// Preset switch choices by index: 0 Easy, 1 Normal, 2 Hard, 3 Endless. The last slot
        /// doubles as the custom preset, so it must stay at kPresetCount-1.
        /// </summary>
        private static readonly DifficultyType[] _presetDifficultyTypes =
        {
            DifficultyType.Easy,
            DifficultyType.Normal,
            DifficultyType.Hard,

            DifficultyType.Endless
        };
        /// <summary>
        /// With four presets, kCustomPresetIdx is 3 (Endless) and kDefaultPresetIdx is 1 (Normal).
        /// </summary>
        private const int kPresetCount = 4;
        private const int kCustomPresetIdx = kPresetCount - 1;
        private const int kDefaultPresetIdx = 1;

        /// <summary>
        /// Maps a difficulty to its localisation key. Every type not listed, Endless included,
        /// falls to the manual-difficulty title, which is how the custom slot gets its name.
        /// </summary>
        public static string GetDifficultyPresetName(DifficultyType type)
        {
            switch (type)
            {
                case DifficultyType.Easy:
                    return "UI/NewGame/DifficultyLevel/Easy";
                case DifficultyType.Normal:
                    return "UI/NewGame/DifficultyLevel/Normal";
                case DifficultyType.Hard:
                    return "UI/NewGame/DifficultyLevel/Hard";
                case DifficultyType.Professional:
                    return "UI/NewGame/DifficultyLevel/Professional";
                default:
                    return "UI/MainMenu/EndlessMode/DiffiTitleManual";
            }
        }

        public override void OnInit()
        {
            // The group is rebuilt from scratch so the preset button always sits at index 0, ahead
            // of the rows in child order.
            _buttonGroup.Clear();
            _buttonGroup.AddButton(_optionPresetButton);

             _options = _buttonGroup.GetComponentsInChildren<EndlessDifficulityOption>();
            _codySkillCountText.text = LanguageService.GetTranslation("UI/NewGame/CodyOriginalSkill/Title");
			foreach (var option in _options)
            {
                _buttonGroup.AddButton(option.HorverButton);
            }

            // OnSelectButton refreshes the description text, and AutoScrollToCurrent keeps the
            // selected button in view.
            _buttonGroup.OnSelectButtonDelegate = OnSelectButton;
            _buttonGroup.OnNavigateDelegate = AutoScrollToCurrent;
			PlayerInput.UIActions actions = InputService.PlayerInput.UI;
			// Subscribed here and removed in OnDestroy; the handler reads the wheel value from
			// InputService rather than from the callback context.
			actions.ScrollWheel.performed += OnScrowWheel;
        }

        

        private void OnDestroy()
        {
            // PlayerInput may already be gone during teardown, in which case there is nothing to
            // unsubscribe from.
            if (InputService.PlayerInput == null)
            {
                return;
            }

            InputService.PlayerInput.UI.ScrollWheel.performed -= OnScrowWheel;
        }

        /// <summary>
        /// Loads each row with the running world's level and marks it view-only. The preset switch
        /// gets a single entry that only carries the preset's name.
        /// </summary>
        private void InitOptionsViewMode()
        {
            WorldSetting currentSetting = DifficultyService.GetSettingOfCurrentWorld();
                    
            for (int i = 0; i < _options.Length; ++i)
            {
                SettingType settingType = _options[i].SettingType;
                SettingItem setting = DifficultyService.GetSettingItem(settingType);
                int currentValue = currentSetting.GetSettingValue(settingType);
                int levelMax = setting.levels.Length;
                var option = _options[i];
                option.OptionSwitch.Init(currentValue, levelMax, delegate (int idx, Text textOptionValue, bool isInit) { OnOptionSwitched(option, idx, textOptionValue, isInit); });
                option.OptionName.text = Language.GetTheTranslation(setting.term);
                option.OptionSwitch.ViewOnlyMode = true;
            }

            // One entry and no callback, so left and right have nothing to cycle through.
            _optionPresetSwitch?.Init(0, 1, null);
            DifficultyType diffi = (DifficultyType)(currentSetting.presetIndex);
            if (currentSetting.settingType == WorldSettingSourceType.custom)
            {
                diffi = DifficultyType.Endless; // 兼容原有的自定义模式
            }

            string presetName = GetDifficultyPresetName(diffi);
            _optionPresetSwitch.SetCurrentOption(0, Language.GetTheTranslation(presetName));
        }

        /// <summary>
        /// Rows start at the Normal preset's levels, while CustomLevel is seeded from the Endless
        /// preset. Choosing the custom slot before touching any row therefore shows the Endless
        /// values.
        /// </summary>
        private void InitOptionsChooseMode()
        {
            WorldSetting presetSettingDefault = DifficultyService.GetPresetWorldSetting(_presetDifficultyTypes[kDefaultPresetIdx]);
            WorldSetting presetSettingCustomOrDefault = DifficultyService.GetPresetWorldSetting(_presetDifficultyTypes[kCustomPresetIdx]);

            for (int i = 0; i < _options.Length; ++i)
            {
                SettingType settingType = _options[i].SettingType;
                SettingItem setting = DifficultyService.GetSettingItem(settingType);
                int currentValue = presetSettingDefault.GetSettingValue(settingType);
                int levelMax = setting.levels.Length;
                var option = _options[i];
                option.OptionSwitch.Init(currentValue, levelMax, delegate (int idx, Text textOptionValue, bool isInit) { OnOptionSwitched(option, idx, textOptionValue, isInit); });
                option.OptionName.text = Language.GetTheTranslation(setting.term);
                option.CustomLevel = presetSettingCustomOrDefault.GetSettingValue(settingType);
                option.OptionSwitch.ViewOnlyMode = false;
            }

            // Starting at index 1 matches the rows just filled from the Normal preset.
            _optionPresetSwitch?.Init(kDefaultPresetIdx, kPresetCount, OnPresetSwitched);
        }

        public override void OnOpen()
        {
            // The caller must pass a Mode as the open parameter.
            _mode = (Mode)uiPageOpenParam;
            _btnConfirm.SetActive(_mode == Mode.Choose);
            _optionPresetSwitch.ViewOnlyMode = _mode == Mode.View;
            _animator?.Play("open");
            // The two modes differ in where the row values come from and whether they can be
            // edited.
            if (_mode == Mode.View)
            {
                InitOptionsViewMode();
            }
            else
            {
                InitOptionsChooseMode();
            }
            
            _buttonGroup.SelectFirst();
            // 1 is the position AutoScrollToCurrent gives button 0, so the list opens scrolled to
            // the preset row.
            _scrollBar.value = 1;
        }

        public void OnOpenAnimationFinish()
        {
            this.IsOpened = true;
        }

        /// <summary>
        /// Copies every row's shown level into CustomLevel, so the custom preset starts from
        /// whatever is currently on screen.
        /// </summary>
        private void SaveCurrentOptionsToCustomLevel()
        {
            for (int i = 0; i < _options.Length; ++i)
            {
                var theOption = _options[i];
                theOption.CustomLevel = theOption.OptionSwitch.CurrentOptionIndex;
            }
        }

        /// <summary>
        /// Callback of the preset switch, where idx indexes _presetDifficultyTypes. For the custom
        /// slot each row takes its remembered CustomLevel; otherwise it takes the preset's own
        /// level.
        /// </summary>
        private void OnPresetSwitched(int idx, Text textOptionValue, bool isInit)
        {
            
            bool isCustom = (idx == kCustomPresetIdx);

            string presetName = GetDifficultyPresetName(_presetDifficultyTypes[idx]);
            textOptionValue.text = Language.GetTheTranslation(presetName);

            WorldSetting presetSetting = DifficultyService.GetPresetWorldSetting(_presetDifficultyTypes[idx]);

            for (int i = 0; i < _options.Length; ++i)
            {
                SettingType settingType = _options[i].SettingType;
                SettingItem setting = DifficultyService.GetSettingItem(settingType);

                int levelIdx = presetSetting.GetSettingValue(settingType);
                if (isCustom)
                {
                    levelIdx = _options[i].CustomLevel;
                }
                // A stored level outside the setting's levels is logged and replaced by 0 rather
                // than used as an index.
                if (levelIdx < 0 || levelIdx >= setting.levels.Length)
                {
                    Debug.LogError($"{settingType}, level={levelIdx} out of range!");
                    levelIdx = 0;
                }
                SettingLevel level = setting.levels[levelIdx];

                var option = _options[i];


                // Levels without a translation term show their numeric level value instead.
                if (level.term == null || level.term == string.Empty)
                {
                    option.OptionSwitch.SetCurrentOption(levelIdx, level.level.ToString());
                }
                else
                {
                    option.OptionSwitch.SetCurrentOption(levelIdx, Language.GetTheTranslation(level.term));
                }
                
            }
        }
        /// <summary>
        /// Callback of a row's switch, run on Init (isInit true) and on player changes. It labels
        /// the new level, and for player changes it keeps the custom preset in step.
        /// </summary>
        private void OnOptionSwitched(EndlessDifficulityOption option, int idx, Text textOptionValue, bool isInit)
        {
            SettingItem setting = DifficultyService.GetSettingItem(option.SettingType);

            int levelIdx = idx;
            // idx is used directly as an index; the switch's range was set from levels.Length when
            // it was initialised.
            SettingLevel level = setting.levels[levelIdx];

            if (level.term == null || level.term == string.Empty)
            {
                Debug.Log(level.term);
                Debug.Log(level.level);
                textOptionValue.text = level.level.ToString();
            }
            else
            {
                textOptionValue.text = Language.GetTheTranslation(level.term);
            }

            

            if (!isInit)
            {
                // On the first edit while a named preset is shown, all rows are snapshotted into
                // CustomLevel before the preset switch flips to the custom slot. That order makes
                // the custom slot hold the values on screen.
                if (_optionPresetSwitch.CurrentOptionIndex != kCustomPresetIdx)
                {
                    SaveCurrentOptionsToCustomLevel();

                    string presetName = GetDifficultyPresetName(_presetDifficultyTypes[kCustomPresetIdx]);
                    _optionPresetSwitch.SetCurrentOption(kCustomPresetIdx, Language.GetTheTranslation(presetName));
                    return;
                }

                // Already on the custom slot, so only this row's remembered level changes.
                option.CustomLevel = idx;
            }
        }

        /// <summary>
        /// Vertical input moves between buttons and takes priority over horizontal. Horizontal
        /// input steps the switch on the selected button; for example, with CurrentBtnIndex 3, dirx
        /// 1 steps _options[2].
        /// </summary>
        public override void OnNavigateButton(int dirx, int diry)
        {
            if (diry != 0)
            {
                _buttonGroup.OnNavigateButton(0, diry);
                return;
            }
            
            if (dirx != 0)
            {
                int currentBtnIndex = _buttonGroup.CurrentBtnIndex;
                if (currentBtnIndex == 0)
                {
                    _optionPresetSwitch.OnNavigateX(dirx);
                    return;
                }
                _options[currentBtnIndex-1].OptionSwitch.OnNavigateX(dirx);
            }
        }

        public override void OnNavigatePressingPerformed(int dirx, int diry)
        {
           _buttonGroup.OnNavigatePressingPerformed(dirx,diry); 
        }

        public override void OnNavigatePressingCancelled()
        {
            _buttonGroup.OnNavigatePressingCancelled();
        }
        /// <summary>
        /// Casting y to int drops wheel readings smaller than one in magnitude. A positive y raises
        /// the scrollbar value by _scrollSpeed, clamped to 0..1, and the change is tweened over 0.5
        /// seconds.
        /// </summary>
        private void OnScrowWheel(InputAction.CallbackContext context)
        {
            Vector2 value = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
            if ((int)value.y != 0)
            {
                int dir = value.y > 0 ? 1 : -1;
                float _value = _scrollBar.value + dir * _scrollSpeed;
                _value = Mathf.Clamp(_value, 0, 1);
                // SetUpdate(true) runs the tween on unscaled time, so it still moves while the
                // game's time scale is zero.
                DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, _value, 0.5f).SetUpdate(true).Play();
            }
        }
        /// <summary>
        /// Button 0 is the preset switch, which has no description; any other button uses the
        /// description term of the row at index-1.
        /// </summary>
        private void OnSelectButton()
        {
            if (_buttonGroup.CurrentBtnIndex == 0)
            {
                _txtDesp.text = "";
                return;
            }
            int cur = _buttonGroup.CurrentBtnIndex - 1;
            SettingItem item = DifficultyService.GetSettingItem(_options[cur].SettingType);
            _txtDesp.text = Language.GetTheTranslation(item.descriptionTerm);
        }

        /// <summary>
        /// Maps the selected button onto the scrollbar, with the first button at 1 and the last at
        /// 0. For example, 5 buttons give a divisor of 4, so button 2 scrolls to 0.5. The divisor
        /// is forced to 1 for one button or none, which avoids dividing by zero.
        /// </summary>
        private void AutoScrollToCurrent()
        {
            int cb = _buttonGroup.CurrentBtnIndex;
            float btnCount = _buttonGroup.BtnCount-1;
            btnCount = btnCount <= 0 ? 1 : btnCount;
            float _value = 1 - (float)cb / btnCount;
            _value = Mathf.Clamp(_value, 0, 1);           
            DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, _value, 0.5f).SetUpdate(true).Play();
        }
        public override void OnSubmitButton()
        {
            if (_mode == Mode.View)
            {
                return;
            }
             
            DoSubmit();
        }
        /// <summary>
        /// The custom slot yields a new custom-sourced setting filled from every row's CustomLevel.
        /// Any other slot takes the preset setting as DifficultyService returns it.
        /// </summary>
        private void DoSubmit()
        {
            WorldSetting currentWorldSetting;

            if (_optionPresetSwitch.CurrentOptionIndex == kCustomPresetIdx)
            {
                currentWorldSetting = new WorldSetting();
                currentWorldSetting.settingType = WorldSettingSourceType.custom;
                for (int i = 0; i < _options.Length; ++i)
                {
                    var theOption = _options[i];
                    currentWorldSetting.SetSettingValue(theOption.SettingType, theOption.CustomLevel);
                }
            }
            else
            {
                currentWorldSetting = DifficultyService.GetPresetWorldSetting(_presetDifficultyTypes[_optionPresetSwitch.CurrentOptionIndex]);
            }

            GameBoot.DifficultyWorldSetting = currentWorldSetting;

            UIManager.Instance.CloseDialog(this);

            // With no starting skills to roll, the player confirms and goes straight to choosing a
            // save slot; otherwise the skill roll page opens first.
            if (GameBoot.DifficultyWorldSetting.codyStartSkillCount == 0)
            {
                UIManager.Instance.ShowConfirmBox(Language.GetTheTranslation("UI/MainMenu/EndlessMode/DiffiOption/Confirm"), () =>
                {
                    UIManager.Instance.OpenDialogPage("LoadSave", LoadSaveMenuPage.Mode.EndlessModeNewSelectSlot);
                });
            }
            else
            {
                UIManager.Instance.OpenDialogPage("RandomCodySkill");
            }
        }
        /// <summary>
        /// In View mode the page closes at once; in Choose mode, leaving needs a confirmation.
        /// </summary>
        public override void OnCancelButton()
        {
            if (_mode == Mode.View)
            {
                Close();
                return;
            }
            UIManager.Instance.ShowConfirmBox(Language.GetTheTranslation("UI/MainMenu/EndlessMode/DiffiOption/Quit"), () =>
            {
                Close();
            });
        }
    }
}

/*
 * Lists the languages marked Used in the game settings as buttons and applies each one as a live
 * preview when it is selected. OnInit pairs child buttons with the used languages in order, stores
 * each language ID as the button's UserData and hides leftover buttons. OnOpen selects the button
 * matching the current game language and remembers its index. Submit or click saves the
 * highlighted language and closes; cancel restores the remembered language if the selection moved,
 * without saving.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying.Locolization;

namespace Undying
{
    public class LanguageSettingPage : MiniUI.UIPage
    {
        [SerializeField] private MiniUI.MouseKeyButtonGroup _buttonGroup;
        [SerializeField] private Animator _animator;

        /// <summary>
        /// Button index i maps to _langSettingsUsed[i]; OnSelectButton, OnSaveLanguageSetting and
        /// OnCancelButton all depend on that alignment.
        /// </summary>
        private List<LanguageSetting> _langSettingsUsed = new List<LanguageSetting>();

        /// <summary>
        /// Index selected when the page opened, used by cancel to undo a preview.
        /// </summary>
        private int _oldLanguageIndex;

        public override void OnInit()
        {
            var holderButtons = gameObject.GetComponentsInChildren<MiniUI.HorverButton>();
            _buttonGroup.Clear();

            _langSettingsUsed.Clear();

            var langSettings = SingletonData.GameSetting.LanguageSettings;
            for (int j = 0, c = langSettings.Length; j < c; ++j)
            {
                var langSet = langSettings[j];
                if (langSet.Used)
                    _langSettingsUsed.Add(langSet);
            }

            // The smaller of the two counts. Example: 5 buttons and 3 used languages gives 3, so
            // buttons 3 and 4 are hidden.
            int useCount = holderButtons.Length >= _langSettingsUsed.Count ? _langSettingsUsed.Count : holderButtons.Length;

            for (int i = 0; i < holderButtons.Length; ++i)
            {
                var holder = holderButtons[i];
                if (i < useCount)
                {
                    _buttonGroup.AddButton(holder);

                    var langSet = _langSettingsUsed[i];
                    holder.UserData = langSet.LanguageID;
                    holder.ButtonTitle.text = langSet.LanguageName;

                    holder.Button.onClick.AddListener(OnSaveLanguageSetting);
                }
                else
                {
                    holder.NamedObj.SetActive(false);
                }
            }
        }

        public override void OnOpen()
        {
            _animator?.Play("open");
            _buttonGroup.OnSelectButtonDelegate = OnSelectButton;
            
            GameSetting gameSetting = SingletonData.GameSetting;

            var saveLangIdx = _buttonGroup.FindIndexEqualsUserData(LanguageService.GetCurrentGameLanguage());
            // A negative index means no button carries the current language, so the first button
            // is selected instead.
            if (saveLangIdx < 0) {
                Debug.LogError($"Saved language {gameSetting._language} not supported now. Use {_langSettingsUsed[0].LanguageID} instead.");
                saveLangIdx = 0;
            }
            _buttonGroup.SelectByIndex(saveLangIdx);

            _oldLanguageIndex = saveLangIdx;
        }
        
        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }

        private void OnSelectButton()
        {
            int curIdx = _buttonGroup.CurrentBtnIndex;
            // This only previews the language; it is saved only by OnSaveLanguageSetting.
            LanguageService.ChangeLanguage(_langSettingsUsed[curIdx].LanguageID);

            MiniUI.UIPage ui = MiniUI.UIManager.Instance.FindPage("MainMenu");
            // When a page with id MainMenu exists, its AI localize note animation replays after
            // each change.
            if (ui != null) {
                ((MainMenuPage)ui).PlayAILocalizeNoteAnim();
            }
        }
        
        private void OnSaveLanguageSetting() {
            int curIdx = _buttonGroup.CurrentBtnIndex;
            LocalizationSystem.SaveLanguageSetting(_langSettingsUsed[curIdx].LanguageID);
            Close();
        }

        public override void OnNavigateButton(int dirx, int diry) {
            // Zero-direction input is not forwarded to the group.
            if (dirx != 0 || diry != 0) {
                _buttonGroup.OnNavigateButton(dirx, diry);
            }
        }

        public override void OnSubmitButton()
        {
            OnSaveLanguageSetting();
        }

        public override void OnCancelButton() {
            if (_buttonGroup.CurrentBtnIndex != _oldLanguageIndex) {
                LanguageService.ChangeLanguage(_langSettingsUsed[_oldLanguageIndex].LanguageID);
            }
            Close();
        }
    }
}

/*
 * Connects the game's LanguageService to the I2 Localization manager. OnLoad installs this asset's
 * methods as the service's implementations, then either initializes the language or reapplies the
 * current one. It also reads the stored voice language when the game language is Chinese. Voice
 * language is tracked separately only for the two Chinese variants; every other language uses the
 * game language for voice. Switching maps a GameLanguage to its I2 language name, and values with
 * no entry are ignored.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using Undying.GameSystem;
using Undying.GameCharacter.Player;

namespace Undying.Locolization
{
    [CreateAssetMenu(menuName = "Undying/Systems/Localization/LocalizationSystem")]
    public class LocalizationSystem : GameSystemBase
    {
        /// <summary>
        /// Static, so the voice choice is shared by every instance and by the static save method;
        /// it is only set while the game language is Chinese.
        /// </summary>
        private static GameLanguage _voiceLanguageForChinese;

        [SerializeField] private GameSetting gameSetting;

        private bool IsCurrentLanguageChinese()
        {
            return GetCurrentGameLanguage() == GameLanguage.SimplifiedChinese ||
                   GetCurrentGameLanguage() == GameLanguage.TraditionalChinese;
        }

        protected override void OnLoad()
        {
            LanguageService.GetCurrentGameLanguageImpl = GetCurrentGameLanguage;
            LanguageService.GetCurrentVoiceLanguageImpl = GetCurrentVoiceLanguage;
            LanguageService.IsCurrentLanguageChineseImpl = IsCurrentLanguageChinese;
            LanguageService.OnChangeLanguageImpl = OnChangeLanguage;
            // On a repeated load the service is already initialized, so only the I2 language is
            // brought back in line with the current one.
            if (!LanguageService.Initialized)
            {
                LanguageService.InitLanguage();
            }
            else
            {
                OnChangeLanguage(LanguageService.GetCurrentGameLanguage());
            }

            if (LanguageService.IsCurrentLanguageChinese())
            {
                // Falls back to Simplified Chinese when no voice language has been saved.
                _voiceLanguageForChinese = (GameLanguage)PlayerPrefs.GetInt("VoiceLanguage", (int)GameLanguage.SimplifiedChinese);
            }
        }

        GameLanguage GetCurrentGameLanguage()
        {
            return LanguageService.CurrentLanguage;
        }

        GameLanguage GetCurrentVoiceLanguage()
        {
            if (IsCurrentLanguageChinese())
            {
                return _voiceLanguageForChinese;
            }
            else
            {
                return GetCurrentGameLanguage();
            }
        }

        static Dictionary<GameLanguage, string> _l2LanguageMap = new Dictionary<GameLanguage, string>
        {
            {GameLanguage.SimplifiedChinese, "Chinese (Simplified)"},
            {GameLanguage.English, "English"},
            {GameLanguage.Japanese, "Japanese"},
            {GameLanguage.French, "French"},
            {GameLanguage.German, "German"},
            {GameLanguage.Spanish, "Spanish"},
            {GameLanguage.Italian, "Italian"},
            {GameLanguage.Portuguese, "Portuguese"},
            {GameLanguage.Russian, "Russian"},
            {GameLanguage.Turkish, "Turkish"},
            {GameLanguage.Korean, "Korean"},
            {GameLanguage.TraditionalChinese, "Chinese (Traditional)"},
        };

        /// <summary>
        /// A language missing from the map leaves the I2 language unchanged.
        /// </summary>
        void DoSwitchLanguage(GameLanguage language)
        {
            if (_l2LanguageMap.ContainsKey(language))
            {
                LocalizationManager.CurrentLanguage = _l2LanguageMap[language];
            }
        }

        public void OnChangeLanguage(GameLanguage language)
        {
            DoSwitchLanguage(language);
        }

        public static void SaveLanguageSetting(GameLanguage language)
        {
            PlayerPrefs.SetInt("Language", (int)language);
        }

        public static void SaveVoiceLanguageSetting(GameLanguage language)
        {
            // The call is ignored unless the game language is Chinese, so the stored voice choice
            // only ever holds a value chosen under a Chinese variant.
            if (LanguageService.IsCurrentLanguageChinese())
            {
                PlayerPrefs.SetInt("VoiceLanguage", (int)language);
                _voiceLanguageForChinese = language;
            }
        }
    }
}

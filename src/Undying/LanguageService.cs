/*
 * Holds the game's current language and translates terms. InitLanguage picks a language, applies
 * it through ChangeLanguage and sets Initialized; it uses the saved "Language" preference if
 * present and the OS language otherwise, falling back to English when the game settings mark that
 * language unused. ChangeLanguage stores CurrentLanguage and notifies the OnChangeLanguageImpl
 * hook, while GetTranslation defers to Language.GetTheTranslation. The remaining lookups map enums
 * to translation keys or Yarn locale codes. Some queries go through static delegate slots: the
 * voice language falls back to Chinese when its slot is unset, whereas the game-language and
 * Chinese checks throw.
 */
using System;
using Undying.GameCharacter;
using UnityEngine.AddressableAssets;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Services/LanguageService")]
    public class LanguageService : ScriptableObject
    {
        public static Func<GameLanguage> GetCurrentGameLanguageImpl;
        public static Func<GameLanguage> GetCurrentVoiceLanguageImpl;
        public static Func<bool> IsCurrentLanguageChineseImpl;

        /// <summary>
        /// Written only by ChangeLanguage, so it holds the enum's default until the first change.
        /// GetCurrentGameLanguage asks its hook instead of reading this, so the two can differ.
        /// </summary>
        public static GameLanguage CurrentLanguage { get; private set; }
        public static bool Initialized { get; private set; }

        /// <summary>
        /// Runs at subsystem registration and resets only Initialized. CurrentLanguage and the
        /// delegate slots keep their values across play sessions when domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reload()
        {
            Initialized = false;
        }
        
        public static GameLanguage GetCurrentGameLanguage()
        {
            return GetCurrentGameLanguageImpl();
        }

        public static GameLanguage GetCurrentVoiceLanguage()
        {
            // An unassigned hook falls back to Chinese here, whereas GetCurrentGameLanguage throws
            // in the same situation.
            return GetCurrentVoiceLanguageImpl == null ? GameLanguage.Chinese : GetCurrentVoiceLanguageImpl();
        }
        
        public static bool IsCurrentLanguageChinese()
        {
            return IsCurrentLanguageChineseImpl();
        }

        public static Action<GameLanguage> OnChangeLanguageImpl;
        public static void ChangeLanguage(GameLanguage language)
        {
            CurrentLanguage = language;
            OnChangeLanguageImpl?.Invoke(language);
        }

        public static string GetTranslation(string term)
        {
            return Language.GetTheTranslation(term);
        }
        
        public static string GetAIStateString(AIStateType stateType)
        {
            // A state with no case below leaves tag empty, and that empty string is what gets
            // passed to the translation lookup.
            string tag = string.Empty;
            switch (stateType)
            {
                case AIStateType.Follow_Assist:
                    tag = "UI/HUD/CodyCommand _FollowNAssist";
                    break;
                case AIStateType.Stay_Assist:
                    tag = "UI/HUD/CodyCommand_StayNAssist";
                    break;
                case AIStateType.Follow_NotAssist:
                    tag = "Ul/HUD/CodyCommand_Follow/NotAssist";
                    break;
                case AIStateType.Stay_NotAssist:
                    tag = "UI/HUD/CodyCommand_StayNotAssist";
                    break;
            }
            return GetTranslation(tag);
        }
        
        public static string GetYarnRunnerTextLanguage(GameLanguage language)
        {
            // Any language without its own case falls to "en" through the default branch. For
            // example, Chinese_TW gives "zh-TW" and Chinese gives "zh_CN".
            string result = "en";
            switch (language)
            {
                case GameLanguage.Chinese:
                    result = "zh_CN";
                    break;
                case GameLanguage.Chinese_TW:
                    result = "zh-TW";
                    break;
                case GameLanguage.English:
                    result = "en";
                    break;
                case GameLanguage.Japanese:
                    result = "ja";
                    break;
                case GameLanguage.Korean:
                    result = "kr";
                    break;
                case GameLanguage.French:
                    result = "fr";
                    break;
                case GameLanguage.German:
                    result = "de";
                    break;
                case GameLanguage.Spanish:
                    result = "es";
                    break;
                case GameLanguage.Italian:
                    result = "it";
                    break;
                case GameLanguage.Portuguese:
                    result = "pt";
                    break;
                case GameLanguage.Russian:
                    result = "ru";
                    break;
                case GameLanguage.Turkish:
                    result = "tr";
                    break;
                case GameLanguage.Spanish_US:
                    result = "es-US";
                    break;
                case GameLanguage.Portuguese_BR:
                    result = "pt-BR";
                    break;
                default:
                    result = "en";
                    break;
            }
            return result;
        }

        public static string GetTranslationForDirection(Direction direction)
        {
            // A direction with no case leaves the literal key "null", which is then looked up like
            // any other term.
            string key = "null";
            switch (direction)
            {
                case Direction.North:
                    key = "LocationDirectionInformation/North";
                    break;
                case Direction.South:
                    key = "LocationDirectionInformation/South";
                    break;
                case Direction.West:
                    key = "LocationDirectionInformation/West";
                    break;
                case Direction.East:
                    key = "LocationDirectionInformation/East";
                    break;
            }
            return GetTranslation(key);
        }
        
        /// <summary>
        /// Starts by blocking on a synchronous Addressables load of the GameSetting asset, because
        /// WaitForCompletion does not return until the asset is available.
        /// </summary>
        public static void InitLanguage()
        {
            // 加载全局配置
            GameSetting gameSetting = Addressables.LoadAssetAsync<GameSetting>("Assets/_GameAssets/Groups/DefaultLocalGroup/conf/GameSetting.asset").WaitForCompletion();
            GameLanguage languageSelected = gameSetting._language;
            // Once a preference has been saved, it takes priority; on a first launch the system
            // language is used instead.
            if (PlayerPrefs.HasKey("Language"))
            {
                languageSelected = (GameLanguage)PlayerPrefs.GetInt("Language",(int)GameLanguage.English);
            }
            else
            {
                languageSelected = GetLanguageBySystem();
            }
            
            int settingsCount = gameSetting.LanguageSettings.Length;
            // Only the first setting whose LanguageID matches is examined, and with no match the
            // choice stays unchanged. For example, a system language of French whose setting is
            // marked unused becomes English. The English fallback itself is not checked against
            // the settings.
            for (int index = 0; index < settingsCount; ++index)
            {
                LanguageSetting setting = gameSetting.LanguageSettings[index];
                if (languageSelected == setting.LanguageID)
                {
                    // 判断该语种是否有效，如果无效改为默认语种
                    if (setting.Used)
                        break;
                    else
                    {
                        Debug.Log(String.Format("{0} not used, use English instead", languageSelected));
                        languageSelected = GameLanguage.English;
                        break;
                    }
                }
            }
            // ChangeLanguage runs before Initialized is set, so OnChangeLanguageImpl still sees
            // Initialized as false during this first notification.
            ChangeLanguage(languageSelected);

            Initialized = true;
        }

        /// <summary>
        /// Chinese and ChineseSimplified both map to Chinese, and any unlisted system language
        /// gives English. No branch produces Spanish_US or Portuguese_BR.
        /// </summary>
        private static GameLanguage GetLanguageBySystem()
        {
            GameLanguage language = GameLanguage.English;
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                    language = GameLanguage.Chinese;
                    break;
                case SystemLanguage.ChineseTraditional:
                    language = GameLanguage.Chinese_TW;
                    break;
                case SystemLanguage.Japanese:
                    language = GameLanguage.Japanese;
                    break;
                case SystemLanguage.French:
                    language = GameLanguage.French;
                    break;
                case SystemLanguage.German:
                    language = GameLanguage.German;
                    break;
                case SystemLanguage.Spanish:
                    language = GameLanguage.Spanish;
                    break;
                case SystemLanguage.Italian:
                    language = GameLanguage.Italian;
                    break;
                case SystemLanguage.Portuguese:
                    language = GameLanguage.Portuguese;
                    break;
                case SystemLanguage.Russian:
                    language = GameLanguage.Russian;
                    break;
                case SystemLanguage.Turkish:
                    language = GameLanguage.Turkish;
                    break;
                case SystemLanguage.Korean:
                    language = GameLanguage.Korean;
                    break;
                default:
                    language = GameLanguage.English;
                    break;
            }
            return language;
        }
    }
}

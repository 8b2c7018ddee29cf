/*
 * Social-links sub page. Start binds every child Button, including inactive ones, to a handler
 * chosen by its GameObject name, then shows one of two button groups according to the game
 * language. Most handlers open a fixed external address through Application.OpenURL; "whatNew" and
 * "RoadMap" open in-game dialog pages instead. The language check runs again each time the page is
 * uncovered.
 */
using MiniUI;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class SocialSubPage : UISubPage
    {
        /// <summary>
        /// Shown whenever the game language is anything other than simplified Chinese.
        /// </summary>
        [SerializeField] GameObject _buttonsEN;
        /// <summary>
        /// Shown only when the game language is simplified Chinese.
        /// </summary>
        [SerializeField] GameObject _buttonsCH;
        // Start is called before the first frame update
        void Start()
        {
            // Passing true includes inactive buttons, so both language groups are wired even while
            // one of them is hidden.
            var btns = GetComponentsInChildren<Button>(true);
            for (int i = 0; i < btns.Length; i++)
            {
                // Matching is exact and case-sensitive, and names mix casing styles. A button
                // whose name fits no case gets no listener.
                switch (btns[i].name)
                {
                    case "Facebook":
                        btns[i].onClick.AddListener(onFacebook);
                        break;
                    case "twitter":
                        btns[i].onClick.AddListener(onTwitter);
                        break;
                    case "newsletter":
                        btns[i].onClick.AddListener(onFollowNewsletter);
                        break;
                    case "discordBtn":
                        btns[i].onClick.AddListener(onDiscord);
                        break;
                    case "Bilibili":
                        btns[i].onClick.AddListener(onBilibili);
                        break;
                    case "Weibo":
                        btns[i].onClick.AddListener(onWeibo);
                        break;
                    case "Taptap":
                        btns[i].onClick.AddListener(onTaptap);
                        break;
                    case "QQGroup":
                        btns[i].onClick.AddListener(onQQGroup);
                        break;
                    case "btn_Survey":
                        btns[i].onClick.AddListener(onQuestionnaire);
                        break;
                    case "whatNew":
                        btns[i].onClick.AddListener(onWhatNew);
                        break;
                    case "RoadMap":
                        btns[i].onClick.AddListener(onRoadMap);
                        break;
                        case "Fanbook":
                        btns[i].onClick.AddListener(OnFanbook);
                        break;
                }
            }
            SetByLanguage();
        }

        void SetByLanguage()
        {
            // Reads the current language from LanguageService; the two groups are always set to
            // opposite states.
            bool isChinese = LanguageService.GetCurrentGameLanguage() == GameLanguage.ChineseSimplified;
            _buttonsCH.SetActive(isChinese);
            _buttonsEN.SetActive(!isChinese);
        }

        public override void OnUnCorvered()
        {
            // Reruns the language choice, so a language changed on another page shows the right
            // group on return.
            SetByLanguage();
        }

        void onFacebook()
        {
            // This handler and the link handlers below each pass one fixed address to
            // Application.OpenURL, which hands it to the operating system.
            Application.OpenURL("https://www.facebook.com/ExampleGamePage/");
        }

        void onQuestionnaire()
        {
            // Reads the language from SingletonData.GameSetting rather than LanguageService to
            // choose one of two survey forms.
            if (SingletonData.GameSetting._language == GameLanguage.ChineseSimplified)
            {
                Application.OpenURL("https://wj.qq.com/s2/0000000/abcd/");
            }
            else
            {
                Application.OpenURL("https://forms.gle/ExampleSurveyForm");
            }
        }

        void onTwitter()
        {
            Application.OpenURL("https://twitter.com/examplegame");
        }

        void onFollowNewsletter()
        {
            Application.OpenURL("http://bit.ly/ExampleNews");
        }

        void onDiscord()
        {
            Application.OpenURL("https://discord.com/invite/EXAMPLE");
        }

        void onWeibo()
        {
            Application.OpenURL("https://weibo.com/examplestudio");
        }

        void onBilibili()
        {
            Application.OpenURL("https://space.bilibili.com/000000000");
        }

        void onQQGroup()
        {
            Application.OpenURL("https://jq.qq.com/?_wv=1027&k=EXAMPLE0");
        }

        void onTaptap()
        {
            Application.OpenURL(" https://www.taptap.com/app/000000");
        }

        void OnFanbook()
        {
            Application.OpenURL("https://in.fanbook.cn/EXAMPLE0");
        }

        void onWhatNew()
        {
            // Opens an in-game dialog page by id instead of an external address.
            var dialog = UIManager.Instance.OpenDialogPage("WhatsNew");
        }

        void onRoadMap()
        {
            var dialog = UIManager.Instance.OpenDialogPage("RoadMap");
        }
    }
}

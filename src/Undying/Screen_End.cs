/*
 * Runs the end-of-game screen. When the UI layer delivers an ending type, the screen records the
 * ending, starts the end theme and picks a localized title and a music event path for that ending.
 * It also builds the reward page and a separate screenshot canvas if they are missing. Submit
 * input drives two stages: the first submit, while the reward page is inactive, enables screenshot
 * and scroll input and fills the on-screen and screenshot result lists. A later submit plays the
 * closing timeline as a skippable performance. When the timeline stops, everything is torn down
 * and the game returns to the main menu.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using SF;
using FMODUnity;
using Undying.Service;
using Undying.GameCharacter.Performance;
using Undying.World;
using Undying.Actor;
using Undying.Sound;
using Undying.UI;
using Undying;

namespace Undying
{
    public class Screen_End : MonoBehaviour, IInputDeviceChangeListener
    {
        [SerializeField] private GameObject prefab_rewardPage;
        [SerializeField] private UIComp_TwoText prefab_result;
        [SerializeField] private Text prefab_keyInfo;
        [SerializeField] private GameObject scrollTip;
        /// <summary>
        /// Inside this class the name gameObject means this array, because the field hides the
        /// inherited Component.gameObject property; PlayedAction deactivates every entry that is
        /// active.
        /// </summary>
        [SerializeField] private GameObject[] gameObject = new GameObject[7];
        [SerializeField] private GameObject root_EA;

        [SerializeField] private Button btn_confirm;
        [SerializeField] private Button btn_commend;

        [SerializeField] private Button btn_screenShot;
        [SerializeField] private RenderTexture renderTexture;
        [SerializeField] private GameObject screenShotCanvas;
        [SerializeField] private UIComp_TwoText prefab_ScreenShotResult;
        [SerializeField] private Text prefab_screenShotKeyInfo;

        [SerializeField] private InputActionProperty navigateInput;
        [SerializeField] private InputActionProperty screenShotInput;

        [SerializeField] private SkipButtonForEnding skipButton;

        [SerializeField] private PlayableDirector timeline;

        /// <summary>
        /// Reward page instance; it and the references below are taken from its RewardPage
        /// component when OnReceiveData creates it. PlayedAction destroys it and sets it back to
        /// null.
        /// </summary>
        private GameObject root_result;

        private Transform root_resultContent;

        private Text text_diffculity;

        private Transform endingKeyInfo;

        private Transform line;

        /// <summary>
        /// Set from the reward page; OnDisable only unsubscribes its arrow handlers when it has
        /// been assigned.
        /// </summary>
        EndingScrollView scrollView;

        /// <summary>
        /// Set by OnContinueBtn so repeated submits start the closing timeline only once; OnDisable
        /// clears it for the next showing.
        /// </summary>
        bool closing = false;

        private GameObject canvas;

        private void Awake()
        {
            // OnReceiveData is the entry point for the data the UI layer passes to this screen.
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
            btn_confirm.onClick.AddListener(OnSubmit);
            btn_commend.onClick.AddListener(OnStorePage);
            btn_commend.gameObject.SetActive(true);
        }

        void OnDisable()
        {
            // Undoes what OnContinueBtn, OnReceiveData and OnSubmit set up, so a later showing
            // does not stack duplicate event handlers.
            closing = false;
            SoundService.StopEndGameTheme();
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.Submit2Event -= OnStorePage;

            screenShotInput.action.performed -= TakePicture;
            screenShotInput.action.Disable();
            btn_screenShot.gameObject.SetActive(false);
            scrollTip.gameObject.SetActive(false);
            if (scrollView != null)
            {
                navigateInput.action.started -= scrollView.OnArrowButton;
                navigateInput.action.canceled -= scrollView.OnArrowButtonRelease;
            }
            navigateInput.action.Disable();
        }

        private void Start()
        {
            OnInitInputDeviceListen();
        }

        EndingType _endingType;
        string endingTypeText;
        string endingMusicEventId;
        void OnReceiveData(System.Object[] args)
        {
            Debug.Log("Screen_End.OnReceiveData");
            // args[0] must hold an EndingType; any other arguments are ignored.
            _endingType = (EndingType)args[0];
            StorylineService.RecordEnding(_endingType);
            root_EA.gameObject.SetActive(true);
            SoundService.PlayEndGameTheme();
            // From here on submit and the second submit reach OnSubmit and OnStorePage, which both
            // return early while root_EA is inactive.
            RegistryInput();
            // Only the four listed endings set the title and music path; any other value keeps the
            // texts from the previous call, or null on the first call.
            switch (_endingType)
            {
                case EndingType.a:
                    endingTypeText = Language.GetTheTranslation("UI/Chapter/Title_05_01");
                    endingMusicEventId = "event:/Music/Ending";
                    break;
                case EndingType.c:  
                    endingTypeText = Language.GetTheTranslation("UI/Chapter/Title_05_04");
                    endingMusicEventId = "event:/Music/udy_bgm_PostEnding_Cody";
                    break;
                case EndingType.b:
                    endingTypeText = Language.GetTheTranslation("UI/Chapter/Title_05_02");
                    endingMusicEventId = "event:/Music/Ending";
                    break;
                case EndingType.d:
                    endingTypeText = Language.GetTheTranslation("UI/Chapter/Title_05_03");
                    endingMusicEventId = "event:/Music/udy_bgm_PostEnding_Cody";
                    break;
            }
            // Canvas and reward page are created only when missing, so receiving data again reuses
            // them.
            if (canvas == null)
            {
                canvas = Instantiate(screenShotCanvas);
            }
            if (root_result == null)
            {
                root_result = Instantiate(prefab_rewardPage, root_EA.transform);
                var rewardPage = root_result.GetComponent<RewardPage>();
                root_resultContent = rewardPage.root_resultContent;
                text_diffculity = rewardPage.text_diffculity;
                endingKeyInfo = rewardPage.endingKeyInfo;
                line = rewardPage.line;
                scrollView = rewardPage.scrollView;
            }
        }

        bool timelineStopped;
        void OnContinueBtn()
        {
            // Later calls return until OnDisable clears closing.
            if (closing)
                return;
            closing = true;
            timelineStopped = false;
            // The performance counts as complete once PlayedAction has set timelineStopped.
            // Skipping only stops the timeline, which still raises stopped and so runs the same
            // cleanup.
            var skipPerformance = new CustomPerformance(
                onStart: () =>
                {
                    // Music clips are retargeted before Play so the timeline starts with this
                    // ending's track.
                    SetEndingBGM();
                    timeline.stopped += PlayedAction;
                    timeline.Play();
                    LevelThemeSystem.Instance.StopEndGameTheme();
                },
                checkComplete: () => { return timelineStopped; },
                checkCanSkip: () => { return true; },
                skip: () =>
                {
                    timeline.Stop();
                }
            );
            skipPerformance.Start();
            // Handing the performance to the skip button lets the player cut the timeline short;
            // PlayedAction clears it again.
            skipButton.SetCurrentPerformance(skipPerformance);
        }

        private void SetEndingBGM()
        {
            // Walks every output track; only FMOD event tracks whose template is not marked as a
            // sound effect are touched. Each FMOD event clip on them gets the GUID resolved from
            // endingMusicEventId, so endings a and b share one music event while c and d share the
            // other.
            foreach (var trackAsset in ((TimelineAsset)timeline.playableAsset).GetOutputTracks())
            {
                if (trackAsset is FMODEventTrack eventTrack)
                    if (!eventTrack.template.isSfx)
                        foreach (var timelineClip in trackAsset.GetClips())
                        {
                            if (timelineClip.asset is FMODEventPlayable playable)
                            {                           
                                playable.EventReference.Guid = RuntimeManager.PathToGUID(endingMusicEventId);                      
                            }
                        }
            } 
        }

        void PlayedAction(PlayableDirector director)
        {
            // Unsubscribes first so this handler runs once per timeline play.
            timeline.stopped -= PlayedAction;
            // Lets the performance's completion check return true.
            timelineStopped = true;
            skipButton.SetCurrentPerformance(null);
            for (int i = 0; i < gameObject.Length; i++)
                if (gameObject[i].activeSelf)
                    gameObject[i].SetActive(false);
            // Canvas and reward page are destroyed and cleared so the next OnReceiveData builds
            // fresh ones.
            Destroy(canvas);
            if (root_result != null)
            {
                Destroy(root_result);
                root_result = null;
            }
            canvas = null;
            GameUI.Instance.Dialog.Hide(nameof(Screen_End));
            ToMainMenu();
        }

        void TakePicture(InputAction.CallbackContext context)
        {
            // File name is the current time as a file-time number under the user's Pictures
            // folder, so each capture gets its own file.
            string path = Environment.ExpandEnvironmentVariables("%USERPROFILE%/Pictures/" + DateTime.Now.ToFileTime() + ".png");
            int width = renderTexture.width;
            int height = renderTexture.height;
            // Reads the whole render texture into a float texture, converts each pixel from linear
            // to gamma space with Color.gamma, then encodes to PNG, writes the file and shows a
            // tip containing the path.
            var texture2D = new Texture2D(width, height, TextureFormat.RGBAFloat, false);
            RenderTexture.active = renderTexture;
            texture2D.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            var pixels = texture2D.GetPixels();
            for(int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = pixels[i].gamma;
            }
            texture2D.SetPixels(pixels);
            texture2D.Apply();
            byte[] pngByte = texture2D.EncodeToPNG();
            System.IO.File.WriteAllBytes(path, pngByte);

            UIService.ShowHudTip(string.Format(Language.GetTheTranslation("UI/ResultDisplay/ScreenShot/Tip"), path));
        }

        /// <summary>
        /// Same capture as the input-callback overload; this parameterless form is the one OnSubmit
        /// adds to the screenshot button's onClick.
        /// </summary>
        void TakePicture()
        {
            string path = Environment.ExpandEnvironmentVariables("%USERPROFILE%/Pictures/" + DateTime.Now.ToFileTime() + ".png");
            int width = renderTexture.width;
            int height = renderTexture.height;
            var texture2D = new Texture2D(width, height, TextureFormat.RGBAFloat, false);
            RenderTexture.active = renderTexture;
            texture2D.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            var pixels = texture2D.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = pixels[i].gamma;
            }
            texture2D.SetPixels(pixels);
            texture2D.Apply();
            byte[] pngByte = texture2D.EncodeToPNG();
            System.IO.File.WriteAllBytes(path, pngByte);
            UIService.ShowHudTip(string.Format(Language.GetTheTranslation("UI/ResultDisplay/ScreenShot/Tip"), path));
        }

        void ToMainMenu()
        {
            GameOverService.BackToMainMenu();
            // The current world instance is handed to GameBoot after the main menu request.
            GameBoot.inheritSave = GameWorldBase.Instance;
        }

        void ShowGameResult()
        {
            // Screenshot list is filled before the on-screen list; both read the same statistics.
            root_result.SetActive(true);
            InstantiateScreenShotReward();
            InstantiateScreenEndReward();
        }

        void InstantiateScreenEndReward()
        {
            var difficultyString = Language.GetTheTranslation($"UI/NewGame/DifficultyLevel/{DifficultyService.GetCurrentDifficulty()}");
            text_diffculity.text = string.Format(Language.GetTheTranslation("UI/ResultDisplay/Difficulty"), difficultyString);
            var datas = StatisticsService.GetALlStatisticalDataString();
            // isRepeat alternates row colors: the ending row gets false, the first statistic row
            // true, the second false, and so on.
            bool isRepeat = false;
            var endingRow = Instantiate(prefab_result, root_resultContent);
            endingRow.SetText(Language.GetTheTranslation("UI/ResultDisplay/Ending"), endingTypeText);
            endingRow.SetColor(isRepeat);
            isRepeat = !isRepeat;
            foreach (var data in datas)
            {
                var instantiateResult = Instantiate(prefab_result, root_resultContent);
                instantiateResult.SetText(data.Item1, data.Item2);
                instantiateResult.SetColor(isRepeat);
                isRepeat = !isRepeat;
            }
            foreach (var item in StatisticsService.GetEndingShowKeyInfoDataString().Item2)
            {
                // Each key info entry is a translation key formatted with its value.
                Instantiate(prefab_keyInfo, endingKeyInfo).text = string.Format(LanguageService.GetTranslation(item.Key), item.Value);
            }
            // endingKeyInfo and then line move to the end of their parents' child order, so they
            // follow siblings added earlier, with line placed after endingKeyInfo when they share
            // a parent.
            endingKeyInfo.SetAsLastSibling();
            line.SetAsLastSibling();
            endingKeyInfo.gameObject.SetActive(true);
        }

        void InstantiateScreenShotReward()
        {
            // Rebuilds the canvas if PlayedAction destroyed it or it was never created.
            if (canvas == null)
            {
                canvas = Instantiate(screenShotCanvas);
            }
            var shotCanvas = canvas.GetComponent<ScreenShotCanvas>();
            var rewardPage = shotCanvas.root;
            var keyInfo = shotCanvas.keyRoot;
            var datas = StatisticsService.GetALlStatisticalDataString();
            var endingShow = Instantiate(prefab_ScreenShotResult, rewardPage);
            endingShow.SetText(Language.GetTheTranslation("UI/ResultDisplay/Ending"), endingTypeText);
            foreach (var data in datas)
            {
                var instantiateResult = Instantiate(prefab_ScreenShotResult, rewardPage);
                instantiateResult.SetText(data.Item1, data.Item2);
            }
            var endingShowInfo = StatisticsService.GetEndingShowKeyInfoDataString().Item2;
            // Unlike the on-screen list, a null key info collection is skipped here.
            if (endingShowInfo != null)
            {
                foreach (var item in endingShowInfo)
                {
                    Instantiate(prefab_screenShotKeyInfo, keyInfo).text = string.Format(LanguageService.GetTranslation(item.Key), item.Value);
                }

            }
            keyInfo.SetAsLastSibling();
        }

        private void RegistryInput()
        {
            UISystem.SubmitEvent += OnSubmit;
            UISystem.Submit2Event += OnStorePage;
        }

        void OnSubmit()
        {
            // Ignored until OnReceiveData has shown root_EA.
            if (!root_EA.activeSelf)
                return;
            if (root_result != null)
            {
                // First stage: with the reward page still inactive, enable screenshot and scroll
                // input, show the results and stop. Once the page is active, the next submit falls
                // through to OnContinueBtn.
                if (root_result.activeSelf == false)
                {
                    btn_screenShot.onClick.AddListener(TakePicture);
                    screenShotInput.action.performed += TakePicture;
                    screenShotInput.action.Enable();
                    btn_screenShot.gameObject.SetActive(true);
                    navigateInput.action.started += scrollView.OnArrowButton;
                    navigateInput.action.canceled += scrollView.OnArrowButtonRelease;
                    navigateInput.action.Enable();
                    scrollTip.gameObject.SetActive(true);
                    ShowGameResult();
                    return;
                }
            }
            OnContinueBtn();
        }

        private void OnInitInputDeviceListen()
        {
            // Applies the current device once before listening for changes; OnDestroy removes the
            // listener.
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        void onFacebook()
        {
            Application.OpenURL("https://social.example/game-page/");
        }

        void onTwitter()
        {
            Application.OpenURL("https://microblog.example/game-page");
        }

        void onQuestionnaire()
        {
            SystemLanguage language = Application.systemLanguage;
            // Any of the three Chinese system languages opens the Chinese survey page; every other
            // language opens the English one.
            if (language == SystemLanguage.ChineseSimplified || language == SystemLanguage.ChineseTraditional || language == SystemLanguage.Chinese)
            {
                Application.OpenURL("https://survey.example/zh/");
            }
            else
            {
                Application.OpenURL("https://survey.example/en/");
            }
        }

        void onFollowNewsletter()
        {
            Application.OpenURL("https://news.example/signup");
        }

        void onDiscord()
        {
            Application.OpenURL("https://chat.example/invite/game");
        }

        void OnStorePage()
        {
            // Same guard as OnSubmit, so the store page opens only while the ending screen is
            // shown.
            if (!root_EA.activeSelf)
                return;
            PlatformService.StorePage("STORE_APP_ID");
        }

        /// <summary>
        /// Empty body, so input device changes have no effect on this screen.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
        }
    }
}

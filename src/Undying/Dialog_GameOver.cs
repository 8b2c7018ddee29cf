/*
 * Shows the game over dialog. OnReceiveData reads the member, main reason, optional second reason,
 * symptom and remaining backtrack count from its arguments. It writes the cause texts, picks which
 * illustration root to show and sets the restart button label. The chosen root is kept in
 * rootCache and is activated only when OnFadeInStart runs. OnSubmit then leaves the screen by
 * dungeon handling, retry or return to the main menu, in that order of priority.
 */
using System;
using Undying.Reactive;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;
using Undying.UI;

#pragma warning disable CS1591

namespace Undying
{
    public class Dialog_GameOver : MonoBehaviour, IInputDeviceChangeListener
    {
        public const string DeathCauseSick = "DeathCauseSick"; // 生病
        public const string DeathCauseInfection = "DeathCauseInfection"; // 感染
        /// <summary>
        /// Translation keys for the food and water causes, used in both the main cause text and the
        /// second cause text.
        /// </summary>
        public const string DeathCauseFood = "DeathCauseFood";
        public const string DeathCauseWater = "DeathCauseWater";

        [SerializeField] private Animator animator;
        [SerializeField] private GameObject med_root;     //combat
        [SerializeField] private GameObject pill_root;    //sick
        [SerializeField] private GameObject hunger_root;  //hungry
        [SerializeField] private GameObject lateNight_root; //lateNight 自动阻止睡眠导致的 GameOver
        [SerializeField] private GameObject general_root; //general
        [SerializeField] private Text desText;
        [SerializeField] private Text secondDesText;
        [SerializeField] private Text buttonText;

        /// <summary>
        /// The illustration root chosen by OnReceiveData and activated later in OnFadeInStart.
        /// </summary>
        private GameObject rootCache;
        public Button _btnRestart;
        /// <summary>
        /// Set from the remaining backtrack count; true when at least one backtrack remains.
        /// </summary>
        private bool canRetry;

        /// <summary>
        /// 强制回主菜单 —— 跳过地牢中死亡的特殊处理
        /// 目前用处：深夜触发自动阻止睡眠时
        /// </summary>
        private bool _forceBackToMainMenu;

        #region life
        /// <summary>
        /// All illustration roots start hidden, so only the one chosen for the current death
        /// appears.
        /// </summary>
        void Awake()
        {
            med_root.SetActive(false);
            pill_root.SetActive(false);
            hunger_root.SetActive(false);
            lateNight_root.SetActive(false);
            general_root.SetActive(false);
            desText.text = "";

            _btnRestart.onClick.AddListener(OnSubmit);

            this.GetComponent<SF.BaseUI>().AddReciveDataHandler(OnReceiveData);
        }

        void OnEnable()
        {
            UI.UISystem.SubmitEvent += OnSubmit;
        }

        void OnDisable()
        {
            UI.UISystem.SubmitEvent -= OnSubmit;
        }

        /// <summary>
        /// Both the restart button and UISystem.SubmitEvent call this. Hiding the button on the
        /// first call makes later calls return early, so the exit runs once per shown dialog.
        /// </summary>
        void OnSubmit()
        {
            if (_btnRestart.gameObject.activeSelf == false) { return; }
            _btnRestart.gameObject.SetActive(false);
            GameUI.Instance.Dialog.Hide(nameof(Dialog_GameOver));

            if (DungeonService.InDungeon && !_forceBackToMainMenu) //USTF调查中死亡，特别处理
            {
                LevelService.HandleTravelDungeonGameOver();
                return;
            }

            // Reached outside a dungeon, or when leaving is forced by a late night game over.
            if (canRetry)
            {
                GameOverService.Retry();
                return;
            }

            // With no retry left, the run ends and the inherit save reference is cleared.
            GameOverService.BackToMainMenu();
            GameBoot.inheritSave = null;
            SoundsManager.PlayMenuHighLightSound();
        }
        #endregion

        void Start()
        {
            OnInitInputDeviceListen();
        }

        private void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// Expects at least five arguments: the member and reason as enum names, an optional second
        /// reason name, a symptom string and a boxed int backtrack count. A null member or reason
        /// becomes an empty string, which Enum.Parse rejects with an exception.
        /// </summary>
        private void OnReceiveData(params object[] args)
        {
            med_root.SetActive(false);
            pill_root.SetActive(false);
            hunger_root.SetActive(false);
            lateNight_root.SetActive(false);
            general_root.SetActive(false);
            // The restart button is shown here; OnSubmit hides it again on the first submit.
            _btnRestart.gameObject.SetActive(true);

            var member = (MemberType)Enum.Parse(typeof(MemberType), args[0] as string ?? string.Empty);
            var reason = (GameOverReason)Enum.Parse(typeof(GameOverReason), args[1] as string ?? string.Empty);
            string symptom = args[3] as string;
            // Reset each time the dialog is shown, so only a LateNight reason forces the main menu
            // route.
            _forceBackToMainMenu = false;
            switch (reason)
            {
                case GameOverReason.Combat:
                    desText.text = string.Format(LanguageService.GetTranslation("UI/GameOver/CauseCombat"),
                        LanguageService.GetTranslation(member.ToString()));
                    rootCache = med_root;
                    break;
                // For these three reasons the incoming symptom is replaced by a fixed key, so
                // args[3] is ignored.
                case GameOverReason.Sick or GameOverReason.Infection or GameOverReason.Fog:
                {
                    switch (reason)
                    {
                        case GameOverReason.Sick:
                            symptom = DeathCauseSick;
                            break;
                        case GameOverReason.Infection:
                            symptom = DeathCauseInfection;
                            break;
                        case GameOverReason.Fog:
                            symptom = "UI/PoisonousFog";
                            break;
                    }

                    desText.text = string.Format(LanguageService.GetTranslation("UI/GameOver/CauseSickInfection"),
                        LanguageService.GetTranslation(member.ToString()), LanguageService.GetTranslation(symptom));
                    rootCache = pill_root;
                    break;
                }
                case GameOverReason.NoFood or GameOverReason.NoWater:
                    symptom = reason == GameOverReason.NoFood ? DeathCauseFood : DeathCauseWater;
                    desText.text = string.Format(LanguageService.GetTranslation("UI/GameOver/CauseFoodWater"),
                        LanguageService.GetTranslation(member.ToString()), LanguageService.GetTranslation(symptom));
                    rootCache = hunger_root;
                    break;
                // Here the symptom from args[3] is used as a translation key.
                case GameOverReason.LateNight:
                    _forceBackToMainMenu = true;
                    desText.text = string.Format(LanguageService.GetTranslation("UI/GameOver/CauseNightAction"),
                        LanguageService.GetTranslation(member.ToString()), LanguageService.GetTranslation(symptom));
                    rootCache = lateNight_root;
                    break;
                case GameOverReason.SickSymptom:
                    // Unlike the other branches, this one inserts the symptom as given, without
                    // translating it.
                    desText.text = string.Format(LanguageService.GetTranslation("UI/GameOver/CauseSymptom"), symptom);
                    rootCache = med_root;
                    break;
                default:
                    desText.text = string.Format(LanguageService.GetTranslation("UI/GameOver/CauseGeneral"));
                    rootCache = general_root;
                    break;
            }

            // A second reason is shown only for Sick, NoFood and NoWater; any other name clears
            // the second line.
            if (args.Length > 2 && !string.IsNullOrEmpty(args[2] as string))
            {
                var secondReason = (GameOverReason)Enum.Parse(typeof(GameOverReason), args[2] as string);
                // Picks the pronoun key for the second line from the member: Cody gets
                // Character_She and every other member gets Character_He.
                var des = member == MemberType.Cody ? "Character_She" : "Character_He";
                switch (secondReason)
                {
                    case GameOverReason.Sick:
                        secondDesText.text = string.Format(
                            LanguageService.GetTranslation("UI/GameOver/CauseSecondary"), LanguageService.GetTranslation(des),
                            LanguageService.GetTranslation(DeathCauseSick));
                        break;
                    case GameOverReason.NoFood:
                        secondDesText.text = string.Format(
                            LanguageService.GetTranslation("UI/GameOver/CauseSecondary"), LanguageService.GetTranslation(des),
                            LanguageService.GetTranslation(DeathCauseFood));
                        break;
                    case GameOverReason.NoWater:
                        secondDesText.text = string.Format(
                            LanguageService.GetTranslation("UI/GameOver/CauseSecondary"), LanguageService.GetTranslation(des),
                            LanguageService.GetTranslation(DeathCauseWater));
                        break;
                    default:
                        secondDesText.text = "";
                        break;
                }
            }
            else
            {
                secondDesText.text = "";
            }
            animator.Play("GameOverShow");


            int remainBackCount = (int)args[4];
            canRetry = remainBackCount > 0;

            var gameMode = GameStateService.CurrentGameMode;
            // Game modes other than Normal and Endless leave the button label unchanged.
            switch (gameMode)
            {
                case GameModeType.Normal:
                    buttonText.text = LanguageService.GetTranslation("UI/Restart");
                    break;
                case GameModeType.Endless:
                    // For example, with 2 backtracks left the label shows the remaining count;
                    // with 0 it shows the exhausted text and canRetry is false.
                    buttonText.text = remainBackCount > 0
                        ? string.Format(LanguageService.GetTranslation("UI/Endless_BacktrackingRemain"),
                            remainBackCount)
                        : LanguageService.GetTranslation("UI/Endless_BacktrackingExhausted");
                    break;
            }
        }

        private void OnFadeInStart()
        {
            if (rootCache != null)
            {
                rootCache.SetActive(true);
            }
        }

        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {

        }
    }
}

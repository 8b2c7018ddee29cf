/*
 * Builds the end screen in memory as its scene holds it and opens it on a game played at the
 * Professional preset. It presses Enter once and checks the difficulty line of the result page.
 * Make and Row create UI objects with a RectTransform and fill the two-text row the screen uses
 * for results. The input, UI, difficulty and statistics systems are loaded before the world is
 * set, and TearDown clears the world and public save afterward.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using SF;
using Undying.GameSystem;
using Undying.UI;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class EndScreenDifficultyNameTests : EngineTest
    {
        static T Make<T>(string name, Transform parent = null) where T : Component
        {
            // Each object gets a RectTransform at creation, as UI components need, and is parented
            // only when a parent is given.
            var component = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
            if (parent != null) component.transform.SetParent(parent);
            return component;
        }

        static UIComp_TwoText Row()
        {
            var row = Make<UIComp_TwoText>("Row");
            // The row's private text and background fields are filled by reflection.
            SetField(row, "text_A", Make<Text>("A", row.transform));
            SetField(row, "text_B", Make<Text>("B", row.transform));
            SetField(row, "img_bg", Make<Image>("Bg", row.transform));
            return row;
        }

        protected override void TearDown()
        {
            GameWorldBase.Instance = null;
            PublicSave.Instance = null;
        }

        [Fact]
        public void TheEndScreenNamesTheProfessionalDifficultyTheGameWasPlayedOn()
        {
            var input = Load<PlayerInputSystem>();
            SetField(input, "bagButtonEvent", ScriptableObject.CreateInstance<VoidEvent>());
            SetField(input, "switchActionButtonNames", new List<PlayerInputSystem.InputActionAndStringPair>());
            input.Load();
            var uiSystem = Load<UISystem>();
            SetField(uiSystem, "uiInputActionAsset", ScriptableObject.CreateInstance<InputActionAsset>());
            SetField(uiSystem, "inScreenTranslation", new BoolReference());
            uiSystem.Load();
            uiSystem.StartRunning();
            var difficulty = Load<DifficultySystem>();
            SetField(difficulty, "extremelyDifficult", new DifficultyConfig { worldSetting = new WorldSetting() });
            difficulty.Load();
            var statistics = Load<StatisticsSystem>();
            SetField(statistics, "providers", new StatisticalDataProvider[0]);
            // Statistics load with no providers and an empty ending provider.
            SetField(statistics, "EndingKeyInfoproviders", ScriptableObject.CreateInstance<EndingStatisticalDataProvider>());
            statistics.Load();
            PublicSave.Instance = new PublicSave();
            GameWorldBase.Instance = new StoryModeGameWorld();
            // The world's setting is the Professional preset as DifficultyService returns it.
            GameWorldBase.Instance.SetWorldSetting(DifficultyService.GetPresetWorldSetting(DifficultyType.Professional));
            // Text for both terms is set in the current language, so the expected line is
            // "Difficulty: {0}" filled with "Professional".
            LocalizationManager.SetTranslation("UI/NewGame/DifficultyLevel/Professional", LocalizationManager.CurrentLanguage, "Professional");
            LocalizationManager.SetTranslation("UI/ResultDisplay/Difficulty", LocalizationManager.CurrentLanguage, "Difficulty: {0}");

            // The end screen with its result page and screenshot canvas, as its scene holds them.
            var page = Make<RewardPage>("RewardPage");
            page.root_resultContent = (RectTransform)Make<Image>("Content", page.transform).transform;
            page.text_diffculity = Make<Text>("Difficulty", page.transform);
            page.endingKeyInfo = Make<Image>("KeyInfo", page.transform).transform;
            page.line = Make<Image>("Line", page.transform).transform;
            page.scrollView = Make<EndingScrollView>("Scroll", page.transform);
            // The reward page stays inactive, serving as the template the screen is given.
            page.gameObject.SetActive(false);
            var shot = Make<ScreenShotCanvas>("ScreenShotCanvas");
            shot.root = shot.keyRoot = shot.transform;
            var screenObject = new GameObject("Screen_End", typeof(RectTransform));
            // The screen object is inactive while its components are added and fields set, so
            // their Awake waits until the UI root is activated.
            screenObject.SetActive(false);
            screenObject.AddComponent<BaseUI>();
            var screen = screenObject.AddComponent<Screen_End>();
            SetField(screen, "prefab_rewardPage", page.gameObject);
            SetField(screen, "prefab_result", Row());
            SetField(screen, "prefab_ScreenShotResult", Row());
            SetField(screen, "screenShotCanvas", shot.gameObject);
            SetField(screen, "root_EA", new GameObject("EA"));
            SetField(screen, "scrollTip", new GameObject("ScrollTip"));
            foreach (var button in new[] { "btn_confirm", "btn_commend", "btn_screenShot" }) SetField(screen, button, Make<Button>(button));
            foreach (var action in new[] { "navigateInput", "screenShotInput" }) SetField(screen, action, new InputActionProperty(new InputAction(action)));
            var root = new GameObject("GameUI");
            root.SetActive(false);
            root.AddComponent<Canvas>();
            var stack = new GameObject("Dialogs").AddComponent<UIStack>();
            stack.transform.SetParent(root.transform);
            screenObject.transform.SetParent(stack.transform);
            // The screen sits under a dialog stack referenced by SGameUI, and the whole root stays
            // inactive until the wiring is done.
            SetField(root.AddComponent<SGameUI>(), "dialogUI", stack);
            SetField(root.AddComponent<GameUI>(), "anyDialogShowed", ScriptableObject.CreateInstance<BoolVariable>());
            root.SetActive(true);
            // One frame lets the newly active UI run its start-up before the screen is shown.
            StandIn.Engine.Step();

            Service.UIService.ShowScreenEnd(EndingType.a);
            var enter = Keyboard.current.allControls.First(c => c.name == "enter");
            // A press and release of Enter on the keyboard is the first submit.
            StandIn.InputDriver.Press(enter);
            StandIn.InputDriver.Release(enter);

            // The first submit shows the results; the difficulty line names the preset by its term.
            Assert.Equal("Difficulty: Professional", Object.FindObjectOfType<RewardPage>().text_diffculity.text);
        }
    }
}

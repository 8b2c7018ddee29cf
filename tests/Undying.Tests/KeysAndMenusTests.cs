/*
 * Tests of keyboard input and the game's menus and dialogs: the dialog stack, the rabbit mini
 * game, loading saves from the pause menu, conversation options, the notebook, the world map
 * screen and key rebinding. Helpers build each screen on an inactive object, set its serialized
 * fields by reflection and only then activate it. Fill supplies whatever parts a test leaves
 * unset. Input goes through the test input driver and time passes in engine steps. TearDown clears
 * the static state the tests set, so one test's rebinds, save or world never reach the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using MiniUI;
using SF;
using Undying.GameCharacter;
using Undying.GameSystem;
using Undying.Inventory;
using Undying.MiniGame.RabbitApocalypse;
using Undying.Save;
using Undying.Service;
using Undying.UI;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class KeysAndMenusTests : EngineTest
    {
        /// <summary>
        /// Every value reset here is static, so without this the next test would start with this
        /// test's rebinds, game state, public save, world and game setting.
        /// </summary>
        protected override void TearDown()
        {
            InputService.ClearAllRebinding();
            GameStateService.ChangeGameState(GameState.Boot);
            PublicSave.Instance = null;
            GameWorldBase.Instance = null;
            SingletonData.GameSetting = null;
        }

        // A key pressed and let go.
        internal static void Press(string key)
        {
            // Each control whose name equals key gets a press followed at once by a release; a
            // name that matches no control does nothing.
            foreach (var c in Keyboard.current.allControls)
            {
                if (c.name != key) continue;
                StandIn.InputDriver.Press(c);
                StandIn.InputDriver.Release(c);
            }
        }

        static void Frames(int count)
        {
            for (var i = 0; i < count; i++) StandIn.Engine.Step();
        }

        // The player's input and the UI system, loaded and running.
        void StartUI()
        {
            LoadPlayerInput();
            var uiSystem = Load<UISystem>();
            // The UI system is given an empty action asset and a default BoolReference before Load
            // runs.
            SetField(uiSystem, "uiInputActionAsset", ScriptableObject.CreateInstance<InputActionAsset>());
            SetField(uiSystem, "inScreenTranslation", new BoolReference());
            uiSystem.Load();
            uiSystem.StartRunning();
        }

        // The player input system as the game loads it, with the bag key's event.
        VoidEvent LoadPlayerInput()
        {
            // Returns the bag key's event so a test can register a handler and count how often the
            // bag key reaches it; the list of switch action names is left empty.
            var input = Load<PlayerInputSystem>();
            var bag = ScriptableObject.CreateInstance<VoidEvent>();
            SetField(input, "bagButtonEvent", bag);
            SetField(input, "switchActionButtonNames", new List<PlayerInputSystem.InputActionAndStringPair>());
            input.Load();
            return bag;
        }

        // The game's UI root with its dialogs, started.
        static GameUI LoadGameUI(params Component[] dialogs)
        {
            var root = new GameObject("GameUI");
            // The root stays inactive until every component and field is in place, so the
            // components' Awake and OnEnable run on a complete setup; one engine step then lets
            // them start.
            root.SetActive(false);
            root.AddComponent<Canvas>();
            var stack = new GameObject("Dialogs").AddComponent<UIStack>();
            stack.transform.SetParent(root.transform);
            // Each given dialog becomes a child of the UIStack that SGameUI receives as its dialog
            // UI.
            foreach (var dialog in dialogs) dialog.transform.SetParent(stack.transform);
            SetField(root.AddComponent<SGameUI>(), "dialogUI", stack);
            SetField(root.AddComponent<GameUI>(), "anyDialogShowed", ScriptableObject.CreateInstance<BoolVariable>());
            root.SetActive(true);
            StandIn.Engine.Step();
            return GameUI.Instance;
        }

        [Fact]
        public void AnUnknownDialogIdLeavesTheOtherDialogsWorking()
        {
            var note = new GameObject("Dialog_Note").AddComponent<BaseUI>();
            var ui = LoadGameUI(note);

            // Only Dialog_Note sits under the stack, so ShowEndForKOL finds no entry and throws;
            // the show and hide that follow prove the stack still works after that.
            Assert.Throws<KeyNotFoundException>(() => UIService.ShowEndForKOL());
            ui.Dialog.Show("Dialog_Note");
            Assert.True(note.IsShow);
            ui.Dialog.HideAll();

            Assert.False(note.IsShow);
        }

        [Fact]
        public void TheRabbitGamesFarmerSwingsWhenTheDirectionKeyIsLetGo()
        {
            StartUI();
            PublicSave.Instance = new PublicSave();
            var rabbit = new GameObject("Dialog_RabbitApocalypse").AddComponent<BaseUI>().gameObject.AddComponent<Dialog_RabbitApocalypse>();
            var farmer = new GameObject().AddComponent<Image>();
            farmer.gameObject.AddComponent<BoxCollider2D>();
            // Four distinct swing sprites, one per direction, so Assert.Same can tell which one
            // the farmer shows; the idle and charge lists reuse a single sprite.
            var swing = new Sprite[4];
            for (var i = 0; i < 4; i++) swing[i] = Sprite.Create(null, default, default);
            var still = Enumerable.Repeat(Sprite.Create(null, default, default), 4).ToArray();
            var attackBox = new GameObject().AddComponent<RA_AttackBoxCtrl>();
            SetField(attackBox, "_col", attackBox.gameObject.AddComponent<BoxCollider2D>());
            attackBox.gameObject.SetActive(false);
            // The wave data type is private and nested, so the one-wave array is made through
            // reflection and holds a default instance.
            var waveType = typeof(Dialog_RabbitApocalypse).GetNestedType("RabbitApocalypseData", BindingFlags.NonPublic);
            var waves = Array.CreateInstance(waveType, 1);
            waves.SetValue(Activator.CreateInstance(waveType), 0);
            // Fields are set in list order: text_Count adds the Text that text_HighScore then
            // fetches from the same object, so both fields share one component.
            foreach (var (field, value) in new (string, object)[]
            {
                ("farmer", farmer.transform), ("image_farmer", farmer), ("sp_Idle", still), ("sp_Charge", still),
                ("sp_Atk", swing), ("atkpos", new[] { 0, 1, 2, 3 }.Select(_ => new GameObject().AddComponent<RectTransform>()).ToArray()),
                ("AtkBox", attackBox), ("waveDatas", waves), ("pauseAction", new InputActionProperty(new InputAction("Pause"))),
                ("text_Count", farmer.gameObject.AddComponent<Text>()), ("text_HighScore", farmer.gameObject.GetComponent<Text>()),
                ("gameObject_GameOver", new GameObject()), ("root_ExplodeBomb", new GameObject().transform), ("stackRoot", new GameObject().transform),
                ("prefab_Bomb", new GameObject("Bomb")), ("root_Bomb", new GameObject().transform)
            }) SetField(rabbit, field, value);
            // Shown through the dialog stack, then started in the DefenceRabbit mode with the flag
            // true.
            LoadGameUI(rabbit).Dialog.Show("Dialog_RabbitApocalypse").SendData(Dialog_RabbitApocalypse.MiniGameName.DefenceRabbit, true);

            var right = Keyboard.current.allControls.First(c => c.name == "d");
            StandIn.InputDriver.Press(right);
            // While the d key is held, the right-hand swing frame is not yet shown.
            Assert.NotSame(swing[(int)InputDirection.Right], farmer.sprite);
            StandIn.InputDriver.Release(right);

            // Letting d go is what swings: the farmer now shows the swing sprite at the index of
            // InputDirection.Right.
            Assert.Same(swing[(int)InputDirection.Right], farmer.sprite);
        }

        static GameObject Child(GameObject parent)
        {
            var child = new GameObject();
            child.transform.SetParent(parent.transform);
            return child;
        }

        /// <summary>
        /// Adds a T on a new child of parent, so each part has its own object.
        /// </summary>
        static T Part<T>(GameObject parent) where T : Component => Child(parent).AddComponent<T>();

        // The map system as the game loads it: a story map with the home at its centre.
        MapSystem LoadMapSystem()
        {
            var locations = ScriptableObject.CreateInstance<LocationDatabase>();
            SetField(locations, "locations", new List<LocationDefine>());
            var template = ScriptableObject.CreateInstance<MapData>();
            // A 25 by 25 template whose only named cell, [12, 12], is the home at its centre; the
            // location list is empty, so every other cell is an empty tile.
            template.data = new string[25, 25];
            template.data[12, 12] = "Location_Home";
            var story = ScriptableObject.CreateInstance<StoryModeLocationModule>();
            SetField(story, "mapTemplates", new[] { template });
            var map = Load<MapSystem>();
            SetField(map, "locationDatabase", locations);
            SetField(map, "storyModeLocationModule", story);
            SetField(map, "carLevelConfigs", new[] { new MapSystem.CarLevelConfig { moveRange = 2 } });
            map.Load();
            return map;
        }

        // A save slot row of the load save page.
        static HorverButton SaveSlot(GameObject parent)
        {
            var row = Child(parent);
            row.AddComponent<Button>();
            var item = row.AddComponent<LoadSaveItem>();
            foreach (var text in new[] { "_txtIdx", "_txtDay", "_txtItems", "_txtDifficulty", "_txtMaps", "_txtSaveDate", "_txtChapter" })
                SetField(item, text, Part<RectTransform>(row).gameObject.AddComponent<Text>());
            // Reads MapSystem.Instance, so the map system must be loaded before any slot row is
            // built, as LoadSavesAndPages does.
            SetField(item, "locationDatabase", MapSystem.Instance.LocationDatabase);
            return row.AddComponent<HorverButton>();
        }

        static ButtonController ConfirmButton(GameObject parent)
        {
            // The button's image and the controller's text and key image each sit on a separate
            // child of parent, with the controller on the button's own object.
            var button = Part<Button>(parent);
            button.image = button.gameObject.AddComponent<Image>();
            var confirm = button.gameObject.AddComponent<ButtonController>();
            SetField(confirm, "btn", button);
            SetField(confirm, "text_btn", Part<Text>(parent));
            SetField(confirm, "img_key", Part<Image>(parent));
            return confirm;
        }

        // A story world as the game saves it, on its third day.
        static StoryModeGameWorld StoryWorld() => new StoryModeGameWorld { timeTick = 2 * 86400, cody = new Cody(), anling = new Anling(),
            noteBooks = new RTD_NoteBooks(), npcTable = new RTD_NPCTable(), MapData = new RTD_MapSaveData(), serializedVersion = 10,
            difficultyLevel = (int)DifficultyType.Story };

        // The save system as the game loads it, the world saved under saveId, and the UI manager with
        // the load save page and the given pages (whose prefabs the test puts in the catalogue).
        void LoadSavesAndPages(StoryModeGameWorld world, string saveId, params string[] pages)
        {
            // The save system is loaded, with an empty level list and the map system's location
            // database, before the world is saved under saveId; the UI save cache is cleared after
            // that save.
            var saves = Load<LoadSaveSystem>();
            var levels = ScriptableObject.CreateInstance<LevelDataAsset>();
            levels.levels = new List<Level>();
            SetField(saves, "levelData", levels);
            SetField(saves, "passWorldData", ScriptableObject.CreateInstance<DevSaveData_Password>());
            SetField(saves, "locationDatabase", LoadMapSystem().LocationDatabase);
            SetField(saves, "codyService", ScriptableObject.CreateInstance<CodyService>());
            saves.Load();
            PublicSave.Instance = new PublicSave();
            world.SetWorldSetting(new WorldSetting());
            SaveService.SaveWorld(world, saveId);
            UISavePackageCache.Clear();

            var prefab = new GameObject("LoadSave");
            // The page prefab stays inactive, so nothing on it runs while its fields are filled.
            prefab.SetActive(false);
            var page = prefab.AddComponent<LoadSaveMenuPage>();
            var scroll = prefab.AddComponent<ScrollRect>();
            scroll.content = Part<RectTransform>(prefab);
            var slots = Child(prefab);
            // Three save slot rows under slots; ThePauseMenusLoadSaveListsTheSlots looks for its
            // save among them.
            for (var i = 0; i < 3; i++) SaveSlot(slots);
            foreach (var (field, value) in new (string, object)[]
            {
                ("_title", prefab.AddComponent<Text>()), ("_buttonGroup", prefab.AddComponent<MouseKeyButtonGroup>()),
                ("_StoryModeOnlyNodes", Part<RectTransform>(prefab).gameObject), ("_btnConfirm", ConfirmButton(prefab)),
                ("_scrollView", scroll), ("_scrollBar", prefab.AddComponent<Scrollbar>()), ("_autoSaveBtn", SaveSlot(prefab)), ("_slots", slots),
                ("skillPtText", Part<Text>(prefab)), ("stars", new[] { 0, 1, 2, 3, 4, 5 }.Select(_ => Part<Animator>(prefab)).ToArray())
            }) SetField(page, field, value);
            // Registered as LoadSavePage because each page id maps to the asset key id plus Page:
            // LoadSave becomes LoadSavePage and PausePage becomes PausePagePage.
            StandIn.Catalog.Register("LoadSavePage", prefab);
            var config = ScriptableObject.CreateInstance<UIPageConfig>();
            config.PageInfos = pages.Append("LoadSave")
                .Select(id => new UIPageInfo { PageId = id, PrefabAsset = new AssetReference(id + "Page") }).ToArray();
            // Called by hand once PageInfos is set, as Unity would call it after deserializing the
            // asset.
            config.OnAfterDeserialize();
            var root = new GameObject("UIManager");
            // The manager's object is inactive while its roots and config are set; all three roots
            // are the manager's own transform.
            root.SetActive(false);
            var manager = root.AddComponent<UIManager>();
            foreach (var field in new[] { "_rootUI", "_rootDialog", "_pagePool" }) SetField(manager, field, root.transform);
            SetField(manager, "_pageConfig", config);
            root.SetActive(true);
        }

        [Fact]
        public void ThePauseMenusLoadSaveListsTheSlots()
        {
            LoadSavesAndPages(StoryWorld(), "Slot2");

            // After OnLoadSave, the manager holds a page with the id LoadSave, which FindPage
            // reads below.
            new GameObject("Pause").AddComponent<PausePage>().OnLoadSave();

            var listed = UIManager.Instance.FindPage("LoadSave").GetComponentsInChildren<LoadSaveItem>().Select(item => item.GetSaveItem());
            // Single demands exactly one filled row with id 2, the save written as Slot2. Its day
            // is 3 because the world's timeTick of 2 * 86400 = 172800 covers two whole days.
            Assert.Equal(3, listed.Single(save => save.id == 2 && !save.isEmpty()).day);
        }

        // An autosave with a chapter save in it, loaded from the pause menu: the load button, the
        // autosave, the warning, the autosave on the chapter page and its warning, each submitted.
        [Fact]
        public void ThePauseMenuLoadsTheAutosaveFromTheChapterPage()
        {
            SingletonData.GameSetting = ScriptableObject.CreateInstance<GameSetting>();
            LoadGameUI(new GameObject("Dialog_Pause").AddComponent<BaseUI>());
            var world = StoryWorld();
            // RecordChapterSave runs on the finished world before it is saved, so the autosave
            // carries a chapter save.
            world.anling.CurrentLevelId = "AnLing_House_L1";
            world.commonInventory = CommonInventory.InventoryFactory.CreateInventory(12, 12);
            world.SetWorldSetting(new WorldSetting());
            world.RecordChapterSave();
            // The three extra page ids get catalogue entries below as PausePagePage,
            // LoadSaveChapterSelectPage and CommonConfirmPage.
            LoadSavesAndPages(world, "auto", "PausePage", "LoadSaveChapterSelect", "CommonConfirm");
            var pause = new GameObject("Pause");
            pause.SetActive(false);
            // Two named buttons, each HorverButton given its own object as _namedObj; Fill then
            // adds the pause page's other parts.
            foreach (var name in new[] { "btnLoadSave", "btnDifficulty" })
            {
                var button = Part<Button>(pause).gameObject;
                button.name = name;
                SetField(button.AddComponent<HorverButton>(), "_namedObj", button);
            }
            Fill(pause.AddComponent<PausePage>());
            StandIn.Catalog.Register("PausePagePage", pause);
            var chapters = new GameObject("LoadSaveChapterSelect");
            chapters.SetActive(false);
            var chapterPage = chapters.AddComponent<LoadSaveChapterSelectPage>();
            // These slot rows and the confirm button are set before Fill, so Fill keeps them and
            // fills only the rest.
            SetField(chapterPage, "_autoSaveBtn", SaveSlot(chapters));
            SetField(chapterPage, "_slotsBtn", SaveSlot(chapters));
            SetField(chapterPage, "_btnConfirm", ConfirmButton(chapters));
            Fill(chapterPage);
            StandIn.Catalog.Register("LoadSaveChapterSelectPage", chapters);
            var confirmBox = new GameObject("CommonConfirm");
            confirmBox.SetActive(false);
            SetField(confirmBox.AddComponent<CommonConfirmPage>(), "_txtTitle", Part<Text>(confirmBox));
            StandIn.Catalog.Register("CommonConfirmPage", confirmBox);
            UIManager.Instance.OpenMasterPage("PausePage");

            // Five submits, one for each step listed above, with no frames between them.
            for (var i = 0; i < 5; i++) UIManager.Instance.OnSubmitButton();

            // Success is read from the world that GameWorldBase now holds: the saveId auto and the
            // saved 172800 ticks.
            Assert.Equal(("auto", 2u * 86400), (GameWorldBase.Instance.saveId, GameWorldBase.Instance.timeTick));
        }

        // A branch option panel of the conversation window with two options.
        static BranchOptions OptionPanel(GameObject parent)
        {
            // The panel's root holds an Animator; each of the two options is a Toggle on its own
            // child with a BranchSingleOption beside it.
            var panel = Part<Animator>(parent).gameObject;
            var options = new[] { 0, 1 }.Select(_ =>
            {
                var option = Part<Toggle>(panel).gameObject.AddComponent<BranchSingleOption>();
                // The option's text, sub-text, sub-root and icon each sit on a child of the
                // option, while rectTrans is on the option's own object.
                foreach (var (field, value) in new (string, object)[]
                {
                    ("rectTrans", option.gameObject.AddComponent<RectTransform>()), ("mainText", Part<Text>(option.gameObject)),
                    ("subText", Part<Text>(option.gameObject)), ("subRoot", Child(option.gameObject).transform), ("icon", Part<Image>(option.gameObject))
                }) SetField(option, field, value);
                return option;
            }).ToArray();
            var branches = panel.AddComponent<BranchOptions>();
            SetField(branches, "optionItem", options);
            SetField(branches, "_verti", panel.AddComponent<VerticalLayoutGroup>());
            return branches;
        }

        // An option slot that showed an icon, given an option without one: the icon goes.
        [Fact]
        public void AnOptionWithoutAnIconHidesTheIconOfTheSlotsLastOption()
        {
            // The atlas key for a Knife option icon; registering a sprite there lets the first
            // option show an icon.
            StandIn.Catalog.Register("Dialog_YarnConversation/Dialog_YarnConversation.spriteatlas[sprite_YarnConversation_BranchOption_Knife]",
                Sprite.Create(null, default, default));
            var options = OptionPanel(new GameObject("Branches"));
            options.SetOptions(0, "Fight", "Knife", () => { });
            // The first Image in the option's children is the icon, since the icon is the only
            // Image among its parts.
            var icon = options.GetComponentInChildren<BranchSingleOption>().GetComponentInChildren<Image>();

            // The same slot 0, now given no icon name.
            options.SetOptions(0, "Leave", () => { });

            Assert.False(icon.gameObject.activeSelf);
        }

        [Fact]
        public void AConversationWithAnOptionRunsToItsEnd()
        {
            LoadPlayerInput();
            var dialogues = Load<DialogueSystem>();
            dialogues.Load();
            PublicSave.Instance = new PublicSave();
            SingletonData.GameSetting = ScriptableObject.CreateInstance<GameSetting>();
            // English is set both in the game setting and through the language hook, and the
            // player and level hooks report Anling in the home.
            SingletonData.GameSetting._language = GameLanguage.English;
            LanguageService.GetCurrentGameLanguageImpl = () => GameLanguage.English;
            WorldService.GetMainPlayerTypeImpl = () => MemberType.Anling;
            LevelService.GetCurrentLevelIdImpl = () => "AnLing_House_L1";
            var window = new GameObject(nameof(Dialog_YarnConversation));
            // The window stays inactive while BaseUI, the Animator and the conversation fields go
            // on, and activates only inside LoadGameUI.
            window.SetActive(false);
            window.AddComponent<BaseUI>();
            window.AddComponent<Animator>();
            var conversation = window.AddComponent<Dialog_YarnConversation>();
            conversation.textSpeed = 0f;
            var next = Part<Button>(window);
            foreach (var (field, value) in new (string, object)[]
            {
                ("leftHolder", Child(window).transform), ("rightHolder", Child(window).transform), ("img_firstSpeaker", Part<Image>(window)),
                ("img_secSpeaker", Part<Image>(window)), ("text_firstSpeaker", Part<Text>(window)), ("text_secSpeaker", Part<Text>(window)),
                ("cancelBtn", Part<Button>(window)), ("nextBtn", next), ("normalDialogue_L", Child(window)), ("normalDialogue_R", Child(window)),
                ("ob_OptionBranchesLeft", OptionPanel(window)), ("ob_OptionBranchesRight", OptionPanel(window)), ("dialogueSystem", dialogues)
            }) SetField(conversation, field, value);
            LoadGameUI(conversation);
            var runner = new GameObject("YarnRunner");
            // The runner object is activated only after ConversationYarnRunnerRegister is on it,
            // and two frames pass before the conversation starts.
            runner.SetActive(false);
            var yarn = runner.AddComponent<Yarn.Unity.DialogueRunner>();
            runner.AddComponent<ConversationYarnRunnerRegister>();
            runner.SetActive(true);
            Frames(2);
            // Start has one line and two options, Yes leading to Go and No leading to Stay; Go has
            // two lines and Stay has one.
            var program = YarnProgram.FromSource("Farm", string.Join("\n", "title: Start", "---", "A:Shall we go?", "[[Yes|Go]]", "[[No|Stay]]", "===",
                "title: Go", "---", "C:Let's go.", "A:Off we go.", "===", "title: Stay", "---", "A:Another day.", "==="));

            DialogueService.StartConversation(program, "Start");
            // The first line waits a second of real time; the text then shows at once.
            System.Threading.Thread.Sleep(1100);
            Frames(2);
            // The first click moves past the opening line; after thirty frames, a down arrow press
            // changes the selected option and the next click follows it.
            next.onClick.Invoke();
            Frames(30);
            Press("downArrow");
            next.onClick.Invoke();
            // Two more clicks, each after two frames, take the remaining lines, and the runner
            // must then have stopped.
            for (var line = 0; line < 2; line++)
            {
                Frames(2);
                next.onClick.Invoke();
            }
            Frames(2);

            Assert.False(yarn.IsDialogueRunning);
        }

        [Fact]
        public void TheNotebookTakesADownPressOnItsOnlyRow()
        {
            StartUI();
            // Five plots: one full row of the notebook's grid, none collected yet.
            var plots = ScriptableObject.CreateInstance<PlotDatabase>();
            SetField(plots, "datas", Enumerable.Range(0, 5).Select(i => new PlotItem { Name = "Plot" + i }).ToList());
            SingletonData.PlotDatabase = plots;
            var miniGames = Load<MiniGameCtrlSystem>();
            Fill(miniGames, null);
            miniGames.Load();
            GameWorldBase.Instance = new StoryModeGameWorld { noteBooks = new RTD_NoteBooks() };
            // UI navigation in Unity runs through an EventSystem, so one is created before the
            // notebook shows.
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var cell = new GameObject("Note");
            // The note cell is built inactive and activated once its fields are set; the notebook
            // gets it as its item prefab.
            cell.SetActive(false);
            cell.AddComponent<RectTransform>();
            cell.AddComponent<Button>();
            var note = cell.AddComponent<UINoteItem>();
            foreach (var (field, value) in new (string, object)[]
            {
                ("lockMark", Child(cell)), ("highlight", Child(cell)), ("bgImg", Part<Image>(cell)),
                ("timeText", Part<Text>(cell)), ("locationText", Part<Text>(cell)), ("titleText", Part<Text>(cell))
            }) SetField(note, field, value);
            cell.SetActive(true);
            var window = new GameObject("Dialog_NoteBookV2");
            window.SetActive(false);
            window.AddComponent<BaseUI>();
            var book = window.AddComponent<Dialog_NoteBookV2>();
            var scroll = Part<ScrollRect>(window);
            scroll.viewport = Part<RectTransform>(window);
            scroll.content = Part<RectTransform>(window);
            SetField(book, "scrollRect", scroll);
            SetField(book, "contentRoot", scroll.content);
            SetField(book, "UINoteItemPrefab", note);
            // The sort button gets a Text child; Fill then adds the notebook's remaining parts.
            var sort = Part<Button>(window);
            Part<Text>(sort.gameObject);
            SetField(book, "sortBtn", sort);
            Fill(book);
            LoadGameUI(book).Dialog.Show("Dialog_NoteBookV2").SendData((Action)(() => { }), (Action<bool>)(_ => { }));
            Frames(3);
            // Collects every exception logged during the down press and the three frames after it;
            // a down press on the only row must log none.
            var errors = ExceptionsLoggedDuring(() =>
            {
                Press("downArrow");
                Frames(3);
            });

            Assert.Empty(errors);
        }

        // Gives a screen's unset serialized parts the way its prefab would: a child holding each part
        // (with its own parts, two levels down), a child object, three rows, a material or an input action.
        static void Fill(Component screen, int depth = 2)
        {
            // Walks from the screen's own type up through its base types and stops at the first
            // type from UnityEngine's core assembly, so MonoBehaviour's own fields are never
            // touched.
            for (var type = screen.GetType(); type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields Unity would serialize: public ones, or ones marked
                    // SerializeField.
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    var kind = field.FieldType;
                    object part = null;
                    // A field that is already set is kept, which is how a test's own parts
                    // survive. An InputActionProperty is a struct and never null here, so it is
                    // always replaced by a new action named after the field.
                    if (field.GetValue(screen) != null && kind != typeof(InputActionProperty)) continue;
                    // A concrete component type gets a new child holding it, filled one level
                    // shallower; at depth 0, component fields stay unset. With the default depth
                    // 2, the screen's parts and their parts are created, but not the parts below
                    // those.
                    if (typeof(Component).IsAssignableFrom(kind) && !kind.IsAbstract && depth > 0)
                    {
                        var component = Child(screen.gameObject).AddComponent(kind);
                        Fill(component, depth - 1);
                        part = component;
                    }
                    else if (kind == typeof(Transform[])) part = new[] { 0, 1, 2 }.Select(_ => Child(screen.gameObject).transform).ToArray();
                    else if (kind == typeof(GameObject)) part = Child(screen.gameObject);
                    else if (kind == typeof(Material)) part = new Material((Shader)null);
                    else if (kind == typeof(InputActionProperty)) part = new InputActionProperty(new InputAction(field.Name));
                    // Transform arrays get three children, GameObject fields a child, materials
                    // one with no shader; any other field type stays unset.
                    if (part != null) field.SetValue(screen, part);
                }
            }
        }

        // The map screen in the home's level, as its prefab gives it (setUp gives some parts first),
        // started with its map system; returns its view.
        UIView StartMapScreen(Action<Dialog_Map2> setUp = null)
        {
            var map = LoadMapSystem();
            LoadGameUI();
            LoadItems();
            GameWorldBase.Instance = new StoryModeGameWorld { anling = new Anling { CurrentLevelId = "AnLing_House_L1" }, cody = new Cody(),
                dungeons = new List<MapDungeon>(), commonInventory = CommonInventory.InventoryFactory.CreateInventory(12, 12) };
            // The world has Anling in the home level, a car at index 0 and an empty dungeon list,
            // and the location module is initialised after the car.
            GameWorldBase.Instance.Blackboard.SetBool("Tutorial_WorldMap", true);
            GameWorldBase.Instance.InitializeCar(0);
            map.InitializeLocationModule();
            // Reports the home as the current level, the same level Anling stands in.
            LevelService.GetCurrentLevelIdImpl = () => "AnLing_House_L1";
            // Tagged MainCamera so that Camera.main finds it.
            new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
            var screen = new GameObject("Map");
            screen.SetActive(false);
            screen.AddComponent<Canvas>();
            var view = screen.AddComponent<UIView>();
            view.Id = new UIViewId { Category = "Screen", Name = "Map" };
            var dialog = screen.AddComponent<Dialog_Map2>();
            SetField(dialog, "uiView", view);
            SetField(dialog, "mapSystem", map);
            SetField(dialog, "confirm", ConfirmButton(screen).GetComponent<Button>());
            // The tile info panel sits on a child Canvas with its own UIView and gets parts one
            // level deep.
            var tileInfo = Part<Canvas>(screen).gameObject.AddComponent<UIView>().gameObject.AddComponent<TileInfoPanel>();
            Fill(tileInfo, 1);
            SetField(dialog, "tileInfoPanel", tileInfo);
            // The tile prefab is built inactive and filled one level deep.
            var tile = new GameObject("Tile");
            tile.SetActive(false);
            Fill(tile.AddComponent<MapTileView>(), 1);
            SetField(dialog, "tilePrefab", tile);
            // setUp runs before Fill, so the parts it gives are kept and only the rest are filled.
            setUp?.Invoke(dialog);
            Fill(dialog);
            screen.SetActive(true);
            Frames(1);
            return view;
        }

        [Fact]
        public void TheMapScreenOpensFromTheWorldMapCall()
        {
            var view = StartMapScreen();
            // Taken before the map opens, because once that camera's object is inactive
            // Camera.main no longer returns it.
            var camera = Camera.main;

            UIService.OpenWorldMap(null);

            // The map screen shows with its own camera in place of the world's.
            Assert.Equal((true, false), (view.isVisible, camera.gameObject.activeSelf));
        }

        // One step right of the home is an empty tile, not a place to travel to: the route's last
        // segment ends in the cross.
        [Fact]
        public void ARouteToAnEmptyTileEndsInTheCross()
        {
            // A line segment prefab, inactive, whose six named parts are each a SpriteRenderer on
            // its own child.
            var segment = new GameObject("LineSegement");
            segment.SetActive(false);
            var line = segment.AddComponent<LineSegement>();
            foreach (var part in new[] { "cross", "line", "start", "to", "left", "right" }) SetField(line, part, Part<SpriteRenderer>(segment));
            var map = StartMapScreen(dialog =>
            {
                var path = Child(dialog.gameObject).AddComponent<MapPathView>();
                SetField(path, "lineSegmentPrefab", segment);
                SetField(dialog, "mapPathView", path);
            });
            UIService.OpenWorldMap(null);
            Frames(1);
            // The navigation action is private on Dialog_Map2. After Fill, it is an action with no
            // bindings named NavigationAction, so the test drives it directly.
            var navigate = ((InputActionProperty)typeof(Dialog_Map2).GetField("NavigationAction", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(map.GetComponent<Dialog_Map2>())).action;

            StandIn.InputDriver.Trigger(navigate, Vector2.right);
            Frames(1);
            StandIn.InputDriver.Release(navigate);

            // The prefab itself is excluded, and Single demands exactly one active segment, the
            // route's last.
            var last = UnityEngine.Object.FindObjectsOfType<LineSegement>().Single(l => l != line && l.gameObject.activeSelf);
            Assert.Equal((true, false), (last.cross.gameObject.activeSelf, last.to.gameObject.activeSelf));
        }

        [Fact]
        public void TheBagKeyReachesTheBagHandler()
        {
            var opened = 0;
            // The handler only counts calls, so a count of 1 means the single b press reached it
            // once.
            LoadPlayerInput().Register(() => opened++);

            Press("b");

            Assert.Equal(1, opened);
        }

        [Fact]
        public void ARebindRefusesADisallowedKeyAndTakesAnAllowedOne()
        {
            var opened = 0;
            LoadPlayerInput().Register(() => opened++);
            // The event bus is loaded so that InvalidKey events reach the counter registered
            // below.
            Load<EventBus.EventBusSystem>().Load();
            var invalid = 0;
            EventService.Register("InvalidKey", _ => invalid++);

            StandIn.Engine.Step();
            var rebind = InputService.Rebind("MainPlayer/Bag");
            Press("enter");
            Frames(3);
            // Enter is refused: one InvalidKey event is raised and the rebind is still waiting.
            Assert.Equal((1, UniTaskStatus.Pending), (invalid, rebind.Status));
            Press("p");
            Frames(3);

            // P is accepted and returned as the new key name.
            Assert.Equal("P", rebind.GetAwaiter().GetResult());
            Press("b");
            Press("p");
            // Of the b and p presses after the rebind, only one reaches the bag handler, so the
            // count ends at 1.
            Assert.Equal(1, opened);
        }
    }
}

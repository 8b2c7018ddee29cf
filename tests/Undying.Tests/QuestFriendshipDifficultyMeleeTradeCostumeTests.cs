/*
 * Tests of a game's storyline quests, NPC friendship levels, difficulty choice, zombie melee
 * damage, the costumes page and NPC trading, each run through the game's own systems as they load.
 * Helper methods build the scene state each test needs: a two-task quest, a loaded NPC, the
 * difficulty page, a zombie, a costume page or an opened trade window. WithParts fills a
 * component's empty object fields with child objects so that prefab-built UI can be made in code.
 * The tests set shared static state such as GameWorldBase.Instance, the SingletonData databases
 * and the game state, and TearDown resets much of it. Most tests advance frames with
 * StandIn.Engine.Run or Step before asserting, because the systems act on the frames after a call.
 */
using System.Collections.Generic;
using System.Reflection;
using Undying.Costumes;
using Undying.EventBus;
using Undying.GameCharacter;
using Undying.GameData;
using Undying.Item;
using Undying.Service;
using Undying.Storyline;
using Undying.World;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    /// <summary>
    /// The tests rely on helpers inherited from EngineTest (Load, SetField, Fill, LoadItems,
    /// StartLevelNpcs, RegisterEnemyParts) and use them as given.
    /// </summary>
    public class QuestFriendshipDifficultyMeleeTradeCostumeTests : EngineTest
    {
        /// <summary>
        /// Clears the static world, databases, NPC config and public save that these tests assign,
        /// so one test's objects do not carry into the next.
        /// </summary>
        protected override void TearDown()
        {
            GameWorldBase.Instance = null;
            // StartQuestOfTwoTasks moves the game to Running; returning to Boot keeps later tests
            // from starting in that state.
            GameStateService.ChangeGameState(GameState.Boot);
            SingletonData.NpcTemplateDatabase = null;
            SingletonData.NpcFriendshipLinkDatabase = null;
            SingletonData.ZombieCombatDatabase = null;
            SingletonData.NpcConfig = null;
            SingletonData.CodyPressureItemDatabase = null;
            SingletonData.CraftDatabase = null;
            SingletonData.AdditionalCraftDatabase = null;
            PublicSave.Instance = null;
        }

        // One setting per friendship level, Hatred to Intimacy.
        static NPCUpdateSystem.FriendShipSetting[] Levels()
        {
            // Seven entries, indexes 0 to 6, each cast to NpcRelationshipV2, so entry i holds
            // level i; the friendship test reads level 1 as Hostility and level 0 as Hatred in
            // this order.
            var levels = new NPCUpdateSystem.FriendShipSetting[7];
            for (var i = 0; i < levels.Length; i++) levels[i] = new NPCUpdateSystem.FriendShipSetting { _friendShipType = (NpcRelationshipV2)i };
            return levels;
        }

        // The NPC system as the game loads it.
        NPCActor LoadNpc()
        {
            // Makes the save check report true, as if a save were loaded.
            SaveService.CheckSaveLoadedImpl = () => true;
            SingletonData.NpcTemplateDatabase = ScriptableObject.CreateInstance<NpcTemplateDatabase>();
            SingletonData.NpcFriendshipLinkDatabase = ScriptableObject.CreateInstance<NpcFriendshipLinkDatabase>();
            // An empty configs array gives the link database no NPC links before InitDatabase runs
            // on it.
            SetField(SingletonData.NpcFriendshipLinkDatabase, "configs", new NpcFriendshipLinkDatabase.NpcIdAndFriendshipLink[0]);
            SingletonData.NpcFriendshipLinkDatabase.InitDatabase();
            // ??= keeps a world that already exists and makes a story-mode world only when there
            // is none.
            GameWorldBase.Instance ??= new StoryModeGameWorld();
            GameWorldBase.Instance.npcTable = new RTD_NPCTable();
            // Noah is created in the Trading state with npcId "Noah", the id that the NPCService
            // calls use to find him.
            var npc = new NPCActor { _npcState = NPCState.Trading, characteristics = new NpcCharacteristics { npcId = "Noah" } };
            GameWorldBase.Instance.npcTable.npsList.Add(npc);
            var npcSystem = Load<NPCUpdateSystem>();
            // The seven levels are put on the system before Load so that the loaded system has
            // them.
            SetField(npcSystem, "_friendshipSettings", Levels());
            npcSystem.Load();
            // Both inits run on NPCSystem.instance after the update system has loaded.
            NPCSystem.instance.InitGlobalNPC();
            NPCSystem.instance.InitSceneContext();
            return npc;
        }

        /// <summary>
        /// Wraps a string in a StringConstant asset, the type that the trigger tags and the
        /// exp-change event field take instead of a plain string.
        /// </summary>
        static UnityAtomsCustom.StringConstant Tag(string value)
        {
            var tag = ScriptableObject.CreateInstance<UnityAtomsCustom.StringConstant>();
            tag.Value = value;
            return tag;
        }

        // A running storyline with one quest, Q1, under way: its task T1 (done on "Trig1") is
        // running and leads to T2 (done on "Trig2"), which leads to the quest's end if it has one;
        // the quest shows the given mission tip, if any.
        void StartQuestOfTwoTasks(bool withEnd, MissionTipConfig tip = null)
        {
            // The event bus is loaded first; the tests raise the tasks' triggers through
            // EventService.Trigger.
            Load<EventBusSystem>().Load();
            var quest = ScriptableObject.CreateInstance<QuestGraph>();
            quest.questId = "Q1";
            if (tip != null) SetField(quest, "missionTipConfigs", new[] { tip });
            var t1 = quest.AddNode(new WaitTriggerTaskNode { taskId = "T1", triggerTag = Tag("Trig1") });
            var t2 = quest.AddNode(new WaitTriggerTaskNode { taskId = "T2", triggerTag = Tag("Trig2") });
            // T2's "input" port takes T1's "output" port, so T2 can start only after T1 passes.
            quest.Connect(t2, "input", t1, "output");
            // With the end node, T2's output finishes the quest, which the first test checks; the
            // other tests leave it out and check only task states.
            if (withEnd) quest.Connect(quest.AddNode(new EndTaskNode()), "input", t2, "output");
            var storylineGraph = ScriptableObject.CreateInstance<StorylineGraph>();
            storylineGraph.AddNode(new QuestNode { questGraph = quest });
            var storyline = Load<StorylineSystem>();
            SetField(storyline, "storylineGraph", storylineGraph);
            SetField(storyline, "updateGraphState", true);
            // A new world with empty storyline save data replaces any earlier one, so no quest or
            // task state is left over from another test.
            GameWorldBase.Instance = new StoryModeGameWorld { storyline = new StorylineSaveData() };
            // The scene and player-spawned checks both report true and the game state is Running,
            // the conditions the storyline is started under here.
            SingletonSceneService.CheckSingletonSceneInitializedImpl = () => true;
            GameStateService.GetPlayerSpawnedImpl = () => true;
            GameStateService.ChangeGameState(GameState.Running);
            storyline.Load();
            storyline.StartRunning();
            // Q1 and T1 are set to Running directly; T2 stays NotStart until T1's trigger fires.
            StorylineService.SetQuestState("Q1", QuestState.Running);
            StorylineService.SetTaskState("Q1", "T1", QuestState.Running);
        }

        [Fact]
        public void AQuestsTasksAreAcceptedInOrderAndTheQuestEndsWithItsLastTask()
        {
            StartQuestOfTwoTasks(withEnd: true);
            // Trig2 is raised before T1 has passed, and 70 frames later T2 is still NotStart, so a
            // later task's trigger has no effect before that task starts.
            EventService.Trigger("Trig2");
            StandIn.Engine.Run(70);
            Assert.Equal(QuestState.NotStart, StorylineService.GetTaskState("Q1", "T2"));

            // Trig1 passes T1 and starts T2; the second Trig2 then passes T2, whose output leads
            // to the end node and finishes Q1.
            EventService.Trigger("Trig1");
            StandIn.Engine.Run(70);
            Assert.True(StorylineService.CheckTaskRunning("T2"));
            EventService.Trigger("Trig2");
            StandIn.Engine.Run(70);

            Assert.True(StorylineService.CheckTaskPassed("T1") && StorylineService.CheckTaskPassed("T2"));
            Assert.Equal(QuestState.Finished, StorylineService.GetQuestState("Q1"));
        }

        // An NPC's tasks are stopped when the NPC dies: of a quest's two tasks, the first already
        // done and the second under way, only the second stops; the first stays finished.
        [Fact]
        public void StoppingAnNpcsTasksLeavesTheFinishedOnesFinished()
        {
            StartQuestOfTwoTasks(withEnd: false);
            EventService.Trigger("Trig1");
            StandIn.Engine.Run(70);
            Assert.True(StorylineService.CheckTaskRunning("T2"));

            // Both task ids are passed in, and the asserts show that only the task still running
            // changes state.
            StorylineSystem.Instance.StopNpcTasks(new[] { "T1", "T2" });
            StandIn.Engine.Run(70);

            Assert.Equal(QuestState.Finished, StorylineService.GetTaskState("Q1", "T1"));
            Assert.Equal(QuestState.Stopped, StorylineService.GetTaskState("Q1", "T2"));
        }

        // A mission list row showing the quest's tip, set to track it: the tip is then the tracked one.
        [Fact]
        public void TrackingAMissionRowTracksItsMission()
        {
            // The tip lists T1 and is titled Q1; with no end node the quest keeps running while
            // the row is set up.
            StartQuestOfTwoTasks(withEnd: false, new MissionTipConfig { tasks = new[] { "T1" }, title = "Q1" });
            LevelService.GetCurrentLevelIdImpl = () => "AnLing_House_L1";
            // The storyline finishes starting over the next frames.
            StandIn.Engine.Run(2);
            var row = new GameObject("Mission").AddComponent<UIMissionItem>();
            Fill(row, row.transform);
            // ActiveMissionTips[0] is the quest's only tip here.
            row.SetupData(StorylineSystem.Instance.ActiveMissionTips[0], 0);

            row.SetTrack(true);

            Assert.True(row.IsTracking);
        }

        [Fact]
        public void FriendshipSetToANamedLevelTakesThatLevel()
        {
            var npc = LoadNpc();

            // Setting Hostility gives level 1. Setting Hate gives level 0, and the relationship is
            // read back as Hatred.
            NPCService.SetNpcFriendshipToLv("Noah", NpcRelationshipV2.Hostility);
            Assert.Equal((1, NpcRelationshipV2.Hostility), (npc._friendshipLv, NPCService.GetNpcRelationship("Noah")));
            NPCService.SetNpcFriendshipToLv("Noah", NpcRelationshipV2.Hate);
            Assert.Equal((0, NpcRelationshipV2.Hatred), (npc._friendshipLv, NPCService.GetNpcRelationship("Noah")));
        }

        // The story menu's difficulty page, over the difficulty system with its three presets.
        DifficulityChoosePage StoryDifficultyPage()
        {
            var difficulty = Load<DifficultySystem>();
            // Preset i gets dayTimeLevel i (easy 0, normal 1, hard 2), so a test can tell from
            // dayTimeLevel which preset reached the world setting.
            for (var i = 0; i < 3; i++)
            {
                SetField(difficulty, new[] { "easy", "normal", "hard" }[i], new DifficultyConfig { worldSetting = new WorldSetting { dayTimeLevel = i } });
            }
            difficulty.Load();
            new GameObject().AddComponent<MiniUI.UIManager>();
            var page = new GameObject().AddComponent<DifficulityChoosePage>();
            // The page gets a Text for its description and an empty array of select icons.
            SetField(page, "_txtDifficulityDesp", page.gameObject.AddComponent<UnityEngine.UI.Text>());
            SetField(page, "selectIcons", new DifficultSelectIcon[0]);
            // The main menu as the story-mode menu leaves it.
            var menu = new GameObject().AddComponent<MainMenuPage>();
            var storyMenu = new GameObject("Story", typeof(RectTransform)).AddComponent<MiniUI.UISubPage>();
            // One story sub-page fills the main menu's current page, its social sub-page and its
            // background.
            SetField(menu, "_curMenuPage", storyMenu);
            SetField(menu, "_socialSubPage", storyMenu);
            SetField(menu, "_bg", storyMenu.transform);
            SetField(page, "_mainMenu", menu);
            // Story mode is the mode the chosen difficulty is made for.
            GameBoot.DifficultySelectGameModeType = GameModeType.StoryMode;
            return page;
        }

        [Fact]
        public void TheFirstDifficultyOnTheChoosePageCreatesTheEasyPreset()
        {
            var page = StoryDifficultyPage();
            // Selection 0 is the first preset. Submit plus one step sets
            // GameBoot.DifficultyWorldSetting, which a world made afterwards takes through
            // SetWorldSetting, so with easy's dayTimeLevel of 0 the world reads 0.
            page.SetSelection(0);
            page.OnSubmitButton();
            StandIn.Engine.Step();
            GameWorldBase.Instance = new StoryModeGameWorld();
            GameWorldBase.Instance.SetWorldSetting(GameBoot.DifficultyWorldSetting);

            Assert.Equal(DifficultyType.Easy, DifficultyService.GetCurrentDifficulty());
            Assert.Equal(0, GameWorldBase.Instance.WorldSetting.dayTimeLevel);
        }

        // Up or down on the page leaves the chosen difficulty as it is.
        [Fact]
        public void VerticalInputOnTheChoosePageKeepsTheDifficulty()
        {
            var page = StoryDifficultyPage();
            page.SetSelection(0);

            // The arguments are 0 across and -1 down; after submitting, the setting still has
            // dayTimeLevel 0, so the selection stayed on easy.
            page.OnNavigateButton(0, -1);
            page.OnSubmitButton();
            StandIn.Engine.Step();

            Assert.Equal(0, GameBoot.DifficultyWorldSetting.dayTimeLevel);
        }

        // A zombie put together as the enemy template helper builds it from its controller prefab;
        // its melee swing opens the enemy attack box that the game spawns from "EnemyAD.prefab".
        ZombieEnemyController BuildZombie(EnemyWeaponData weapon)
        {
            // The behavior manager, the player config, the combat database and a buff system with
            // no handlers are all set up before the zombie's Initialize.
            BehaviorDesigner.Runtime.Behavior.CreateBehaviorManager();
            SingletonData.PlayerConfig = ScriptableObject.CreateInstance<PlayerConfig>();
            SingletonData.ZombieCombatDatabase = ScriptableObject.CreateInstance<ZombieCombatDatabase>();
            var buffs = Load<Buff.CharacterBuffSystem>();
            SetField(buffs, "buffHandles", new GameCharacter.Buff.BuffHandlerBase[0]);
            buffs.Load();
            var attackBox = new GameObject("AD");
            // A trigger collider with a Detector lets the box find what it overlaps without
            // pushing it.
            attackBox.AddComponent<BoxCollider>().isTrigger = true;
            attackBox.AddComponent<Detector>();
            StandIn.Catalog.Register("EnemyAD.prefab", attackBox);
            RegisterEnemyParts();
            var prefab = new GameObject("Controller_Enemy_Zombie");
            prefab.AddComponent<Animator>();
            prefab.AddComponent<CompHumanDetect>();
            prefab.AddComponent<ZombieEnemyController>();
            prefab.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            var body = new GameObject("Zombie");
            body.AddComponent<UnityEngine.AI.NavMeshAgent>();
            var enemy = body.AddComponent<Enemy>();
            // The attack box is one unit on each side and placed one unit forward (z 1); the melee
            // test puts Anling at z 1, inside it.
            enemy.enemyData = new EnemyData { _attackDetectorSize = Vector3.one, _attackDetectorPos = new Vector3(0f, 0f, 1f) };
            enemy.MaxHp = 10;
            enemy.Hp = 10;
            body.AddComponent<CompLocomotion>();
            // The controller prefab is instantiated under the body, so the zombie's parent holds
            // Enemy, NavMeshAgent and CompLocomotion; ModelTransform points at that body.
            var zombie = Object.Instantiate(prefab, body.transform).GetComponent<ZombieEnemyController>();
            zombie.ModelTransform = body.transform;
            zombie.Initialize();
            zombie.set_CurrWeapon(weapon);
            return zombie;
        }

        [Fact]
        public void AZombiesMeleeSwingInReachTakesThePlayersHp()
        {
            // The world gets both characters before the attribute system loads.
            GameWorldBase.Instance = new StoryModeGameWorld { anling = new Anling(), cody = new Cody() };
            var attributes = Load<CharacterAttributeSystem>();
            SetField(attributes, "codyDynamicAttributeEdgeSOs", new ScriptableObject[0]);
            SetField(attributes, "eatFoodEvent", ScriptableObject.CreateInstance<UnityAtoms.BaseAtoms.StringPairEvent>());
            SetField(attributes, "codyExpChangeEvent", Tag("CodyExpChange"));
            attributes.Load();
            var difficulty = Load<DifficultySystem>();
            // A single default FloatValueConfig as the damage-taken scale; the test expects the
            // full attack of 5 to come off Hp with this entry.
            SetField(difficulty, "damageTakenPercentScale", new FloatValueConfigCollection { array = new[] { new FloatValueConfig() } });
            difficulty.Load();
            ScriptableObject.CreateInstance<Systems.PlayerSpawnSystem>().Load();
            // Anling bound to the world's character, her body's collider her hurt box, in the
            // zombie's reach.
            var anling = new GameObject("Anling").AddComponent<AnlingMainCharacterController>();
            SetField(anling, "_character", GameWorldBase.Instance.anling);
            // A state machine holding only a Normal state is initialised and given to Anling.
            var states = new CharacterStateMachine();
            states.AddState("Normal");
            states.Init();
            SetField(anling, "_stateMachine", states);
            anling.transform.position = new Vector3(0f, 0f, 1f);
            // In Unity, a trigger reports contacts only when one side has a Rigidbody; the
            // BoxCollider and HurtBox make Anling's body the box the attack hits.
            anling.gameObject.AddComponent<Rigidbody>();
            anling.gameObject.AddComponent<BoxCollider>();
            anling.gameObject.AddComponent<HurtBox>();
            var zombie = BuildZombie(new EnemyWeaponData { AttackType = AttackType.Melee, BaseAtk = 5f });
            // One step lets the new objects start before Hp is read as the baseline.
            StandIn.Engine.Step();
            var hp = anling.GetAttributeValue("Hp");

            // The ZombieMeleeAttack state event starts the swing, and one step later the hit has
            // landed: Hp drops by the weapon's BaseAtk of 5.
            zombie.OnStateEvent(new GameStateEvent { _eventType = GameStateEventType.ZombieMeleeAttack }, zombie);
            StandIn.Engine.Step();

            Assert.Equal(hp - 5f, anling.GetAttributeValue("Hp"));
        }

        // A prefab's blank parts: each empty field of a component or GameObject type gets a child
        // object holding that component (the game's own components with their parts in turn).
        internal static T WithParts<T>(GameObject go) where T : Component => (T)WithParts(go, typeof(T), 2);

        /// <summary>
        /// depth limits the recursion: the public entry passes 2, so nested WithParts calls go at
        /// most three levels deep and a field of the owner's own type cannot recurse without end.
        /// </summary>
        static Component WithParts(GameObject go, System.Type type, int depth)
        {
            var owner = go.AddComponent(type);
            // Walks from the type up through its base classes to MonoBehaviour, so inherited
            // private fields are filled too; DeclaredOnly keeps any field from being visited
            // twice.
            for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // && binds before ||, so a part is any GameObject field or a field of a
                    // concrete Component type; abstract types cannot be added and are skipped.
                    var isPart = f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract;
                    // Fields that already hold an object are left as they are; the cast to
                    // UnityEngine.Object makes Unity's null check treat a destroyed object as
                    // empty.
                    if (!isPart || f.GetValue(owner) as Object != null) continue;
                    // Each part is a child named after its field, made with a RectTransform so UI
                    // components have one.
                    var part = new GameObject(f.Name, typeof(RectTransform));
                    part.transform.SetParent(go.transform, false);
                    // GameObject fields get the child, Transform fields its transform, types from
                    // the game's UI assembly get their own parts while depth remains, and any
                    // other type gets a plain component.
                    f.SetValue(owner, f.FieldType == typeof(GameObject) ? part : typeof(Transform).IsAssignableFrom(f.FieldType) ? part.transform
                        : depth > 0 && f.FieldType.Assembly == typeof(GameUI).Assembly ? WithParts(part, f.FieldType, depth - 1) : (object)part.AddComponent(f.FieldType));
                }
            }
            return owner;
        }

        /// <summary>
        /// The prefab address is the costume id, and a GameObject of that name is registered under
        /// it, so the loaded prefab's instance carries the id as its name plus "(Clone)".
        /// </summary>
        static CostumeInfo Costume(string id, CostumeType type)
        {
            var info = new CostumeInfo();
            SetField(info, "id", id);
            SetField(info, "type", type);
            SetField(info, "iconSpriteAsset", new UnityEngine.AddressableAssets.AssetReferenceSprite(""));
            SetField(info, "prefabAsset", new UnityEngine.AddressableAssets.AssetReference(id));
            StandIn.Catalog.Register(id, new GameObject(id));
            return info;
        }

        // Buttons under a button group of the page, as its prefab lays them out.
        static void Tabs(object page, string group, int count)
        {
            // The group is read from a non-public instance field of the page and cast to
            // Component; the new buttons Tab0, Tab1 and so on are parented to its transform in
            // order.
            var parent = ((Component)page.GetType().GetField(group, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).transform;
            for (var i = 0; i < count; i++) new GameObject("Tab" + i).AddComponent<MiniUI.HorverButton>().transform.SetParent(parent);
        }

        // The costumes page with its character tabs (Anling, Cody) and slot tabs (head, body,
        // suit), each character's config listing the default look first, and a preview model each.
        [Fact]
        public void AnlingWearsAHeadCostumeChosenOnTheCostumesPagesFirstTabs()
        {
            // Both characters start with empty costume data in the public save.
            PublicSave.Instance = new PublicSave { AnlingCostumes = new CharacterCostumesData(), CodyCostumes = new CharacterCostumesData() };
            var configs = new CostumesConfig[2];
            for (var i = 0; i < 2; i++)
            {
                configs[i] = ScriptableObject.CreateInstance<CostumesConfig>();
                var who = i == 0 ? "Anling" : "Cody";
                // Head index 0 is the default 000_H and index 1 is the character's hat, for
                // example Anling_Hat.
                SetField(configs[i], "headInfos", new List<CostumeInfo> { Costume("000_H", CostumeType.Head), Costume(who + "_Hat", CostumeType.Head) });
                SetField(configs[i], "bodyInfos", new List<CostumeInfo> { Costume("000_B", CostumeType.Body) });
                SetField(configs[i], "suitInfos", new List<CostumeInfo> { Costume("000_S", CostumeType.Suit), Costume(who + "_Suit", CostumeType.Suit) });
            }
            var manager = new GameObject("Costumes").AddComponent<CostumeManager>();
            SetField(manager, "_anlingConfig", configs[0]);
            SetField(manager, "_codyConfig", configs[1]);
            manager.Init();
            var preview = new GameObject("Preview").AddComponent<CostumePreviewManager>();
            var models = new GameObject[2];
            for (var i = 0; i < 2; i++)
            {
                models[i] = new GameObject("Model" + i);
                // Kept inactive so that the components WithParts adds do not run Awake on a
                // half-filled model.
                models[i].SetActive(false);
                var agent = WithParts<CostumeTargetAgent>(models[i]);
                agent.CharacterType = i == 0 ? CostumeCharacterType.Anling : CostumeCharacterType.Cody;
            }
            preview.PrefabPreviewAnling = models[0];
            preview.PrefabPreviewCody = models[1];
            var pageObject = new GameObject("CostumesPage");
            // The page stays inactive until all its parts are set, then is switched on before
            // OnInit.
            pageObject.SetActive(false);
            var page = WithParts<CostumesPage>(pageObject);
            SetField(page, "_costumePreview", preview);
            // The hint of the second page switch sits in a row of its own, hidden on a keyboard.
            var hint = new GameObject("Hint");
            hint.transform.SetParent(new GameObject("HintRow").transform);
            SetField(page, "_txtPageLeft2", hint.AddComponent<UnityEngine.UI.Text>());
            Tabs(page, "_buttonGroupCharType", 2);
            Tabs(page, "_buttonGroupCostumeType", 3);
            var item = new GameObject("Item");
            item.AddComponent<MiniUI.HorverButton>();
            WithParts<CostumeItem>(item);
            page.CostumeItemPrefab = item;
            pageObject.SetActive(true);

            // OnInit runs before OnOpen, and both run before any input. With Anling and head as
            // the first tabs, navigating (0, 1) moves one entry down the head list, from 000_H to
            // Anling_Hat, which the preview's current agent then wears.
            page.OnInit();
            page.OnOpen();
            page.OnNavigateButton(0, 1);

            var model = preview.CurrentAgent;
            Assert.Equal((CostumeCharacterType.Anling, "Anling_Hat"), (model.CharacterType, model.AttachedHeadId));
            // The hat's instance is the head parent's first child, named "Anling_Hat(Clone)" by
            // Instantiate.
            Assert.Equal("Anling_Hat", model.HeadParent.GetChild(0).name.Replace("(Clone)", ""));
        }

        // Records a custom event that reaches a flow graph on the NPC's speech bubble.
        class Heard : Bolt.Unit
        {
            /// <summary>
            /// The name that this unit adds to the shared log.
            /// </summary>
            public string name;
            public List<string> log;
            public Bolt.ControlInput enter;

            /// <summary>
            /// Declares one control input; when flow enters it, the unit appends its name to the
            /// log and returns null, so flow ends there.
            /// </summary>
            protected override void Definition() => enter = ControlInput(nameof(enter), f =>
            {
                log.Add(name);
                return null;
            });
        }

        // The trade window as its prefab gives it, on the game's dialog stack.
        Dialog_Trade TradeWindow()
        {
            var root = new GameObject("GameUI");
            // The root stays inactive while the stack, the UI components and the window are built,
            // and is switched on at the end so they start on the finished hierarchy.
            root.SetActive(false);
            var stack = new GameObject("Dialogs").AddComponent<SF.UIStack>();
            stack.transform.SetParent(root.transform);
            SetField(root.AddComponent<SF.SGameUI>(), "dialogUI", stack);
            SetField(root.AddComponent<GameUI>(), "anyDialogShowed", ScriptableObject.CreateInstance<UnityAtomsCustom.BoolVariable>());
            var window = new GameObject("Dialog_Trade");
            window.transform.SetParent(stack.transform);
            window.AddComponent<SF.BaseUI>();
            var trade = WithParts<Dialog_Trade>(window);
            var select = ScriptableObject.CreateInstance<UnityAtomsCustom.GameObjectEvent>();
            // The same select event goes to the window and to the slot prefab, so a slot that
            // raises it reaches the window; Move raises it directly.
            SetField(trade, "slotSelectEvent", select);
            SetField(trade, "dropEvent", ScriptableObject.CreateInstance<UnityAtomsCustom.GameObjectEvent>());
            SetField(trade, "draggingObject", ScriptableObject.CreateInstance<UnityAtomsCustom.GameObjectVariable>());
            SetField(trade, "TradeSystem", ScriptableObject.CreateInstance<TradeSystem>());
            // Passing true makes GetComponentInChildren search inactive children too.
            SetField(trade.GetComponentInChildren<UI_ItemInfoPanel>(true), "attributeHandleCenter", ScriptableObject.CreateInstance<ItemAttributeHandleCenter>());
            var slot = new GameObject("Slot");
            slot.SetActive(false);
            slot.AddComponent<Button>();
            SetField(WithParts<UIItemSlot>(slot), "slotSelectEvent", select);
            // The pooler's single entry is keyed "Slot" and holds the inactive slot prefab.
            SetField(trade.GetComponentInChildren<GameObjectPooler>(true), "entries", new List<GameObjectPooler.PoolEntry> { new GameObjectPooler.PoolEntry { key = "Slot", prefab = slot } });
            // Five slots each for the player and NPC offer areas, instantiated under the window
            // into the lists that Offer reads by field name.
            for (var i = 0; i < 5; i++)
            {
                foreach (var area in new[] { "playerTradeAreaSlots", "npcTradeAreaSlots" })
                {
                    ((List<UIItemSlot>)typeof(Dialog_Trade).GetField(area, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(trade)).Add(Object.Instantiate(slot, window.transform).GetComponent<UIItemSlot>());
                }
            }
            // Every grid, inactive ones included, gets a constraint count of 5.
            foreach (var grid in window.GetComponentsInChildren<GridLayoutGroup>(true)) grid.constraintCount = 5;
            root.SetActive(true);
            // One step after activation lets the window start before the trade opens.
            StandIn.Engine.Step();
            return trade;
        }

        /// <summary>
        /// Reads the list behind a non-public field of the window by its name, such as
        /// "playerTradeAreaSlots".
        /// </summary>
        static List<UIItemSlot> Offer(Dialog_Trade trade, string side) => (List<UIItemSlot>)typeof(Dialog_Trade).GetField(side, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(trade);

        // Selects a slot of the trade window as the pointer or pad does, and presses the move
        // button.
        static void Move(Dialog_Trade trade, Transform slot)
        {
            ((UnityAtomsCustom.GameObjectEvent)typeof(Dialog_Trade).GetField("slotSelectEvent", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(trade)).Raise(slot.gameObject);
            ((Button)typeof(Dialog_Trade).GetField("btn_submit", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(trade)).onClick.Invoke();
        }

        // The trade with Noah, who holds a nail, opened from his trade option, the team's bag
        // holding the given items (a gold bar is worth 40 to him, a nail 10).
        (Dialog_Trade, NPCActor, NPCController) OpenTrade(params string[] bag)
        {
            // Wood (worth 5) and Knife (worth 20, stack of one) serve the bag tests, and gold and
            // nail the full trade.
            LoadItems(new ItemData { _Itemid = "Gold", _Stackable = 5, Tradevalue = 40 }, new ItemData { _Itemid = "Nail", _Stackable = 5, Tradevalue = 10 },
                new ItemData { _Itemid = "Wood", _Stackable = 10, Tradevalue = 5 }, new ItemData { _Itemid = "Knife", _Stackable = 1, Tradevalue = 20 });
            // The item icons' atlas, loaded as the inventory system's start loads it.
            var icons = new UnityEngine.AddressableAssets.AssetReference("ItemIcons");
            StandIn.Catalog.Register("ItemIcons", new UnityEngine.U2D.SpriteAtlas());
            // WaitForCompletion makes the atlas loaded before it is stored on the inventory
            // system.
            icons.LoadAssetAsync<UnityEngine.U2D.SpriteAtlas>().WaitForCompletion();
            SetField(InventorySystem.Instance, "itemIconAtlas", icons);
            // What the item info panel reads of a selected item: no recipe, unlock skill or
            // pressure value.
            SingletonData.CodyPressureItemDatabase = ScriptableObject.CreateInstance<CodyPressureItemDatabase>();
            SingletonData.CraftDatabase = ScriptableObject.CreateInstance<CraftDatabase>();
            SetField(SingletonData.CraftDatabase, "datas", new List<CraftDataAsset>());
            SingletonData.AdditionalCraftDatabase = ScriptableObject.CreateInstance<Actor.AdditionalCraftDatabase>();
            SetField(SingletonData.AdditionalCraftDatabase, "providers", new CraftOptionProvider[0]);
            // Both unlock providers get an empty config list.
            foreach (var provider in new[] { "abilityUnlockToolProvider", "abilityUnlockMedicineProvider" })
            {
                var unlocks = ScriptableObject.CreateInstance<Actor.AbilityCraftOptionProvider>();
                SetField(unlocks, "configs", new Actor.AbilityCraftOptionProvider.ConfigItem[0]);
                SetField(InventorySystem.Instance, provider, unlocks);
            }
            // Noah, a trader of the level who stays all day, his goods a nail, paying the player's full
            // worth and wanting food.
            var noahData = ScriptableObject.CreateInstance<NPCTemplate>();
            noahData._npcId = "Noah";
            noahData._npcBehavior = new NPCData_Behavior { _alwaysStay = true };
            var goods = ScriptableObject.CreateInstance<NPCData_Trade>();
            // Noah's goods are one item description whose itemId is set to Nail.
            goods.items = new List<ItemDescription> { new ItemDescription() };
            SetField(goods.items[0], "itemId", "Nail");
            noahData._tradeInfos = new List<NPCData_Trade> { goods };
            noahData._playerTradeWorthDelta = 1f;
            noahData.demandItemType = BaseType.Food;
            StartLevelNpcs(Levels(), noahData);
            var npc = NPCSystem.instance.GetNPC_RTDData("Noah");
            var noah = NPCSystem.instance.GetNPCController("Noah");
            GameWorldBase.Instance.dicoveredItem = new Dictionary<string, bool>();
            GameWorldBase.Instance.anling = new Anling();
            GameWorldBase.Instance.cody = new Cody();
            GameWorldBase.Instance.commonInventory = Inventory.CommonInventory.InventoryFactory.CreateInventory(4, 0);
            // Each bag id goes in as a separate item with a count of 1.
            foreach (var id in bag) GameWorldBase.Instance.commonInventory.TryReceiveItem(new ItemInfo { itemId = id, count = 1 }, out _);
            // Friendship gained by a trade, by how much the player overpays, and the day's prices.
            SingletonData.NpcConfig = ScriptableObject.CreateInstance<NPC_Config>();
            // Gains for each overpay step, from first to fourth; the last test's trade lands on
            // 30.
            SingletonData.NpcConfig._friendship_trade = new[] { 40f, 30f, 20f, 10f };
            var prices = ScriptableObject.CreateInstance<ZombieCombatDataCollection>();
            // One row for day 1 with merchantPrice 1, so the test's numbers work straight from
            // each item's Tradevalue.
            prices.dataArray = new[] { new ZombieCombatData { Days = 1 } };
            SetField(prices.dataArray[0], "merchantPrice", 1f);
            SingletonData.ZombieCombatDatabase = ScriptableObject.CreateInstance<ZombieCombatDatabase>();
            SetField(SingletonData.ZombieCombatDatabase, "dataCollection", prices);
            SingletonData.ZombieCombatDatabase.InitDatabase();
            ScriptableObject.CreateInstance<Systems.PlayerSpawnSystem>().Load();
            var player = new GameObject("Anling");
            player.SetActive(false);
            // An inactive Anling controller is registered as the player, so CharacterService has a
            // player during the trade.
            CharacterService.AddPlayer(player.AddComponent<AnlingMainCharacterController>());
            // The window is built before the interaction so that it exists when the trade opens.
            var trade = TradeWindow();

            new TradeInteract().OnInteract(noah, null);
            return (trade, npc, noah);
        }

        [Fact]
        public void AnUnequippedItemMovesIntoTheTradeOfferAndAnEquippedOneStaysInTheBag()
        {
            var (trade, _, _) = OpenTrade("Wood", "Knife");
            // The player's slots follow the bag order, so child 0 holds the wood and child 1 the
            // knife; the knife's item is then equipped as Anling's weapon.
            var knife = trade.playerSlotRoot.transform.GetChild(1);
            GameWorldBase.Instance.anling.SetEquipment(EquipmentSlotType.Weapon, knife.GetComponent<UIItemSlot>().SlotReference.GetItemReference());

            // The knife is moved first and the wood second, yet the wood lands in offer slot 0 and
            // slot 1 stays empty: the equipped knife took no slot.
            Move(trade, knife);
            Move(trade, trade.playerSlotRoot.transform.GetChild(0));

            Assert.Equal("Wood", Offer(trade, "playerTradeAreaSlots")[0].SlotReference.ItemId);
            Assert.True(Offer(trade, "playerTradeAreaSlots")[1].IsEmpty);
            // The bag can still provide the one knife.
            Assert.Equal(1, InventoryService.CommonInventory.GetCanProvideCount("Knife"));
        }

        [Fact]
        public void ATradeCancelledAtOnceKeepsWhatTheBagGetsAfterwards()
        {
            // The player and UI input as the game loads them.
            var input = Load<PlayerInputSystem>();
            SetField(input, "bagButtonEvent", ScriptableObject.CreateInstance<UnityAtoms.BaseAtoms.VoidEvent>());
            SetField(input, "paueButtonEvent", ScriptableObject.CreateInstance<UnityAtoms.BaseAtoms.VoidEvent>());
            SetField(input, "switchActionButtonNames", new List<PlayerInputSystem.InputActionAndStringPair>());
            input.Load();
            var ui = Load<UI.UISystem>();
            SetField(ui, "uiInputActionAsset", ScriptableObject.CreateInstance<UnityEngine.InputSystem.InputActionAsset>());
            SetField(ui, "inScreenTranslation", new UnityAtoms.BaseAtoms.BoolReference());
            ui.Load();
            ui.StartRunning();
            var (trade, _, _) = OpenTrade("Gold");

            // Cancelled with the button in the frame it opened; the bag then gets wood, and Escape
            // later pauses the game.
            ((Button)typeof(Dialog_Trade).GetField("btn_cancel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(trade)).onClick.Invoke();
            GameWorldBase.Instance.commonInventory.TryReceiveItem(new ItemInfo { itemId = "Wood", count = 1 }, out _);
            // Thirty steps run the frames after the cancel before Escape is pressed.
            for (var i = 0; i < 30; i++) StandIn.Engine.Step();
            KeysAndMenusTests.Press("escape");

            // The wood received after the cancel is still in the bag after the cancel and the
            // pause.
            Assert.Equal(1, InventoryService.CommonInventory.GetCanProvideCount("Wood"));
        }

        [Fact]
        public void APlayersTradeEndsWithItsFriendshipChangeAndTradeEndEvent()
        {
            var (trade, npc, noah) = OpenTrade("Gold");
            // Noah's speech bubble graph hears the trade's end.
            var bubble = new GameObject("Bubble").AddComponent<NpcDialogueBubbleBehaviour>();
            noah.AddDialogueBubbleBehaviour(bubble);
            var graph = bubble.gameObject.AddComponent<Bolt.FlowMachine>().graph;
            var heard = new List<string>();
            // One custom event for each name, each wired to a Heard that logs that name; listening
            // for both lets the assert show that TradeEnd was raised and TradeCancel was not.
            foreach (var name in new[] { "TradeEnd", "TradeCancel" })
            {
                var custom = new Bolt.CustomEvent { eventName = name };
                var log = new Heard { name = name, log = heard };
                graph.Add(custom);
                graph.Add(log);
                custom.trigger.ConnectTo(log.enter);
            }

            // The bag's gold goes into the player's offer and Noah's nail into his; OnSubmit2
            // completes the trade.
            Move(trade, trade.playerSlotRoot.transform.GetChild(0));
            Move(trade, trade.npcSlotRoot.transform.GetChild(0));
            trade.OnSubmit2();

            Assert.Equal(new[] { "TradeEnd" }, heard);
            // Gold for a nail overpays by 30: the second friendship step.
            Assert.Equal(30, npc._friendshipExp);
            // The nail is now in the bag.
            Assert.Equal(1, InventoryService.CommonInventory.GetCanProvideCount("Nail"));
        }
    }
}

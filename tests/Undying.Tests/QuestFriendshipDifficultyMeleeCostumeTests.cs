using System.Collections.Generic;
using System.Reflection;
using Undying.Costumes;
using Undying.EventBus;
using Undying.GameCharacter;
using Undying.GameData;
using Undying.Service;
using Undying.Storyline;
using Undying.World;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class QuestFriendshipDifficultyMeleeCostumeTests : EngineTest, System.IDisposable
    {
        readonly List<GameSystem.GameSystemBase> systems = new List<GameSystem.GameSystemBase>();

        T Load<T>() where T : GameSystem.GameSystemBase
        {
            var system = ScriptableObject.CreateInstance<T>();
            systems.Add(system);
            return system;
        }

        void System.IDisposable.Dispose()
        {
            for (var i = systems.Count - 1; i >= 0; i--) systems[i].Unload();
            GameWorldBase.Instance = null;
            SingletonSceneService.CheckSingletonSceneInitializedImpl = null;
            GameStateService.GetPlayerSpawnedImpl = null;
            GameStateService.ChangeGameState(GameState.Boot);
            SaveService.CheckSaveLoadedImpl = null;
            SingletonData.NpcTemplateDatabase = null;
            SingletonData.NpcFriendshipLinkDatabase = null;
            SingletonData.ZombieCombatDatabase = null;
            PublicSave.Instance = null;
            Dispose();
        }

        // The NPC system as the game loads it, with one setting per friendship level, Hatred to
        // Intimacy.
        NPCActor LoadNpc()
        {
            SaveService.CheckSaveLoadedImpl = () => true;
            SingletonData.NpcTemplateDatabase = ScriptableObject.CreateInstance<NpcTemplateDatabase>();
            SingletonData.NpcFriendshipLinkDatabase = ScriptableObject.CreateInstance<NpcFriendshipLinkDatabase>();
            SetField(SingletonData.NpcFriendshipLinkDatabase, "configs", new NpcFriendshipLinkDatabase.NpcIdAndFriendshipLink[0]);
            SingletonData.NpcFriendshipLinkDatabase.InitDatabase();
            GameWorldBase.Instance ??= new StoryModeGameWorld();
            GameWorldBase.Instance.npcTable = new RTD_NPCTable();
            var npc = new NPCActor { _npcState = NPCState.Trading, characteristics = new NpcCharacteristics { npcId = "Noah" } };
            GameWorldBase.Instance.npcTable.npsList.Add(npc);
            var npcSystem = Load<NPCUpdateSystem>();
            var levels = new NPCUpdateSystem.FriendShipSetting[7];
            for (var i = 0; i < levels.Length; i++) levels[i] = new NPCUpdateSystem.FriendShipSetting { _friendShipType = (NpcRelationshipV2)i };
            SetField(npcSystem, "_friendshipSettings", levels);
            npcSystem.Load();
            NPCSystem.instance.InitGlobalNPC();
            return npc;
        }

        static UnityAtomsCustom.StringConstant Tag(string value)
        {
            var tag = ScriptableObject.CreateInstance<UnityAtomsCustom.StringConstant>();
            tag.Value = value;
            return tag;
        }

        [Fact]
        public void AQuestsTasksAreAcceptedInOrderAndTheQuestEndsWithItsLastTask()
        {
            Load<EventBusSystem>().Load();
            var quest = ScriptableObject.CreateInstance<QuestGraph>();
            quest.questId = "Q1";
            var t1 = quest.AddNode(new WaitTriggerTaskNode { taskId = "T1", triggerTag = Tag("Trig1") });
            var t2 = quest.AddNode(new WaitTriggerTaskNode { taskId = "T2", triggerTag = Tag("Trig2") });
            var end = quest.AddNode(new EndTaskNode());
            quest.Connect(t2, "input", t1, "output");
            quest.Connect(end, "input", t2, "output");
            var storylineGraph = ScriptableObject.CreateInstance<StorylineGraph>();
            storylineGraph.AddNode(new QuestNode { questGraph = quest });
            var storyline = Load<StorylineSystem>();
            SetField(storyline, "storylineGraph", storylineGraph);
            SetField(storyline, "updateGraphState", true);
            GameWorldBase.Instance = new StoryModeGameWorld { storyline = new StorylineSaveData() };
            SingletonSceneService.CheckSingletonSceneInitializedImpl = () => true;
            GameStateService.GetPlayerSpawnedImpl = () => true;
            GameStateService.ChangeGameState(GameState.Running);
            storyline.Load();
            storyline.StartRunning();

            StorylineService.SetQuestState("Q1", QuestState.Running);
            StorylineService.SetTaskState("Q1", "T1", QuestState.Running);
            EventService.Trigger("Trig2");
            StandIn.Engine.Run(70);
            Assert.Equal(QuestState.NotStart, StorylineService.GetTaskState("Q1", "T2"));

            EventService.Trigger("Trig1");
            StandIn.Engine.Run(70);
            Assert.True(StorylineService.CheckTaskRunning("T2"));
            EventService.Trigger("Trig2");
            StandIn.Engine.Run(70);

            Assert.True(StorylineService.CheckTaskPassed("T1") && StorylineService.CheckTaskPassed("T2"));
            Assert.Equal(QuestState.Finished, StorylineService.GetQuestState("Q1"));
        }

        [Fact]
        public void FriendshipSetToANamedLevelTakesThatLevel()
        {
            var npc = LoadNpc();

            NPCService.SetNpcFriendshipToLv("Noah", NpcRelationshipV2.Hostility);
            Assert.Equal((1, NpcRelationshipV2.Hostility), (npc._friendshipLv, NPCService.GetNpcRelationship("Noah")));
            NPCService.SetNpcFriendshipToLv("Noah", NpcRelationshipV2.Hate);
            Assert.Equal((0, NpcRelationshipV2.Hatred), (npc._friendshipLv, NPCService.GetNpcRelationship("Noah")));
        }

        [Fact]
        public void TheFirstDifficultyOnTheChoosePageCreatesTheEasyPreset()
        {
            var difficulty = Load<DifficultySystem>();
            for (var i = 0; i < 3; i++)
            {
                SetField(difficulty, new[] { "easy", "normal", "hard" }[i], new DifficultyConfig { worldSetting = new WorldSetting { dayTimeLevel = i } });
            }
            difficulty.Load();
            new GameObject().AddComponent<MiniUI.UIManager>();
            var page = new GameObject().AddComponent<DifficulityChoosePage>();
            SetField(page, "_txtDifficulityDesp", page.gameObject.AddComponent<UnityEngine.UI.Text>());
            SetField(page, "selectIcons", new DifficultSelectIcon[0]);
            // The main menu as the story-mode menu leaves it.
            var menu = new GameObject().AddComponent<MainMenuPage>();
            var storyMenu = new GameObject("Story", typeof(RectTransform)).AddComponent<MiniUI.UISubPage>();
            SetField(menu, "_curMenuPage", storyMenu);
            SetField(menu, "_socialSubPage", storyMenu);
            SetField(menu, "_bg", storyMenu.transform);
            SetField(page, "_mainMenu", menu);
            GameBoot.DifficultySelectGameModeType = GameModeType.StoryMode;

            page.SetSelection(0);
            page.OnSubmitButton();
            StandIn.Engine.Step();
            GameWorldBase.Instance = new StoryModeGameWorld();
            GameWorldBase.Instance.SetWorldSetting(GameBoot.DifficultyWorldSetting);

            Assert.Equal(DifficultyType.Easy, DifficultyService.GetCurrentDifficulty());
            Assert.Equal(0, GameWorldBase.Instance.WorldSetting.dayTimeLevel);
        }

        // A zombie put together as the enemy template helper builds it from its controller prefab;
        // its melee swing opens the enemy attack box that the game spawns from "EnemyAD.prefab".
        ZombieEnemyController BuildZombie(EnemyWeaponData weapon)
        {
            BehaviorDesigner.Runtime.Behavior.CreateBehaviorManager();
            SingletonData.PlayerConfig = ScriptableObject.CreateInstance<PlayerConfig>();
            SingletonData.ZombieCombatDatabase = ScriptableObject.CreateInstance<ZombieCombatDatabase>();
            var buffs = Load<Buff.CharacterBuffSystem>();
            SetField(buffs, "buffHandles", new GameCharacter.Buff.BuffHandlerBase[0]);
            buffs.Load();
            var attackBox = new GameObject("AD");
            attackBox.AddComponent<BoxCollider>().isTrigger = true;
            attackBox.AddComponent<Detector>();
            StandIn.Catalog.Register("EnemyAD.prefab", attackBox);
            var hurtBox = new GameObject("AT");
            hurtBox.AddComponent<BoxCollider>();
            hurtBox.AddComponent<AttackDetector>();
            StandIn.Catalog.Register("EnemyATV2_DefaultEnemy.prefab", hurtBox);
            var search = new GameObject("SearchTargetController").AddComponent<SearchTargetController>();
            SetField(search, "searchTargetPrefab", new GameObject("Target").AddComponent<SearchTarget>());
            SetField(search, "targetInfos", new SearchTargetInfo[0]);
            StandIn.Catalog.Register("SearchTargetController.prefab", search.gameObject);
            var prefab = new GameObject("Controller_Enemy_Zombie");
            prefab.AddComponent<Animator>();
            prefab.AddComponent<CompHumanDetect>();
            prefab.AddComponent<ZombieEnemyController>();
            prefab.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            var body = new GameObject("Zombie");
            body.AddComponent<UnityEngine.AI.NavMeshAgent>();
            var enemy = body.AddComponent<Enemy>();
            enemy.enemyData = new EnemyData { _attackDetectorSize = Vector3.one, _attackDetectorPos = new Vector3(0f, 0f, 1f) };
            enemy.MaxHp = 10;
            enemy.Hp = 10;
            body.AddComponent<CompLocomotion>();
            var zombie = Object.Instantiate(prefab, body.transform).GetComponent<ZombieEnemyController>();
            zombie.ModelTransform = body.transform;
            zombie.Initialize();
            zombie.set_CurrWeapon(weapon);
            return zombie;
        }

        [Fact]
        public void AZombiesMeleeSwingInReachTakesThePlayersHp()
        {
            GameWorldBase.Instance = new StoryModeGameWorld { anling = new Anling(), cody = new Cody() };
            var attributes = Load<CharacterAttributeSystem>();
            SetField(attributes, "codyDynamicAttributeEdgeSOs", new ScriptableObject[0]);
            SetField(attributes, "eatFoodEvent", ScriptableObject.CreateInstance<UnityAtoms.BaseAtoms.StringPairEvent>());
            SetField(attributes, "codyExpChangeEvent", Tag("CodyExpChange"));
            attributes.Load();
            var difficulty = Load<DifficultySystem>();
            SetField(difficulty, "damageTakenPercentScale", new FloatValueConfigCollection { array = new[] { new FloatValueConfig() } });
            difficulty.Load();
            ScriptableObject.CreateInstance<Systems.PlayerSpawnSystem>().Load();
            // Anling bound to the world's character, her body's collider her hurt box, in the
            // zombie's reach.
            var anling = new GameObject("Anling").AddComponent<AnlingMainCharacterController>();
            SetField(anling, "_character", GameWorldBase.Instance.anling);
            var states = new CharacterStateMachine();
            states.AddState("Normal");
            states.Init();
            SetField(anling, "_stateMachine", states);
            anling.transform.position = new Vector3(0f, 0f, 1f);
            anling.gameObject.AddComponent<Rigidbody>();
            anling.gameObject.AddComponent<BoxCollider>();
            anling.gameObject.AddComponent<HurtBox>();
            var zombie = BuildZombie(new EnemyWeaponData { AttackType = AttackType.Melee, BaseAtk = 5f });
            StandIn.Engine.Step();
            var hp = anling.GetAttributeValue("Hp");

            zombie.OnStateEvent(new GameStateEvent { _eventType = GameStateEventType.ZombieMeleeAttack }, zombie);
            StandIn.Engine.Step();

            Assert.Equal(hp - 5f, anling.GetAttributeValue("Hp"));
        }

        // A prefab's blank parts: each empty field of a component or GameObject type gets a child
        // object holding that component.
        static T WithParts<T>(GameObject go) where T : Component
        {
            var owner = go.AddComponent<T>();
            for (var t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var isPart = f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract;
                    if (!isPart || f.GetValue(owner) as Object != null) continue;
                    var part = new GameObject(f.Name, typeof(RectTransform));
                    part.transform.SetParent(go.transform, false);
                    f.SetValue(owner, f.FieldType == typeof(GameObject) ? part : typeof(Transform).IsAssignableFrom(f.FieldType) ? part.transform : (object)part.AddComponent(f.FieldType));
                }
            }
            return owner;
        }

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
            var parent = ((Component)page.GetType().GetField(group, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).transform;
            for (var i = 0; i < count; i++) new GameObject("Tab" + i).AddComponent<MiniUI.HorverButton>().transform.SetParent(parent);
        }

        // The costumes page with its character tabs (Anling, Cody) and slot tabs (head, body,
        // suit), each character's config listing the default look first, and a preview model each.
        [Fact]
        public void AnlingWearsAHeadCostumeChosenOnTheCostumesPagesFirstTabs()
        {
            PublicSave.Instance = new PublicSave { AnlingCostumes = new CharacterCostumesData(), CodyCostumes = new CharacterCostumesData() };
            var configs = new CostumesConfig[2];
            for (var i = 0; i < 2; i++)
            {
                configs[i] = ScriptableObject.CreateInstance<CostumesConfig>();
                var who = i == 0 ? "Anling" : "Cody";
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
                models[i].SetActive(false);
                var agent = WithParts<CostumeTargetAgent>(models[i]);
                agent.CharacterType = i == 0 ? CostumeCharacterType.Anling : CostumeCharacterType.Cody;
            }
            preview.PrefabPreviewAnling = models[0];
            preview.PrefabPreviewCody = models[1];
            var pageObject = new GameObject("CostumesPage");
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

            page.OnInit();
            page.OnOpen();
            page.OnNavigateButton(0, 1);

            var model = preview.CurrentAgent;
            Assert.Equal((CostumeCharacterType.Anling, "Anling_Hat"), (model.CharacterType, model.AttachedHeadId));
            Assert.Equal("Anling_Hat", model.HeadParent.GetChild(0).name.Replace("(Clone)", ""));
        }
    }
}

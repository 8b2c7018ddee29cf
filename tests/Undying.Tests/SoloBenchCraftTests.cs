using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Undying.Actor;
using Undying.Craft;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Undying.Tests
{
    /// <summary>
    /// Anling, spawned as in the interact option tests, crafts alone at a bench as the craft dialog
    /// asks it: her craft command plays its timeline and runs to its end as the frames go by.
    /// </summary>
    public partial class PlayerInteractOptionTests
    {
        // The inventory system's items, ten to a stack; the world as a new game makes it, with the
        // team's bag and the items seen so far; and in the bag, one stack of the given item.
        static void StartTeamBag(string heldId, int heldCount, params string[] itemIds)
        {
            var items = (ItemDatabase)typeof(InventorySystem).GetField("itemDatabase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(InventorySystem.Instance);
            SetField(items, "items", itemIds.Select(id => new ItemData { _Itemid = id, _Stackable = 10 }).ToList());
            items.InitDatabase();
            GameWorldBase.Instance.commonInventory = Inventory.CommonInventory.InventoryFactory.CreateInventory(4, 0);
            GameWorldBase.Instance.dicoveredItem = new Dictionary<string, bool>();
            InventoryService.CommonInventory.TryReceiveItemDirectly(ItemService.CreateItemInfo(heldId, heldCount), out _);
        }

        [Fact]
        public void ASoloCraftAtABenchTakesThreeWoodAndGivesTwoPlanks()
        {
            StartTeamBag("Wood", 5, "Wood", "Plank");
            var recipes = ScriptableObject.CreateInstance<CraftDatabase>();
            SetField(recipes, "datas", new List<CraftDataAsset>
            {
                new CraftDataAsset { _craftId = "Plank", _targetItemId = "Plank", _targetItemNum = 2, _platforms = new[] { "Bench_1" }, _mat1 = "Wood", _mat1Num = 3, _timeConsumeMin = 1 },
            });
            SingletonData.CraftDatabase = recipes;
            SharedEnumValueJobTests.LoadDifficulty();
            SharedEnumValueJobTests.LoadCodySkills();
            var bench = new GameObject().AddComponent<CraftPlatformBehaviour>();
            SetField(bench, "platformTypeStr", "Bench");
            SetField(bench, "_craftPlatformActor", new CraftPlatform { level = 1 });
            SetField(bench, "utilizationStages", new CraftPlatformUtilizationStage[0]);
            SetField(bench, "efficiencyStages", new CraftPlatformEfficiencyStage[0]);
            SetField(bench, "homePowerSoruce", ScriptableObject.CreateInstance<HomePowerSource>());
            // The tool craft's timeline on Anling, a second long.
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.CreateTrack<PlayableTrack>("Craft").CreateClip<ControlPlayableAsset>().duration = 1;
            var director = new GameObject("CraftTool").AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
            SetField(anling.GetComponentInChildren<Interaction.CraftInteract>(true), "craftToolDirector", director);
            // The game clock, which the craft's progress waits on, and the player's input, which
            // Anling's state machine reads each frame, running as in play.
            SingletonData.GameSetting = ScriptableObject.CreateInstance<GameSetting>();
            Load<NormalTimeDriveSystem>().StartRunning();
            Load<PlayerInputSystem>();
            GameStateService.ChangeGameState(GameState.GAMING);

            Assert.Equal(CraftResult.Success, bench.HandlePlayerCraft(MemberType.Anling, bench.GetCraftOptionList()[0], 1, false, out _));
            StandIn.Engine.Run(120);

            Assert.Equal((2, 2), (InventoryService.CommonInventory.GetCanProvideCount("Plank"), InventoryService.CommonInventory.GetCanProvideCount("Wood")));
        }

        // A cooperative recipe, Anling crafting with Cody's help, cancelled halfway: the wood comes
        // back and no planks are made.
        [Fact]
        public void AJointCraftCancelledMidwayGivesBackItsMaterialsAndMakesNothing()
        {
            StartTeamBag("Wood", 5, "Wood", "Plank");
            var recipes = ScriptableObject.CreateInstance<CraftDatabase>();
            SetField(recipes, "datas", new List<CraftDataAsset>
            {
                new CraftDataAsset { _craftId = "Plank", _targetItemId = "Plank", _targetItemNum = 2, _platforms = new[] { "Bench_1" }, _mat1 = "Wood", _mat1Num = 3, _timeConsumeMin = 1, _cooperate = true },
            });
            SingletonData.CraftDatabase = recipes;
            SharedEnumValueJobTests.LoadDifficulty();
            SharedEnumValueJobTests.LoadCodySkills();
            foreach (var skill in new[] { "Craft_Tool", "Craft_Together", GameCharacter.CodyService.IndependentlyCraftToolSkillLimit })
                GameWorldBase.Instance.cody.skillDatabase.SetSkillLevel(skill, 1);
            var bench = Spawn<CraftPlatformBehaviour>("Bench", b =>
            {
                SetField(b, "platformTypeStr", "Bench");
                SetField(b, "_craftPlatformActor", new CraftPlatform { level = 1 });
            });
            SingletonData.GameSetting = ScriptableObject.CreateInstance<GameSetting>();
            Load<NormalTimeDriveSystem>().StartRunning();
            Load<PlayerInputSystem>();
            GameStateService.ChangeGameState(GameState.GAMING);
            // Cody idles, as his prefab's idle action and goal have him do, and so answers a call.
            var idle = new GameObject("Idle");
            idle.SetActive(false);
            idle.transform.SetParent(cody.transform);
            var idleAction = idle.AddComponent<IdleAction>();
            Fill(idleAction, idle.transform);
            idleAction.AfterEffects.Add(new SGoap.State("Idle", 1));
            idle.SetActive(true);
            cody.GetComponent<SGoap.Agent>().Goals.Add(new SGoap.Goal { Key = "Idle", DesiredStates = { new SGoap.State("Idle", 1) } });
            StandIn.Engine.Run(5);

            Assert.Equal(CraftResult.Success, bench.HandlePlayerCraft(MemberType.Anling, bench.GetCraftOptionList()[0], 1, false, out _));
            StandIn.Engine.Run(10);
            Assert.Equal(2, InventoryService.CommonInventory.GetCanProvideCount("Wood"));
            anling.CancelCurrentCommand();
            StandIn.Engine.Run(120);

            Assert.Equal((0, 5), (InventoryService.CommonInventory.GetCanProvideCount("Plank"), InventoryService.CommonInventory.GetCanProvideCount("Wood")));
        }

        [Fact]
        public void ABenchUpgradeThatFindsALaterMaterialMissingGivesBackTheOnesItTookAndKeepsItsLevel()
        {
            // The bench's next stage costs two Wood and a Nail; the bag holds five Wood and no Nail.
            StartTeamBag("Wood", 5, "Wood", "Nail");
            var stage = new CraftPlatformData { _Platformid = "Bench_1", _Upgradeplatformid = "Bench_2" };
            SetField(stage, "upgradeMaterials", new[] { new ItemMaterial("Wood", 2), new ItemMaterial("Nail", 1) });
            SingletonData.CraftPlatformDatabase = ScriptableObject.CreateInstance<CraftPlatformDatabase>();
            SetField(SingletonData.CraftPlatformDatabase, "datas", new List<CraftPlatformData> { stage });
            var bench = Spawn<CraftPlatformBehaviour>("Bench", b =>
            {
                SetField(b, "platformTypeStr", "Bench");
                SetField(b, "_craftPlatformActor", new CraftPlatform { level = 1 });
            });

            // The upgrade dialog's call: Anling's upgrade command starts at once and takes the
            // materials.
            Assert.Equal(CraftResult.Starting, anling.UpgradeCraftPlatform(bench.gameObject, true));
            StandIn.Engine.Run(10);

            Assert.Equal(5, InventoryService.CommonInventory.GetCanProvideCount("Wood"));
            Assert.Equal(1, bench.Level);
        }
    }
}

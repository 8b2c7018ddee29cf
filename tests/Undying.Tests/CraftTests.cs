/*
 * Tests crafting and growing: material checks and withdrawal at a craft bench, food value in cook
 * recipes, disassembly recipe lookup, plant growth and replanting, and a timeline looper for work
 * animations. Each test builds its ScriptableObject databases and systems in memory and fills
 * their serialized fields by reflection. It then loads them in dependency order, with time and
 * difficulty before the plant system. Plant tests set the world's tick directly and call the
 * update themselves instead of running frames.
 */
using System;
using System.Collections.Generic;
using Undying.Actor;
using Undying.Craft;
using Undying.Inventory;
using Undying.Item;
using Undying.Plants;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class CraftTests : EngineTest
    {
        [Fact]
        public void ACraftChecksItsMaterialsInTheTeamInventoryAndTakesThemOnlyWhenAllAreThere()
        {
            LoadItems(new ItemData { _Itemid = "Wood", _Stackable = 10, _Endurance = 100 },
                  new ItemData { _Itemid = "Plank", _Stackable = 10, _Endurance = 100 });
            // One recipe: a Plank from 3 Wood, made only on the Bench_1 platform.
            var recipes = ScriptableObject.CreateInstance<CraftDatabase>();
            SetField(recipes, "datas", new List<CraftDataAsset>
            {
                new CraftDataAsset { _craftId = "Plank", _targetItemId = "Plank", _targetItemNum = 1, _platforms = new[] { "Bench_1" }, _mat1 = "Wood", _mat1Num = 3 },
            });
            SingletonData.CraftDatabase = recipes;
            var levels = ScriptableObject.CreateInstance<LevelSystem>();
            SetField(levels, "config", ScriptableObject.CreateInstance<LevelTotalResourcePointCountConfig>());
            levels.Load();
            var bag = CommonInventory.InventoryFactory.CreateInventory(2, 0);
            GameWorldBase.Instance.commonInventory = bag;
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Wood", 5, 100), out _);
            var bench = new GameObject().AddComponent<CraftPlatformBehaviour>();
            // The bench type Bench and actor level 1 are set to pair with the recipe's Bench_1
            // platform.
            SetField(bench, "platformTypeStr", "Bench");
            SetField(bench, "_craftPlatformActor", new CraftPlatform { level = 1 });
            SetField(bench, "utilizationStages", new CraftPlatformUtilizationStage[0]);
            SetField(bench, "homePowerSoruce", ScriptableObject.CreateInstance<HomePowerSource>());
            // The option list is built before the material checks run.
            bench.GetCraftOptionList();

            // Five wood covers the 3 that one plank needs.
            Assert.True(bench.CheckMaterialsEnough("Plank", 1));
            // Two planks need 6 wood against 5, so the call fails and no wood is taken, as the
            // unchanged count of 5 shows.
            Assert.False(bench.ProvideMaterials("Plank", 2, out _));
            Assert.Equal(5, bag.GetCanProvideCount("Wood"));
            Assert.True(bench.ProvideMaterials("Plank", 1, out var taken));
            // One plank takes exactly 3 wood, leaving 5 - 3 = 2.
            Assert.Equal(3, taken[0].count);
            Assert.Equal(2, bag.GetCanProvideCount("Wood"));
        }

        [Fact]
        public void ACookRecipeNeedsEnoughFoodValueAndMakesOneDishPerWholeShare()
        {
            LoadItems(new ItemData { _Itemid = "Meat", _Itemvalue = 3, _Stackable = 10 },
                  new ItemData { _Itemid = "Soup", _Stackable = 10 });
            var recipe = ScriptableObject.CreateInstance<FoodRecipe>();
            SetField(recipe, "output", new ItemDescription { ItemId = "Soup" });
            SetField(recipe, "totalValueNeed", 4f);
            // The pot holds 3 meat of value 3, 9 in all, and one empty slot.
            var pot = new[] { ItemService.CreateItemInfo("Meat", 3), ItemInfo.Null };

            // At factor 1 the 9 covers the need of 4.
            Assert.True(recipe.CheckCanCraft(pot, 1f));
            var dish = recipe.GetOutput(pot, 1f);
            // 9 / 4 = 2.25, so two whole shares make two soups.
            Assert.Equal(("Soup", 2), (dish.itemId, dish.count));
            // At factor 2.5 the same pot is expected to fall short.
            Assert.False(recipe.CheckCanCraft(pot, 2.5f));
        }

        [Fact]
        public void AnExtraDisassembleRecipeTakesPriorityOverTheDatabaseRow()
        {
            var db = ScriptableObject.CreateInstance<DisassembleDatabase>();
            SetField(db, "datas", new List<DisassembleData>
            {
                new DisassembleData { item_id = "Knife", count_1_1 = 1 },
                new DisassembleData { item_id = "Axe", count_1_1 = 2 },
            });
            // An extra recipe for Knife is set up alongside the database's own Knife row.
            var extra = new RandomDisassembleData();
            SetField(extra, "itemId", "Knife");
            var system = ScriptableObject.CreateInstance<DisassembleSystem>();
            SetField(system, "disassembleDatabase", db);
            SetField(system, "additionalDisassembleDatas", new[] { extra });
            system.Load();

            // The extra recipe wins for Knife; Axe has no extra recipe and still gets its database
            // row with count 2.
            Assert.Same(extra, DisassembleService.GetRecipe("Knife"));
            Assert.Equal(2, ((DisassembleData)DisassembleService.GetRecipe("Axe")).count_1_1);
        }

        [Fact]
        public void PlantsGrowByElapsedShareOfTheirMaturityTimeAndSlowWhenDry()
        {
            var plants = ScriptableObject.CreateInstance<PlantDatabase>();
            // Corn matures in 2 days.
            SetField(plants, "datas", new List<PlantData> { new PlantData { 作物Id = "Corn", 成熟时间天 = 2 } });
            var difficulty = ScriptableObject.CreateInstance<DifficultySystem>();
            SetField(difficulty, "resourceRegrowthSpeedScale", new FloatValueConfigCollection { array = new[] { new FloatValueConfig { value = 1f } } });
            var system = ScriptableObject.CreateInstance<PlantSystem>();
            SetField(system, "difficultySystem", difficulty);
            SetField(system, "plantDatabase", plants);
            var time = ScriptableObject.CreateInstance<GameTimeSystem>();
            time.Load();
            difficulty.Load();
            system.Load();

            var world = GameWorldBase.Instance = new GameWorldBase();
            // Both fields need water: the watered one starts with 30, the dry one has none and a
            // drought growth rate of 0.5.
            var watered = new PlantPlatform { needWatering = true, quantityOfWater = 30, task = new PlantTask { PlantId = "Corn", Planted = true } };
            var dry = new PlantPlatform { needWatering = true, growthRateOfDrought = 0.5f, task = new PlantTask { PlantId = "Corn", Planted = true } };
            world.levels["Farm"] = new Level { actorMap = { [Guid.NewGuid()] = watered, [Guid.NewGuid()] = dry } };
            system.StartRunning();

            // The tick is moved to 86400 / 4 = 21600 and the platforms are updated at once,
            // without running frames.
            world.timeTick = 86400 / 4;
            PlantService.UpdatePlantPlatformImmediately();

            // 0.125 = 0.25 / 2, a quarter of a day out of the 2-day maturity.
            Assert.Equal(0.125f, watered.Progress, 4);
            // The watered field spends 24 of its 30 water in that time, leaving 6.
            Assert.Equal(6f, watered.QuantityOfWater, 3);
            // The dry field grows at half the rate: 0.125 × 0.5 = 0.0625.
            Assert.Equal(0.0625f, dry.Progress, 4);
        }

        [Fact]
        public void AFieldShowsItsCropEveryTimeItIsReplanted()
        {
            var plants = ScriptableObject.CreateInstance<PlantDatabase>();
            SetField(plants, "datas", new List<PlantData> { new PlantData { 作物Id = "Corn", 成熟时间天 = 2, modelPrefab = new UnityEngine.AddressableAssets.AssetReferenceGameObject("Corn.prefab") } });
            SingletonData.PlantDatabase = plants;
            var prefabs = new GameObject("Prefabs");
            // The corn model sits under an inactive parent, as a prefab would, and is registered
            // under the address its crop data names.
            prefabs.SetActive(false);
            var model = new GameObject("Corn");
            model.transform.SetParent(prefabs.transform);
            model.AddComponent<Plant>();
            StandIn.Catalog.Register("Corn.prefab", model);
            var difficulty = ScriptableObject.CreateInstance<DifficultySystem>();
            SetField(difficulty, "resourceRegrowthSpeedScale", new FloatValueConfigCollection { array = new[] { new FloatValueConfig { value = 1f } } });
            var system = ScriptableObject.CreateInstance<PlantSystem>();
            SetField(system, "difficultySystem", difficulty);
            SetField(system, "plantDatabase", plants);
            ScriptableObject.CreateInstance<GameTimeSystem>().Load();
            difficulty.Load();
            system.Load();
            GameWorldBase.Instance = new GameWorldBase();
            system.StartRunning();
            var root = new GameObject("Field");
            // The field is built while inactive and activated only once its serialized fields are
            // filled, so its Awake and OnEnable see them set.
            root.SetActive(false);
            var plantRoot = new GameObject("PlantRoot").transform;
            plantRoot.SetParent(root.transform);
            var field = root.AddComponent<PlantPlatformBehaviour>();
            SetField(field, "plantRoot", plantRoot);
            SetField(field, "dirtClodModel", new GameObject("Clod"));
            SetField(field, "dirtClodReadyModel", new GameObject("ClodReady"));
            Fill(field, root.transform);
            root.SetActive(true);
            // The field is bound to a fresh actor before the first planting.
            field.TryBind(field.Get_NewActor());

            // A dozen plantings in a row: each one shows its crop.
            for (var i = 0; i < 12; i++)
            {
                field.PlayerPlantFinish("Corn", 1);
                StandIn.Engine.Step();
                // One engine frame follows each planting and harvest. After every planting exactly
                // one Plant is expected under the plant root, so harvested crops must neither pile
                // up nor go missing.
                Assert.Single(plantRoot.GetComponentsInChildren<Plant>());
                field.PlayerHarvestFinish();
                StandIn.Engine.Step();
            }
        }

        // A work animation's timeline, three seconds long, looping between its own loop signals at
        // 1 s and 2 s (on the timeline's markers, with no signal track); the work done, the loop
        // stops and the animation jumps to the loop's end.
        [Fact]
        public void StoppingAWorkLoopJumpsToItsEndSignal()
        {
            var loopStart = ScriptableObject.CreateInstance<UnityEngine.Timeline.SignalAsset>();
            var loopEnd = ScriptableObject.CreateInstance<UnityEngine.Timeline.SignalAsset>();
            var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            timeline.markerTrack.CreateMarker<UnityEngine.Timeline.SignalEmitter>(1).asset = loopStart;
            timeline.markerTrack.CreateMarker<UnityEngine.Timeline.SignalEmitter>(2).asset = loopEnd;
            // A three-second clip on a playable track gives the timeline its 3 s length.
            timeline.CreateTrack<UnityEngine.Timeline.PlayableTrack>("Work").CreateClip<UnityEngine.Timeline.ControlPlayableAsset>().duration = 3;
            var player = new GameObject("Work");
            var director = player.AddComponent<UnityEngine.Playables.PlayableDirector>();
            director.playableAsset = timeline;
            var looper = player.AddComponent<TimelineLooper>();
            SetField(looper, "director", director);
            SetField(looper, "loopStart", loopStart);
            SetField(looper, "loopEnd", loopEnd);
            director.Play();
            // The loop starts after Play, and thirty frames then run with the loop on.
            looper.StartLoop();
            StandIn.Engine.Run(30);

            // StopLoop's task is not awaited; the assertions right after it expect the jump to 2 s
            // and the loop flag off at once.
            looper.StopLoop().Forget();

            Assert.Equal(2d, director.time);
            Assert.False(looper.Looping);
        }
    }
}

/*
 * Runs several game systems end to end against the engine. Costumes are saved to and reloaded from
 * the public save, gathered gasoline is counted in statistics, and the RGB settings page switches
 * the Razer controller. A door is repaired from the common inventory, and a cook bench takes food
 * and fuel from both the bag and the home storage box. Systems are created with Load<T>, their
 * serialized fields are filled by reflection, and they are loaded in the order each depends on.
 * TearDown clears the static instances the tests set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniUI;
using Undying.Achievement;
using Undying.Actor;
using Undying.Costumes;
using Undying.Craft;
using Undying.EventBus;
using Undying.GameSystem;
using Undying.Inventory;
using Undying.Item;
using Undying.RGB;
using Undying.Save;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class CostumeGatherRgbCookDoorTests : EngineTest
    {
        protected override void TearDown()
        {
            // These statics outlive a test, so they are reset here; otherwise the next test would
            // see this one's world, save and craft databases.
            GameWorldBase.Instance = null;
            PublicSave.Instance = null;
            SingletonData.CraftDatabase = null;
            SingletonData.CraftPlatformDatabase = null;
        }

        // A fresh install: no public save on disk, so the save system makes a new one.
        void FreshPublicSave()
        {
            Load<LoadSaveSystem>().Load();
            // Both the main file and its backup are deleted and the cached instance dropped, so
            // nothing on disk or in memory can take the place of the new save.
            PlatformFiles.DeleteFile("Public.undying");
            PlatformFiles.DeleteFile("Public.undying.backup");
            PublicSave.Instance = null;
            SaveService.EnsurePublicSaveLoaded();
        }

        [Fact]
        public void ACostumeTriedOnInTheMenuIsWornSavedAndLoadedAgain()
        {
            FreshPublicSave();
            // The catalog maps the address HatPrefab to a plain object, which the costume's
            // AssetReference resolves to.
            StandIn.Catalog.Register("HatPrefab", new GameObject("Hat"));
            var hat = new CostumeInfo();
            SetField(hat, "id", "Hat_01");
            SetField(hat, "prefabAsset", new AssetReference("HatPrefab"));
            var anling = ScriptableObject.CreateInstance<CostumesConfig>();
            SetField(anling, "headInfos", new List<CostumeInfo> { hat });
            var manager = new GameObject().AddComponent<CostumeManager>();
            SetField(manager, "_anlingConfig", anling);
            SetField(manager, "_codyConfig", ScriptableObject.CreateInstance<CostumesConfig>());
            // Init runs after both configs are in place; Cody's config has no costumes.
            manager.Init();
            var agent = new GameObject().AddComponent<CostumeTargetAgent>();
            agent.CharacterType = CostumeCharacterType.Anling;
            agent.HeadParent = agent.transform;
            agent.DefaultHead = new GameObject();

            // The hat is attached and applied to the manager's Anling costumes before saving, so
            // the save holds Hat_01.
            agent.AttachCostume(CostumeType.Head, "Hat_01");
            agent.Apply(manager.AnlingCostumes);
            manager.SaveCharacterCostumes();
            // Clearing the in-memory costumes and the save instance, then loading the save again,
            // makes the later assertions read only what reached the save.
            manager.AnlingCostumes = new CharacterCostumes();
            PublicSave.Instance = null;
            SaveService.EnsurePublicSaveLoaded();
            manager.LoadCharacterCostumes();

            // Hat_01 comes back in both the manager and the agent, and the default head is hidden.
            // Cody was never dressed and keeps the default head id.
            Assert.Equal("Hat_01", manager.AnlingCostumes.HeadId);
            Assert.Equal("Hat_01", agent.AttachedHeadId);
            Assert.False(agent.DefaultHead.activeSelf);
            Assert.Equal(CharacterCostumes.DefaultHeadId, manager.CodyCostumes.HeadId);
        }

        [Fact]
        public void GatheredGasolineIsCountedInTheStatistics()
        {
            // The event bus is loaded first; the save, achievements and statistics follow, and a
            // bare world is installed before any event fires.
            Load<EventBusSystem>().Load();
            FreshPublicSave();
            var achievements = Load<AchievementSystem>();
            // An empty achievement database is set before the achievement system loads.
            SetField(achievements, "database", ScriptableObject.CreateInstance<AchievementDatabase>());
            achievements.Load();
            Load<StatisticsSystem>().Load();
            GameWorldBase.Instance = new GameWorldBase();

            EventService.TriggerAnlingGatherEvent("Item_Material_Gasoline_T01", 4);
            EventService.TriggerCodyGatherEvent("Item_Material_Gasoline_T01", 2);

            // The gathers by Anling (4) and Cody (2) add up in one record: 4 + 2 = 6.
            Assert.Equal(6, StatisticsService.GetRecordValue(StatisticalDataType.CollectGasNum.ToString()));
        }

        // RGB on in the game settings, a Razer device found; the settings page shows one switch a brand.
        [Fact]
        public void RgbIsSwitchedOffAndOnFromTheSettingsPage()
        {
            // The stored Razer preference is cleared, so no earlier run's choice is read back.
            PlayerPrefs.DeleteKey("Razer");
            var rgb = Load<RGBSystem>();
            rgb._enableRGB = true;
            var prefabs = new GameObject();
            // The Razer controller sits under an inactive parent, as a prefab would, so its own
            // Awake does not run in the scene.
            prefabs.SetActive(false);
            var razer = new GameObject();
            razer.transform.SetParent(prefabs.transform);
            SetField(rgb, "prefab_razor", razer.AddComponent<RazorRGBController>());
            rgb.Load();
            var page = new GameObject().AddComponent<RGBSettingPage>();
            SetField(page, "_buttonGroup", page.gameObject.AddComponent<MouseKeyButtonGroup>());
            // Three brand roots, each with the button, hover and switch components the page looks
            // for, and one Text per switch.
            var roots = new GameObject[3];
            for (var i = 0; i < roots.Length; i++)
            {
                roots[i] = new GameObject();
                roots[i].transform.SetParent(page.transform);
                roots[i].AddComponent<Button>();
                roots[i].AddComponent<HorverButton>();
                SetField(roots[i].AddComponent<OptionSwitch>(), "_text", new GameObject().AddComponent<Text>());
            }
            SetField(page, "_optionRGBBrandRoots", roots);

            // Opening the page brings up the Razer API, since RGB is enabled and the Razer
            // controller is set.
            page.OnOpen();
            Assert.True(RazorRGBController.Instance.InitedAPI);
            // A navigation of -1 switches Razer off, shutting the API and storing the off state;
            // the +1 below switches both back on.
            page.OnNavigateButton(-1, 0);
            Assert.False(RazorRGBController.Instance.InitedAPI);
            Assert.False(RGBService.GetRGBBrandState(RGBBrandType.Razer));
            page.OnNavigateButton(1, 0);

            Assert.True(RazorRGBController.Instance.InitedAPI);
            Assert.True(RGBService.GetRGBBrandState(RGBBrandType.Razer));
            // The second of the three roots is expected hidden.
            Assert.False(roots[1].activeSelf);
        }

        // The door is bound to its saved actor as the level loader binds a new one; the repair takes its planks from the bag.
        [Fact]
        public void ABrokenDoorIsRepairedWithItsMaterials()
        {
            LoadItems(new ItemData { _Itemid = "Plank", _Stackable = 10, _Endurance = 100 });
            var bag = CommonInventory.InventoryFactory.CreateInventory(2, 0);
            GameWorldBase.Instance.commonInventory = bag;
            // Three planks go into the two-slot bag; the door asks for two.
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Plank", 3, 100), out _);
            var door = new GameObject().AddComponent<DoorBehaviour>();
            SetField(door, "itemRequipment", new[] { new ItemDescription { ItemId = "Plank", Count = 2 } });
            var fixedModel = new GameObject();
            SetField(door, "fixedState", fixedModel);
            // Right after binding to a new actor the door is unrepaired, so its fixed model stays
            // hidden.
            door.TryBind(door.GetNewActor());
            Assert.False(fixedModel.activeSelf);

            // The repair takes its materials first and only then fixes the door.
            var repair = new FixContext(door, null);
            repair.ProvideMaterials();
            repair.Fix();

            Assert.True(door.HasFixed);
            Assert.True(fixedModel.activeSelf);
            // 3 - 2 = 1 plank is left in the bag.
            Assert.Equal(1, bag.GetCanProvideCount("Plank"));
        }

        // A level-1 cook bench at home: a meat (value 3) makes a soup, each soup burns a wood; one
        // meat is in the bag, one in the home's storage box. The crafts ask the bench for two.
        [Fact]
        public void CookingTwoPortionsTakesTwoPortionsFromTheBagAndTheLevelsStorage()
        {
            LoadItems(new ItemData { _Itemid = "Meat", _Itemvalue = 3, _Stackable = 10, _Endurance = 100 },
                new ItemData { _Itemid = "Soup", _Stackable = 10, _Endurance = 100 },
                new ItemData { _Itemid = "Wood", _Stackable = 10, _Endurance = 100 });
            var levels = ScriptableObject.CreateInstance<LevelSystem>();
            SetField(levels, "config", ScriptableObject.CreateInstance<LevelTotalResourcePointCountConfig>());
            levels.Load();
            // The cached level id is set by reflection, so Home is the level whose storage box the
            // bench can draw on.
            SetField(levels, "_cachedLevelId", "Home");
            var bag = CommonInventory.InventoryFactory.CreateInventory(3, 0);
            GameWorldBase.Instance.commonInventory = bag;
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Meat", 1, 100), out _);
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Wood", 2, 100), out _);
            var shelf = new HomeStorageBoxSlot();
            shelf.SetItem(ItemService.CreateItemInfo("Meat", 1, 100));
            var box = new HomeStorageBox();
            box.slots.Add(shelf);
            // The home level holds a single actor, the storage box with the second meat.
            GameWorldBase.Instance.levels["Home"] = new Level { actorMap = { [Guid.NewGuid()] = box } };
            SingletonData.CraftDatabase = ScriptableObject.CreateInstance<CraftDatabase>();
            SetField(SingletonData.CraftDatabase, "datas", new List<CraftDataAsset>());
            SingletonData.CraftPlatformDatabase = ScriptableObject.CreateInstance<CraftPlatformDatabase>();
            SetField(SingletonData.CraftPlatformDatabase, "datas", new List<CraftPlatformData> { new CraftPlatformData { _Platformid = "craft_platform_food_1" } });
            var soup = ScriptableObject.CreateInstance<FoodRecipe>();
            SetField(soup, "output", new ItemDescription { ItemId = "Soup" });
            SetField(soup, "totalValueNeed", 3f);
            SetField(soup, "fuelCount", 1);
            var bench = new GameObject().AddComponent<CookPlatformBehaviour>();
            SetField(bench, "cookableItems", new[] { "Meat" });
            SetField(bench, "foodRecipes", new CookRecipeBase[] { soup });
            SetField(bench, "fuelItem", new ItemDescription { ItemId = "Wood" });
            // Four empty models and an empty stage list fill the bench's display fields.
            SetField(bench, "models", new[] { new GameObject(), new GameObject(), new GameObject(), new GameObject() });
            SetField(bench, "utilizationStages", new CraftPlatformUtilizationStage[0]);
            bench.TryBind(new CookPlatform { Level = 1 });
            bench.SetRecipe(RecipeType.Cook);
            // The bench is set to cook, and SendMaterialToCraftArea is called before any materials
            // are asked for.
            bench.SendMaterialToCraftArea(0, true);
            ICraftPlatform platform = bench;

            // Two soups need 2 × 3 = 6 food value, which is two meats, plus two woods at one fuel
            // each. One meat comes from the bag and one from the storage box.
            Assert.True(platform.ProvideMaterials("Soup", 2, out var taken));
            Assert.Equal(new[] { ("Meat", 2), ("Wood", 2) }, taken.Select(x => (x.itemId, x.count)));
            // Bag meat, shelf meat and bag wood are all used up.
            Assert.Equal((0, 0, 0), (bag.GetCanProvideCount("Meat"), shelf.GetCount(), bag.GetCanProvideCount("Wood")));
            // The bench then gives out two soups for the two portions.
            Assert.Equal(2, platform.GetGivePlayerNormalItem("Soup", 2).Length);
        }
    }
}

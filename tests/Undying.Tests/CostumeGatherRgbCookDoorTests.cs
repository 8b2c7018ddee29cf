using System;
using System.Collections.Generic;
using Undying.Achievement;
using Undying.Actor;
using Undying.Costumes;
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
using MiniUI;
using Xunit;

namespace Undying.Tests
{
    public class CostumeGatherRgbCookDoorTests : EngineTest, IDisposable
    {
        readonly List<GameSystemBase> systems = new List<GameSystemBase>();

        T Load<T>() where T : GameSystemBase
        {
            var system = ScriptableObject.CreateInstance<T>();
            systems.Add(system);
            return system;
        }

        void IDisposable.Dispose()
        {
            foreach (var system in systems) system.Unload();
            EventService.TriggerImpl = null;
            EventService.RegisterImpl = null;
            EventService.UnregisterImpl = null;
            GameWorldBase.Instance = null;
            PublicSave.Instance = null;
            Dispose();
        }

        // A fresh install: no public save on disk, so the save system makes a new one.
        void FreshPublicSave()
        {
            Load<LoadSaveSystem>().Load();
            PlatformFiles.DeleteFile("Public.undying");
            PlatformFiles.DeleteFile("Public.undying.backup");
            PublicSave.Instance = null;
            SaveService.EnsurePublicSaveLoaded();
        }

        [Fact]
        public void ACostumeTriedOnInTheMenuIsWornSavedAndLoadedAgain()
        {
            FreshPublicSave();
            StandIn.Catalog.Register("HatPrefab", new GameObject("Hat"));
            var hat = new CostumeInfo();
            SetField(hat, "id", "Hat_01");
            SetField(hat, "prefabAsset", new AssetReference("HatPrefab"));
            var anling = ScriptableObject.CreateInstance<CostumesConfig>();
            SetField(anling, "headInfos", new List<CostumeInfo> { hat });
            var manager = new GameObject().AddComponent<CostumeManager>();
            SetField(manager, "_anlingConfig", anling);
            SetField(manager, "_codyConfig", ScriptableObject.CreateInstance<CostumesConfig>());
            manager.Init();
            var agent = new GameObject().AddComponent<CostumeTargetAgent>();
            agent.CharacterType = CostumeCharacterType.Anling;
            agent.HeadParent = agent.transform;
            agent.DefaultHead = new GameObject();

            agent.AttachCostume(CostumeType.Head, "Hat_01");
            agent.Apply(manager.AnlingCostumes);
            manager.SaveCharacterCostumes();
            manager.AnlingCostumes = new CharacterCostumes();
            PublicSave.Instance = null;
            SaveService.EnsurePublicSaveLoaded();
            manager.LoadCharacterCostumes();

            Assert.Equal("Hat_01", manager.AnlingCostumes.HeadId);
            Assert.Equal("Hat_01", agent.AttachedHeadId);
            Assert.False(agent.DefaultHead.activeSelf);
            Assert.Equal(CharacterCostumes.DefaultHeadId, manager.CodyCostumes.HeadId);
        }

        [Fact]
        public void GatheredGasolineIsCountedInTheStatistics()
        {
            Load<EventBusSystem>().Load();
            FreshPublicSave();
            var achievements = Load<AchievementSystem>();
            SetField(achievements, "database", ScriptableObject.CreateInstance<AchievementDatabase>());
            achievements.Load();
            Load<StatisticsSystem>().Load();
            GameWorldBase.Instance = new GameWorldBase();

            EventService.TriggerAnlingGatherEvent("Item_Material_Gasoline_T01", 4);
            EventService.TriggerCodyGatherEvent("Item_Material_Gasoline_T01", 2);

            Assert.Equal(6, StatisticsService.GetRecordValue(StatisticalDataType.CollectGasNum.ToString()));
        }

        // RGB on in the game settings, a Razer device found; the settings page shows one switch a brand.
        [Fact]
        public void RgbIsSwitchedOffAndOnFromTheSettingsPage()
        {
            PlayerPrefs.DeleteKey("Razer");
            var rgb = Load<RGBSystem>();
            rgb._enableRGB = true;
            var prefabs = new GameObject();
            prefabs.SetActive(false);
            var razer = new GameObject();
            razer.transform.SetParent(prefabs.transform);
            SetField(rgb, "prefab_razor", razer.AddComponent<RazorRGBController>());
            rgb.Load();
            var page = new GameObject().AddComponent<RGBSettingPage>();
            SetField(page, "_buttonGroup", page.gameObject.AddComponent<MouseKeyButtonGroup>());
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

            page.OnOpen();
            Assert.True(RazorRGBController.Instance.InitedAPI);
            page.OnNavigateButton(-1, 0);
            Assert.False(RazorRGBController.Instance.InitedAPI);
            Assert.False(RGBService.GetRGBBrandState(RGBBrandType.Razer));
            page.OnNavigateButton(1, 0);

            Assert.True(RazorRGBController.Instance.InitedAPI);
            Assert.True(RGBService.GetRGBBrandState(RGBBrandType.Razer));
            Assert.False(roots[1].activeSelf);
        }

        // The door is bound to its saved actor as the level loader binds a new one; the repair takes its planks from the bag.
        [Fact]
        public void ABrokenDoorIsRepairedWithItsMaterials()
        {
            LoadItems(new ItemData { _Itemid = "Plank", _Stackable = 10, _Endurance = 100 });
            var bag = CommonInventory.InventoryFactory.CreateInventory(2, 0);
            GameWorldBase.Instance.commonInventory = bag;
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Plank", 3, 100), out _);
            var door = new GameObject().AddComponent<DoorBehaviour>();
            SetField(door, "itemRequipment", new[] { new ItemDescription { ItemId = "Plank", Count = 2 } });
            var fixedModel = new GameObject();
            SetField(door, "fixedState", fixedModel);
            door.TryBind(door.GetNewActor());
            Assert.False(fixedModel.activeSelf);

            var repair = new FixContext(door, null);
            repair.ProvideMaterials();
            repair.Fix();

            Assert.True(door.HasFixed);
            Assert.True(fixedModel.activeSelf);
            Assert.Equal(1, bag.GetCanProvideCount("Plank"));
        }
    }
}

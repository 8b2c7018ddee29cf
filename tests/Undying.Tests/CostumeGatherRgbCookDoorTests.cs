using System;
using System.Collections.Generic;
using Undying.Achievement;
using Undying.Costumes;
using Undying.EventBus;
using Undying.GameSystem;
using Undying.Save;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.AddressableAssets;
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
    }
}

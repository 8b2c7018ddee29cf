/*
 * Tests tracking of goals and a storage box upgrade. LoadTrack wires up the event bus, the HUD tip
 * that shows track notifications, a one-entry craft platform table and the track system. It stores
 * the system, its TrackService and the tip's Text in fields that the tests drive through
 * EventService triggers and static track calls. The storage test builds its own bag, level system
 * and box, and runs an UpgradeContext twice to show a cost paid and then refused. TearDown clears
 * the static UI, table and world these tests set.
 */
using System.Collections.Generic;
using Undying.GameData;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class ProgressTests : EngineTest
    {
        /// <summary>
        /// These three fields are set only by LoadTrack, so a test must call it before reading
        /// them.
        /// </summary>
        TrackProgressSystem track;
        TrackService trackService;
        Text tipText;

        // Track system loaded on the event bus, the HUD tip registering the tip hook; P1 upgrades to P2.
        void LoadTrack()
        {
            // The event bus is loaded first, so the bus exists before the track system loads and
            // before the tests call EventService.Trigger.
            Load<EventBus.EventBusSystem>().Load();
            var ui = new GameObject().AddComponent<GameUI>();
            SetField(ui, "tipCanvas", new GameObject().AddComponent<Canvas>());
            var hud = new GameObject();
            // The HUD object stays inactive until its tip's fields are set, then is activated with
            // them in place.
            hud.SetActive(false);
            hud.AddComponent<Canvas>();
            var tip = hud.AddComponent<HUD_Tip>();
            tipText = new GameObject().AddComponent<Text>();
            SetField(tip, "tipText", tipText);
            SetField(tip, "tipRoot", new GameObject());
            SetField(tip, "hudTipCommand", ScriptableObject.CreateInstance<StringEvent>());
            hud.SetActive(true);

            SingletonData.CraftPlatformDatabase = ScriptableObject.CreateInstance<CraftPlatformDatabase>();
            SetField(SingletonData.CraftPlatformDatabase, "datas",
                new List<CraftPlatformData> { new CraftPlatformData { _Platformid = "P1", _Upgradeplatformid = "P2" } });
            // A plain GameWorldBase is enough here, because the track tests use no story-mode
            // world features.
            GameWorldBase.Instance = new GameWorldBase();
            trackService = ScriptableObject.CreateInstance<TrackService>();
            track = Load<TrackProgressSystem>();
            // The upgrade event is named CraftPlatformUpgraded, the same name the second test
            // triggers with Cody and Anling as senders.
            var upgradeEvent = ScriptableObject.CreateInstance<StringConstant>();
            upgradeEvent.Value = "CraftPlatformUpgraded";
            SetField(track, "upgradeEvent", upgradeEvent);
            SetField(track, "trackService", trackService);
            track.Load();
        }

        protected override void TearDown()
        {
            // These statics are assigned during the tests, so they are reset for the next one.
            GameUI.Instance = null;
            SingletonData.CraftPlatformDatabase = null;
            GameWorldBase.Instance = null;
        }

        [Fact]
        public void BenchUpgradeTrackCompletesOnlyWhenThePlatformReachesItsNextLevel()
        {
            LoadTrack();
            track.TrackBenchUpgrade("P1");
            // Starting a track shows the notification key in the tip text. The text is the raw
            // key, with no translation.
            Assert.Equal("UI_Trackit_Notification", tipText.text);

            // An upgrade event naming P1 itself leaves the track running. Only P2, P1's upgrade
            // target in the table, finishes it.
            EventService.Trigger("UpgradePlateform", "P1");
            Assert.IsType<UpgradeTracking>(TrackProgressSystem.CurrentTrack);

            EventService.Trigger("UpgradePlateform", "P2");
            Assert.Null(TrackProgressSystem.CurrentTrack);
            Assert.True(track.IsFinished);
        }

        // Another bench upgraded, by Cody (who names it) or by Anling (who names none): the
        // track on P1 stays.
        [Fact]
        public void AnotherBenchsUpgradeLeavesTheBenchUpgradeTrack()
        {
            LoadTrack();
            track.TrackBenchUpgrade("P1");

            // Q2 and R2 are not P2, so neither event form completes or replaces the P1 track,
            // whether a platform id or an empty string is given.
            EventService.Trigger("UpgradePlateform", "Q2");
            EventService.Trigger("CraftPlatformUpgraded", "Cody", "Q2");
            EventService.Trigger("UpgradePlateform", "R2");
            EventService.Trigger("CraftPlatformUpgraded", "Anling", string.Empty);

            Assert.Equal("P1", Assert.IsType<UpgradeTracking>(TrackProgressSystem.CurrentTrack).PlatformId);
        }

        [Fact]
        public void SkillTrackIsRecognisedAndAnEmptyIdCancelsItUnfinished()
        {
            LoadTrack();
            // The skill track is started through the static TrackService call but checked on the
            // instance the track system was given.
            TrackService.TrackSkillUnlockCondition("Skill1");
            Assert.True(trackService.CheckIsTrackingSkill("Skill1"));
            Assert.False(trackService.CheckIsTrackingSkill("Skill2"));

            TrackService.TrackSkillUnlockCondition("");
            Assert.Null(TrackProgressSystem.CurrentTrack);
            // IsFinished stays false, which tells the empty-id cancel apart from completing the
            // track.
            Assert.False(track.IsFinished);
            Assert.False(trackService.CheckIsTrackingSkill("Skill1"));
        }
        // Inventory and level systems joined as in the craft tests (LoadItems); each level costs one more Wood.
        [Fact]
        public void StorageBoxUpgradeTakesTheLevelCostFromTheBagAndAddsSlots()
        {
            LoadItems(new ItemData { _Itemid = "Wood", _Stackable = 20, _Endurance = 100 });
            var levels = ScriptableObject.CreateInstance<LevelSystem>();
            SetField(levels, "config", ScriptableObject.CreateInstance<LevelTotalResourcePointCountConfig>());
            levels.Load();
            // The bag is assigned to the world created by LoadItems, and the upgrade draws its
            // Wood from it.
            var bag = CommonInventory.InventoryFactory.CreateInventory(2, 0);
            GameWorldBase.Instance.commonInventory = bag;
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Wood", 4, 100), out _);

            var cost = ScriptableObject.CreateInstance<StorageBoxUpgradeData>();
            // The base cost is 2 Wood, and each level adds one more. Traced: level 0 to 1 costs 2
            // of the 4, leaving 2. Level 1 to 2 would cost 3, which the bag can't supply.
            SetField(cost, "baseMaterials", new List<ItemMaterial> { new ItemMaterial("Wood", 2) });
            var box = new GameObject().AddComponent<StorageBoxBehaviour>();
            var actor = new HomeStorageBox();
            // The two starting slots match defaultSlotCount 2, and one level with extraSlotEachLv
            // 1 makes 3.
            actor.slots.AddRange(new[] { new HomeStorageBoxSlot(), new HomeStorageBoxSlot() });
            SetField(box, "storageBox", actor);
            SetField(box, "upgradeData", cost);
            SetField(box, "defaultSlotCount", 2);
            SetField(box, "extraSlotEachLv", 1);
            var upgrade = new UpgradeContext(box, null);

            // ProvideMaterials takes the cost from the bag and reports whether it could. Upgrade
            // then raises the level and adds the slot.
            Assert.True(upgrade.ProvideMaterials());
            upgrade.Upgrade();
            Assert.Equal(2, bag.GetCanProvideCount("Wood"));
            Assert.Equal(1, actor.currentLevel);
            Assert.Equal(3, actor.slots.Count);
            // Of the 2 Wood spent, the box records 1 to return if it is broken.
            Assert.Equal(1, actor.returnMaterialsWhenBroken[0].count);

            // The refused second payment leaves the bag untouched at 2 Wood.
            Assert.False(upgrade.ProvideMaterials());
            Assert.Equal(2, bag.GetCanProvideCount("Wood"));
        }
    }
}

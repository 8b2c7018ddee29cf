using System.Collections.Generic;
using Undying.EventBus;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Storyline;
using Undying.World;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Undying.Tests
{
    public class EquipmentBarTests : PlayerLevelTest
    {
        // The equipment bar as its prefab gives it: six slots, each with its click script and arrow
        // tip and a broken mark holding its own text, and the bag's equip and eat interacts.
        static void EquipmentBar()
        {
            var bar = new GameObject("HUD_Equipment");
            bar.SetActive(false);
            var slots = new UIItemSlot[6];
            var scripts = new QuickEquipmentSlot[6];
            for (var i = 0; i < 6; i++)
            {
                var slot = new GameObject("Slot" + i);
                slot.transform.SetParent(bar.transform);
                scripts[i] = slot.AddComponent<QuickEquipmentSlot>();
                SetField(scripts[i], "arrow", new GameObject("Arrow"));
                slots[i] = QuestFriendshipDifficultyMeleeTradeCostumeTests.WithParts<UIItemSlot>(slot);
                SetField(slots[i], "spriteEquip", new Sprite[2]);
                slot.transform.Find("brokenMark").gameObject.AddComponent<Text>();
            }
            var hud = bar.AddComponent<HUD_Equipment>();
            SetField(hud, "equipmentSlots", slots);
            SetField(hud, "equipmentSlotScripts", scripts);
            SetField(hud, "itemInteracts", new ItemInteractBase[]
                { bar.AddComponent<EquipInteract>(), bar.AddComponent<CodyEatFoodInteract>(), bar.AddComponent<AnlingEatFoodInteract>() });
            SetField(hud, "canvasGroup", bar.AddComponent<CanvasGroup>());
            bar.SetActive(true);
        }

        // A knife in the bar's first slot and two apples in its second, the opening's cheesecloth
        // tasks done in the save and Anling hungry: key 1 puts the knife in her hand, key 2 has
        // her eat an apple.
        [Fact]
        public void KeysOneAndTwoUseTheItemsOfTheirOwnSlots()
        {
            var anling = BarWithAKnifeAndTwoApples();

            KeysAndMenusTests.Press("1");
            Assert.NotNull(anling.RightHandEquipment);
            KeysAndMenusTests.Press("2");
            Assert.Equal(1, InventoryService.CommonInventory.GetCanProvideCount("Apple"));
        }

        // Both of them can eat the apple: key 2 feeds Anling, the main player, not Cody.
        [Fact]
        public void TheBarFeedsTheMainPlayerFirst()
        {
            BarWithAKnifeAndTwoApples();

            KeysAndMenusTests.Press("2");

            Assert.Equal(60, AnlingService.GetAttributeValue("Hunger"));
        }

        AnlingMainCharacterController BarWithAKnifeAndTwoApples()
        {
            Load<EventBusSystem>();
            Load<PauseSystem>();
            var weapons = ScriptableObject.CreateInstance<WeaponDatabase>();
            SetField(weapons, "datas", new List<WeaponData> { new WeaponData { WeaponId = "Knife" } });
            SingletonData.WeaponDatabase = weapons;
            StandIn.Catalog.Register("Assets/_GameAssets/Groups/Item/ItemPrefabs/Prefab_Item_Weapon_Knife.prefab", new GameObject());
            var (anling, _) = SpawnPlayers(a => SetField(a, "weaponDatabase", weapons),
                new ItemData { _Itemid = "Item_Weapon_Knife", _Stackable = 1, _Endurance = 100, ExtTypes = new[] { ExtType.canequip_weapon } },
                new ItemData { _Itemid = "Apple", _Stackable = 5, ExtTypes = new[] { ExtType.Food } });
            // The level's first frames: the systems below start on the frame loop, as in the game
            // (the storyline's start keeps waiting there for the singleton scene).
            StandIn.Engine.Run(10);
            var foods = ScriptableObject.CreateInstance<FoodDatabase>();
            SetField(foods, "foods", new List<FoodData> { new FoodData { FoodId = "Apple", Satiety = 10 } });
            SetField(InventorySystem.Instance, "foodDatabase", SingletonData.FoodDatabase = foods);
            SetField(CharacterAttributeSystem.Instance, "foodDatabase", foods);
            StandIn.Catalog.Register("ItemIcons", new UnityEngine.U2D.SpriteAtlas());
            SetField(InventorySystem.Instance, "itemIconAtlas", new UnityEngine.AddressableAssets.AssetReference("ItemIcons"));
            Fill(InventorySystem.Instance, null);
            var opening = ScriptableObject.CreateInstance<QuestGraph>();
            opening.questId = "Opening";
            var tasks = new Dictionary<string, TaskSaveData>();
            foreach (var task in new[] { "TaskID_SceneBehavior_GameBeginningMakeCheesecloth", "TaskID_SceneBehavior_GameBeginningUseCheesecloth" })
            {
                opening.AddNode(new WaitTriggerTaskNode { taskId = task });
                tasks[task] = new TaskSaveData { state = (int)QuestState.Finished };
            }
            var storylineGraph = ScriptableObject.CreateInstance<StorylineGraph>();
            storylineGraph.AddNode(new QuestNode { questGraph = opening });
            GameWorldBase.Instance.storyline = new StorylineSaveData { quests = { ["Opening"] = new QuestSaveData { tasks = tasks } } };
            GameWorldBase.Instance.commonInventory = CommonInventory.InventoryFactory.CreateInventory(6, 0);
            GameWorldBase.Instance.dicoveredItem = new Dictionary<string, bool>();
            Load<StorylineSystem>(s => SetField(s, "storylineGraph", storylineGraph)).StartRunning();
            InventorySystem.Instance.StartRunning();
            EquipmentBar();
            anling.TryReceiveItem(ItemService.CreateItemInfo("Item_Weapon_Knife", 1, 100), out _);
            anling.TryReceiveItem(ItemService.CreateItemInfo("Apple", 2), out _);
            AnlingService.SetAttributeValue("Hunger", 50);
            return anling;
        }
    }
}

/*
 * Tests of the shared item bag: filling stacks up to each item's limit, refusing receives whole or
 * taking them in part, and taking amounts across stacks. They also cover the world's stack scale,
 * the food attributes shown for an item, and takes that span the bag, home storage boxes and item
 * groups. Every test starts from Bag, which loads an item database of two food items into new
 * difficulty and inventory systems and a new world. Tests that go through InventoryService also
 * make that bag the world's common inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class ItemTests : EngineTest
    {
        // Joins the item database and stack scale the way the program does: the inventory and
        // difficulty systems register the service hooks on load.
        static CommonInventory Bag(int slots, float stackScale = 1f)
        {
            // Apple's stack limit of 5 drives the stacking examples below, and Knife's limit of 1
            // makes it the item that does not stack.
            var db = ScriptableObject.CreateInstance<ItemDatabase>();
            SetField(db, "items", new List<ItemData>
            {
                new ItemData { _Itemid = "Apple", _Stackable = 5, _Endurance = 100, ExtTypes = new[] { ExtType.ExtTypes_Food } },
                new ItemData { _Itemid = "Knife", _Stackable = 1, _Endurance = 100, ExtTypes = new[] { ExtType.ExtTypes_Food } },
            });
            var difficulty = ScriptableObject.CreateInstance<DifficultySystem>();
            // A single scale entry; with 2, the Apple limit doubles from 5 to 10 in
            // TheWorldStackScaleRaisesTheStackLimit, while the knife's limit of 1 stays 1.
            SetField(difficulty, "stackCountScale", new FloatValueConfigCollection { array = new[] { new FloatValueConfig { value = stackScale } } });
            var inventory = ScriptableObject.CreateInstance<InventorySystem>();
            SetField(inventory, "itemDatabase", db);
            SetField(inventory, "difficultySystem", difficulty);
            difficulty.Load();
            inventory.Load();
            // Each call replaces the world, so no test sees another test's bag or levels.
            GameWorldBase.Instance = new GameWorldBase();
            return CommonInventory.InventoryFactory.CreateInventory(slots, 0);
        }

        /// <summary>
        /// Slot counts in slot order, with 0 for an empty slot, so an assertion can compare the
        /// whole layout at once.
        /// </summary>
        static int[] Counts(CommonInventory bag)
        {
            var counts = new int[bag.SlotCount];
            for (var i = 0; i < counts.Length; i++) counts[i] = bag.GetSlot(i).Count;
            return counts;
        }

        [Fact]
        public void ReceivedItemsFillAStackToItsLimitAndSpillIntoTheNextSlot()
        {
            var bag = Bag(3);

            // The 7 apples fill slot 0 to 5 and leave 2 in slot 1; the next 4 top slot 1 up to 5
            // and spill 1 into slot 2.
            Assert.True(bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Apple", 7, 100), out _));
            Assert.True(bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Apple", 4, 100), out _));

            Assert.Equal(new[] { 5, 5, 1 }, Counts(bag));
            Assert.Equal(11, bag.GetCanProvideCount("Apple"));
        }

        [Fact]
        public void AReceiveThatDoesNotFitIsRefusedWholeAndUnknownOrUnstackableItemsTakeNoRoom()
        {
            var bag = Bag(2);
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Apple", 3, 100), out _);

            // The room left is 2 in slot 0 plus 5 in the empty slot 1, 7 in all, so 8 apples are
            // refused and none are placed.
            Assert.False(bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Apple", 8, 100), out _));
            Assert.Equal(new[] { 3, 0 }, Counts(bag));
            // Only slot 1 is free and a knife stacks to 1, so one fits; an id missing from the
            // database gets 0.
            Assert.Equal(1, bag.GetCanReceiveCount("Knife"));
            Assert.Equal(0, bag.GetCanReceiveCount("Nothing"));
        }

        [Fact]
        public void TheWorldStackScaleRaisesTheStackLimit()
        {
            var bag = Bag(1, 2f);

            Assert.Equal(10, bag.GetStackCount("Apple"));
            Assert.Equal(1, bag.GetStackCount("Knife"));
        }

        [Fact]
        public void ReceivingAsMuchAsPossibleReturnsWhatDidNotFit()
        {
            var bag = Bag(2);

            // The two slots take 10 of the 13 apples; the 3 that did not fit come back in rest.
            bag.ReceiveItemAsMuchAsPossibleDirectly(ItemService.CreateItemInfo("Apple", 13, 100), out var rest);

            Assert.Equal(new[] { 5, 5 }, Counts(bag));
            Assert.Equal(3, rest.count);
        }

        [Fact]
        public void ProvidingTakesFromSeveralStacksAndFailsUntouchedWhenShort()
        {
            var bag = Bag(2);
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Apple", 5, 100), out _);
            // Slot 0 is already full at 5, so these 2 worn apples go to slot 1.
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Apple", 2, 40), out _);

            // 8 is more than the 7 held, so the take fails and both slots keep their counts; the
            // later take of 6 has to draw on both slots, leaving 1.
            Assert.False(bag.TryProvideItem("Apple", 8, out _));
            Assert.Equal(new[] { 5, 2 }, Counts(bag));

            Assert.True(bag.TryProvideItem("Apple", 6, out var taken));
            Assert.Equal(6, taken.count);
            Assert.Equal(1, bag.GetCanProvideCount("Apple"));
        }

        [Fact]
        public void WornApplesStackAtTheirOwnEndurance()
        {
            var bag = Bag(1);

            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Apple", 2, 40), out _);

            // The slot keeps the endurance of 40 given when the item was made, not the 100 in the
            // database.
            Assert.Equal(40f, bag.GetSlot(0).GetEndurance());
        }

        // The item panel's food handler as its asset comes, with its default list of shown attributes.
        [Fact]
        public void AnAppleShowsTheHpHungerThirstAndVirusItGives()
        {
            Bag(1);
            var foods = ScriptableObject.CreateInstance<FoodDatabase>();
            SetField(foods, "foods", new List<FoodData> { new FoodData { FoodId = "Apple", HP = 1, Satiety = 2, WaterContent = 3, ContructVirus = 4 } });
            var handler = ScriptableObject.CreateInstance<FoodAttributeHandler>();
            SetField(handler, "foodDatabase", foods);
            var center = ScriptableObject.CreateInstance<ItemAttributeHandleCenter>();
            SetField(center, "handlers", new List<ItemPropertyHandlerBase> { handler });

            var shown = center.GetAttributes("Apple");

            // The food's HP, Satiety, WaterContent and ContructVirus fields come back as Hp,
            // Hunger, Thirsty and Virus, in that order, with the values 1 to 4.
            Assert.Equal(new[] { ("Hp", 1f), ("Hunger", 2f), ("Thirsty", 3f), ("Virus", 4f) }, shown.Select(x => (x.attributeId, x.value)));
        }

        // Apples spread over the bag and a storage box on each home floor, none of which holds
        // them all; the take searches both floors.
        [Fact]
        public void AnAmountSpreadOverTheBagAndBothHomeFloorsIsTakenFromAll()
        {
            var bag = Bag(1);
            GameWorldBase.Instance.commonInventory = bag;
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Apple", 1, 100), out _);
            var floors = new[] { "AnLing_House_L1", "AnLing_House_L2" };
            var shelves = new List<HomeStorageBoxSlot>();
            foreach (var floor in floors)
            {
                var shelf = new HomeStorageBoxSlot();
                shelf.SetItem(ItemService.CreateItemInfo("Apple", 2, 100));
                var box = new HomeStorageBox();
                box.slots.Add(shelf);
                shelves.Add(shelf);
                // Each floor's level holds one storage box under a fresh Guid in its actor map, so
                // the take can reach the boxes through the level ids it is given.
                GameWorldBase.Instance.levels[floor] = new Level { actorMap = { [Guid.NewGuid()] = box } };
            }

            // 1 apple in the bag and 2 on each floor make exactly 5, so a take of 5 succeeds only
            // by emptying all three places.
            Assert.True(InventoryService.TryProvideInventoryItem("Apple", 5, floors, out var taken));

            Assert.Equal(5, taken.count);
            Assert.Equal((0, 0, 0), (bag.GetCanProvideCount("Apple"), shelves[0].GetCount(), shelves[1].GetCount()));
        }

        // An amount of a group that the bag holds only in total, one unit of each of its items.
        [Fact]
        public void AGroupAmountIsTakenFromSeveralItemsOfTheGroup()
        {
            var bag = Bag(2);
            GameWorldBase.Instance.commonInventory = bag;
            var groups = ScriptableObject.CreateInstance<ItemGroupDatabase>();
            groups.groups = new[] { new ItemGroupDatabase.ItemGroup { groupId = "Supplies", itemList = new[] { "Apple", "Knife" } } };
            // The group database is set on the inventory system instance that the Bag call loaded.
            SetField(InventorySystem.Instance, "itemGroupDatabase", groups);
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Apple", 1, 100), out _);
            bag.TryReceiveItemDirectly(ItemService.CreateItemInfo("Knife", 1, 100), out _);
            Assert.Equal(2, InventoryService.GetInventoryItemCountWithGroupId("Supplies"));

            // Neither item alone holds 2, so the take draws one apple and one knife, and both
            // slots end up empty.
            var taken = InventoryService.ProvideInventoryGroupItem("Supplies", 2);

            Assert.Equal(new[] { ("Apple", 1), ("Knife", 1) }, taken.Select(x => (x.itemId, x.count)).OrderBy(x => x.itemId));
            Assert.Equal(new[] { 0, 0 }, Counts(bag));
        }
    }
}

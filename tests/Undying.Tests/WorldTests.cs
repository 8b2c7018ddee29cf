using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class WorldTests : EngineTest
    {
        [Fact]
        public void BaseMapPutsHomeInTheMiddleAndThreeBuildingsTwoCellsAwayInDifferentDirections()
        {
            var generator = ScriptableObject.CreateInstance<MapGenerator>();
            Random.InitState(7);

            var map = generator.CreateBaseMap();

            Assert.Equal("Location_Home", map.GetCell(12, 12));
            var cells = new[] { map.FindCell("Location_Farm"), map.FindCell("Location_City"), map.FindCell("Location_Supermarket") };
            foreach (var cell in cells)
            {
                Assert.True(cell.HasValue);
                Assert.Equal(2f, Vector2Int.Distance(cell.Value, new Vector2Int(12, 12)));
            }
            Assert.NotEqual(cells[0], cells[1]);
            Assert.NotEqual(cells[1], cells[2]);
            Assert.NotEqual(cells[0], cells[2]);
        }

        [Fact]
        public void MapGenerationPlacesEachLocationInItsRingAndTheSameSeedGivesTheSameMap()
        {
            var generator = ScriptableObject.CreateInstance<MapGenerator>();
            SetField(generator, "locationList", new[] { "Location_Forest", "Location_Factory" });
            SetField(generator, "conditions", new MapGenerator.ConditionBase[]
            {
                new MapGenerator.DistanceCondition { locationA = "Location_Home", locationB = "Location_Forest" },
                new MapGenerator.DistanceCondition { locationA = "Location_Forest", locationB = "Location_Factory" }
            });
            SetField(generator, "dungeonCircleSizeConfigs", new System.Collections.Generic.List<MapGenerator.LocationDungeonCircleSizeConfig>());

            var first = generator.Generate(42);
            var forest = first.FindCell("Location_Forest");
            var factory = first.FindCell("Location_Factory");
            var second = generator.Generate(42);

            Assert.True(forest.HasValue && factory.HasValue);
            Assert.InRange(Ring(forest.Value, new Vector2Int(12, 12)), 3, 7);
            Assert.InRange(Ring(forest.Value, factory.Value), 3, 7);
            Assert.Equal(forest, second.FindCell("Location_Forest"));
            Assert.Equal(factory, second.FindCell("Location_Factory"));
        }

        // Candidates are taken from a square ring around the other location.
        static int Ring(Vector2Int a, Vector2Int b) => Mathf.Max(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y));

        [Fact]
        public void AFelledTreeRegrowsOnlyInRainAfterItsRespawnTime()
        {
            var tree = new Tree { hp = 0, maxHp = 5, growWhenRaining = true, dontRespawnUntil = 100 };
            var regrown = 0;
            tree.RegrowAction += () => regrown++;

            tree.Grow(10, 50, true, 1f);
            Assert.Equal(0, tree.hp);
            tree.Grow(10, 200, false, 1f);
            Assert.Equal(0, tree.hp);
            tree.Grow(10, 200, true, 1f);
            Assert.Equal(5, tree.hp);
            Assert.Equal(1, regrown);
        }
    }
}

/*
 * Checks world generation and world objects: the fixed base map and ring-based generated maps, the
 * prototype random map rebuilt by key presses, tree regrowth, noon drift spawning, a crate loaded
 * broken, and brightness driven by the day/night cycle. Most tests build their objects by hand,
 * set private fields by reflection, then run engine frames before asserting. Tests that assign a
 * story-mode world leave it in the shared GameWorldBase.Instance, which TearDown clears.
 */
using Undying.Actor;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Undying.Tests
{
    public class WorldTests : EngineTest
    {
        protected override void TearDown()
        {
            // Cleared after every test, because several tests assign a new world and the next test
            // must not inherit it.
            GameWorldBase.Instance = null;
        }

        [Fact]
        public void BaseMapPutsHomeInTheMiddleAndThreeBuildingsTwoCellsAwayInDifferentDirections()
        {
            var generator = ScriptableObject.CreateInstance<MapGenerator>();
            // Seeds Unity's global random generator, so the base map's random choices repeat on
            // every run.
            Random.InitState(7);

            var map = generator.CreateBaseMap();

            Assert.Equal("Location_Home", map.GetCell(12, 12));
            var cells = new[] { map.FindCell("Location_Farm"), map.FindCell("Location_City"), map.FindCell("Location_Supermarket") };
            foreach (var cell in cells)
            {
                Assert.True(cell.HasValue);
                // Vector2Int.Distance is Euclidean, so exactly 2 means two cells straight along an
                // axis, such as (14, 12) or (12, 10); a diagonal like (13, 13) gives about 1.41
                // and (14, 14) about 2.83.
                Assert.Equal(2f, Vector2Int.Distance(cell.Value, new Vector2Int(12, 12)));
            }
            // Three pairwise inequalities together mean that all three buildings sit in different
            // cells.
            Assert.NotEqual(cells[0], cells[1]);
            Assert.NotEqual(cells[1], cells[2]);
            Assert.NotEqual(cells[0], cells[2]);
        }

        // A map generator for the forest, a ring away from home, and the factory, a ring away from
        // the forest, placed in the given order.
        static MapGenerator ForestAndFactoryGenerator(params string[] locations)
        {
            var generator = ScriptableObject.CreateInstance<MapGenerator>();
            SetField(generator, "locationList", locations);
            // Each condition pairs two locations; the tests expect the second of each pair between
            // 3 and 7 cells from the first.
            SetField(generator, "conditions", new MapGenerator.ConditionBase[]
            {
                new MapGenerator.DistanceCondition { locationA = "Location_Home", locationB = "Location_Forest" },
                new MapGenerator.DistanceCondition { locationA = "Location_Forest", locationB = "Location_Factory" }
            });
            SetField(generator, "dungeonCircleSizeConfigs", new System.Collections.Generic.List<MapGenerator.LocationDungeonCircleSizeConfig>());
            return generator;
        }

        [Fact]
        public void MapGenerationPlacesEachLocationInItsRingAndTheSameSeedGivesTheSameMap()
        {
            var generator = ForestAndFactoryGenerator("Location_Forest", "Location_Factory");

            // The same generator is reused with the same seed, so anything it keeps between calls
            // must not change the second map.
            var first = generator.Generate(42);
            var forest = first.FindCell("Location_Forest");
            var factory = first.FindCell("Location_Factory");
            var second = generator.Generate(42);

            Assert.True(forest.HasValue && factory.HasValue);
            // InRange is inclusive, so 3 and 7 themselves pass; a forest at (17, 12) is 5 from
            // home and passes.
            Assert.InRange(Vector2Int.Distance(forest.Value, new Vector2Int(12, 12)), 3f, 7f);
            Assert.InRange(Vector2Int.Distance(forest.Value, factory.Value), 3f, 7f);
            Assert.Equal(forest, second.FindCell("Location_Forest"));
            Assert.Equal(factory, second.FindCell("Location_Factory"));
        }

        [Fact]
        public void MapGenerationPlacesALocationWhosePartnerComesLaterInTheList()
        {
            // The factory is listed first even though its condition measures from the forest,
            // which comes later in the list.
            var generator = ForestAndFactoryGenerator("Location_Factory", "Location_Forest");

            var map = generator.Generate(42);
            var forest = map.FindCell("Location_Forest");
            var factory = map.FindCell("Location_Factory");

            Assert.True(forest.HasValue && factory.HasValue);
            Assert.InRange(Vector2Int.Distance(forest.Value, factory.Value), 3f, 7f);
        }

        // The prototype map, regenerated twice with space: home, one point a step beside it, and
        // one point in line with home and near the first.
        static RandomMap RegenerateRandomMapTwice()
        {
            var randomMap = new GameObject("RandomMap").AddComponent<RandomMap>();
            randomMap._home = new GameObject("Home").AddComponent<PointInfo>().transform;
            var point = new GameObject("Point").AddComponent<PointInfo>();
            point._distanceRange = 3;
            var doublePoint = new GameObject("DoublePoint").AddComponent<PointInfo>();
            doublePoint._postDirectionInfo = randomMap._home.GetComponent<PointInfo>();
            doublePoint._postDistanceInfo = point;
            randomMap.SinglePoint.Add(point);
            randomMap.DoublePoint.Add(doublePoint);
            randomMap._unitDistance = 1;
            // Pressing on every fixed frame and releasing after every step gives each step a new
            // press of Space. The random map rebuilds on that press, so two steps give two maps.
            System.Action press = () => StandIn.OldInput.Press(KeyCode.Space);
            StandIn.Engine.OnFixedFrame += press;
            for (var i = 0; i < 2; i++)
            {
                StandIn.Engine.Step();
                StandIn.OldInput.Release(KeyCode.Space);
            }
            // Unsubscribed so that no press reaches later tests that share the engine.
            StandIn.Engine.OnFixedFrame -= press;
            return randomMap;
        }

        [Fact]
        public void RegeneratingTheRandomMapSensesOnlyTheNewMap()
        {
            var randomMap = RegenerateRandomMapTwice();

            var home = randomMap._home.GetComponent<PointInfo>();
            var point = randomMap.SinglePoint[0];
            // One sense in total on each point means only the latest map's neighbour is counted;
            // senses left over from the first map would raise the sum to 2.
            Assert.Equal(1, home._northSence + home._southSence + home._westSence + home._eastSence);
            Assert.Equal(1, point._northSence + point._southSence + point._westSence + point._eastSence);
        }

        [Fact]
        public void RegeneratingTheRandomMapPlacesItsDoublePointsAgain()
        {
            var randomMap = RegenerateRandomMapTwice();

            var doublePoint = GameObject.Find("DoublePoint").transform;
            // Three used positions, one for each point of the latest map (home, point and double
            // point), so the first map's positions are not kept.
            Assert.Equal(3, randomMap._usedPos.Count);
            Assert.Contains(doublePoint.localPosition, randomMap._usedPos);
        }

        [Fact]
        public void AFelledTreeRegrowsOnlyInRainAfterItsRespawnTime()
        {
            var tree = new Tree { hp = 0, maxHp = 5, growWhenRaining = true, dontRespawnUntil = 100 };
            var regrown = 0;
            tree.RegrowAction += () => regrown++;

            // At 50, before dontRespawnUntil of 100, rain alone leaves hp at 0.
            tree.Grow(10, 50, true, 1f);
            Assert.Equal(0, tree.hp);
            // Past the respawn time but without rain, the tree still does not regrow.
            tree.Grow(10, 200, false, 1f);
            Assert.Equal(0, tree.hp);
            // Past the respawn time and in rain, hp returns to maxHp 5, and RegrowAction fires
            // once.
            tree.Grow(10, 200, true, 1f);
            Assert.Equal(5, tree.hp);
            Assert.Equal(1, regrown);
        }

        // An area with one path whose config rolls two planks a day: at noon one plank drifts in
        // along the path, and the one left without a path is not spawned.
        [Fact]
        public void AtNoonEachDriftGetsAFreePathAndIsSpawnedOnce()
        {
            LoadItems(new ItemData { _Itemid = "Plank", _Stackable = 10, _Endurance = 100 });
            StartClock();
            GameWorldBase.Instance = new StoryModeGameWorld();
            // Starts at 11:00, so passing one hour below lands on noon.
            TimeService.SetDayTime(11 * 3600);
            var prefabs = new GameObject("Prefabs");
            // The prefabs' parent stays inactive, so the templates registered in the catalog do
            // not run as live objects.
            prefabs.SetActive(false);
            var item = new GameObject("ItemInstance");
            item.transform.SetParent(prefabs.transform);
            Fill(item.AddComponent<ItemInstance>(), item.transform);
            StandIn.Catalog.Register("ItemInstance", item);
            var drift = new GameObject("DriftInstance");
            drift.transform.SetParent(prefabs.transform);
            var driftInstance = drift.AddComponent<DriftInstance>();
            SetField(driftInstance, "itemInstancePrefab", new AssetReference("ItemInstance"));
            Fill(driftInstance, drift.transform);
            StandIn.Catalog.Register("DriftInstance", drift);
            var area = new GameObject("Beach").AddComponent<DriftAreaBehaviour>();
            var root = new GameObject("Drifts").transform;
            SetField(area, "driftInstancePrefab", new AssetReference("DriftInstance"));
            SetField(area, "driftPaths", new[] { new GameObject("Path_1").AddComponent<DriftPath>() });
            SetField(area, "driftInstancesRoot", root);
            var actor = (DriftArea)area.GetNewActor();
            // The level holds the actor under a fresh Guid, as a loaded level holds its actors.
            GameWorldBase.Instance.levels["Beach"] = new Level { actorMap = { [System.Guid.NewGuid()] = actor } };
            area.TryBind(actor);
            var drifts = Load<DriftSystem>();
            // maxCount 2 with probability 1 asks for two planks, but the area has one path, so
            // only one can be placed.
            SetField(drifts, "config", new DriftAreaConfig { maxCount = 2, probability = 1f, driftItem = new ItemInfo { itemId = "Plank", count = 1 } });
            drifts.Load();
            drifts.StartRunning();

            TimeService.PassTime_Hour(1);
            // A few frames let the noon spawn finish before the drift root is counted.
            StandIn.Engine.Run(3);

            Assert.Single(root.GetComponentsInChildren<DriftInstance>());
            // The spawned drift records the only path, named by its game object.
            Assert.Equal("Path_1", actor.driftActors[0].pathId);
        }

        // A crate's stages as its prefab holds them: broken at 0 % of its hp, whole up to 100 %.
        // Bound to its saved actor, broken in an earlier session, it shows the broken stage and
        // no longer blocks the way.
        [Fact]
        public void ACrateSavedBrokenLoadsInItsBrokenStageWithItsObstacleOff()
        {
            var crate = new GameObject("Crate").AddComponent<DestroyableActorBehaviour>();
            var broken = new GameObject("Broken").transform;
            var whole = new GameObject("Whole").transform;
            crate._obstacle = new GameObject("Obstacle").transform;
            foreach (var part in new[] { broken, whole, crate._obstacle }) part.SetParent(crate.transform);
            crate._maxHp = 3f;
            // A stage applies from its percent of hp upward: 0 % is the broken model, and anything
            // up to 100 % is the whole model with the obstacle on.
            crate._stateDefs = new[]
            {
                new DestroyableActorBehaviour.DestroyStateDef { _percent = 0, _model = broken },
                new DestroyableActorBehaviour.DestroyStateDef { _percent = 100, _model = whole, _obstacleFlag = true },
            };

            // Hp 0 of maxHp 3 is 0 %, which picks the broken stage; that stage's obstacle flag is
            // false, so the obstacle is turned off.
            crate.TryBind(new DestroyableActor { _currHp = 0f, _destroy = true });

            Assert.True(broken.gameObject.activeSelf);
            Assert.False(whole.gameObject.activeSelf);
            Assert.False(crate._obstacle.gameObject.activeSelf);
        }

        // A map's lights in the evening: the day/night system, on a curve that reaches night at
        // midnight, drives the overall brightness as it drives the rest of the lighting.
        [Fact]
        public void TheOverallBrightnessFollowsTheDayNightCycle()
        {
            StartClock();
            GameWorldBase.Instance = new StoryModeGameWorld();
            TimeService.SetDayTime(22 * 3600);
            var dayNight = Load<Systems.DayNightSystem>();
            // The night curve runs from 0 at hour 0 to 1 at hour 24, so at 22:00 it is well above
            // 0.
            SetField(dayNight, "nightCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(24, 1)));
            dayNight.Load();
            dayNight.StartRunning();
            var lights = new GameObject("LightManager");
            // The object stays inactive while it is filled and its night brightness is set, so
            // Awake runs only on activation, after setup.
            lights.SetActive(false);
            var manager = lights.AddComponent<Map_LightManager>();
            Fill(manager, null);
            manager.night.overall = 0.5f;
            lights.SetActive(true);

            // A second of frames lets the day/night system and the light manager push their shader
            // globals.
            StandIn.Engine.Run(60);

            var progress = (float)ShaderGlobal("_Progress");
            Assert.True(progress > 0f);
            // The expected brightness blends the full value 1 toward night's 0.5 by the progress;
            // a progress of 0.5 gives 0.75.
            Assert.Equal(Mathf.Lerp(1f, 0.5f, progress), (float)ShaderGlobal("_Overall"));
        }

        /// <summary>
        /// Reads Shader's private static globals dictionary, keyed by property id, to see what
        /// value was last set under a name.
        /// </summary>
        static object ShaderGlobal(string name) => ((System.Collections.Generic.Dictionary<int, object>)typeof(Shader)
            .GetField("globals", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null))[Shader.PropertyToID(name)];
    }
}

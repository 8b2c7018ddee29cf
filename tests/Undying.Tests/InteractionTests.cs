/*
 * Tests three world features against a hand-built world: rain states as game time advances, a
 * password box's unlock, and a map location's unlock from gathered information. Each test creates
 * its systems with Load, sets their serialized fields with SetField, and only then calls their own
 * Load. It sets the static GameWorldBase.Instance, which the services under test write to, as the
 * unlocked-location check shows. TearDown clears that static so no world carries over into the
 * next test.
 */
using System.Collections.Generic;
using Undying.Interaction;
using Undying.Save;
using Undying.Service;
using Undying.Weather;
using Undying.World;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

namespace Undying.Tests
{
    public class InteractionTests : EngineTest
    {
        /// <summary>
        /// Every test here assigns a new StoryModeGameWorld to the static, so it is reset after
        /// each one.
        /// </summary>
        protected override void TearDown()
        {
            GameWorldBase.Instance = null;
        }

        [Fact]
        public void RainBuildsUpFallsFadesAndClearsAsGameTimePasses()
        {
            var table = ScriptableObject.CreateInstance<WeatherConfigTable>();
            SetField(table, "configs", new List<WeatherConfig> { new WeatherConfig { locationId = "", rainConfigItems =
            {
                new RainConfigItem { weatherType = WeatherType.Rain, rate = 2f, duration = 7200 }
            } } });
            var weather = Load<WeatherSystem>();
            // Both mode tables get the same one-item table, so the rain item is read whichever
            // mode the system picks.
            SetField(weather, "storyModeWeatherConfigTable", table);
            SetField(weather, "endlessModeWeatherConfigTable", table);
            // The location database is left empty. The only location the weather sees is the one
            // put into the world below.
            var locations = ScriptableObject.CreateInstance<LocationDatabase>();
            SetField(locations, "locations", new List<LocationDefine>());
            SetField(weather, "locationDatabase", locations);
            Load<GameTimeSystem>().Load();
            GameWorldBase.Instance = new StoryModeGameWorld();
            // The farm is registered in the world before weather.Load, and the loop below queries
            // the rain state by that same id.
            GameWorldBase.Instance.locations["Location_Farm"] = new WorldLocation { locationId = "Location_Farm" };
            weather.Load();
            weather.StartRunning();

            var seen = new List<WeatherStateType>();
            // Warm-up and fade take one hour each, the rain two hours.
            foreach (var hours in new uint[] { 1, 2, 3, 5, 6, 7 })
            {
                // Ticks are hours*3600 plus the hour count, for example 3601 at hour 1 and 25207
                // at hour 7. Each sample therefore lands a few ticks past the hour mark rather
                // than exactly on it.
                GameWorldBase.Instance.timeTick = hours * 3600 + hours;
                // The state is sampled after each direct call to the sixty-tick update, so each
                // entry reflects the tick just set.
                weather.UpdatePerSixtyTicks();
                seen.Add(WeatherSystem.GetRainStateByLocationId("Location_Farm"));
            }

            // The final RainGoingToStart after Sunny shows a new rain cycle beginning once the
            // first has cleared.
            Assert.Equal(new[] { WeatherStateType.RainGoingToStart, WeatherStateType.Raining, WeatherStateType.Raining,
                WeatherStateType.RainFinishing, WeatherStateType.Sunny, WeatherStateType.RainGoingToStart }, seen);
        }

        [Fact]
        public void APasswordBoxOpensOnlyWithItsWorldCodeAndThenOffersNoMoreInteraction()
        {
            Load<LoadSaveSystem>().Load();
            GameWorldBase.Instance = new StoryModeGameWorld();
            // The box finds its code through its pwdId matching this dictionary key. The code is
            // 4, 0, 7 in that order.
            GameWorldBase.Instance.passwordDic["Pwd_Shed"] = new RTD_Password { pwdId = "Pwd_Shed", num1 = 4, num2 = 0, num3 = 7 };
            var box = new GameObject().AddComponent<PasswordBoxBehaviour>();
            SetField(box, "pwdId", "Pwd_Shed");
            // The open animation is a bare PlayableDirector on the box's own object, so Unlock has
            // something to play.
            SetField(box, "openAnimation", box.gameObject.AddComponent<PlayableDirector>());
            var option = box.gameObject.AddComponent<OpenPasswordBoxInteract>();

            box.Bind(new PasswordBox());
            Assert.True(box.Available);
            // The same digits reversed are refused, so the digits are compared by position.
            Assert.False(box.TryPassword(7, 0, 4));
            Assert.True(box.TryPassword(4, 0, 7));
            // A correct TryPassword is followed by a separate Unlock call, and the unlocked state
            // is only asserted after Unlock.
            box.Unlock();

            Assert.True(box.Unlocked && box.GetJustUnlock());
            Assert.False(box.Available);
            // The interaction option is refused once the box is no longer available.
            Assert.False(option.CheckInteract(box));
        }

        [Fact]
        public void ALocationUnlocksOnceBothItsDirectionAndDistanceAreKnown()
        {
            var database = ScriptableObject.CreateInstance<LocationDatabase>();
            SetField(database, "locations", new List<LocationDefine>
            {
                new LocationDefine { locationId = "Location_Farm", sceneId = "Farm_Main", subScenes = { "Farm_Barn" } }
            });
            var map = Load<MapSystem>();
            SetField(map, "locationDatabase", database);
            map.Load();
            GameWorldBase.Instance = new StoryModeGameWorld();

            GameLocationService.AddInformation("Location_Farm", LocationInformationType.Direction);
            Assert.True(GameLocationService.CheckLocationHaveInformation("Location_Farm", LocationInformationType.Direction));
            Assert.False(GameLocationService.CheckLocationHaveInformation("Location_Farm", LocationInformationType.Distance));
            // With direction alone the location is known to have that information but is not
            // unlocked.
            Assert.Empty(GameWorldBase.Instance.hasUnlockedLocations);

            GameLocationService.AddInformation("Location_Farm", LocationInformationType.Distance);
            // The second piece of information unlocks it, and the farm appears exactly once in the
            // list.
            Assert.Equal(new[] { "Location_Farm" }, GameWorldBase.Instance.hasUnlockedLocations);
            // Farm_Barn is only listed as a sub-scene of the farm, so the lookup resolves
            // sub-scenes as well as the main scene.
            Assert.Equal("Location_Farm", GameLocationService.GetLocationIdByLevelId("Farm_Barn"));
        }
    }
}

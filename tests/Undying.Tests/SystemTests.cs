/*
 * Tests the save files, the game clock and achievements against the real services. The public save
 * and the world saves are each written to a main file and a backup. A corrupt main file is read
 * back from the backup, which holds the state from before the last save. The clock test passes 18
 * hours and checks both the date and a waiting game-time task. The achievement test checks that an
 * achievement is reported once when its record reaches the count, while the record keeps counting.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Undying.Achievement;
using Undying.GameSystem;
using Undying.Save;
using Undying.Service;
using Undying.World;
using Sirenix.Serialization;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class SystemTests : EngineTest
    {
        /// <summary>
        /// Both singletons are cleared so that no world or public save carries over into the next
        /// test.
        /// </summary>
        protected override void TearDown()
        {
            GameWorldBase.Instance = null;
            PublicSave.Instance = null;
        }

        [Fact]
        public void PublicSaveOutlivesTheSessionAndACorruptFileFallsBackToTheBackup()
        {
            // Removing both files and the loaded instance makes the first load start from nothing.
            Load<LoadSaveSystem>().Load();
            PlatformFiles.DeleteFile("Public.undying");
            PlatformFiles.DeleteFile("Public.undying.backup");
            PublicSave.Instance = null;

            SaveService.EnsurePublicSaveLoaded();
            PublicSaveService.UnlockEndlessMode();
            PublicSaveService.SetHeadSetId("HeadSet_Cat");
            // Dropping the instance forces the next load to read from disk, so the asserts below
            // prove that both changes were written.
            PublicSave.Instance = null;
            SaveService.EnsurePublicSaveLoaded();

            Assert.True(PublicSaveService.CheckEndlessModeUnlocked());
            Assert.Equal("HeadSet_Cat", PublicSaveService.GetHeadSetId());

            // The backup is the file as it was before the last save: unlocked, no headset yet.
            PlatformFiles.WriteBytesToFile("Public.undying", new byte[] { 1, 2, 3 });
            PublicSave.Instance = null;
            SaveService.EnsurePublicSaveLoaded();

            Assert.True(PublicSaveService.CheckEndlessModeUnlocked());
            Assert.Null(PublicSaveService.GetHeadSetId());
        }

        [Fact]
        public void ACorruptWorldSaveIsRecoveredFromThePreviousSaveAndListedForTheMenu()
        {
            Load<LoadSaveSystem>().Load();
            // With no Slot8 backup on disk, the recovery of Slot8 below has nothing to restore and
            // must return false.
            foreach (var file in new[] { "Slot7.endlessworld", "Slot7.endlessworld.backup", "Slot8.endlessworld.backup" })
                PlatformFiles.DeleteFile("EndlessMode/" + file);
            var world = new EndlessModeGameWorld { timeTick = 100 };

            SaveService.SaveWorld(world, "Slot7");
            world.timeTick = 200;
            // The second save moves the first one (tick 100) into the backup and writes tick 200
            // as the main file.
            SaveService.SaveWorld(world, "Slot7");
            PlatformFiles.WriteBytesToFile("EndlessMode/Slot7.endlessworld", new byte[] { 1, 2, 3 });

            // Recovery restores the backup, so the listed package holds tick 100, not 200.
            Assert.True(SaveService.RecoverWorldSave(GameModeType.EndlessMode, "Slot7"));
            Assert.False(SaveService.RecoverWorldSave(GameModeType.EndlessMode, "Slot8"));
            var package = SaveService.GetAllEndlessModeSavePackages().Single(p => p.SaveId == "Slot7");
            // The package's content is the Odin binary serialization of the world.
            var saved = SerializationUtility.DeserializeValue<GameWorldBase>(package.WorldSaveContent, DataFormat.Binary);
            Assert.Equal((100u, "Slot7"), (saved.timeTick, saved.saveId));
        }

        [Fact]
        public void PassingTimeMovesTheClockAndWakesWhatWaitsOnGameTime()
        {
            StartClock();
            GameWorldBase.Instance = new StoryModeGameWorld();
            TimeService.SetCurrentDay(3);
            // 6 × 3600 + 30 × 60 = 23400 seconds, which is 06:30 on day 3.
            TimeService.SetDayTime(6 * 3600 + 30 * 60);

            var wait = GameTask.GameTimeTicks();
            StandIn.Engine.Step();
            // No game time has passed yet, so the task is still waiting.
            Assert.Equal(UniTaskStatus.Pending, wait.Status);
            TimeService.PassTime_Hour(18);
            StandIn.Engine.Step();

            // 18 hours is 64800 ticks; 06:30 on day 3 plus 18 hours gives 00:30 on day 4.
            Assert.Equal(18u * 3600, wait.GetAwaiter().GetResult());
            Assert.Equal((4, 0u, 30u), (TimeService.GetCurrentDay(), TimeService.GetCurrentHour(), TimeService.GetCurrentMinutes()));
            Assert.False(TimeService.CheckIsPassingTime());
        }

        [Fact]
        public void AnAchievementUnlocksOnlyWhenItsRecordReachesTheCount()
        {
            var database = ScriptableObject.CreateInstance<AchievementDatabase>();
            SetField(database, "achievements", new List<AchievementConfig>
            {
                new AchievementConfig { id = "Ach_Cat_Free", dataId = "Data_Cat_Free", count = 2, isGlobal = true }
            });
            var achievements = Load<AchievementSystem>();
            SetField(achievements, "database", database);
            achievements.Load();
            PublicSave.Instance = new PublicSave();
            var unlocked = new List<string>();
            // Platform unlocks are collected in a list so the test can count them.
            AchievementService.AchievementSuccessToPlatformImpl = unlocked.Add;

            // The count is 2, so the second trigger unlocks the achievement. The third trigger is
            // still recorded, giving 3, but it is not reported again.
            for (var i = 0; i < 3; i++) AchievementService.TriggerAchievement("Ach_Cat_Free");
            // An id that is not in the database adds no unlock.
            AchievementService.TriggerAchievement("Ach_Unknown");

            Assert.Equal(new[] { "Ach_Cat_Free" }, unlocked);
            Assert.Equal(3, PublicSave.Instance.achievementRecordLibrary.GetRecordCount("Data_Cat_Free"));
        }
    }
}

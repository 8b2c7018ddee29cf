using System.Collections.Generic;
using Undying.Actor;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class SleepTests : EngineTest
    {
        protected override void TearDown()
        {
            GameWorldBase.Instance = null;
        }

        // A bed whose stage wakes at 8, gone to at 7 in the morning: the sleep lasts until 8 that day.
        [Fact]
        public void SleepingBeforeTheBedsWakeHourLastsUntilThatHourTheSameDay()
        {
            StartClock();
            GameWorldBase.Instance = new StoryModeGameWorld();
            TimeService.SetDayTime(7 * 3600);
            var bed = new GameObject().AddComponent<BedBehaviour>();
            SetField(bed, "upgradeStages", new List<BedBehaviour.UpgradableStage> { new BedBehaviour.UpgradableStage { awakeTime = 8 } });
            bed.TryBind(bed.GetNewActor());

            Assert.Equal(60f, bed.CalculateSleepTimeInMinutes());
        }
    }
}

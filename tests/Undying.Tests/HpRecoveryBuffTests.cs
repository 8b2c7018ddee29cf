using Undying.Buff;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class HpRecoveryBuffTests : PlayerLevelTest
    {
        // The satiated-recovery handler as its asset gives it: a tenth of the Hp limit each half
        // minute of ticks while the member's hunger is above 50. Cody is fed, Anling is hungry; the
        // buff comes from a symptom.
        [Fact]
        public void AFedCodyRecoversHpFromHisSatiatedBuffWhileAnlingIsHungry()
        {
            SpawnPlayers(null);
            var starving = new GameObject("Starving");
            starving.AddComponent<SymptomHandler>();
            LoadSymptoms(starving);
            var handler = ScriptableObject.CreateInstance<RecoverHpBuffHandler>();
            SetField(handler, "updateInterval", 30);
            SetField(handler, "hpRecoverRatePerHourWhenSatiated", new FloatReference { ConstantValue = 0.1f });
            SetField(handler, "hpRecoverThresholdWhenSatiated", new FloatReference { ConstantValue = 50f });
            var buffs = Load<CharacterBuffSystem>(s => SetField(s, "buffHandles", new BuffHandlerBase[] { handler }));
            buffs.StartRunning();
            AnlingService.SetAttributeValue("Hunger", 0);
            CodyService.SetAttributeValue("Hp", 50);
            CodyService.AddBuff(new RecoverHpWhenSatiatedBuff { BuffSource = "Starving" });

            buffs.UpdatePerSixtyTicks();
            Assert.Equal(60, CodyService.GetAttributeValue("Hp"));
        }
    }
}

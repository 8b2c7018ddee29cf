/*
 * Checks that Anling cannot help Cody when she cannot pay the help's Hp cost. The test builds a
 * laceration symptom whose level config gives that cost, and a buff database holding the help-cost
 * buff define. It loads the buff system that uses that database, then lowers Hp below the cost
 * before asking for help.
 */
using Undying.Buff;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class HelpPartnerTests : PlayerLevelTest
    {
        // A laceration makes helping Cody cost Anling 30 Hp; with 10 left she is barred, and the
        // help does not start.
        [Fact]
        public void AnlingTooWeakToPayTheHelpsHpCostIsBarredAndDoesNotStartHelping()
        {
            var (anling, _) = SpawnPlayers(null);
            Load<CameraGameSystem>();
            var cost = ScriptableObject.CreateInstance<UnityAtoms.BaseAtoms.FloatConstant>();
            cost.Value = 30;
            var wound = new GameObject("WoundLaceration");
            wound.AddComponent<SymptomHandler>();
            wound.AddComponent<General_WoundLaceration>();
            // The same constant of 30 stands at all three levels, so the outcome does not depend
            // on which level the symptom reaches.
            SetField(wound.AddComponent<LevelConfigContainer>(), "configs", new[]
            {
                new LevelConfigContainer.LevelConfigItem { label = "消耗的生命值", level1 = cost, level2 = cost, level3 = cost }
            });
            LoadSymptoms(wound);
            var buffs = ScriptableObject.CreateInstance<CharacterBuffDatabase>();
            buffs.AddDefine(ScriptableObject.CreateInstance<HelpCodyCostHpBuffDefine>());
            buffs.InitDatabase();
            Load<CharacterBuffSystem>(s => SetField(s, "buffDatabase", buffs));
            AnlingService.AddSymptom("WoundLaceration", SymptomLevelType.Normal);
            AnlingService.SetAttributeValue("Hp", 10);
            StandIn.Engine.Run(5);

            anling.HelpPartner();

            // An unchanged state and an Hp of 10 show that none of the 30 was charged.
            Assert.Equal("Normal/Normal", anling.CurrentState);
            Assert.Equal(10, AnlingService.GetAttributeValue("Hp"));
        }
    }
}

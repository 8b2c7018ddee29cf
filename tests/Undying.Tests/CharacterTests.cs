/*
 * Exercises the character systems through their services: buff countdown and removal, hunger limit
 * buffs, damage delivery to attack targets, and weighted random picks. LoadSystems builds the
 * attribute and buff systems, fills their serialized fields by reflection, starts the buff system
 * and installs a world with both characters, so each test that uses the services calls it first.
 * Buff passes come from calling UpdatePerSixtyTicks directly rather than from running frames.
 */
using Undying.Buff;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class CharacterTests : EngineTest
    {
        // Both systems joined as the program loads them; the world holds the two player characters.
        CharacterBuffSystem LoadSystems()
        {
            var attributes = ScriptableObject.CreateInstance<CharacterAttributeSystem>();
            // The attribute system's serialized fields are set by reflection before Load: an empty
            // edge list and fresh event assets.
            SetField(attributes, "codyDynamicAttributeEdgeSOs", new ScriptableObject[0]);
            SetField(attributes, "eatFoodEvent", ScriptableObject.CreateInstance<UnityAtoms.BaseAtoms.StringPairEvent>());
            var expEvent = ScriptableObject.CreateInstance<UnityAtomsCustom.StringConstant>();
            expEvent.Value = "CodyExpChange";
            SetField(attributes, "codyExpChangeEvent", expEvent);
            attributes.Load();

            var buffs = ScriptableObject.CreateInstance<CharacterBuffSystem>();
            // The auto-remove handler is the only entry in the handler list.
            SetField(buffs, "buffHandles", new BuffHandlerBase[] { ScriptableObject.CreateInstance<AutoRemoveBuffHandler>() });
            buffs.Load();
            buffs.StartRunning();
            // The world instance is replaced after the systems start, so the services read these
            // fresh Anling and Cody objects.
            GameWorldBase.Instance = new GameWorldBase { anling = new Anling(), cody = new Cody() };
            return buffs;
        }

        [Fact]
        public void AnAutoRemoveBuffCountsDownSixtyTicksPerPassAndIsRemovedAtZeroWhileMinusOneNeverEnds()
        {
            var system = LoadSystems();
            var timed = new CommonBuff { buffId = "Timed", remainTime = 100 };
            // A buff made without remainTime keeps -1, which the test expects to last forever; the
            // timed one starts at 100.
            var endless = new CommonBuff { buffId = "Endless" };
            AnlingService.AddBuff(timed);
            AnlingService.AddBuff(endless);

            system.UpdatePerSixtyTicks();
            // One pass takes 60: 100 - 60 = 40, and the buff is still held.
            Assert.Equal(40, timed.remainTime);
            Assert.Same(timed, AnlingService.GetBuff("Timed"));

            system.UpdatePerSixtyTicks();
            // A second subtraction of 60 would give -20, but the count is expected to stop at 0
            // with the buff gone.
            Assert.Equal(0, timed.remainTime);
            Assert.Null(AnlingService.GetBuff("Timed"));
            Assert.Same(endless, AnlingService.GetBuff("Endless"));
            // After two passes the endless buff still reads -1.
            Assert.Equal(-1, endless.remainTime);
        }

        [Fact]
        public void HungerLimitBuffsLowerTheRangeToNoLessThanTwentyAndClampTheCurrentValue()
        {
            var system = LoadSystems();
            var anling = GameWorldBase.Instance.anling;
            AnlingService.SetAttributeValue("Hunger", 90);
            // Hunger starts at 90; the range only changes when the next pass runs.
            AnlingService.AddBuff(new ReduceHungerUpperLimitBuff { value = 30 });

            system.UpdatePerSixtyTicks();
            // One buff of 30 brings the upper limit to 70 and pulls the value of 90 down to it.
            Assert.Equal(new Vector2(0, 70), AnlingService.GetAttributeRange("Hunger"));
            Assert.Equal(70, AnlingService.GetAttributeValue("Hunger"));

            // With buffs of 30 and 70 together the limit would reach 0, yet 20 is expected.
            // Reading through the character itself gives the same answer as the service.
            AnlingService.AddBuff(new ReduceHungerUpperLimitBuff { value = 70 });
            system.UpdatePerSixtyTicks();
            Assert.Equal(new Vector2(0, 20), anling.GetAttributeRange("Hunger"));
            Assert.Equal(20, anling.GetAttributeValue("Hunger"));
        }

        /// <summary>
        /// A minimal attack target that records the last damage it was sent; its other members
        /// return fixed values.
        /// </summary>
        class Target : MonoBehaviour, IAttackTarget
        {
            public IAttackDamage received;
            public GameObject Entity => gameObject;
            public Vector3 Position => transform.position;
            public void OnDamage(IAttackDamage attackDamage) => received = attackDamage;
            public AttackTargetType AttackTargetType => default;
            public bool CanBeAttack => true;
            public Transform HeadTransform => transform;
            public Transform FootTransform => transform;
            public int HitCostEndurance => 0;
            public bool IsExist() => true;
        }

        [Fact]
        public void DamageFindsTheTargetOnAHitObjectAndDeliversTheDamageWithItsHitInfo()
        {
            LoadSystems();
            var target = new GameObject().AddComponent<Target>();

            var found = DamageService.GetAttackTarget(target.gameObject);
            DamageService.CauseDamage(found, null, 12f, new Vector3(1, 2, 3), true, 0.5f);

            Assert.Same(target, found);
            Assert.Equal(12f, target.received.DamageValue);
            Assert.Equal(new Vector3(1, 2, 3), target.received.HitPosition);
            // No direction is passed to CauseDamage, yet the hit direction is expected to be
            // Vector3.one.
            Assert.Equal(Vector3.one, target.received.HitDir);
            Assert.True(target.received.CauseWeakPoint);
            Assert.Equal(0.5f, target.received.StealthStun);
            // An object without an IAttackTarget component yields null.
            Assert.Null(DamageService.GetAttackTarget(new GameObject()));
        }

        [Fact]
        public void AWeightedListDrawsOnlyPositiveWeightsAndGivesDefaultWhenAllAreZero()
        {
            var list = new WeightedList<string>();
            list.Add(new WeightedValue<string> { value = "never", weight = 0f });
            list.Add(new WeightedValue<string> { value = "negative", weight = -5f });
            list.Add(new WeightedValue<string> { value = "always", weight = 2f });
            // A fixed seed keeps the twenty draws the same on every run; the zero and negative
            // weights are never drawn.
            Random.InitState(3);
            for (var i = 0; i < 20; i++)
            {
                Assert.Equal("always", list.RandomElement());
            }

            var empty = new WeightedList<string>();
            empty.Add(new WeightedValue<string> { value = "zero", weight = 0f });
            // With only a zero weight nothing can be drawn, and the default for string, null,
            // comes back.
            Assert.Null(empty.RandomElement());
        }
    }
}

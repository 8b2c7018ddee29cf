/*
 * Tests a rabbit nest's restocking across a level reload and a rabbit's retreat into its nest
 * under poison fog. MakeNest builds the rabbit prefab, a NestConfig that points at it, and the
 * NestBehaviour. Each test then binds the nest to an actor from Get_NewActor and reads the rabbits
 * back as the nest's children.
 */
using System.Linq;
using Undying.Animal;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    /// <summary>
    /// A rabbit nest of the level, with the rabbit prefab it spawns made up for the test.
    /// </summary>
    public class NestTests : EngineTest
    {
        // The nest as the level holds it: its config asset with the rabbit prefab (kept under an
        // inactive holder, so that it doesn't run) and the point its rabbits wander around.
        static NestBehaviour MakeNest(uint maxCount)
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var rabbit = new GameObject("Rabbit");
            rabbit.transform.SetParent(prefabs.transform);
            rabbit.AddComponent<Animator>();
            rabbit.AddComponent<UnityEngine.AI.NavMeshAgent>();
            var attackTarget = new GameObject("AttackTarget");
            attackTarget.transform.SetParent(rabbit.transform);
            // The attack detector is filled with no root transform, unlike the rabbit behaviour,
            // which is filled from the rabbit's own transform.
            Fill(attackTarget.AddComponent<AttackDetector>(), null);
            var gather = new GameObject("Gather");
            gather.transform.SetParent(rabbit.transform);
            var behaviour = rabbit.AddComponent<RabbitBehaviour>();
            SetField(behaviour, "attackTargetObj", attackTarget);
            SetField(behaviour, "gatherObj", gather);
            Fill(behaviour, rabbit.transform);

            var config = ScriptableObject.CreateInstance<NestConfig>();
            // maxCount caps how many rabbits the nest holds. With generateRate 1 the hunted nest
            // below grows by one a day.
            config.maxCount = maxCount;
            config.generateRate = 1;
            config.animalPrefab = rabbit;
            var nest = new GameObject("Nest").AddComponent<NestBehaviour>();
            SetField(nest, "nestConfig", config);
            SetField(nest, "wanderPosition", new GameObject("Wander").transform);
            return nest;
        }

        /// <summary>
        /// The true argument includes inactive children, so hidden or not yet active rabbits are
        /// counted too.
        /// </summary>
        static RabbitBehaviour[] Rabbits(NestBehaviour nest) => nest.GetComponentsInChildren<RabbitBehaviour>(true);

        [Fact]
        public void AHuntedNestRestocksOneRabbitADayAndCountsThem()
        {
            StartClock();
            LoadItems();
            GameWorldBase.Instance = new StoryModeGameWorld();
            var nest = MakeNest(3);
            // The actor is kept in a local so that the rebuilt nest later binds to the same saved
            // state.
            var saved = nest.Get_NewActor();
            nest.TryBind(saved);
            StandIn.Engine.Step();
            Rabbits(nest)[0].Kill();
            Rabbits(nest)[1].Kill();
            // Three rabbits were spawned up to maxCount 3, and killing two leaves a count of 1.
            Assert.Equal(1u, nest.nestCount);

            // Two days later the level is loaded again with its nest anew.
            TimeService.PassTime_Hour(48);
            StandIn.Engine.Step();
            // The old nest is destroyed and a fresh one is made and bound to the saved actor, as a
            // reload would do.
            Object.Destroy(nest.gameObject);
            nest = MakeNest(3);
            nest.TryBind(saved);

            // Traced: 1 left, plus two days at one rabbit a day, gives 3. That equals maxCount 3,
            // and all three are alive.
            Assert.Equal(3u, nest.nestCount);
            Assert.Equal(3, Rabbits(nest).Count(r => !r.Dead));
        }

        [Fact]
        public void InPoisonFogAWanderingRabbitRunsBackToItsNestAndHides()
        {
            var level = new GameObject("Level");
            // The level stays inactive while its components are added and filled, and is activated
            // only once they are complete.
            level.SetActive(false);
            level.AddComponent<OverrideLevelPoisonFogStateProvider>();
            Fill(level.AddComponent<LevelBase>(), level.transform);
            level.SetActive(true);
            // The fixed seed makes the rabbit's spawn spot repeatable. The next assert checks that
            // it starts more than 0.5 away from the nest.
            Random.InitState(3);
            var nest = MakeNest(1);
            nest.TryBind(nest.Get_NewActor());
            var rabbit = Rabbits(nest).Single();
            Assert.True(Vector3.Distance(rabbit.transform.position, nest.transform.position) > 0.5f);

            // After 120 frames the rabbit must have moved into the nest, since it started outside
            // it.
            StandIn.Engine.Run(120);

            Assert.True(rabbit.InNest);
        }
    }
}

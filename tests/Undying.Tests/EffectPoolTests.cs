using System.Collections.Generic;
using SF;
using Undying.Service;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class EffectPoolTests : EngineTest
    {
        // An effect whose prefab carries its own pool element, given out by the spawner's pool
        // through the effect system, goes back to the pool when its half second is over and is
        // given out again for the next effect.
        [Fact]
        public void AnEffectWhosePrefabHasAPoolElementGoesBackToThePoolWhenItEnds()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var smoke = new GameObject("VFX_Smoke");
            smoke.transform.SetParent(prefabs.transform);
            smoke.AddComponent<SEffect>()._manualEndTime = 0.5f;
            smoke.AddComponent<PoolElement>();
            var spawner = new GameObject("GameSpawn");
            spawner.SetActive(false);
            var pool = spawner.AddComponent<Pool>();
            SetField(pool, "_prefabs", new List<GameObject> { smoke });
            SetField(spawner.AddComponent<GameSpawn>(), "_pool", pool);
            spawner.SetActive(true);
            var fx = Load<FXSystem>();
            Fill(fx, null);
            fx.Load();

            var first = FXService.CreateAnyFX("VFX_Smoke", Vector3.zero);
            StandIn.Engine.Run(60);

            Assert.False(first.activeSelf);
            Assert.Same(first, FXService.CreateAnyFX("VFX_Smoke", Vector3.zero));
        }
    }
}

/*
 * Fills storage spots with this generator's items, once for each ResourceGenerator data object.
 * Bind starts an async wait only while the data is not yet spawned. Once the game state reaches
 * CreateMapped, every StorageSpot actor with enableRandom set is passed, together with the items
 * array, to LoadSaveSystem.AllocateSuppliesToResourcePoints. Each StorageSpotBehaviour under the
 * level content node, including inactive ones, then gets OnRandomEnd. Finally spawned is set, so a
 * later Bind with the same data skips the work.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.Item;
using Undying.Save;
using Undying.Service;
using UnityEngine;
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable ClassNeverInstantiated.Global
namespace Undying.Actor
{
    public class ResourceGeneratorBehaviour : MonoActorBehaviour<ResourceGenerator>
    {
        [SerializeField] private ItemDescription[] items;

        public int totalValue { get; set; }

        public ItemDescription[] Items
        {
            get => items;
            set => items = value;
        }

        private ResourceGenerator data;
        private List<ItemInfo> itemPool;

        /// <summary>
        /// The token is tied to this GameObject's destruction. If the object is destroyed before
        /// CreateMapped, the wait is cancelled and spawned stays false.
        /// </summary>
        public override void Bind(ResourceGenerator actor)
        {
            data = actor;
            if (!data.spawned)
                WaitAllActorReadyAndSpawnAsync(gameObject.GetCancellationTokenOnDestroy()).Forget();
        }

        private List<Record> records = new List<Record>();

        [System.Serializable]
        public class Record
        {
            public StorageSpotBehaviour storageSpot;
            public ItemInfo Item;
        }

        private async UniTask WaitAllActorReadyAndSpawnAsync(CancellationToken token)
        {
            await UniTask.WaitUntil(() => GameStateService.IsGameStateOrAfter(GameState.CreateMapped), timing: PlayerLoopTiming.TimeUpdate, cancellationToken: token);
            try
            {
                // 获取所有可用的SupplySpot, 并且进行随机填充
                var level = LevelBase.Instance.Level;
                var supplyPoints = LevelBase.Instance.FindContentNode().GetComponentsInChildren<StorageSpotBehaviour>(true);
                var supplyPointsHashSet = new HashSet<StorageSpot>();
                // The set is built from the level's actor data, not from the scene components
                // found above. Spots without enableRandom get no allocation, but every component
                // found still receives OnRandomEnd.
                foreach (var supplyPoint in level.Actors.Values.Where(x => x is StorageSpot { enableRandom: true }).Cast<StorageSpot>())
                {
                    supplyPointsHashSet.Add(supplyPoint);
                }
                LoadSaveSystem.AllocateSuppliesToResourcePoints(supplyPointsHashSet, items);
                foreach (var point in supplyPoints)
                    point.OnRandomEnd();
            }
            catch (System.Exception e)
            {
                // The exception is logged and rethrown, so spawned is not set and the next Bind
                // with this data runs the allocation again.
                Debug.LogException(e);
                throw;
            }
            data.spawned = true;
        }

        public override ResourceGenerator Get_NewActor()
        {
            return new ResourceGenerator
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                spawned = false
            };
        }
    }
}

/*
 * Fills a level with dungeon resources once per generator actor. Bind stores the actor and, if it
 * has not spawned yet, starts a coroutine that waits for the fade-in game state. It then fills
 * storage spots, sets zombie loot values and overrides human weapon drop settings, in that order,
 * using the database rows for the current dungeon location and level id. The actor's spawned flag
 * is set only after all three steps finish, so a failed run leaves it false.
 */
using System.Collections;
using System.Linq;
using Ludiq;
using Undying.Actor;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class DungeonResourceGeneratorBehaviour : MonoActorBehaviour<ResourceGenerator>
    {
        private ResourceGenerator data;

        /// <summary>
        /// A new actor from Get_NewActor starts with spawned false, so the first Bind generates; a
        /// Bind with data already marked spawned skips generation.
        /// </summary>
        public override void Bind(ResourceGenerator actor)
        {
            data = actor;

            if (!data.spawned)
            {
                StartCoroutine(WaitAllActorReadyAndSpawn());
            }
        }

        public override ResourceGenerator Get_NewActor()
        {
            var result = new ResourceGenerator()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                spawned = false,
            };

            return result;
        }

        private IEnumerator WaitAllActorReadyAndSpawn()
        {
            // WaitUntil polls the lambda once per frame, so generation runs on the first frame the
            // game state is LEVEL_FADE_IN or later.
            yield return new WaitUntil(() => GameStateService.IsGameStateOrAfter(GameState.LEVEL_FADE_IN));

            try
            {
                AssignItemToStorage();
                AssignItemToZombie();
                AdjustNpcWeaponDropRate();
            }
            catch (System.Exception e)
            {
                // Rethrowing ends the coroutine before spawned is set, and any step after the one
                // that threw is skipped.
                Debug.LogException(e);
                throw;
            }

            data.spawned = true;
        }

        private void AdjustNpcWeaponDropRate()
        {
            // includeInactive is true here, so inactive characters get the settings too, unlike
            // AssignItemToZombie.
            var humans = LevelBase.Instance.FindContentNode().GetComponentsInChildren<LegacyZombieAndNPCCharacter>(true);
            var dungeonId = DungeonService.GetCurrentDungeonBelongTo();
            var currentLevelId = LevelService.GetCurrentLevelId();

            // With no row for the location the humans keep their own drop settings.
            var config = SingletonData.DungeonResourceConfigDatabase.GetDungeonWeaponDropConfig(dungeonId, currentLevelId);
            if (config == null)
            {
                return;
            }

            foreach(var human in humans)
            {
                human.WeaponDropProbability = config.HumanWeaponDropRate;
                human.WeaponDropEnduranceRange = new UnityEngine.Vector2Int(config.DurableMin, config.DurableMax);
            }
        }

        private void AssignItemToStorage()
        {
            var storageSpots = LevelBase.Instance.FindContentNode().GetComponentsInChildren<StorageSpotBehaviour>(true);
            var dungeonId = DungeonService.GetCurrentDungeonBelongTo();
            var currentLevelId = LevelService.GetCurrentLevelId();

            var itemWeightedList = new WeightedList<DungeonStorage.StorageItem>();
            var storageSetting = SingletonData.DungeonResourceConfigDatabase.GetDungeonStorageConfig(dungeonId, currentLevelId);

            if (storageSetting == null || storageSetting.StorageItems.Length == 0)
            {
                return;
            }

            foreach (var itemInfo in storageSetting.StorageItems)
            {
                itemWeightedList.Add(new WeightedValue<DungeonStorage.StorageItem>()
                {
                    weight = itemInfo.weight,
                    value = itemInfo
                });
            }

            // Cheapest configured item value, used below to stop filling a spot once even that
            // item would push the total past StorageValueMax.
            var minItemValue = storageSetting.StorageItems.Min(x => ItemService.GetItemPrototypeByItemId(x.itemId)._Itemvalue);

            foreach (var storageSpot in storageSpots)
            {
                int total = 0;
                // Each spot draws its own target from a float range and keeps adding weighted
                // random items until the summed integer value reaches it. Example: with target
                // 14.3, max 20 and cheapest 3, draws worth 6, 5 and 8 give totals 6, 11 and 19,
                // and the loop stops at 19.
                var totalValue = UnityEngine.Random.Range((float)storageSetting.StorageValueMin, (float)storageSetting.StorageValueMax);

                while (total < totalValue)
                {
                    if (total + minItemValue > storageSetting.StorageValueMax)
                    {
                        break;
                    }

                    var itemInfo = itemWeightedList.RandomElement();
                    var itemId = itemInfo.itemId;

                    // The int overload of Random.Range excludes its upper bound, so the +1 makes
                    // enduranceMax reachable.
                    int endurance = UnityEngine.Random.Range(itemInfo.enduranceMin, itemInfo.enduranceMax + 1);
                    // Negative item values count as 0 toward the total.
                    int value = Mathf.Max(SingletonData.ItemDatabase.GetPrototype(itemId)._Itemvalue, 0);
                    var newItem = new Undying.Item.ItemInfo()
                    {
                        itemId = itemId,
                        count = 1,
                        endurance = endurance,
                        serializableGuid = (SerializableGuid)System.Guid.NewGuid().ToString(),
                    };

                    // Each added item sets the spot's model type again, so the last item drawn
                    // decides it, and the All type is shown as OnGround.
                    var storageSpotModelType = GetStorageSpotModelType(itemId);
                    var storageSpotModel = storageSpot.GetOrAddComponent<StorageSpotModel>();
                    var modelType = storageSpotModelType == StorageSpotModelType.All ? StorageSpotModelType.OnGround : storageSpotModelType;
                    storageSpotModel.SetModelType(modelType);

                    storageSpot.AddItem(newItem);
                    total += value;
                }
            }

            itemWeightedList.Clear();

            // OnRandomEnd runs on every spot after all are filled, including spots that got no
            // items. It is skipped entirely when the early return above is taken.
            foreach (var storageSpot in storageSpots)
            {
                storageSpot.OnRandomEnd();
            }
        }

        private void AssignItemToZombie()
        {
            // includeInactive is false, so only active zombie controllers receive a loot value.
            var npcs = LevelBase.Instance.FindContentNode().GetComponentsInChildren<ZombieEnemyController>(false).ToList();

            if (npcs.Count == 0)
            {
                return;
            }

            var dungeonId = DungeonService.GetCurrentDungeonBelongTo();
            var currentLevelId = LevelService.GetCurrentLevelId();

            var lootSetting = SingletonData.DungeonResourceConfigDatabase.GetDungeonLootConfig(dungeonId, currentLevelId);
            if (lootSetting == null)
            {
                return;
            }

            foreach (var npc in npcs)
            {
                // The +1 makes LootValueMax inclusive; for example, 10 and 20 give a value from 10
                // to 20.
                var lootValue = UnityEngine.Random.Range(lootSetting.LootValueMin, lootSetting.LootValueMax + 1);
                if (npc.TryGetComponent<LootItemValue>(out var lootItemValue))
                {
                    lootItemValue.Value = lootValue;
                }
                else
                {
                    var comp = npc.gameObject.AddComponent<LootItemValue>();
                    comp.Value = lootValue;
                }
            }
        }

        StorageSpotModelType GetStorageSpotModelType(string itemId)
        {
            var itemPrototype = ItemService.GetItemPrototypeByItemId(itemId);
            // The prototype's StorageType number is cast directly to the enum.
            return (StorageSpotModelType)itemPrototype.StorageType;
        }
    }
}

/*
 * Respawns an item at a fixed spot once a set amount of game time has passed since it was picked.
 * The saved ItemSpawner records whether an item is present and when it was last picked. Bind
 * checks that against the game clock and spawns an ItemInstance child. That child's pick event
 * clears the flag and stamps the time.
 */
using System;
using Undying.Actor;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class ItemSpawner: GameActor
    {
        public bool hasItem;
        public float pickTimeStamp;
    }

    public class ItemSpawnerBehaviour : MonoActorBehaviour<ItemSpawner>
    {
        [SerializeField] private ItemMaterial item;
        [SerializeField] private float spawnDurationInHour = 24;
        [SerializeField] private GameObject itemPrefab;

        private ItemSpawner _data;
        
        public override void Bind(ItemSpawner actor)
        {
            _data = actor;
            // Hours are converted to seconds: the default 24 means more than 86400 game seconds
            // must have passed since the last pick.
            if (!_data.hasItem && (TimeService.GetGameTotalSeconds() - _data.pickTimeStamp) > spawnDurationInHour * 3600)
            {
                _data.hasItem = true;
            }
            if (_data.hasItem)
                SpawnItem();
        }

        public override ItemSpawner Get_NewActor()
        {
            // A new spawner starts with hasItem set, so the first load always spawns the item.
            return new ItemSpawner
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                hasItem = true,
            };
        }
        
        private void SpawnItem()
        {
            var itemGo = Instantiate(itemPrefab, transform);
            itemGo.transform.localPosition = Vector3.zero;
            itemGo.transform.localRotation = Quaternion.identity;
            var behaviour = itemGo.GetComponent<ItemInstance>();
            var act = behaviour.Get_NewActor();
            act.itemInfo = ItemService.CreateItemInfo(item.itemId, item.count);
            behaviour.Bind(act);
            // Recording the pick time here is what lets a later Bind decide when the respawn
            // interval has passed.
            behaviour.OnPickedEvent += () =>
            {
                _data.hasItem = false;
                _data.pickTimeStamp = TimeService.GetGameTotalSeconds();
            };
        }
    }
}

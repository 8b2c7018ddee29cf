/*
 * Scene-side twin of DynamicDropContainer: Bind takes the data, spawns a GameObject through
 * Addressables for each item, trap or robot toy actor, and records which object belongs to which
 * actor. Adding items or placements spawns an object, creates and binds a new actor, and appends
 * it to the data. When a spawned item is picked up or a placement is about to be destroyed, its
 * actor is removed from the data. Prefabs come from dynamicActorConfigs keyed by item id, with the
 * key "Item" shared by every item pickup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Undying.GameData;
using Undying.Item;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AI;

namespace Undying.Actor
{
    public partial class DynamicDropContainerBehaviour : MonoActorBehaviour<DynamicDropContainer>, Inventory.IItemContainer, IItemProvider, IItemReceiver
    {
        /// <summary>
        /// Maps each bound actor to its spawned object; OnBind clears it, and actors whose objects
        /// were destroyed are pruned from the data before a scene change.
        /// </summary>
        private readonly Dictionary<GameActor, GameObject> _actorInstanceLookUp = new Dictionary<GameActor, GameObject>();
        [SerializeField] DynamicActorConfig[] dynamicActorConfigs;
        /// <summary>
        /// Built in Awake from dynamicActorConfigs; Add throws if two configs share an itemId.
        /// </summary>
        private Dictionary<string,AssetReferenceGameObject>  _dynamicActorPrefabLookUpDic = new Dictionary<string, AssetReferenceGameObject>();

        DynamicDropContainer data;

        /// <summary>
        /// Before Bind there is no data, so every call returns a new random id.
        /// </summary>
        public override byte[] GetSerializedId()
        {
            if (data != null)
            {
                return data.SerializeIdBytes;
            }

            return Guid.NewGuid().ToByteArray();
        }

        public override void Bind(DynamicDropContainer actor)
        {
            data = actor;
            // Assigning rather than subscribing makes this behaviour the only listener; when
            // TryProvideDropItems takes items, OnBind respawns objects for the whole list.
            data.OnDynamicActorChanged = OnBind;
            // Traps carrying this exact item id are dropped from the data before anything is
            // spawned.
            data.DynamicActors?.RemoveAll(x => 
            {
                if (x is Trap trap)
                {
                    return trap.trapItem.itemId == "Item_Material_Flour_T01";
                }

                return false;
            });
            OnBind();
        }

        public override DynamicDropContainer Get_NewActor()
        {
            // A newly created container has nothing to spawn, so it counts as bound immediately.
            OnBindDone = true;
            return new DynamicDropContainer
            {
                ActorIdHash = this.GetActorId(),
                SerializeIdBytes = GetSerializedId()
            };
        }

        public bool OnBindDone { get; private set; }

        void Awake()
        {
            OnBindDone = false;
            Service.EventService.Register("Change_Scene_Pre", OnPreChangeLevel);
            _dynamicActorPrefabLookUpDic.Clear();
            foreach (var config in dynamicActorConfigs)
            {
                _dynamicActorPrefabLookUpDic.Add(config.itemId,config.prefab);
            }
        }
        
        void OnDestroy()
        {
            Service.EventService.UnRegister("Change_Scene_Pre", OnPreChangeLevel);
        }

        private void OnPreChangeLevel(object[] args)
        {
            List<GameActor> removeList = new List<GameActor>();
            foreach (var kv in _actorInstanceLookUp)
            {
                // A destroyed GameObject compares equal to null through Unity's overloaded ==, so
                // this finds actors whose objects are gone; removals are gathered first and
                // applied after the scan.
                if (kv.Value == null && data.DynamicActors.Contains(kv.Key))
                {
                    removeList.Add(kv.Key);
                }
            }
            foreach (var remove in removeList)
            {
                data.DynamicActors.Remove(remove);
            }
        }

        void OnBind()
        {
            // Clears only the lookup; objects from an earlier bind are not destroyed here.
            _actorInstanceLookUp.Clear();
            
            foreach (var dynamicActor in data.DynamicActors)
            {
                switch (dynamicActor)
                {
                    case ItemActor itemActor:
                    {
                        GameObject obj = SpawnItemInstance(itemActor.Position);
                        obj.GetComponent<IActorBehaviour>().TryBind(itemActor);
                        _actorInstanceLookUp.Add(itemActor, obj);
                        break;
                    }
                    case Trap trap:
                    {
                        GameObject obj = SpawnPlacementInstance(trap.trapItem.itemId,trap.Position);
                        // A trap whose prefab fails to instantiate is skipped and left unmapped.
                        if (obj == null)
                        {
                            continue;
                        }
                        obj.GetComponent<IActorBehaviour>().TryBind(trap);
                        _actorInstanceLookUp.Add(trap, obj);
                        break;
                    }
                    case RobotToyActorInfo robotToy:
                    {
                        GameObject robotObj = SpawnPlacementInstance(robotToy.robotToy.itemId, robotToy.Position);
                        if (robotObj == null)
                            continue;
                        robotObj.GetComponent<IActorBehaviour>().TryBind(robotToy);
                        _actorInstanceLookUp.Add(robotToy,robotObj);

                        break;
                    }
                }
            }

            OnBindDone = true;
        }

        public GameObject AddItem(ItemInfo itemInfo, Vector3 pos)
        {
            var obj = SpawnItemInstance(pos);
            // Only if the prefab's IItemInstance is an item actor behaviour is a new actor bound
            // and stored; otherwise the object is returned with no data behind it.
            if (obj.GetComponent<IItemInstance>()is IActorBehaviour<ItemActor> actorBehaviourItem)
            {
                var newActor = actorBehaviourItem.Get_NewActor();
                newActor.Position = pos;
                newActor.itemInfo = itemInfo;
                actorBehaviourItem.Bind(newActor);
                _actorInstanceLookUp.Add(newActor, obj);
                data.AddActor(newActor);
            }

            return obj;
        }

        public void AddItemNoInstance(ItemInfo itemInfo, Vector3 pos)
        {
            // Stores an item actor without spawning anything; its id hash comes from the item name
            // and its serialized id from the item's Guid, and it gets an object only on the next
            // OnBind.
            var newActor = new ItemActor
            {
                ActorIdHash = Animator.StringToHash(Service.ItemService.GetItemName(itemInfo.itemId)),
                SerializeIdBytes = itemInfo.Guid.ToByteArray(),
                Position = pos,
                itemInfo = itemInfo
            };
            data.AddActor(newActor);
        }

        public GameObject AddPlacement(ItemInfo item, Vector3 pos)
        {
            // Ids outside the listed ones default to Trap, so their new actor is cast to Trap
            // below.
            var placementType = PlacementType.Trap;
            switch (item.itemId)
            {
                case "Item_Tools_Trap_T01":
                case "Item_Weapon_Trap_BearTrap_T01":
                    placementType = PlacementType.Trap;
                    break;
                case "Item_Tools_Toy_Robot_T01":
                    placementType = PlacementType.Robot;
                    break;
            }
            
            var obj = SpawnPlacementInstance(item.itemId,pos);
            var behaviour = obj.GetComponent<IActorBehaviour>();
            
            // If the behaviour returns no GameActor, the spawned object is returned unbound and
            // nothing is added to the data.
            var newActor = behaviour.GetNewActor() as GameActor;
            if (newActor == null)
            {
                return obj;
            }

            newActor.Position = pos;
            switch (placementType)
            {
                case PlacementType.Trap:
                    ((Trap)newActor).trapItem = item;
                    break;
                case PlacementType.Robot:
                    ((RobotToyActorInfo)newActor).robotToy = item;
                    break;
            }

            behaviour.TryBind(newActor);
            
            _actorInstanceLookUp.Add(newActor,obj);
            data.AddActor(newActor);

            return obj;
        }
        
        void RemoveActor(GameObject actorInstanceObj)
        {
            // Removes every actor mapped to the object from the data but leaves the lookup entry
            // in place.
            foreach (var kv in _actorInstanceLookUp)
            {
                if (ReferenceEquals(kv.Value, actorInstanceObj))
                {
                    data.RemoveActor(kv.Key);
                }
            }
        }

        GameObject SpawnItemInstance(Vector3 pos)
        {
            // Every item uses the prefab under the key "Item", and WaitForCompletion blocks until
            // the Addressables instance exists.
            AssetReferenceGameObject prefab = _dynamicActorPrefabLookUpDic["Item"];
            var itemGO = Addressables.InstantiateAsync(prefab,null).WaitForCompletion();
            itemGO.transform.SetParent(transform);

            IItemInstance newInstance = itemGO.GetComponent<IItemInstance>();

            // Snaps the position to the nearest NavMesh point within 5 units; if none is found the
            // given position is kept.
            if (NavMesh.SamplePosition(pos, out var hit, 5.0f, NavMesh.AllAreas))
            {
                pos = hit.position;
            }
            itemGO.transform.position = pos;

            // Picking the item up removes its actor from the data, so it is not respawned on the
            // next bind.
            newInstance.OnPickedEvent += () =>
            {
                RemoveActor(itemGO);
            };

            return itemGO;
        }

        GameObject SpawnPlacementInstance(string itemId,Vector3 pos)
        {
            var go = (GameObject)null;
            // The indexer throws for an item id with no config, so the null check below covers
            // only a failed instantiation.
            AssetReferenceGameObject prefab = _dynamicActorPrefabLookUpDic[itemId];
            go = Addressables.InstantiateAsync(prefab, null).WaitForCompletion();
            if (go == null)
            {
                return null;
            }

            // The mine component is read for every prefab but used only for the broken mine id,
            // whose prefab must carry it.
            var mine = go.GetComponent<TrapBehaviour_Mine>();
            if (itemId == "Item_Material_Broken_Mine_T01")
            {
                mine.SetAsBroken();
            }

            go.transform.position = pos;
            go.transform.SetParent(transform);
            // Destroying a placement removes its actor from the data, the same way item pickup
            // does.
            go.GetComponent<IPlacementInstance>().BeforeDestroy += () =>
            {
                RemoveActor(go);
            };

            return go;
        }

        public ItemInfo GetItemInfo(Inventory.ItemReference itemRef) => data.GetItemInfo(itemRef);
        public Inventory.ItemReference GetItemReference(Guid guid) => data.GetItemReference(guid);

        /// <summary>
        /// Same decay pass as DynamicDropContainer.UpdateEndurance, run directly over the bound
        /// data's list.
        /// </summary>
        public void UpdateEndurance(uint timeStamp, float globalRate)
        {
            foreach (var actor in data.DynamicActors)
            {
                if (actor is ItemActor itemActor && Service.ItemService.GetItemPrototypeByItemId(itemActor.itemInfo.itemId).CheckExtType(ExtType.Perishable))
                {
                    var newInfo = Service.FreshnessService.UpdateFoodDecay(itemActor.itemInfo, timeStamp, globalRate);
                    itemActor.itemInfo = newInfo;
                }
            }
        }

        public void ChangeItemEndurance(Inventory.ItemReference itemRef, float enduranceDelta)
            => data.ChangeItemEndurance(itemRef, enduranceDelta);

        /// <summary>
        /// Non-item actors such as traps do not count, so a container holding only placements
        /// reports empty.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (var actor in data.DynamicActors)
            {
                if (actor is ItemActor)
                {
                    return false;
                }
            }

            return true;
        }

        public  bool IsDirty => false;
        
        [Serializable]
        public class DynamicActorConfig
        {
            public string itemId;
            public AssetReferenceGameObject prefab;
        }
    }
}

/*
 * Keeps a nest's saved animal count in step with live animal instances and restocks animals over
 * game time. Bind spawns instances to cover any shortfall, then SupplyAnimal turns the elapsed
 * time, accumulated in deltaTime, into new animals. The rate is one per generateRate days, scaled
 * by difficulty and capped at maxCount. Each spawned animal's death callback removes it from the
 * list, lowers the count and restarts the check clock if the nest had been full. The nest is an
 * interaction target until a trap is placed, and watering drives one animal out.
 */
using System.Collections.Generic;
using DG.Tweening;
using Undying.Actor;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying.Animal
{
    public class NestBehaviour : MonoActorBehaviour<Nest>, IInteractTarget, IWorkTarget, IStudyTarget, IProgressReader
    {
        [SerializeField] private NestConfig nestConfig;
        [SerializeField] private Transform wanderPosition;
        [SerializeField] private NestGroup group;
        [SerializeField] private Transform anchor;
        [SerializeField] private bool debugSpawn;
        [SerializeField] private Transform studyAnchor;
        
        /// <summary>
        /// Live spawned animals, ordered by spawn; death callbacks remove entries.
        /// </summary>
        [SerializeField] private List<MonoBehaviour> animalInstances = new List<MonoBehaviour>();
        private Nest _nest;

        #region IActorBehaviour

        public override void Bind(Nest actor)
        {
            _nest = actor;

            // Only the shortfall is spawned; more instances than count spawns nothing.
            uint needNum = _nest.count > (uint)animalInstances.Count
                ? _nest.count - (uint)animalInstances.Count
                : 0;
            GenerateAnimal(needNum);
            SupplyAnimal();
        }

        /// <summary>
        /// A new nest starts full at maxCount, so Bind spawns maxCount animals and SupplyAnimal
        /// only resets the clock.
        /// </summary>
        public override Nest Get_NewActor()
        {
            return new Nest
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                checkTimeStamp = 0,
                count = NestConfig.maxCount,
                hasTrapPlaced = false
            };
        }
        #endregion

        #region IInteractTarget

        /// <summary>
        /// Placing a trap makes the nest unavailable until ClearTrap runs.
        /// </summary>
        public bool Available => _nest != null && _nest.hasTrapPlaced == false;
        public float InteractDistance => 10f;
        public int Priority => 0;
        public string GetDialogTitle() => Language.GetTheTranslation("Interact_RabbitHole");

        public Vector3 GetOperationTipPosition() => transform.position;

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        #endregion

        #region IStudyTarget

        public Transform AnlingAnchor => anchor;

        public Transform CodyAnchor => anchor;

        /// <summary>
        /// Falls back to the nest's own transform when no study anchor is set.
        /// </summary>
        public Transform StudyAnchor => studyAnchor ? studyAnchor : transform;

        public GameObject GameObject => gameObject;

        #endregion

        #region IProgressReader

        public float _Progress { get; set; }

        #endregion

        public NestGroup Group => group;
        public Transform Anchor => anchor;

        public string TrapItemId => "Item_Tools_Trap_T01";
        /// <summary>
        /// Set by WateringDone; nothing in this class clears it.
        /// </summary>
        public bool IsChecked { get; private set; }

        public NestConfig NestConfig => nestConfig;
        public uint nestCount => _nest.count;

        #region Unity_Life_Cycle

        private void Start()
        {
            // Spawns maxCount extra instances without changing the saved count.
            if (debugSpawn)
            {
                GenerateAnimal(NestConfig.maxCount);
            }
        }

#endregion

        #region 动物管理

        public MonoBehaviour GeAnAnimal()
        {
            // Returns the oldest remaining instance, or null when none are left.
            if (animalInstances.Count > 0)
            {
                return animalInstances[0];
            }

            return null;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public Vector3 GetWanderPosition()
        {
            // Returns the world origin when no wander point is assigned.
            if (!wanderPosition)
            {
                return Vector3.zero;
            }

            return wanderPosition.position;
        }

        private void SupplyAnimal()
        {
            // Without a config there is nothing to restock from, so deltaTime and the check stamp
            // stay as they are.
            if (NestConfig == null)
            {
                return;
            }

            uint currentTime = TimeService.GetGameTotalSeconds();
            // A full nest accumulates no restock time; only the check stamp moves forward.
            if (_nest.count == NestConfig.maxCount)
            {
                _nest.deltaTime = 0;
                _nest.checkTimeStamp = currentTime;
                return;
            }

            _nest.deltaTime += currentTime - _nest.checkTimeStamp;
            // Caps carried time at the time needed to refill from empty: maxCount 3 and
            // generateRate 2 give 3 × 2 × 86400 = 518400 seconds.
            var maxDeltaTime = NestConfig.maxCount * NestConfig.generateRate * 24 * 3600;
            if (_nest.deltaTime > maxDeltaTime)
            {
                _nest.deltaTime = (uint)maxDeltaTime;
            }

            _nest.checkTimeStamp = currentTime;

            float fTime = (float)_nest.deltaTime / TimeService.SecondsPerDay;
            float resourceRegrowthSpeedScale = DifficultyService.GetResourceRegrowthSpeedScale();
            // Example: deltaTime 259200 with 86400 seconds per day gives 3 days; at generateRate 2
            // and scale 1, floor(1.5) = 1 animal.
            int supplyCount = Mathf.FloorToInt(fTime / NestConfig.generateRate * resourceRegrowthSpeedScale); //需要补给的动物数量
            // The supply can't push the count past maxCount.
            int maxSupplyCount = Mathf.Max(0, (int)(NestConfig.maxCount - _nest.count)); //最大补给数量
            supplyCount = Mathf.Min(supplyCount, maxSupplyCount);
            if (supplyCount <= 0)
            {
                return;
            }

            // GenerateAnimal adds instances but never raises _nest.count, so it is raised here
            // before the full-nest check below.
            GenerateAnimal((uint)supplyCount);
            _nest.count += (uint)supplyCount;

            // 动物已经补满了
            if (_nest.count == NestConfig.maxCount)
            {
                // Leftover time is dropped once the nest is full.
                _nest.deltaTime = 0;
                return;
            }

            //没补满，但是位置补完了，进入等待期
            uint usedTime = (uint)(supplyCount * NestConfig.generateRate * 24 * 3600 / resourceRegrowthSpeedScale);
            _nest.deltaTime = _nest.deltaTime > usedTime ? _nest.deltaTime - usedTime : 0;
        }

        private void GenerateAnimal(uint count)
        {
            for (int i = 0; i < count; ++i)
            {
                // x is spread within ±radius of the nest; the spawn position stored on the animal
                // is the nest's own position.
                Vector3 offset = new Vector3(
                    Random.Range(-NestConfig.radius, NestConfig.radius), 0, Random.Range(-1, 1));
                var pos = gameObject.transform.position;
                var spawnPos = pos + offset;
                // The prefab must carry an IAnimal component, and its instance is parented under
                // the nest.
                var animal = Instantiate(NestConfig.animalPrefab, spawnPos, Quaternion.identity).GetComponent<IAnimal>();
                animal.SetName(name + "_" + NestConfig.animalPrefab.name + i);
                animal.SetSpawnPosition(pos);
                animal.SetWanderPosition(wanderPosition.position);
                animal.SetNest(gameObject);
                var mono = animal as MonoBehaviour;
                mono.transform.SetParent(transform);

                animalInstances.Add(mono);

                // 死亡回调
                animal.OnDeadCallback(() =>
                {
                    // The count before this death decides whether the check clock restarts.
                    uint hasBeenFull = _nest.count;
                    RemoveAnimalInstance(animal);

                    // Guards the unsigned count against wrapping below zero.
                    if (_nest.count > 0)
                    {
                        _nest.count--;
                    }

                    // A full nest stopped accumulating time, so restock time counts from this
                    // death: with maxCount 3, a death at count 3 leaves 2 and stamps now.
                    if (hasBeenFull == NestConfig.maxCount)
                    {
                        _nest.checkTimeStamp = TimeService.GetGameTotalSeconds();
                    }
                });
            }
        }

        public void RemoveAnimalInstance(IAnimal animal)
        {
            var mono = animal as MonoBehaviour;
            if (animalInstances.Contains(mono))
            {
                animalInstances.Remove(mono);
            }
        }

        #endregion

        #region 巡逻和投放诱捕器（IWorkable）

        /// <summary>
        /// The placed item's BeforeDestroy clears the trap flag, which makes the nest available
        /// again.
        /// </summary>
        public void PlaceTrap(ItemInfo item, Vector3 pos)
        {
            _nest.hasTrapPlaced = true;
            var placeItem = ItemService.PlaceItem(item, pos);
            placeItem.BeforeDestroy += ClearTrap;
        }

        public void ClearTrap()
        {
            _nest.hasTrapPlaced = false;
        }

        public void BeginWatering()
        {
        }

        /// <summary>
        /// Only the first animal found in the nest is forced out. When none is inside, the
        /// rabbit-nest watering event fires instead.
        /// </summary>
        public void WateringDone(out bool hasAnimal)
        {
            IsChecked = true;
            hasAnimal = false;
            foreach (MonoBehaviour animal in animalInstances)
            {
                IAnimal an = animal as IAnimal;
                
                if (an is {InNest: true})
                {
                    an.ForceLeaveNest();
                    hasAnimal = true;
                    break;
                }
            }

            if (hasAnimal == false)
            {
                EventService.TriggerRabbitNestWateringEvent();
            }
        }

        public void WateringFail()
        {
        }

        #endregion
    }
}

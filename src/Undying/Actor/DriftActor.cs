/*
 * Keeps the state of items that drift along fixed paths, advances each one along its path, and
 * creates one scene object per drifting entry. DriftActor is the saved per-item record: its path
 * ends and a 0 to 1 progress value. DriftArea is the saved actor that holds those records and
 * steps their progress forward. DriftAreaBehaviour binds to a DriftArea, gives each record without
 * a path an unused DriftPath, loads a DriftInstance prefab for it, and keeps a map from record to
 * instance. The spawn pass runs again whenever the area's dirty flag is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Linq;
using Undying.Service;
using Newtonsoft.Json;
using UnityAtoms.BaseAtoms;

namespace Undying.Actor
{
    /// <summary>
    /// One drifting entry. Its path fields stay unset until hasPath is true, and progress 0 is
    /// startPos while 1 is endPos.
    /// </summary>
    [Serializable]
    public class DriftActor
    {
        public bool hasPath;
        public Vector3 startPos;
        public Vector3 endPos;
        public string pathId;
        /// <summary>
        /// Only ever moved toward 1 by DriftArea.UpdateDriftActors, and read each physics step by
        /// DriftInstance to place the object.
        /// </summary>
        [Range(0, 1)] public float progress;
        public GameActor actor;
    }

    [Serializable]
    public class DriftArea : GameActor
    {
        public string configId;
        public List<DriftActor> driftActors = new List<DriftActor>();
        /// <summary>
        /// When set, the next FixedUpdate of DriftAreaBehaviour runs a spawn pass, which clears the
        /// flag again.
        /// </summary>
        public bool dirty = false;

        /// <summary>
        /// Moves every entry's progress toward 1 by an amount that falls as path length grows, so
        /// each entry takes the same time per unit of length. Entries without a path use a length
        /// of 10.
        /// </summary>
        public void UpdateDriftActors(uint deltaTicks, float moveSpeed)
        {
            foreach (var actor in driftActors)
            {
                var distance = 10f;
                if (actor.hasPath)
                {
                    distance = Vector3.Distance(actor.startPos, actor.endPos);
                }
                else
                {
                    distance = 10f;
                }

                // Progress gained per tick. For example, moveSpeed 36 on a path of length 10 gives
                // 36 / 10 / 3600 = 0.001 per tick, so 100 ticks add 0.1.
                var speed = moveSpeed / distance / 3600;
                // MoveTowards stops at 1, so progress never goes past the path end.
                actor.progress = Mathf.MoveTowards(actor.progress, 1, speed * deltaTicks);
            }
        }
    }

    public class DriftAreaBehaviour : MonoActorBehaviour<DriftArea>
    {
        [SerializeField] private AssetReference driftInstancePrefab;
        [SerializeField] private DriftPath[] driftPaths;
        [SerializeField] private Transform driftInstancesRoot;

        DriftArea _driftArea;
        /// <summary>
        /// Links each record to its scene object so a spawn pass skips records that already have
        /// one. Records are matched by reference.
        /// </summary>
        private Dictionary<DriftActor, DriftInstance> _driftInstanceDic = new Dictionary<DriftActor, DriftInstance>();

        private HashSet<DriftActor> driftActorsToRemove = new HashSet<DriftActor>();

        /// <summary>
        /// The area has to be stored before the spawn pass, because that pass reads its driftActors
        /// list.
        /// </summary>
        public override void Bind(DriftArea actor)
        {
            _driftArea = actor;
            SpawnDriftItemsAndClean();
        }

        public override DriftArea Get_NewActor()
        {
            // Starts with an empty list, so a new area spawns nothing until entries are added and
            // dirty is set.
            return new DriftArea()
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                driftActors = new(),
            };
        }

        void FixedUpdate()
        {
            if (_driftArea == null)
            {
                return;
            }

            if (_driftArea.dirty)
            {
                SpawnDriftItemsAndClean();
            }
        }

        /// <summary>
        /// Finds the record that owns the instance by scanning the map values. It then removes the
        /// record from the saved list and from the map, so a later spawn pass does not recreate it,
        /// and destroys the GameObject.
        /// </summary>
        public void DestroyDriftInstance(DriftInstance driftInstance)
        {
            DriftActor driftActor = null;
            foreach (var item in _driftInstanceDic)
            {
                if (item.Value == driftInstance)
                {
                    driftActor = item.Key;
                }
            }

            if (driftActor != null)
            {
                _driftArea.driftActors.Remove(driftActor);
                _driftInstanceDic.Remove(driftActor);
            }

            driftInstance.Destroy();
        }

        /// <summary>
        /// Gives each record that lacks a path a random path from the serialized set. Paths already
        /// named by any record are left out, so two records never share one. It then spawns an
        /// instance for every record that has none yet.
        /// </summary>
        private void SpawnDriftItemsAndClean()
        {
            //清除已经实例化的路径
            List<DriftPath> driftPathCache = new List<DriftPath>();
            driftPathCache.AddRange(driftPaths);
            // Drops every path whose PathId is already held by a record, including records that
            // already have instances.
            driftPathCache.RemoveAll(x => _driftArea.driftActors.Any(actor => actor.pathId == x.PathId));

            foreach (var driftActor in _driftArea.driftActors)
            {
                if (_driftInstanceDic.ContainsKey(driftActor))
                {
                    continue;
                }

                if (!driftActor.hasPath)
                {
                    // Random.Range with ints excludes the upper bound, so an empty candidate list
                    // is handled before drawing an index.
                    if (driftPathCache.Count == 0)
                    {
                        // A record that finds no free path gets no instance in this pass and still
                        // has hasPath false, so a later dirty pass tries again.
                        Debug.LogError("找不到路径,添加失败");
                        continue;
                    }

                    int random = UnityEngine.Random.Range(0, driftPathCache.Count);
                    var driftPath = driftPathCache[random];
                    if (driftPath == null)
                    {
                        Debug.LogError("找不到路径,添加失败");
                        continue;
                    }

                    driftActor.startPos = driftPath.StartPos;
                    driftActor.endPos = driftPath.EndPos;
                    driftActor.pathId = driftPath.PathId;
                    driftActor.hasPath = true;
                    // Removing the chosen path stops the next record in this loop from drawing it.
                    driftPathCache.Remove(driftPath);
                }

                SpawnDriftInstance(driftActor);
            }

            _driftArea.dirty = false;
        }

        /// <summary>
        /// Loads the prefab synchronously with WaitForCompletion, so the instance is ready before
        /// Bind and the map entry are set up in the same call.
        /// </summary>
        private void SpawnDriftInstance(DriftActor driftActor)
        {
            var driftObj = driftInstancePrefab.InstantiateAsync(driftInstancesRoot, false)
                .WaitForCompletion()
                .GetComponent<DriftInstance>();
            driftObj.Bind(this, driftActor);
            _driftInstanceDic[driftActor] = driftObj;
        }

        /// <summary>
        /// Adds one wood item entry on a random path and spawns it at once. Unlike the spawn pass,
        /// it does not check whether the path is already in use.
        /// </summary>
        void TestAddDriftInstance()
        {
            int random = UnityEngine.Random.Range(0, driftPaths.Length);
            var driftPath = driftPaths[random];
            if (driftPath == null)
            {
                Debug.LogError("找不到路径,添加失败");
                return;
            }

            var driftActor = new DriftActor()
            {
                progress = 0,
                hasPath = true,
                startPos = driftPath.StartPos,
                endPos = driftPath.EndPos,
                pathId = driftPath.PathId,
                actor = new ItemActor()
                {
                    itemInfo = ItemService.CreateItemInfo("Item_Material_Wood_T01", 1)
                }
            };
            _driftArea.driftActors.Add(driftActor);
            SpawnDriftInstance(driftActor);
        }
    }
}

/*
 * Moves and periodically respawns floating items in every DriftArea actor of the loaded levels.
 * OnLoad prepares the area list and subscribes to WakeUp, and OnStartRunning records the clock and
 * collects the areas. Every sixty ticks each collected area advances its drift actors. On the tick
 * where the game hour reaches noon, the areas' drift lists are regenerated from the single
 * serialized config. WakeUp clears every area's drift actors, and the areas are found by a fresh
 * scan of the levels, not from the collected list.
 */
using System.Collections.Generic;
using Undying.Actor;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using Undying.AI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/DriftSystem")]
    public class DriftSystem : GameSystemBase
    {
        [SerializeField]
        private DriftAreaConfig config;
        [SerializeField]
        private float moveSpeed = 0.1f;

        /// <summary>
        /// Hour seen on the previous update, used to detect the moment the clock reaches 12.
        /// </summary>
        private uint _lastUpdateHour;
        private List<DriftArea> _driftAreas;

        protected override void OnLoad()
        {
            // Created only once, so the same list is reused across repeated loads.
            if(_driftAreas == null)
            {
                _driftAreas = new List<DriftArea>();
            }
            // Paired with the UnRegister in OnUnload, so a reload does not add a second handler.
            EventService.Register(GameEvents.WakeUp, OnWakeUp);
        }

        protected override void OnUnload()
        {
            EventService.UnRegister(GameEvents.WakeUp, OnWakeUp);
        }

        protected override void OnStartRunning()
        {
            _lastUpdateHour = TimeService.GetCurrentHour();
            CollectDriftArea();
        }
 
        /// <summary>
        /// Takes a snapshot; areas added to levels afterwards are not updated until OnStartRunning
        /// runs again.
        /// </summary>
        void CollectDriftArea()
        {
            _driftAreas.Clear();
            foreach (KeyValuePair<string, Level> data in GameWorldBase.Instance.levels)
            {
                foreach (KeyValuePair<System.Guid, IActor> actorPair in data.Value.Actors)
                {
                    IActor actor = actorPair.Value;
                    if (actor is DriftArea driftArea)
                    {
                        _driftAreas.Add(driftArea);
                    }
                }
            }
        }

        protected override void OnUpdatePerSixtyTick()
        {
            uint currentHour = TimeService.GetCurrentHour();
            foreach (DriftArea data in _driftAreas)
            {
                // Passes 60 as the elapsed tick count, matching how often this override runs.
                data.UpdateDriftActors(60, moveSpeed);
                // True only when the previous hour is below 12 and the current one is at least 12;
                // e.g. 11 to 12 or 10 to 14 triggers, but 23 to 0 does not.
                if (_lastUpdateHour < 12 && currentHour >= 12)
                {
                    GenerateDrifts(data);
                }
            }
            _lastUpdateHour = currentHour;
        }

        void GenerateDrifts(DriftArea driftArea)
        {   
            // The old drifts are cleared before the config lookup, so an area without a config is
            // left empty.
            driftArea.driftActors.Clear();
            var _config = FindDriftAreaConfig(driftArea.configId);
            if (_config == null)
            {
                return;
            }
            // copy paths
            var resultPaths = new List<string> ();
            resultPaths.AddRange(this.config.paths);
            // Each of maxCount slots spawns independently; e.g. maxCount 5 and probability 0.4
            // yields 2 items on average.
            for (int i = 0; i< _config.maxCount; i++) 
            {
                if(Random.Range(0f, 1f) < _config.probability)
                {
                    driftArea.driftActors.Add(new DriftActor
                        {
                            // 物品数量
                            actor = new ItemActor
                            {
                                itemInfo = ItemService.CreateItemInfo(_config.driftItem.itemId, _config.driftItem.count)
                            },
                            
                            hasPath = false,
                            progress = 0f
                        });
                }
            }
            // Marks the area as changed after its list has been replaced.
            driftArea.dirty = true;
        }
        void OnWakeUp(object[] args) 
        {
            foreach (KeyValuePair<string, Level> data in GameWorldBase.Instance.levels)
            {
                foreach (KeyValuePair<System.Guid, IActor> actorPair in data.Value.Actors)
                {
                    IActor actor = actorPair.Value;
                    if (actor is DriftArea driftArea)
                    {
                        driftArea.driftActors.Clear();
                    }
                }
            }
        }

        DriftAreaConfig FindDriftAreaConfig(string configId) 
        {
            // Ignores configId; every area uses the same serialized config.
            return this.config;
        }
    }
}

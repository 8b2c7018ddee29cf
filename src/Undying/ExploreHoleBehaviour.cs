/*
 * Links a scene hole to its saved ExploreHole actor and lays out the grid for exploring.
 * Get_NewActor seeds the actor with a copy of the inspector items, Bind stores the actor, and
 * GenerateMap reads the actor's remainItems, falling back to the inspector list when nothing is
 * bound. The actor's discovered flag makes the hole unavailable; CloseCodyHole sets it. Until Bind
 * has run, CheckDiscovered returns false and CloseCodyHole has no effect.
 */
using System.Collections.Generic;
using Undying.Actor;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A hole Cody can explore once: the exploring dialog shows it as a square grid with the
    /// hole's remaining items hidden in random cells, and the hole closes after the first visit.
    /// </summary>
    public class ExploreHoleBehaviour : MonoActorBehaviour<ExploreHole>, IInteractTarget
    {
        [SerializeField] private int mapSize = 5;
        [SerializeField] private float dropRate = 1f;
        [SerializeField] private int minPressure = 1;
        [SerializeField] private int maxPressure = 3;
        [SerializeField] private CellType cellType = CellType.Easy;
        [SerializeField] private List<ItemInfo> items = new List<ItemInfo>();
        [SerializeField] private string titleTerm = "Interact_ExploreHole";

        public YarnProgram yarn;
        public string yarnStartNode;

        private ExploreHole _exploreHole;

        public override void Bind(ExploreHole actor)
        {
            _exploreHole = actor;
        }

        public override ExploreHole Get_NewActor()
        {
            return new ExploreHole
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                remainItems = new List<ItemInfo>(items),
                discovered = false
            };
        }

        public bool CheckDiscovered()
        {
            return _exploreHole != null && _exploreHole.discovered;
        }

        public void CloseCodyHole()
        {
            if (_exploreHole != null)
            {
                _exploreHole.discovered = true;
            }
        }

        /// <summary>
        /// Places each remaining item in a random free cell; the cell the exploring starts from
        /// (last row, middle column) stays empty.
        /// </summary>
        public ExploreHoleMap GenerateMap()
        {
            var map = new ExploreHoleMap(mapSize);
            var freeCells = new List<Vector2Int>();
            for (var x = 0; x < mapSize; x++)
            {
                for (var y = 0; y < mapSize; y++)
                {
                    // Skips only the start cell; with mapSize 5 that is x 4, y 2, which leaves 24
                    // free cells.
                    if (x != mapSize - 1 || y != mapSize / 2)
                    {
                        freeCells.Add(new Vector2Int(x, y));
                    }
                }
            }
            var remainItems = _exploreHole?.remainItems ?? items;
            foreach (var item in remainItems)
            {
                // When there are more items than free cells, the extra items are left off the map;
                // a size-5 grid holds at most 24.
                if (freeCells.Count == 0)
                {
                    break;
                }
                // The integer Random.Range excludes its upper bound, so index is always valid;
                // removing the chosen cell keeps two items from sharing a cell.
                var index = Random.Range(0, freeCells.Count);
                var cell = freeCells[index];
                freeCells.RemoveAt(index);
                // Every item cell gets the same drop rate, pressure range and cell type from the
                // inspector.
                map.SetCell(cell.x, cell.y, new ExploreHoldMapItemCell(item, dropRate, minPressure, maxPressure, cellType));
            }
            return map;
        }

        public bool Available => !CheckDiscovered();

        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = this as T;
            return target != null;
        }
    }
}

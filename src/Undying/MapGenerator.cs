/*
 * Places a list of location ids on a 25 by 25 grid by seeded depth-first backtracking, subject to
 * distance and same-row-or-column conditions between pairs of locations. Generate seeds Unity's
 * Random and builds a base map with Home at the center and three fixed buildings around it. It
 * then fills the per-location ring-size table and recurses through GenerateStep, or
 * GenerateStepNotOptimize when test is on, placing one location per level on a pooled copy of the
 * grid. Each placed location marks the ring around it with "?" so later locations cannot sit
 * inside it. The pools, the ring-size table and the static step counter are shared state that
 * Generate resets or initializes before each run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Map/MapGenerator")]
    public class MapGenerator : ScriptableObject
    {
        /// <summary>
        /// Ring radius for any location with no entry in dungeonCircleSizeConfigs; a radius of 1
        /// reserves the 3 by 3 block around a location.
        /// </summary>
        [SerializeField]
        int defaultDungeonCircleSize = 1;
        /// <summary>
        /// Generate fills this from dungeonCircleSizeConfigs at the start of each run; until then
        /// it is empty, and every lookup falls back to the default.
        /// </summary>
        Dictionary<string, int> _locationDungeonCircleSizeLookUpDic = new Dictionary<string, int>();

        /// <summary>
        /// Inspector entry that overrides the ring radius for one location id; if an id is
        /// repeated, the last entry wins when Generate fills the lookup.
        /// </summary>
        [System.Serializable]
        public class LocationDungeonCircleSizeConfig
        {
            public string locationId;
            public int size = 1;
        }

        /// <summary>
        /// A rule checked over the whole grid; Check returns false only when the rule is broken.
        /// Both subclasses pass when either of their locations is not yet on the map.
        /// </summary>
        [System.Serializable]
        public abstract class ConditionBase
        {
            public abstract bool Check(MapGrid mapGrid);
        }

        [System.Serializable]
        public class DistanceCondition : ConditionBase
        {
            public string locationA, locationB;
            /// <summary>
            /// x is the near bound and y the far bound, both inclusive, compared against Euclidean
            /// distance measured in cells.
            /// </summary>
            public Vector2Int distanceRange = new Vector2Int(3, 7);

            public bool IsRelevantToLocation(string location)
            {
                return locationA == location || locationB == location;
            }

            /// <summary>
            /// Callers confirm relevance with IsRelevantToLocation first, because an id that
            /// matches neither side throws.
            /// </summary>
            public string GetAnotherLocation(string location)
            {
                if (locationA == location)
                {
                    return locationB;
                }
                else if (locationB == location)
                {
                    return locationA;
                }
                else
                {
                    throw new System.Exception("location(" + location + ")" +
                        "locationA(" + locationA + ")也不等于locationB(" + locationB + ")");
                }
            }

            /// <summary>
            /// Lists cells at an allowed distance from the already placed partner whose surrounding
            /// block of dungeonCircleSize is free. When the partner is not on the map, it returns
            /// false with an empty result and the caller skips this condition. Example with range
            /// (3,7): offset (3,0) has length 3 and is kept, while (2,2) at about 2.83 and (5,5) at
            /// about 7.07 are both dropped.
            /// </summary>
            public bool GetPotentialCells(MapGrid mapState, string location, int dungeonCircleSize, List<Vector2Int> result)
            {
                result.Clear();
                string anotherLocationId = GetAnotherLocation(location);
                if (!TryFindLocation(mapState, anotherLocationId, out Vector2Int anotherLocationPosition))
                {
                    return false;
                }

                int closeRange = distanceRange.x;
                int farRange = distanceRange.y;

                for (int offsetX = -farRange; offsetX <= farRange; offsetX++)
                {
                    for (int offsetY = -farRange; offsetY <= farRange; offsetY++)
                    {
                        // Keeps offsets whose straight-line length lies within the near and far
                        // bounds, the same measure Check uses.
                        float offsetDistance = new Vector2Int(offsetX, offsetY).magnitude;
                        bool outerFarRange = offsetDistance >= closeRange && offsetDistance <= farRange;

                        if (outerFarRange)
                        {
                            Vector2Int newPosition = anotherLocationPosition + new Vector2Int(offsetX, offsetY);
                            // Candidates that fall off the grid are dropped before the block check
                            // runs.
                            if (newPosition.x >= 0 && newPosition.x < mapState.Width && newPosition.y >= 0 && newPosition.y < mapState.Height
                                && CheckCanAccommodate(mapState, newPosition, dungeonCircleSize))
                            {
                                result.Add(newPosition);
                            }
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Measures straight-line distance, the same measure GetPotentialCells uses to pick
            /// cells.
            /// </summary>
            public override bool Check(MapGrid mapGrid)
            {
                // 查找locationA的位置
                Vector2Int? posA = mapGrid.FindCell(locationA);
                if (posA == null)
                {
                    return true; // 地图中没有这个地点，不检查
                }

                // 查找locationB的位置
                Vector2Int? posB = mapGrid.FindCell(locationB);
                if (posB == null)
                {
                    return true; // 地图中没有这个地点，不检查
                }

                // 计算距离并检查是否在范围内
                float distance = Vector2Int.Distance(posA.Value, posB.Value);

                // Both bounds are inclusive, so with range (3,7) positions exactly 3 or exactly 7
                // cells apart pass.
                return distance >= distanceRange.x && distance <= distanceRange.y;
            }

        }

        /// <summary>
        /// Requires the two locations to share a row or a column; they do not need to be near each
        /// other.
        /// </summary>
        [System.Serializable]
        public class DirectionCondition : ConditionBase
        {
            public string locationA, locationB;

            public bool IsRelevantToLocation(string location)
            {
                return locationA == location || locationB == location;
            }

            public string GetAnotherLocation(string location)
            {
                if (locationA == location)
                {
                    return locationB;
                }
                else if (locationB == location)
                {
                    return locationA;
                }
                else
                {
                    throw new System.Exception("location(" + location + ")" +
                        "locationA(" + locationA + ")也不等于locationB(" + locationB + ")");
                }
            }

            /// <summary>
            /// The candidates form a cross through the partner: its whole column and its whole row.
            /// The cross point is the partner's own cell, which is occupied and so rejected by
            /// CheckCanAccommodate. When the partner is not placed, it returns false with an empty
            /// result.
            /// </summary>
            public bool GetPotentialCells(MapGrid mapState, string location, int dungeonCircleSize, List<Vector2Int> result)
            {
                result.Clear();
                string anotherLocationId = GetAnotherLocation(location);
                if (!TryFindLocation(mapState, anotherLocationId, out Vector2Int anotherLocationPosition))
                {
                    return false;
                }

                // Walks the column through the other location, checking that the surrounding
                // block is empty.
                for (int i = 0; i < mapState.Width; i++)
                {
                    Vector2Int newPosition =
                        new Vector2Int(anotherLocationPosition.x, i);
                    if (CheckCanAccommodate(mapState, newPosition, dungeonCircleSize))
                    {
                        result.Add(newPosition);
                    }
                }

                // Walks the row through the other location; like the column pass, this also
                // needs the surrounding block to be empty.
                for (int i = 0; i < mapState.Height; i++)
                {
                    Vector2Int newPosition =
                        new Vector2Int(i, anotherLocationPosition.y);
                    if (CheckCanAccommodate(mapState, newPosition, dungeonCircleSize))
                    {
                        result.Add(newPosition);
                    }
                }

                return true;
            }

            public override bool Check(MapGrid mapGrid)
            {
                // 查找locationA和locationB的位置
                Vector2Int? posA = mapGrid.FindCell(locationA);
                if (posA == null)
                {
                    return true; // 地图中没有这个地点，不检查
                }
                Vector2Int? posB = mapGrid.FindCell(locationB);
                if (posB == null)
                {
                    return true; // 地图中没有这个地点，不检查
                }

                return posA.Value.x == posB.Value.x ||
                    posA.Value.y == posB.Value.y; // 在同一行或同一列
            }

        }

        /// <summary>
        /// SerializeReference lets this array hold DistanceCondition and DirectionCondition
        /// instances polymorphically in the inspector. GetAvailableCells reads only these two
        /// types, while CheckAllConditions calls Check on every entry.
        /// </summary>
        [UnityEngine.SerializeReference]
        [UnityEngine.SerializeField]
        ConditionBase[] conditions;

        /// <summary>
        /// Holds the map from the last successful Generate; a failed run leaves it unchanged.
        /// </summary>
        MapGrid outputPreview;

        /// <summary>
        /// Sets the placement order. Each step places the first remaining id, so a location's
        /// conditions narrow its candidates only when its partner is already on the map, either
        /// earlier in this list or in the base map.
        /// </summary>
        [SerializeField]
        string[] locationList;

        /// <summary>
        /// When false, each step tries candidates starting from the first element in the hash set's
        /// iteration order instead of a random one.
        /// </summary>
        [SerializeField]
        bool randomSelectCell;

        [SerializeField]
        bool showDetailLog = false;

        /// <summary>
        /// Makes the search keep trying cells after a success, which visits far more of the tree.
        /// _allResultCount then grows once per successful try at any depth, not once per complete
        /// map.
        /// </summary>
        [SerializeField]
        bool calculateAllResultCount = false;

        [SerializeField]
        List<LocationDungeonCircleSizeConfig> dungeonCircleSizeConfigs;

        /// <summary>
        /// Selects GenerateStepNotOptimize, which tries every empty cell and checks all conditions
        /// afterward, in place of the candidate-narrowing GenerateStep.
        /// </summary>
        [SerializeField]
        bool test = false;

        int _allResultCount;

        public ConditionBase[] Conditions => conditions;

        /// <summary>
        /// Sets every cell to empty and puts Home at the center (12,12). Farm, City and Supermarket
        /// each get a different one of the four directions, two cells from Home, and each gets its
        /// radius-1 ring marked. For example, if Farm draws (0,-1) it lands at (12,10), and the
        /// eight cells around it become "?", including (12,11) between it and Home. The direction
        /// draws use Unity's Random, so the layout follows the seed set in Generate.
        /// </summary>
        public MapGrid CreateBaseMap()
        {
            MapGrid baseMap = new MapGrid();
            // 初始化为空
            for (int x = 0; x < baseMap.Width; x++)
            {
                for (int y = 0; y < baseMap.Height; y++)
                {
                    baseMap.SetCell(x, y, string.Empty);
                }
            }

            baseMap.SetCell(12, 12, "Location_Home");

            List<string> conditionalBuildings = new List<string>
            {
                "Location_Farm",
                "Location_City",
                "Location_Supermarket",
            };

            List<Vector2Int> directions = new List<Vector2Int>
            {
                new Vector2Int(0, -1),
                new Vector2Int(0, 1),
                new Vector2Int(-1, 0),
                new Vector2Int(1, 0)
            };

            for (int i = 0; i < conditionalBuildings.Count; i++)
            {
                string building = conditionalBuildings[i];
                int dirIndex = Random.Range(0, directions.Count);
                Vector2Int dir = directions[dirIndex];
                // Removing the drawn direction stops two buildings from sharing a side; three of
                // the four directions get a building and one stays empty.
                directions.RemoveAt(dirIndex);

                Vector2Int pos = new Vector2Int(12, 12) + dir * 2;
                baseMap.SetCell(pos.x, pos.y, building);
                SetDungeonCell(baseMap, pos, 1);
            }

            return baseMap;
        }

        /// <summary>
        /// Places the first remaining location and recurses on the rest, moving to the next
        /// candidate cell whenever a deeper step fails. Candidates come from GetAvailableCells,
        /// which already honors every distance and direction condition whose partner is placed, so
        /// this version never calls CheckAllConditions. On failure outputMapState stays the input
        /// map; on success it is the map from the last successful branch.
        /// </summary>
        bool GenerateStep(List<string> remainLocations, MapGrid inputMapSate, out MapGrid outputMapState)
        {
            if (remainLocations.Count == 0)
            {
                outputMapState = inputMapSate;
                return true;
            }

            outputMapState = inputMapSate;

            string locationId = remainLocations[0];
            // Every entry equal to locationId is dropped, so an id listed twice is placed only
            // once.
            List<string> beforeLocationIds = new List<string>();
            foreach (string id in remainLocations)
            {
                if (id != locationId) beforeLocationIds.Add(id);
            }

            // Taken from the shared pool and handed back after the loop; GetAvailableCells clears
            // it first, so entries left from earlier use do not carry over.
            HashSet<Vector2Int> availableCells = SGoap.Pool<HashSet<Vector2Int>>.Get();
            // Gets candidates from conditions involving this location; with no such condition
            // placed yet, every cell that can hold the location is a candidate.
            GetAvailableCells(inputMapSate, locationId, availableCells);

            bool found = false;
            while (true)
            {
                if (availableCells.Count == 0)
                {
                    if (showDetailLog)
                    {
                        Debug.Log("availableCells.Count == 0,locationId:" + locationId);
                    }

                    break;
                }

                // ElementAt walks the set from the start, so each pick costs time linear in the
                // number of remaining candidates.
                int index = randomSelectCell ? Random.Range(0, availableCells.Count) : 0;
                Vector2Int availableCell = availableCells.ElementAt(index);
                // Removing the tried cell means each candidate is tried at most once at this
                // level.
                availableCells.Remove(availableCell);
                MapGrid copy = SGoap.Pool<MapGrid>.Get();
                // CopyMapState overwrites every cell, so whatever the pooled grid held before is
                // replaced, and inputMapSate stays untouched for the next candidate.
                CopyMapState(inputMapSate, copy);
                copy.SetCell(availableCell.x, availableCell.y, locationId);
                int dungeonCircleSize = GetLocationDungeonCircleSize(locationId);
                SetDungeonCell(copy, availableCell, dungeonCircleSize);
                // Counts every placement attempted across the whole run; Generate reports the
                // total.
                totalSteps++;
                bool survive =
                    GenerateStep(beforeLocationIds, copy, out MapGrid stepOutput);
                if (survive) outputMapState = stepOutput;
                // Only a try that succeeds adds to the count with calculateAllResultCount.
                found |= survive;
                // The copy goes back to the pool only on failure, since on success
                // outputMapState may point to it or to a deeper copy.
                if (!survive) SGoap.Pool<MapGrid>.Return(copy);

                if (survive)
                {
                    if (!calculateAllResultCount)
                    {
                        break;
                    }
                    else
                    {
                        _allResultCount++;
                    }
                }
            }

            SGoap.Pool<HashSet<Vector2Int>>.Return(availableCells);
            return found;
        }

        /// <summary>
        /// Uses the same backtracking as GenerateStep but without narrowing. Every empty cell is a
        /// candidate, even where the location's ring would overlap something, and
        /// CheckAllConditions on the whole grid filters each placement after it is made. Generate
        /// uses this version when test is set.
        /// </summary>
        bool GenerateStepNotOptimize(List<string> remainLocations, MapGrid inputMapSate, out MapGrid outputMapState)
        {
            if (remainLocations.Count == 0)
            {
                outputMapState = inputMapSate;
                return true;
            }

            outputMapState = inputMapSate;

            string locationId = remainLocations[0];
            List<string> beforeLocationIds = new List<string>();
            foreach (string id in remainLocations)
            {
                if (id != locationId) beforeLocationIds.Add(id);
            }

            HashSet<Vector2Int> availableCells = SGoap.Pool<HashSet<Vector2Int>>.Get();
            GetAllEmptyCells(inputMapSate, availableCells);

            bool found = false;
            while (true)
            {
                if (availableCells.Count == 0)
                {
                    if (showDetailLog)
                    {
                        Debug.Log("availableCells.Count == 0,locationId:" + locationId);
                    }

                    break;
                }

                int index = randomSelectCell ? Random.Range(0, availableCells.Count) : 0;
                Vector2Int availableCell = availableCells.ElementAt(index);
                availableCells.Remove(availableCell);
                MapGrid copy = SGoap.Pool<MapGrid>.Get();
                CopyMapState(inputMapSate, copy);
                copy.SetCell(availableCell.x, availableCell.y, locationId);
                int dungeonCircleSize = GetLocationDungeonCircleSize(locationId);
                SetDungeonCell(copy, availableCell, dungeonCircleSize);
                totalSteps++;
                // Checks every condition, including ones between locations placed earlier; any
                // pair with a missing location passes.
                bool lastTestPass = CheckAllConditions(copy);

                if (lastTestPass)
                {
                    bool survive =
                        GenerateStepNotOptimize(beforeLocationIds, copy, out MapGrid stepOutput);
                    if (survive) outputMapState = stepOutput;
                    found |= survive;
                    // As in GenerateStep, a successful copy stays out of the pool.
                    if (!survive) SGoap.Pool<MapGrid>.Return(copy);

                    if (survive)
                    {
                        if (!calculateAllResultCount)
                        {
                            break;
                        }
                        else
                        {
                            _allResultCount++;
                        }
                    }
                }
                else
                {
                    // A rejected copy goes straight back to the pool without any recursion.
                    SGoap.Pool<MapGrid>.Return(copy);
                }
            }

            SGoap.Pool<HashSet<Vector2Int>>.Return(availableCells);
            return found;
        }

        /// <summary>
        /// An empty conditions array lets every map pass.
        /// </summary>
        bool CheckAllConditions(MapGrid currentMapState)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                if (!(conditions[i].Check(currentMapState)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the cell string references into copy's existing array, so no new grid array is
        /// allocated.
        /// </summary>
        void CopyMapState(MapGrid source, MapGrid copy)
        {
            for (int x = 0; x < source.Width; x++)
            {
                for (int y = 0; y < source.Height; y++)
                {
                    copy.SetCell(x, y, source.GetCell(x, y));
                }
            }
        }

        /// <summary>
        /// Scans x first, then y, and returns the first match, so among duplicates the cell with
        /// the smallest x, then the smallest y, wins. pos is zero when nothing matches.
        /// </summary>
        static bool TryFindLocation(MapGrid grid, string locationId, out Vector2Int pos)
        {
            pos = Vector2Int.zero;
            for (int x = 0; x < grid.Width; x++)
            {
                for (int y = 0; y < grid.Height; y++)
                {
                    if (grid.GetCell(x, y) == locationId)
                    {
                        pos = new Vector2Int(x, y);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Intersects the candidate cells of every relevant condition whose partner is already
        /// placed; with none, takes every cell that can hold the location.
        /// </summary>
        void GetAvailableCells(MapGrid mapState, string locationId, ICollection<Vector2Int> result)
        {
            result.Clear();
            HashSet<Vector2Int> cells = SGoap.Pool<HashSet<Vector2Int>>.Get();
            // A pooled set may still hold entries from earlier use, so it is cleared before use.
            cells.Clear();
            bool cellsStarted = false;

            int dungeonCircleSize = GetLocationDungeonCircleSize(locationId);

            // A condition whose partner is not yet placed makes GetPotentialCells return false and
            // is skipped, so it neither starts nor narrows the set.
            foreach (ConditionBase condition in conditions)
            {
                switch (condition)
                {
                    case DistanceCondition distanceCondition:
                        {
                            if (!distanceCondition.IsRelevantToLocation(locationId))
                            {
                                break;
                            }
                            List<Vector2Int> potentialCells = SGoap.ListPool<Vector2Int>.Get();
                            if (!distanceCondition.GetPotentialCells(mapState, locationId, dungeonCircleSize, potentialCells))
                            {
                                break;
                            }
                            // The first applicable condition starts the set; later ones only
                            // narrow it, so an empty intersection stays empty.
                            if (!cellsStarted)
                            {
                                cellsStarted = true;
                                AddListToHashset(potentialCells, cells);
                            }
                            else
                            {
                                HashSet<Vector2Int> hashSet = SGoap.Pool<HashSet<Vector2Int>>.Get();
                                hashSet.Clear();
                                AddListToHashset(potentialCells, hashSet);
                                Intersect(cells, hashSet);
                                SGoap.Pool<HashSet<Vector2Int>>.Return(hashSet);
                            }
                            SGoap.ListPool<Vector2Int>.Return(potentialCells);

                            break;
                        }
                    case DirectionCondition directionCondition:
                        {
                            if (!directionCondition.IsRelevantToLocation(locationId))
                            {
                                break;
                            }
                            List<Vector2Int> potentialCells = SGoap.ListPool<Vector2Int>.Get();
                            if (!directionCondition.GetPotentialCells(mapState, locationId, dungeonCircleSize, potentialCells))
                            {
                                break;
                            }
                            if (!cellsStarted)
                            {
                                cellsStarted = true;
                                AddListToHashset(potentialCells, cells);
                            }
                            else
                            {
                                HashSet<Vector2Int> hashSet = SGoap.Pool<HashSet<Vector2Int>>.Get();
                                hashSet.Clear();
                                AddListToHashset(potentialCells, hashSet);
                                Intersect(cells, hashSet);
                                SGoap.Pool<HashSet<Vector2Int>>.Return(hashSet);
                            }
                            SGoap.ListPool<Vector2Int>.Return(potentialCells);
                            break;
                        }
                    // Other ConditionBase subtypes do not shape the candidates here.
                    default: break;
                }
            }

            // If conditions did start the set and their intersection came out empty, it stays
            // empty: this location has no candidates and the step fails.
            if (!cellsStarted)
            {
                GetAllEmptyCells(mapState, cells);
                cells.RemoveWhere(cell => !CheckCanAccommodate(mapState, cell, dungeonCircleSize));
            }

            foreach (Vector2Int cell in cells)
            {
                result.Add(cell);
            }

            SGoap.Pool<HashSet<Vector2Int>>.Return(cells);
        }

        /// <summary>
        /// Treats both null and the empty string as free, while "?" markers and location ids count
        /// as taken. It adds to result without clearing it first.
        /// </summary>
        void GetAllEmptyCells(MapGrid mapState, ICollection<Vector2Int> result)
        {
            for (int x = 0; x < mapState.Width; x++)
            {
                for (int y = 0; y < mapState.Height; y++)
                {
                    if (string.IsNullOrEmpty(mapState.grid[x, y]))
                    {
                        result.Add(new Vector2Int(x, y));
                    }
                }
            }
        }

        void AddListToHashset(List<Vector2Int> list, HashSet<Vector2Int> hashSet)
        {
            foreach (Vector2Int item in list)
            {
                hashSet.Add(item);
            }
        }

        /// <summary>
        /// Collects the misses first and removes them afterward, because a HashSet cannot be
        /// modified while it is being enumerated.
        /// </summary>
        void Intersect(HashSet<Vector2Int> source, HashSet<Vector2Int> with)
        {
            List<Vector2Int> toRemove = SGoap.ListPool<Vector2Int>.Get();
            toRemove.Clear();
            foreach (Vector2Int v in source)
            {
                if (!with.Contains(v))
                {
                    toRemove.Add(v);
                }
            }
            foreach (Vector2Int v in toRemove)
            {
                source.Remove(v);
            }
            SGoap.ListPool<Vector2Int>.Return(toRemove);
        }

        /// <summary>
        /// Marks the (2r+1) by (2r+1) square around center with "?", skipping the center itself,
        /// off-grid cells and cells that already hold anything, so existing locations and markers
        /// are never overwritten. With r=1 at (0,0), only (1,0), (0,1) and (1,1) are marked.
        /// </summary>
        void SetDungeonCell(MapGrid map, Vector2Int center, int dungeonCircleSize)
        {
            for (int x = -dungeonCircleSize; x <= dungeonCircleSize; x++)
            {
                for (int y = -dungeonCircleSize; y <= dungeonCircleSize; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        continue;
                    }

                    Vector2Int pos = center + new Vector2Int(x, y);
                    if (pos.x < 0 || pos.x >= map.Width || pos.y < 0 || pos.y >= map.Height)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(map.GetCell(pos.x, pos.y)))
                    {
                        continue;
                    }

                    map.SetCell(pos.x, pos.y, "?");
                }
            }
        }

        /// <summary>
        /// Requires the whole square of the given radius, center included, to be free. Off-grid
        /// cells are ignored, so a location can sit on the edge when the on-grid part is empty;
        /// with radius 1 at (0,0), only four cells are checked. A radius of 0 checks the center
        /// alone.
        /// </summary>
        static bool CheckCanAccommodate(MapGrid map, Vector2Int center, int radius)
        {
            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    Vector2Int offset = new Vector2Int(x, y);
                    Vector2Int pos = center + offset;

                    if (pos.x < 0 || pos.x >= map.Width || pos.y < 0 || pos.y >= map.Height)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(map.GetCell(pos.x, pos.y)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public int GetLocationDungeonCircleSize(string locationId)
        {
            if (_locationDungeonCircleSizeLookUpDic.TryGetValue(locationId, out int size))
            {
                return size;
            }
            else
            {
                return defaultDungeonCircleSize;
            }
        }

        /// <summary>
        /// Static, so every MapGenerator instance shares it; Generate resets it at the start of
        /// each run.
        /// </summary>
        public static int totalSteps;
        public MapGrid Generate(int seed)
        {
            Debug.Log($"开始生成地图(Seed:{seed})...");

            // Seeding before CreateBaseMap makes the base layout and the sequence of Random draws
            // repeat for the same seed.
            Random.InitState(seed);

            MapGrid basicMap = CreateBaseMap();
            SGoap.Pool<System.Collections.Specialized.OrderedDictionary>.Initialize(20);
            // The pools are initialized here, with twenty items each, before any step takes from
            // them.
            SGoap.Pool<MapGrid>.Initialize(20);
            SGoap.Pool<HashSet<Vector2Int>>.Initialize(20);
            SGoap.ListPool<Vector2Int>.Initialize(20);
            List<string> remainLocations = new List<string>(locationList);

            totalSteps = 0;
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            // The counter is reset only when counting is on; otherwise it keeps its previous
            // value.
            if (calculateAllResultCount) _allResultCount = 0;
            // Rebuilt on each run so that edits to dungeonCircleSizeConfigs take effect.
            _locationDungeonCircleSizeLookUpDic.Clear();
            foreach (LocationDungeonCircleSizeConfig config in dungeonCircleSizeConfigs)
            {
                _locationDungeonCircleSizeLookUpDic[config.locationId] = config.size;
            }

            bool finished = false;
            MapGrid resultMap = null;
            if (test)
            {
                finished =
                    GenerateStepNotOptimize(remainLocations, basicMap, out resultMap);
            }
            else
            {
                finished =
                    GenerateStep(remainLocations, basicMap, out resultMap);
            }
            if (calculateAllResultCount) Debug.Log($"ResultCount:{_allResultCount}");
            timer.Stop();

            if (finished)
            {
                outputPreview = resultMap;
                Debug.Log($"地图生成完成,TotalSteps:{totalSteps},Time:{timer.ElapsedMilliseconds} ms");
            }
            else
            {
                Debug.LogError($"地图生成失败,TotalSteps:{totalSteps},Time:{timer.ElapsedMilliseconds} ms");
            }

            // On failure this is the unmodified base map, because the top-level step leaves its
            // output equal to its input.
            return resultMap;
        }

        public void GenerateWithSpecifiedSeed(int seed)
        {
            Generate(seed);
        }

        public void GenerateWithRandomSeed()
        {
            // In the default unchecked context, the cast keeps only the low 32 bits of the tick
            // count.
            Generate((int)System.DateTime.Now.Ticks);
        }

        /// <summary>
        /// A fixed 25 by 25 grid of strings indexed [x, y]. A new grid starts with every cell null,
        /// which the generator treats the same as empty.
        /// </summary>
        public class MapGrid
        {
            public string[,] grid;

            public int Width => 25;
            public int Height => 25;

            public MapGrid()
            {
                grid = new string[Width, Height];
            }

            public string GetCell(int x, int y)
            {
                return grid[x, y];
            }

            public void SetCell(int x, int y, string value)
            {
                grid[x, y] = value;
            }

            /// <summary>
            /// Uses the same x-then-y scan as TryFindLocation but returns null instead of a flag
            /// when the value is absent.
            /// </summary>
            public Vector2Int? FindCell(string value)
            {
                for (int x = 0; x < Width; x++)
                {
                    for (int y = 0; y < Height; y++)
                    {
                        if (grid[x, y] == value)
                        {
                            return new Vector2Int(x, y);
                        }
                    }
                }
                return null;
            }
        }
    }
}

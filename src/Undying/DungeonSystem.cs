// DungeonSystem.cs

using System;
using System.Collections.Generic;
using System.Linq;
using SGoap;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// ScriptableObject game system that places dungeons on the world map, around unlocked
    /// locations and, on a separate timer, across the open wild. OnLoad builds the per-location
    /// config lookup and hands DungeonService its text and refresh delegates. Every sixty ticks,
    /// unless time is being skipped or a travel is under way, it counts down each location's timer
    /// and the global timer by 60 and calls RefreshDungeon. RefreshDungeon regenerates a location's
    /// dungeons once its timer reaches 0, and the wild ones once the global timer does. All
    /// dungeons live in GameWorldBase.Instance.dungeons, which the free-cell checks read while new
    /// entries are added.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/DungeonSystem")]
    public class DungeonSystem : GameSystemBase
    {
        [SerializeField] private MapSystem mapSystem;
        
        /// <summary>
        /// Chance for each free cell in the eight-cell ring at distance 1 around a location to get
        /// a dungeon; circle2Probability plays the same role for the 16-cell ring at distance 2.
        /// </summary>
        [SerializeField] private float circle1Probability = 0.1f;
        
        [SerializeField] private float circle2Probability = 0.1f;

        /// <summary>
        /// Refresh interval per location; RefreshDungeon stores 24 × 60 × 60 × interval, so 3 gives
        /// 259,200, which the 60-per-update countdown uses up in 4,320 updates.
        /// </summary>
        [SerializeField] private int locationRefreshDungeonInterval = 3;

        /// <summary>
        /// Per-cell chance during a wild refresh; with 0.01 and 2,000 empty cells, about 20 wild
        /// dungeons appear.
        /// </summary>
        [SerializeField] private float globalDungeonProbability = 0.01f;
        
        /// <summary>
        /// Per-location pool overrides; locations without an entry use defaultDungeonSpawnConfig.
        /// </summary>
        [SerializeField] private LocationAndGenerateConfigPair[] dungeonGenerateConfigs;
        
        [SerializeField] private DungeonGenerateConfig defaultDungeonSpawnConfig;
        
        [SerializeField] private DungeonGenerateConfig globalDungeonGenerateConfig;

        /// <summary>
        /// The live world dungeon list, or null when there is no world instance.
        /// </summary>
        private IEnumerable<MapDungeon> MapDungeons => GameWorldBase.Instance != null ? GameWorldBase.Instance.dungeons : null;

        private Vector2Int[] radius1Offsets = new Vector2Int[]
        {
            new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1),
            new Vector2Int(1, 0), new Vector2Int(1, 1),
            new Vector2Int(0, 1), new Vector2Int(-1, 1),
            new Vector2Int(-1, 0)
        };

        private Vector2Int[] radius2Offsets = new Vector2Int[]
        {
            new Vector2Int(-2, -2), new Vector2Int(-1, -2), new Vector2Int(0, -2), new Vector2Int(1, -2),
            new Vector2Int(2, -2),
            new Vector2Int(2, -1), new Vector2Int(2, 0), new Vector2Int(2, 1), new Vector2Int(2, 2),
            new Vector2Int(1, 2),
            new Vector2Int(0, 2), new Vector2Int(-1, 2), new Vector2Int(-2, 2),
            new Vector2Int(-2, 1), new Vector2Int(-2, 0), new Vector2Int(-2, -1),
        };

        private int GlobalDungeonRefreshRemainTime
        {
            get
            {
                if (GameWorldBase.Instance == null)
                {
                    return 0;
                }
                else
                {
                    return GameWorldBase.Instance.globalDungeonRefreshRemainTime / 60;
                }
            }
            set
            {
                GameWorldBase.Instance.globalDungeonRefreshRemainTime = value * 60;
            }
        }

        /// <summary>
        /// Multiplied by 60 when the wild timer is reset, so 360 gives 21,600, which takes 360
        /// updates of 60 to run out.
        /// </summary>
        [SerializeField] private int globalDungeonRefreshInterval = 360;

        [SerializeField] public string canEscapeTerm = "";
        [SerializeField] public string cantEscapeTerm = "";
        [SerializeField] public string withEventTerm = "";
        [SerializeField] public string[] cantEscapeReasonTerms;
        
        List<MapDungeon> _removeList = new List<MapDungeon>();
        List<MapDungeon> _newDungeonList = new List<MapDungeon>();

        /// <summary>
        /// Location id to generate config, rebuilt in OnLoad; if a locationId repeats, the last
        /// pair wins.
        /// </summary>
        private Dictionary<string, DungeonGenerateConfig> _dungeonGenerateConfigLookUpDic = new Dictionary<string, DungeonGenerateConfig>();
        /// <summary>
        /// Candidate cells and their spawn chance per location, held in pooled lists that are
        /// returned and cleared before the next location is scanned.
        /// </summary>
        private Dictionary<string, List<(Vector2Int, float)>> _locationDungeonSpawnCellTempDic = new Dictionary<string, List<(Vector2Int, float)>>();
        
        protected override void OnLoad()
        {
            // Cleared first, so a reload does not keep pairs from an earlier load.
            _dungeonGenerateConfigLookUpDic.Clear();
            foreach (var pair in dungeonGenerateConfigs)
            {
               _dungeonGenerateConfigLookUpDic[pair.locationId] = pair.config;
            }
            // 注入可以访问Dungeon生成数据的接口
            DungeonService.GetRandomCantEscapeReasonImpl = GetRandomCantEscapeReason;
            DungeonService.GetCanEscapeTextImpl = GetCanEscapeText;
            DungeonService.GetCantEsacpeTextImpl = GetCantEscapeText;
            DungeonService.ForceRefreshDungeonImpl = ForceRefreshDungeon;
        }

        protected override void OnUpdatePerSixtyTick()
        {
            // No dungeon timer moves while time is being skipped or while a Travel is in progress.
            if (TimeService.CheckIsPassingTime())
            {
                return;
            }
            
            if (GameWorldBase.Instance.Travel != null)
            {
                return;
            }

            MapGenerator.MapGrid map = mapSystem.CurrentMap;
            
            #region 更新Dungeon刷新时间

            _removeList.Clear();
            foreach (var location in GameWorldBase.Instance.locations.Values)
            {
                // Location timers stop at 0, while the global timer below may go negative;
                // RefreshDungeon tests both with <= 0.
                var newValue = location.dungeonRefreshRemainTime - 60;
                if (newValue < 0)
                {
                    newValue = 0;
                }
                location.dungeonRefreshRemainTime = newValue;
            }

            GameWorldBase.Instance.globalDungeonRefreshRemainTime -= 60;
            #endregion

            #region 刷新Dungeon

            RefreshDungeon(map);
            #endregion
        }

        private void ClearDungeonRefreshTime()
        {
            foreach (var location in GameWorldBase.Instance.locations.Values)
            {
                location.dungeonRefreshRemainTime = 0;
            }
            GameWorldBase.Instance.globalDungeonRefreshRemainTime = 0;
        }

        /// <summary>
        /// For each location whose timer has run out, removes its dungeons, collects the free ring
        /// cells, rolls each one against its ring's chance and adds the winners. It then does the
        /// same for wild dungeons over the whole map.
        /// </summary>
        private void RefreshDungeon(MapGenerator.MapGrid map)
        {
            using (var locationsEnum = GameWorldBase.Instance.locations.Values.GetEnumerator())
            {
                while (locationsEnum.MoveNext())
                {
                    var location = locationsEnum.Current;
                    if (location.dungeonRefreshRemainTime <= 0)
                    {
                        //清除Location缓存的所有Dungeon
                        GameWorldBase.Instance.dungeons.RemoveAll(x => x.belongTo == location.locationId);
                        string locationId = location.locationId;
                        // GetLocationPos throws if the location id is on no map cell. A location's
                        // dungeons are removed before the unlock check, and a locked location
                        // skips the timer reset, so it stays due on every refresh.
                        Vector2Int pos = GetLocationPos(location.locationId);

                        //当前遍历的Location没有解锁则跳过
                        if (!GameWorldBase.Instance.hasUnlockedLocations.Contains(locationId))
                            continue;

                        //如果Dungeon生长范围为0则跳过
                        int locationDungeonRadius = mapSystem.GetLocationDungeonCircleSize(locationId);
                        //开始根据Location生长范围生成
                        for (int radius = 1; radius <= locationDungeonRadius; radius++)
                        {
                            // Radii above 2 keep these empty defaults and add no candidates, so a
                            // circle size of 3 behaves like 2.
                            Vector2Int[] offsets = Array.Empty<Vector2Int>();
                            float probability = 0.0f;
                            //生成半径不同,可生成的点一样,实际生成概率不同
                            if (radius == 1)
                            {
                                offsets = radius1Offsets;
                                probability = circle1Probability;
                            }
                            else if (radius == 2)
                            {
                                offsets = radius2Offsets;
                                probability = circle2Probability;
                            }

                            //生成Dungeon
                            foreach (Vector2Int offset in offsets)
                            {
                                Vector2Int randomCell = pos + offset;
                                // A candidate must lie inside the map, have an empty cell string
                                // (no location there) and not already hold a dungeon.
                                if (randomCell.x >= 0 && randomCell.x < map.Width && randomCell.y >= 0 && randomCell.y < map.Height)
                                {
                                    if (string.IsNullOrEmpty(map.GetCell(randomCell.x, randomCell.y)) && MapDungeons.All(dungeon => dungeon.mapPos != randomCell))
                                    {
                                        if (_locationDungeonSpawnCellTempDic.TryGetValue(locationId, out var spawnCellList))
                                        {
                                            spawnCellList.Add((randomCell, probability));
                                        }
                                        else
                                        {
                                            // Lists come from ListPool and go back to it at the
                                            // end of this location's pass.
                                            var list = ListPool<(Vector2Int, float)>.Get();
                                            list.Add((randomCell, probability));
                                            _locationDungeonSpawnCellTempDic[locationId] = list;
                                        }
                                    }
                                }
                            }
                        }
                        //更新下一次可刷新的时间
                        location.dungeonRefreshRemainTime = 24 * 60 * 60 * locationRefreshDungeonInterval;
                    }

                    // This runs inside the location loop, so each location's candidates are rolled
                    // and its dungeons added before the next location is scanned; that location's
                    // occupancy check then sees them and cannot claim the same cell.
                    foreach (var itemPair in _locationDungeonSpawnCellTempDic)
                    {
                        var locationId = itemPair.Key;
                        var list = itemPair.Value;

                        if (!_dungeonGenerateConfigLookUpDic.TryGetValue(locationId, out var spawnConfig))
                        {
                            spawnConfig = defaultDungeonSpawnConfig;
                        }
                        foreach (var item in list)
                        {
                            // A roll below the ring chance spawns a dungeon; with 0.1, a ring of
                            // eight free cells yields 0.8 dungeons on average.
                            if (UnityEngine.Random.Range(0.0f, 1.0f) < item.Item2)
                            {
                                // Integer Range excludes the upper bound, so every index from 0 to
                                // Length − 1 can be picked with equal chance.
                                var randomType = spawnConfig.dungeonRandomPool[UnityEngine.Random.Range(0, spawnConfig.dungeonRandomPool.Length)];
                                _newDungeonList.Add(new MapDungeon()
                                {
                                    belongTo = locationId,
                                    mapPos = item.Item1,
                                    dungeonId = randomType
                                });
                            }
                        }
                    }
                    
                    foreach (var itemPair in _locationDungeonSpawnCellTempDic)
                    {
                        ListPool<(Vector2Int, float)>.Return(itemPair.Value);
                    }
                    _locationDungeonSpawnCellTempDic.Clear();

                    foreach (var item in _newDungeonList)
                    {
                        GameWorldBase.Instance.dungeons.Add(item);
                        Debug.Log($"生成Dungeon,Pos:{item.mapPos},DungeonType:{item.dungeonId}");
                    }
                    _newDungeonList.Clear();
                }
            }

            //WildDungeon
            if (GameWorldBase.Instance.globalDungeonRefreshRemainTime <= 0)
            {
                // The wild timer is reset before generating, to globalDungeonRefreshInterval × 60.
                GameWorldBase.Instance.globalDungeonRefreshRemainTime = globalDungeonRefreshInterval * 60;
                
                // Only dungeons belonging to "Wild" are replaced; location dungeons are untouched.
                GameWorldBase.Instance.dungeons.RemoveAll(x => x.belongTo == "Wild");
                
                for (int x = 0; x < map.Width; x++)
                {
                    for (int y = 0; y < map.Height; y++)
                    {
                        // The conditions short-circuit in order, so the scan over existing
                        // dungeons runs only for empty cells that already passed the probability
                        // roll.
                        if (string.IsNullOrEmpty(map.GetCell(x, y)) && UnityEngine.Random.value < globalDungeonProbability && MapDungeons.All(dungeon => dungeon.mapPos != new Vector2Int(x, y)))
                        {
                            string randomType = globalDungeonGenerateConfig.dungeonRandomPool.RandomElement();
                            MapDungeon newDungeon = new MapDungeon()
                            {
                                belongTo = "Wild",
                                mapPos = new Vector2Int(x,y),
                                dungeonId = randomType
                            };
                            GameWorldBase.Instance.dungeons.Add(newDungeon);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears every dungeon and zeroes every location timer, then regenerates at once. Wild
        /// dungeons come back only if the global timer is already due, because ClearDungeon leaves
        /// that timer unchanged.
        /// </summary>
        private void ForceRefreshDungeon()
        {
            ClearDungeon();
            RefreshDungeon(mapSystem.CurrentMap);
        }

        /// <summary>
        /// Scans column by column and returns the first cell that holds this location id; throws
        /// when no cell does.
        /// </summary>
        private Vector2Int GetLocationPos(string locationId)
        {
            MapGenerator.MapGrid map = mapSystem.CurrentMap;
            for (int x = 0; x < map.Width; x++)
            {
                for (int y = 0; y < map.Height; y++)
                {
                    if (map.GetCell(x, y) == locationId)
                    {
                        return new Vector2Int(x, y);
                    }
                }
            }

            throw new Exception("未能获取Location的地图坐标,LocationId:" + locationId);
        }

        #region Service
        /// <summary>
        /// Translates a uniformly chosen reason term; the array must not be empty, because Range(0,
        /// 0) returns index 0.
        /// </summary>
        private string GetRandomCantEscapeReason()
        {
            int randomIndex = UnityEngine.Random.Range(0, cantEscapeReasonTerms.Length);
            return LanguageService.GetTranslation(cantEscapeReasonTerms[randomIndex]);
        }

        private string GetCanEscapeText()
        {
            return LanguageService.GetTranslation(canEscapeTerm);
        }

        private string GetCantEscapeText()
        {
            return LanguageService.GetTranslation(cantEscapeTerm);
        }
        #endregion

        #region DebugMethod
        private void ClearDungeon()
        {
            GameWorldBase.Instance.dungeons.Clear();
            foreach (var location in GameWorldBase.Instance.locations.Values)
            {
                location.dungeonRefreshRemainTime = 0;
            }
            
            Debug.Log("清空Dungeon完成");
        }
        #endregion

        /// <summary>
        /// Inspector pairing of a location id with its generate config, copied into the lookup in
        /// OnLoad.
        /// </summary>
        [Serializable]
        public class LocationAndGenerateConfigPair
        {
            public string locationId;
            public DungeonGenerateConfig config;
        }
        
        [Serializable]
        public class DungeonGenerateConfig
        {
            /// <summary>
            /// One pick chooses uniformly from this pool; new instances start with a single entry.
            /// </summary>
            public string[] dungeonRandomPool = new string[]
            {
                "dungeon_beach_01"
            };
        }
    }
}

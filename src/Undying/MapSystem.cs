/*
 * A ScriptableObject game system that owns the world-map and player-car rules. In OnLoad it
 * publishes its methods by assigning them to static delegate slots on GameLocationService,
 * UIService and PlayerCarService, and builds a level-id-to-location-id lookup from the
 * LocationDatabase. InitializeLocationModule must run afterwards: it picks the story or endless
 * LocationModule and rebuilds the grid from GameWorldBase.Instance.map, and many queries forward
 * to that module or read CurrentMap. Car stats come from carLevelConfigs, indexed by the car's
 * level, while current endurance, gasoline, slots and unlocked locations live on
 * GameWorldBase.Instance. Travel costs are computed by CalculateGasolineAndEnduranceEnough and
 * applied with CostCarGasoline and CostCarEndurance, where emptying endurance can downgrade the
 * car.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using GraphProcessor;
using UnityEngine;
using Random = System.Random;
using Undying.GameCharacter.Performance;
using Undying.GameSystem;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine.AddressableAssets;
using Undying.Actor;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/MapSystem")]
    public class MapSystem : GameSystemBase
    {
        /// <summary>
        /// Assigned in OnLoad, so it points at whichever MapSystem asset loaded last.
        /// </summary>
        public static MapSystem Instance;
        [SerializeField] private LocationDatabase locationDatabase;
        [SerializeField] private LocationModule storyModeLocationModule;
        [SerializeField] private LocationModule endlessModeLocationModule;
        
        [SerializeField] private MapGenerator mapGenerator;
        [Header("每桶油增加车辆汽油数")]
        [SerializeField] private int gasCountPerGasoline = 1;
        
        /// <summary>
        /// Indexed directly by the car's level throughout this class, so every level the car can
        /// reach needs an entry or the lookup throws IndexOutOfRangeException.
        /// </summary>
        [SerializeField] CarLevelConfig[] carLevelConfigs;
        [Header("免费迁移范围")]
        [SerializeField] private int freeMoveRange = 3;

        /// <summary>
        /// Per-level car stats: move range, the endurance and gasoline caps, slot count, and the
        /// per-path-unit time, gasoline and endurance costs used by the travel calculations.
        /// </summary>
        [Serializable]
        public class CarLevelConfig
        {
            public int moveRange;
            public int maxEndurance = 10;
            public int maxGasolineCount = 10;
            public int slotCount = 15;
            public float timeCostPerUint = 1;
            public int gasolineCostPerUnit = 1;
            public int enduranceCostPerUnit = 1;
        }

        /// <summary>
        /// Null until InitializeLocationModule runs; every method that forwards to it throws before
        /// then.
        /// </summary>
        private LocationModule _currentLocationModule;
        /// <summary>
        /// Replaced by LoadMap each time InitializeLocationModule runs; position lookups read it
        /// directly.
        /// </summary>
        private MapGenerator.MapGrid _currentMap;

        public LocationDatabase LocationDatabase => locationDatabase;
        public MapGenerator MapGenerator => mapGenerator;

        public MapGenerator.MapGrid CurrentMap => _currentMap;
        public CarLevelConfig[] CarLevelConfigs => carLevelConfigs;


        protected override void OnLoad()
        {
            Instance = this;
            RegisterServiceImpl();
            _levelIdToLocationIdLookUpDic = new Dictionary<string, string>();
            for (int i = 0; i < locationDatabase.Locations.Count; i++)
            {
                var locationDefine = locationDatabase.Locations[i];
                var locationId = locationDefine.locationId;
                var sceneId = locationDefine.sceneId;
                var subSceneIds = locationDefine.subScenes;
                // A location's main scene and each of its sub-scenes all map to that location. A
                // scene id listed under two locations resolves to the later one in the database,
                // because later writes overwrite.
                _levelIdToLocationIdLookUpDic[sceneId] = locationId;
                foreach (var subSceneId in subSceneIds)
                {
                    _levelIdToLocationIdLookUpDic[subSceneId] = locationId;
                }
            }
        }

        public void InitializeLocationModule()
        {
            // The type of the running world picks the module, StoryModeGameWorld giving the story
            // module and any other world the endless one.
            _currentLocationModule = GameWorldBase.Instance is StoryModeGameWorld ? storyModeLocationModule : endlessModeLocationModule;
            _currentLocationModule.Setup(this);
            // The map is rebuilt after Setup, from the world's saved positions.
            LoadMap();
        }

        private void RegisterServiceImpl()
        {
            // Each assignment replaces whatever implementation the service slot held, so the most
            // recently loaded MapSystem answers all these service calls.
            GameLocationService.GetAllAvailableLocationsImpl = GetAllAvailableLocations;
            GameLocationService.GetAllLocationsImpl = GetAllLocations;
            GameLocationService.GetAllGrayLocationsImpl = GetAllGrayLocations;
            GameLocationService.UnlockLocationImpl = UnlockLocations;
            GameLocationService.UnlockLocationWithKeyInfoImpl = UnlockLocationsWithKeyInfo;
            GameLocationService.GetLocationPositionByLocationIdImpl = GetLocationPositionByLocationId;
            GameLocationService.GetLocationIdByLocationPositionImpl = GetLocationIdByPosition;
            GameLocationService.GetLocationCountByTemplateIndexImpl = GetLocationCountByTemplateIndex;
            GameLocationService.GetLocationCountByModeTypeAndTemplateIndexImpl = GetLocationCountByModeTypeAndTemplateIndex;
            GameLocationService.CheckLocationUnlockedImpl = CheckLocationUnlocked;
            GameLocationService.GetLocationDefineByLocationIdImpl = GetLocationDefineByLocationId;
            GameLocationService.GetLocationIdByLevelIdImpl = GetLocationIdByLevelId;
            GameLocationService.CheckIsSceneBelongToLocationImpl = CheckIsSceneBelongToLocation;
            GameLocationService.GetCurrentCarLevelImpl = GetCurrentCarLevel;
            GameLocationService.GetLockedLocationRequireLevelImpl = GetLockedLocationRequireLevel;
            GameLocationService.GetLocationsUnlockedByCarLevelImpl = GetLocationsUnlockedByCarLevel;
            GameLocationService.GetCarUpgradeMaterialsImpl = GetCarUpgradeMaterials;
            GameLocationService.GetCarUpgradeInfoTextImpl = GetCarUpgradeInfoText;
            GameLocationService.GetCarMaxLevelImpl = GetCarMaxLevel;
            GameLocationService.GetLevelsOfLocationImpl = GetLevelsOfLocation;
            GameLocationService.GetLocationDirectionImpl = GetLocationDirection;
            UIService.OpenWorldMapImpl = OpenWorldMap;
            PlayerCarService.GetMoveRangeImpl = GetMoveRange;
            PlayerCarService.GetFreeMoveRangeImpl = GetFreeMoveRange;
            PlayerCarService.GetCurrentSlotCountImpl = GetCarCurrentSlotCount;
            PlayerCarService.GetCurrentEnduranceImpl = GetCarCurrentEndurance;
            PlayerCarService.GetMaxEnduranceImpl = GetCarMaxEndurance;
            PlayerCarService.GetCurrentGasolineCountImpl = GetCarCurrentGasoline;
            PlayerCarService.GetGasolineMaxCountImpl = GetCarMaxGasoline;
            PlayerCarService.GetCurrentLevelImpl = GetCurrentCarLevel;
        }

        private void OpenWorldMap(IWorldMap worldMapPoint)
        {
            // The world map is not opened while the inventory, mini-map or notebook dialog is
            // showing.
            if(GameUI.IsDialogShow("Dialog_Inventory"))
                return;
            if(GameUI.IsDialogShow("Dialog_MiniMapV2"))
                return;
            if(GameUI.IsDialogShow("Dialog_3NoteBookControl"))
                return;
            
            // Until the Tutorial_WorldMap flag is set, opening is queued as a performance that
            // shows the tutorial first; once the map has opened that way the flag is set and later
            // calls open it directly.
            if (!GameWorldBase.Instance.Blackboard.GetBool("Tutorial_WorldMap"))
            {
                var performance = new CustomPerformance(() =>
                {
                    UIService.ShowTutorial("Tutorial_WorldMap");
                }, () =>
                {
                    // The callback opens the map and returns true either when no dialog is showing
                    // or when dialogs are showing but the tutorial is not among them. While the
                    // tutorial dialog is still open it returns false and the map stays closed.
                    if (GameUI.Instance.Dialog.ShowingDialogCount == 0)
                    {
                        // First() throws if no view is registered under Screen/Map.
                        var viewTutorial = UIView.GetViews("Screen", "Map").First();
                        viewTutorial.GetComponent<Dialog_Map2>().Setup(worldMapPoint);
                        viewTutorial.Show();
                        GameWorldBase.Instance.Blackboard.SetBool("Tutorial_WorldMap",true);
                        return true;
                    }
                    else
                    {
                        if (GameUI.Instance.Dialog.IsShow("Dialog_Tutorial"))
                        {
                            return false;
                        }
                        var viewTutorial = UIView.GetViews("Screen", "Map").First();
                        viewTutorial.GetComponent<Dialog_Map2>().Setup(worldMapPoint);
                        viewTutorial.Show();
                        GameWorldBase.Instance.Blackboard.SetBool("Tutorial_WorldMap",true);
                        return true;
                    }
                });
                PerformanceService.AddPerformanceToQueue(performance);
            }
            else
            {
                var viewTutorial = UIView.GetViews("Screen", "Map").First();
                viewTutorial.GetComponent<Dialog_Map2>().Setup(worldMapPoint);
                viewTutorial.Show();
            }
            
            
        }

        private string[] GetAllAvailableLocations()
        {
            // Returns an array snapshot, so changes the caller makes to it do not touch the
            // world's unlocked list.
            return GameWorldBase.Instance.hasUnlockedLocations.ToArray();
        }

        private string[] GetAllLocations()
        {
            List<string> locations = new List<string>();
            for (int i = 0; i < locationDatabase.Locations.Count(); i++)
            {
                locations.Add(locationDatabase.Locations[i].locationId);
            }

            return locations.ToArray();
        }

        private bool CheckLocationUnlocked(string locationId)
        {
            return _currentLocationModule.CheckLocationUnlocked(locationId);
        }

        private string[] GetAllGrayLocations()
        {
            return _currentLocationModule.GetAllGrayLocations();
        }

        private void WorldCheck()
        {
            _currentLocationModule.WorldCheck();
        }

        public int GetGasCountPerGasoline()
        {
            return gasCountPerGasoline;
        }

        /// <summary>
        /// Ids that are already unlocked are skipped; because each new id is added before the next
        /// is checked, a duplicate in the input also unlocks only once.
        /// </summary>
        private void UnlockLocations(string[] locationIds)
        {
            foreach (string locationId in locationIds)
            {
                if (!GameWorldBase.Instance.hasUnlockedLocations.Contains(locationId))
                {
                    GameWorldBase.Instance.hasUnlockedLocations.Add(locationId);
                    EventService.TriggerLocationUnlockedEvent(locationId);

                    // The key-info event is suppressed while the debug console is open, but the
                    // unlock event and the on-screen notice still fire.
                    if (!DebugCommandService.CheckConsoleOpened())
                    {
                        EventService.Trigger("KeyInfo_CheckUnlockMap", locationId);
                    }

                    var locationName = Language.GetTheTranslation(GameLocationService.GetLocationDefineByLocationId(locationId).nameTerm);
                    UIService.ShowInform("NewLocation_Unlocked", locationName);
                }
            }
        }

        /// <summary>
        /// Unlike UnlockLocations, this adds every id without a duplicate check and always fires
        /// the key-info event. All ids are added before any event fires, and all notices are shown
        /// after all events.
        /// </summary>
        private void UnlockLocationsWithKeyInfo(string[] locationIds)
        {
            GameWorldBase.Instance.hasUnlockedLocations.AddRange(locationIds);
            foreach (var locationId in locationIds)
            {
                EventService.TriggerLocationUnlockedEvent(locationId);
                EventService.Trigger("KeyInfo_CheckUnlockMap", locationId);
            }

            for (int i = 0; i < locationIds.Length; i++)
            {
                var locationName = Language.GetTheTranslation(GameLocationService.GetLocationDefineByLocationId(locationIds[i]).nameTerm);
                UIService.ShowInform("NewLocation_Unlocked", locationName);
            }
        }

        public LocationDefine GetLocationDefineByLocationId(string locationId)
        {
            // Linear search that skips null entries and returns the first match, or null when no
            // location has the id.
            LocationDefine ret = null;
            for (int i = 0; i < locationDatabase.Locations.Count; i++)
            {
                var location = locationDatabase.Locations[i];
                if (location != null && location.locationId == locationId)
                {
                    ret = location;
                    break;
                }
            }

            return ret;
        }

        private Vector2Int? GetLocationPositionByLocationId(string locationId)
        {
            // Scans column by column, so an id placed in several cells reports the cell with the
            // smallest x, then the smallest y; null means the id is not on the current map.
            for (int x = 0; x < CurrentMap.Width; x++)
            {
                for (int y = 0; y < CurrentMap.Height; y++)
                {
                    if (CurrentMap.GetCell(x, y) == locationId)
                    {
                        return new Vector2Int(x, y);
                    }
                }
            }

            return null;
        }

        private string GetLocationIdByPosition(int x, int y)
        {
            return _currentLocationModule.GetLocationIdByPosition(x,y);
        }

        private int GetLocationCountByTemplateIndex(int index)
        {
            return _currentLocationModule.GetLocationCountByTemplateIndex(index);
        }

        /// <summary>
        /// This reads the named mode's module directly, independent of which module is current; any
        /// other mode type yields 0.
        /// </summary>
        private int GetLocationCountByModeTypeAndTemplateIndex(GameModeType modeType, int index)
        {
            switch (modeType)
            {
                case GameModeType.Story:
                    return storyModeLocationModule.GetLocationCountByTemplateIndex(index);
                case GameModeType.Endless:
                    return endlessModeLocationModule.GetLocationCountByTemplateIndex(index);
            }

            return 0;
        }

        // -- 场景和地点对应关系的处理方法 --

        //_levelIdToLocationIdLookUpDic 可直接使用 -- 在数据设计上增加对应关系
        [GraphProcessor.ShowInInspector(showInPlayMode: false)]
        Dictionary<string, string> _levelIdToLocationIdLookUpDic;

        private string GetLocationIdByLevelId(string levelId)
        {
            if (_levelIdToLocationIdLookUpDic.TryGetValue(levelId, out var locationId))
            {
                return locationId;
            }

            // Unknown level ids give an empty string rather than null.
            return string.Empty;
        }

        // 如果为 sceneId 对应地点的子场景
        private bool CheckIsSceneBelongToLocation(string sceneId, string locationId)
        {
            var locationDefine = GetLocationDefineByLocationId(locationId);
            // The location's main scene counts as belonging to it, as does any scene in its
            // sub-scene list.
            if (locationDefine.sceneId == sceneId)
            {
                return true;
            }

            return locationDefine.subScenes.Contains(sceneId);
        }


        //////////////////////////////////////////////// 车辆配置     
        public int GetCurrentCarLevel()
        {
            return GameWorldBase.Instance.Car.level;
        }

        int GetLockedLocationRequireLevel(string locationId)
        {
            return _currentLocationModule.GetLockedLocationRequireLevel(locationId);
        }

        string[] GetLocationsUnlockedByCarLevel(int level)
        {
            return _currentLocationModule.GetLocationsUnlockedByCarLevel(level);
        }

        ItemMaterial[] GetCarUpgradeMaterials(int level)
        {
            return _currentLocationModule.GetCarUpgradeMaterials(level);
        }

        (string, string) GetCarUpgradeInfoText()
        {
            CraftPlatformData data = _currentLocationModule.GetUpgradeData(GetCurrentCarLevel());
            
            var name = Language.GetTheTranslation(data._Name);
            var desc = data._Describe;

            return (name, desc);
        }

        public int GetCarMaxLevel()
        {
            // Fixed at 3, independent of how many entries carLevelConfigs has.
            return 3;
        }

        private string[] GetLevelsOfLocation(string locationId)
        {
            var locationDefine = GetLocationDefineByLocationId(locationId);
            // The main scene comes first, followed by the sub-scenes in database order.
            List<string> levelIds = new List<string> { locationDefine.sceneId};
            levelIds.AddRange(locationDefine.subScenes);

            return levelIds.ToArray();
        }

        /// <summary>
        /// Only the dominant axis is reported. A location with no position counts as (0,0). When
        /// the rows match, x decides East or West; otherwise only y is compared. For example,
        /// A(1,2) and B(4,5) differ in y and 2&lt;=5 gives North, while A(3,2) and B(1,2) share a
        /// row and 3&lt;=1 is false, giving West. Identical positions give East.
        /// </summary>
        private Direction GetLocationDirection(string locationIdA, string locationIdB)
        {
            int x1 = 0, y1 = 0;
            var posA = GameLocationService.GetPositionByLocationId(locationIdA);
            if (posA != null)
            {
                x1 = posA.Value.x;
                y1 = posA.Value.y;
            }

            int x2 = 0, y2 = 0;
            var posB = GameLocationService.GetPositionByLocationId(locationIdB);
            if (posB != null)
            {
                x2 = posB.Value.x;
                y2 = posB.Value.y;
            }

            if (y1 == y2)
            {
                return x1 <= x2 ? Direction.East : Direction.West;
            }
            else
            {
                return y1 <= y2 ? Direction.North : Direction.South;
            }
        }
        
        /// <summary>
        /// The world's map pairs a location id (Key) with its cell position (Value). A fresh grid
        /// is built each call, so cells from any earlier map do not survive.
        /// </summary>
        void LoadMap()
        {
            var cachedMap = new MapGenerator.MapGrid();
            foreach (var pairs in GameWorldBase.Instance.map)
            {
                cachedMap.SetCell(pairs.Value.x, pairs.Value.y, pairs.Key);
            }

            _currentMap = cachedMap;

            // The grid array is also kept in mapPreview, which is shown in the inspector.
            mapPreview = _currentMap.grid;
        }

        private string[,] mapPreview;

        /////////////////////////////////////////////////////////////////////////////
        /// 汽油消耗
        ////////////////////////////////////////////////////////////////////////////

        public int GetLocationDungeonCircleSize(string locationId)
        {
            return mapGenerator.GetLocationDungeonCircleSize(locationId);
        }

        public int GetMoveRange()
        {
            // The move range comes from the current car level's config entry.
            return carLevelConfigs[Undying.World.GameWorldBase.Instance.Car.level].moveRange;
        }

        public int GetFreeMoveRange()
        {
            return freeMoveRange;
        }

        public int GetCarMaxEndurance()
        {
            return carLevelConfigs[Undying.World.GameWorldBase.Instance.Car.level].maxEndurance;
        }
        
        public int GetCarCurrentEndurance()
        {
            return Undying.World.GameWorldBase.Instance.Car.endurance;
        }
        public int GetCarMaxGasoline()
        {
            return carLevelConfigs[Undying.World.GameWorldBase.Instance.Car.level].maxGasolineCount;
        }
        public int GetCarCurrentGasoline()
        {
            return Undying.World.GameWorldBase.Instance.Car.gasCount;
        }

        public int GetTravelCostBaseEndurance()
        {
            return 1;
        }

        public void CostCarEndurance(int value)
        {
            // At level 0 a cost larger than the remaining endurance is ignored entirely. At higher
            // levels the endurance is clamped at 0. For example, at level 1 with endurance 2, a
            // cost of 5 leaves 0.
            if (PlayerCarService.GetCurrentLevel()==0 &&
                Undying.World.GameWorldBase.Instance.Car.endurance < value)
            {
                return;
            }
            Undying.World.GameWorldBase.Instance.Car.endurance = Mathf.Max(Undying.World.GameWorldBase.Instance.Car.endurance - value, 0);

            // Hitting 0 downgrades the car only while Travel.HasDownGraded is false; the flag is
            // set right after, so further hits at 0 do not downgrade again. DowngradeCar also
            // refills endurance to the lower level's maximum.
            if (Undying.World.GameWorldBase.Instance.Car.endurance == 0 && !Undying.World.GameWorldBase.Instance.Travel.HasDownGraded)
            {
                DowngradeCar();
                Undying.World.GameWorldBase.Instance.Travel.HasDownGraded = true;
            }
        }

        public void CostCarGasoline(int value)
        {
            // The value is subtracted as given, with no clamp at zero.
            Undying.World.GameWorldBase.Instance.Car.gasCount -= value;
        }

        public int GetGasolineCostPerUnit()
        {
            return carLevelConfigs[GetCurrentCarLevel()].gasolineCostPerUnit;
        }
        
        public int GetEnduranceCostPerUnit()
        {
            return carLevelConfigs[GetCurrentCarLevel()].enduranceCostPerUnit;
        }

        public float GetTimeCostPerUnit()
        {
            return carLevelConfigs[GetCurrentCarLevel()].timeCostPerUint;
        }

        /// <summary>
        /// The fixed travel charge is taken from endurance first, then gasoline covers as many path
        /// units as it can afford and endurance covers the rest. For example, with gasoline 5,
        /// endurance 4, path 6 and per-unit costs 2 and 1: endurance becomes 3, gasoline covers
        /// 5/2=2 units, endurance covers 3; the costs are gas 4 and endurance 4*1+1=5; 2+3&lt;6, so
        /// the result is false. The out costs are filled even when the result is false.
        /// </summary>
        public bool CalculateGasolineAndEnduranceEnough(int gasolineCount, int endurance, int pathLength, out int gasolineCostCount, out int enduranceCostCount)
        {
            gasolineCostCount = 0;
            enduranceCostCount = 0;
            
            var travelCostEndurance = GetTravelCostBaseEndurance();
            endurance = endurance - travelCostEndurance;
            if (endurance < 0)
                endurance = 0;
            
            var gasolineCostPerUnit = GetGasolineCostPerUnit();
            var enduranceCostPerUnit = GetEnduranceCostPerUnit();

            // Integer division drops any leftover gasoline; in the example the fifth unit of
            // gasoline buys nothing.
            var remainByGasolinePathCount = gasolineCount / gasolineCostPerUnit;
            var remainByEndurancePathCount = endurance / enduranceCostPerUnit;

            var gasolineMeetPathLength = Mathf.Min(pathLength, remainByGasolinePathCount);
            var enduranceMeetPathLength = pathLength - gasolineMeetPathLength;

            // Covered steps times the per-unit cost.
            gasolineCostCount = gasolineMeetPathLength * gasolineCostPerUnit;
            // The fixed travel charge is added back, so the reported endurance cost includes it
            // even when the path length is 0.
            enduranceCostCount = enduranceMeetPathLength * enduranceCostPerUnit + travelCostEndurance;

            if (remainByGasolinePathCount + remainByEndurancePathCount < pathLength)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Drops the car one level; level 0 is left unchanged. Slots beyond the new level's slot
        /// count are removed from the end; for example, going from 15 slots to 10 removes indices
        /// 14 down to 10. Each non-empty removed slot's item is first offered to the team inventory
        /// and, if refused, placed into the first DynamicDropContainer in the AnLing_House_L1 level
        /// at a fixed position. Endurance is then refilled to the new level's maximum.
        /// </summary>
        public void DowngradeCar()
        {
            if (GameWorldBase.Instance.Car.level == 0)
                return;
            
            GameWorldBase.Instance.Car.level--;
            var currentSlotCount = carLevelConfigs[GameWorldBase.Instance.Car.level].slotCount;
            for (int i = GameWorldBase.Instance.Car.slots.Count-1; i >= currentSlotCount; i--)
            {
                if(!GameWorldBase.Instance.Car.slots[i].Item.Equals(ItemInfo.Null))
                {
                    // A new ItemInfo is built from the slot's item and count before the slot is
                    // removed.
                    ItemInfo itemInfo = ItemService.CreateItemInfo(GameWorldBase.Instance.Car.slots[i].Item,GameWorldBase.Instance.Car.slots[i].Item.count);
                    if (!InventoryService.TryReceiveTeamItem(itemInfo))
                    {
                        var dropContainer =
                            GameWorldBase.Instance.levels["AnLing_House_L1"].Actors.Values
                                .FirstOrDefault(x => x is Actor.DynamicDropContainer)
                            as Actor.DynamicDropContainer;
                        if (dropContainer != null)
                        {
                            var position = new Vector3(5.3f,0.4f,  6.7f);
                            var addActor=new ItemActor()
                            {
                                Position = position,
                                itemInfo = itemInfo
                            };
                            dropContainer.AddActor(addActor);
                        }
                        else
                        {
                            Debug.LogError("container is null");
                        }
                    }
                }
                // The slot is removed whether it was empty or not and whichever path its item
                // took.
                GameWorldBase.Instance.Car.slots.RemoveAt(i);
            }

            // GetCarMaxEndurance reads the already-decremented level, so this is the lower level's
            // cap.
            GameWorldBase.Instance.Car.endurance = GetCarMaxEndurance();
        }

        public int GetCarInitSlotCount()
        {
            return carLevelConfigs[0].slotCount;
        }

        
        /// <summary>
        /// Strips the parentheses and splits on the comma: "(3,4)" becomes "3,4" and then (3,4).
        /// Int32.Parse tolerates surrounding spaces, so "(3, 4)" also works, but a value that is
        /// not two integers throws.
        /// </summary>
        public static Vector2Int ParseMapPos(string str)
        {
            var parts = str.Trim('(').Trim(')').Split(',');
            return new Vector2Int(Int32.Parse(parts[0]),Int32.Parse(parts[1]));
        }

        public static bool TryParseMapPos(string str, out Vector2Int pos)
        {
            // Only the leading "(" is checked, so a string such as "(a,b)" reaches ParseMapPos and
            // throws rather than returning false.
            if (str.StartsWith("("))
            {
                pos = ParseMapPos(str);
                return true;
            }
            pos = default;
            return false;
        }

        public int GetCarCurrentSlotCount()
        {
            return carLevelConfigs[GetCurrentCarLevel()].slotCount;
        }

        void UnlockFarmCitySupermarket()
        {
            // Goes through UnlockLocations, so any of these three already unlocked is skipped and
            // each newly unlocked one raises the usual events and notice.
            UnlockLocations(new []
            { 
                "Location_Farm", 
                "Location_City", 
                "Location_Supermarket" 
            });
        }
    }
}

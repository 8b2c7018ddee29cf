/*
 * Answers questions about world locations, mostly by forwarding to static delegate hooks that
 * other code assigns. A few answers it computes itself, from grid positions and
 * GameWorldBase.Instance state. AddInformation fires key-info events, records per-location
 * direction and distance flags in the shared locationInformationList, and unlocks a location once
 * both flags are set. Distance and direction come from the position hook. The danger level
 * combines enemy counts from loaded levels with the NPCs present and maps the total onto
 * configured ranges.
 */
using System;
using System.Linq;
using Undying.World;
using UnityEngine;

namespace Undying.Service
{
    public static class GameLocationService
    {
        /// <summary>
        /// Most public methods here just call these hooks, so each hook must be assigned before its
        /// wrapper runs. Only GetLocationIdByLevelId and GetCarMaxLevel check for null; they return
        /// an empty string and 0 instead.
        /// </summary>
        public static Func<string, LocationDefine> GetLocationDefineByLocationIdImpl;

        public static LocationDefine GetLocationDefineByLocationId(string locationId)
        {
            return GetLocationDefineByLocationIdImpl(locationId);
        }

        public static string GetLocationIdByLevelId(string sceneName)
        {
            if (GetLocationIdByLevelIdImpl == null)
            {
                return string.Empty;
            }

            return GetLocationIdByLevelIdImpl(sceneName);
        }

        public static bool CheckIsSceneBelongToLocation(string sceneId, string locationId)
        {
            return CheckIsSceneBelongToLocationImpl(sceneId, locationId);
        }

        public static Func<string, string, Direction> GetLocationDirectionImpl;

        public static Direction GetLocationDirection(string locationA, string locationB)
        {
            return GetLocationDirectionImpl(locationA, locationB);
        }

        public static Func<string[]> GetAllAvailableLocationsImpl;

        public static string[] GetAllAvailableLocations()
        {
            return GetAllAvailableLocationsImpl();
        }

        public static int GetAvailableLocationCount()
        {
            // Depends on the GetAllAvailableLocationsImpl hook through GetAllAvailableLocations.
            return GetAllAvailableLocations().Length;
        }

        public static Func<string[]> GetAllLocationsImpl;

        public static string[] GetAllLocations()
        {
            return GetAllLocationsImpl();
        }

        public static Action<string[]> UnlockLocationImpl;

        /// <summary>
        /// params lets a single id be passed, which is how AddInformation unlocks one location.
        /// </summary>
        public static void UnlockLocations(params string[] locationIds)
        {
            UnlockLocationImpl(locationIds);
        }

        public static Action<string[]> UnlockLocationWithKeyInfoImpl;
        public static void UnlockLocationsWithKeyInfo(params string[] locationIds)
        {
            UnlockLocationWithKeyInfoImpl(locationIds);
        }

        public static Func<string, Vector2Int?> GetLocationPositionByLocationIdImpl;

        public static Vector2Int? GetPositionByLocationId(string locationId)
        {
            return GetLocationPositionByLocationIdImpl(locationId);
        }

        public static Func<int, int, string> GetLocationIdByLocationPositionImpl;

        public static string GetLocationIdByPosition(int x, int y)
        {
            return GetLocationIdByLocationPositionImpl(x, y);
        }
        public static Func<int, int> GetLocationCountByTemplateIndexImpl;
        public static int GetLocationCountByTemplateIndex(int index)
        {
            return GetLocationCountByTemplateIndexImpl(index);
        }
        public static Func<GameModeType, int, int> GetLocationCountByModeTypeAndTemplateIndexImpl;
        public static int GetLocationCountByModeTypeAndTemplateIndex(GameModeType modeType, int index)
        {
            return GetLocationCountByModeTypeAndTemplateIndexImpl(modeType, index);
        }
        public static Func<string, bool> CheckLocationUnlockedImpl;
        public static Func<int, string[]> GetLocationsUnlockedByCarLevelImpl;
        public static Func<int, ItemMaterial[]> GetCarUpgradeMaterialsImpl;
        public static Func<(string title, string value)> GetCarUpgradeInfoTextImpl;
        public static Func<int> GetCarMaxLevelImpl;
        public static Func<string, string[]> GetLevelsOfLocationImpl;

        public static string[] GetLevelsOfLocation(string locationId)
        {
            return GetLevelsOfLocationImpl(locationId);
        }

        public static Func<string, string> GetLocationIdByLevelIdImpl;
        public static Func<string, string, bool> CheckIsSceneBelongToLocationImpl;
        public static Func<int> GetCurrentCarLevelImpl;
        public static Func<string, int> GetLockedLocationRequireLevelImpl;
        public static void AddInformation(string locationId, LocationInformationType informationType)
        {
            // The lookup happens before the switch, but a missing entry is created only
            // afterwards. So the events fire even for a location with no record yet, and listeners
            // see the flags before they are updated.
            var information =
                GameWorldBase.Instance.locationInformationList.FirstOrDefault(x => x.locationId == locationId);
            // The switch matches exact values only, so a combined Direction|Distance value fires
            // neither event, while the bit tests below still record both flags.
            switch (informationType)
            {
                case LocationInformationType.Direction:

                    EventService.Trigger("KeyInfo_CheckLocationDirectionInfo", locationId);
                    ;break;
                case LocationInformationType.Distance:
                    EventService.Trigger("KeyInfo_CheckLocationDistanceInfo",locationId);
                    ;break;
            }
            if (information == null)
            {
                information = new LocationInformation() {locationId = locationId};
                GameWorldBase.Instance.locationInformationList.Add(information);
            }

            if ((informationType & LocationInformationType.Distance) > 0)
            {
                information.distanceInformationGot = true;
            }

            if ((informationType & LocationInformationType.Direction) > 0)
            {
                information.directionInformationGot = true;
            }
            // The unlock happens once both kinds of information are recorded, in either order and
            // over separate calls. It is skipped if hasUnlockedLocations already holds the id.
            if (information.directionInformationGot && information.distanceInformationGot && !GameWorldBase.Instance.hasUnlockedLocations.Contains(locationId))
            {
                UnlockLocations(locationId);
            }
        }

        /// <summary>
        /// Only an exact Direction or Distance value is answered; a combined value returns false,
        /// as does a location with no record.
        /// </summary>
        public static bool CheckLocationHaveInformation(string locationId, LocationInformationType informationType)
        {
            var information =
                GameWorldBase.Instance.locationInformationList.FirstOrDefault(x => x.locationId == locationId);
            if (information == null)
            {
                return false;
            }

            switch (informationType)
            {
                case LocationInformationType.Direction: return information.directionInformationGot;
                case LocationInformationType.Distance: return information.distanceInformationGot;
            }

            return false;
        }

        public static string GetLocationNameTerm(string locationId)
        {
            return GetLocationDefineByLocationId(locationId).nameTerm;
        }

        public static int GetLocationDistanceInformation(string locationA, string locationB)
        {
            // .Value throws InvalidOperationException if the position hook returns null, so both
            // locations need a grid position.
            var positionA = GetPositionByLocationId(locationA).Value;
            var positionB = GetPositionByLocationId(locationB).Value;
            // Manhattan distance on the grid: (1,2) and (4,0) give 3 + 2 = 5.
            int distance = Mathf.Abs(positionA.x - positionB.x) + Mathf.Abs(positionA.y - positionB.y);
            return distance;
        }

        public static Direction GetLocationDirectionInformation(string locationA, string locationB)
        {
            var positionA = GetPositionByLocationId(locationA).Value;
            var positionB = GetPositionByLocationId(locationB).Value;
            // The x axis takes priority: (1,2) to (4,0) yields Right even though y also differs.
            // Identical positions fall through to Up.
            if (positionA.x < positionB.x)
            {
                return Direction.Right;
            }

            if (positionA.x > positionB.x)
            {
                return Direction.Left;
            }

            if (positionA.y < positionB.y)
            {
                return Direction.Up;
            }

            if (positionA.y > positionB.y)
            {
                return Direction.Down;
            }

            return Direction.Up;
        }

        public static LocationDangerLevel CalculateLocationDangerLevel(string locationId)
        {
            LocationDefine locationDefine = GetLocationDefineByLocationId(locationId);
            // Union merges the main scene with the sub scenes and drops duplicates, so a scene
            // listed twice is counted once.
            string[] scenesInLocation = new string[] {locationDefine.sceneId}.Union(locationDefine.subScenes).ToArray();

            int currentEnemyCount = 0;
            foreach (var scene in scenesInLocation)
            {
                // A scene without loaded level data is logged and skipped, adding no enemies.
                if (!GameWorldBase.Instance.levels.ContainsKey(scene))
                {
                    Debug.LogError(scene);
                    continue;
                }

                foreach (var actor in GameWorldBase.Instance.levels[scene].Actors.Values)
                {
                    if (actor is EnemyGroupGeneratorActor groupGeneratorActor)
                    {
                        // Only group generators contribute enemies, through their _existsCount;
                        // other actors add nothing.
                        currentEnemyCount += groupGeneratorActor._existsCount;
                    }
                }
            }

            int npcCount = 0;
            foreach (var npcActor in GameWorldBase.Instance.npcTable.npsList)
            {
                // Counts only NPCs whose current level lies in this location and whose
                // FriendShipType is below Leave.
                if (scenesInLocation.Contains(npcActor._currentLocationLevel)
                    && npcActor.FriendShipType < NpcRelationshipV2.Leave)
                {
                    npcCount++;
                }
            }

            // Example: 3 enemies and 2 NPCs with a multiplier of 1.5 give 3 + 3 = 6, which a
            // define spanning (5, 10] would match.
            float dangerLevelValue =
                currentEnemyCount + npcCount * SingletonData.LocationDangerLevelConfig.NpcDangerValueMultiplier;

            foreach (var dangerLevelDefine in SingletonData.LocationDangerLevelConfig.LocationDangerLevelDefines)
            {
                // Each range excludes MinValue and includes MaxValue, and the first matching
                // define wins. A value no define covers, such as 0 when the lowest MinValue is 0,
                // yields Safe.
                if (dangerLevelValue > dangerLevelDefine.MinValue && dangerLevelValue <= dangerLevelDefine.MaxValue)
                {
                    return dangerLevelDefine.DangerLevel;
                }
            }

            return LocationDangerLevel.Safe;
        }

        public static bool CheckLocationUnlocked(string locationId)
        {
            return CheckLocationUnlockedImpl(locationId);
        }
        
        public static Func<string[]> GetAllGrayLocationsImpl;
        public static string[] GetAllGrayLocations()
        {
            return GetAllGrayLocationsImpl();
        }
        
        public static int GetCurrentCarLevel()
        {
            return GetCurrentCarLevelImpl();
        }
        
        public static int GetLockedLocationRequireLevel(string locationId)
        {
            return GetLockedLocationRequireLevelImpl(locationId);
        }
        
        public static string[] GetLocationsUnlockedByCarLevel(int level)
        {
            return GetLocationsUnlockedByCarLevelImpl(level);
        }
        public static ItemMaterial[] GetCarUpgradeMaterials(int level)
        {
            return GetCarUpgradeMaterialsImpl(level);
        }
        public static (string title, string value) GetCarUpgradeInfoText()
        {
            return GetCarUpgradeInfoTextImpl();
        }
        public static int GetCarMaxLevel()
        {
            // An unassigned hook reports a maximum car level of 0 instead of throwing.
            if (GetCarMaxLevelImpl == null)
            {
                return 0;
            }

            return GetCarMaxLevelImpl();
        }
    }
}

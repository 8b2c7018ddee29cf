/*
 * Answers endless-mode location queries from a per-map integer grid and the unlocked-location list
 * on the EndlessModeGameWorld. Each non-negative grid cell is an index into that list, so a
 * location's map position follows the order in which it was unlocked; negative cells are empty
 * slots. Unlocking appends ids, fires one unlocked event per id, and then shows one notice per id.
 * Car levels index carUpgradeStages, and minUnlockLevelConfigs gives per-location minimum car
 * levels. WorldCheck creates the unlocked list, which the position lookup needs before it can run.
 */
using System;
using System.Linq;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/EndlessMode/EndlessModeLocationModule")]
    public class EndlessModeLocationModule : LocationModule
    {
        [SerializeField]
        private EndlessModeMapData[] mapTemplates;

        [SerializeField]
        private CarUpgradeStage[] carUpgradeStages;

        [SerializeField]
        private LocationMinUnlockLevelConfig[] minUnlockLevelConfigs;

        /// <summary>
        /// Lists every location in the LocationSys database, in database order, whatever the map or
        /// unlock state.
        /// </summary>
        public override string[] GetAllLocations()
        {
            var database = LocationSys.LocationDatabase;
            var locations = new string[database.Locations.Count];
            for (var i = 0; i < locations.Length; i++)
            {
                locations[i] = database.Locations[i].locationId;
            }

            return locations;
        }

        /// <summary>
        /// False when the current world is not an endless-mode world or when no unlocked list
        /// exists yet.
        /// </summary>
        public override bool CheckLocationUnlocked(string locationId)
        {
            var gameWorld = GameWorldBase.Instance as Undying.World.EndlessModeGameWorld;
            if (gameWorld == null)
            {
                return false;
            }

            return gameWorld.unlockedLocations != null && gameWorld.unlockedLocations.Contains(locationId);
        }

        public override void WorldCheck()
        {
            var gameWorld = GameWorldBase.Instance as Undying.World.EndlessModeGameWorld;
            if (gameWorld == null)
            {
                Debug.LogError($"当前GameWorld的Type不是 {nameof(Undying.World.EndlessModeGameWorld)}");
                return;
            }

            // Creates the list only when it is missing, so existing unlocks survive repeated
            // checks.
            gameWorld.unlockedLocations ??= new ();
        }

        public override void UnlockLocations(string[] locationIds)
        {
            var gameWorld = GameWorldBase.Instance as Undying.World.EndlessModeGameWorld;
            if (gameWorld == null)
            {
                return;
            }

            gameWorld.unlockedLocations ??= new ();
            // Ids are appended without a duplicate check, so a repeated id takes a second slot and
            // therefore a second grid index.
            foreach (var locationId in locationIds)
            {
                gameWorld.unlockedLocations.Add(locationId);
                EventService.TriggerLocationUnlockedEvent(locationId);
            }
            // Notices come in a second pass, after all ids are stored and every event has fired.
            foreach (var locationId in locationIds)
            {
                var locationName= LanguageService.GetTranslation(LocationSys.GetLocationDefineByLocationId(locationId).nameTerm);
                UIService.ShowInform("NewLocation_Unlocked",locationName);
            }
        }

        public override Vector2Int? GetLocationPositionByLocationId(string locationId)
        {
            var gameWorld = GameWorldBase.Instance as Undying.World.EndlessModeGameWorld;
            if (gameWorld == null)
            {
                return null;
            }
            
            // The loop keeps going after a match, so the last index wins for a duplicated id;
            // unlocked [a, b, a] gives index 2 for a.
            int locationIndex = -1;
            for (var i = 0; i < gameWorld.unlockedLocations.Count; i++)
            {
                if (gameWorld.unlockedLocations[i] == locationId)
                {
                    locationIndex = i;
                }
            }
            if (locationIndex == -1)
            {
                return null;
            }

            // Scans with x outer and y inner and returns the first cell holding that index; if
            // index 1 sits at cell (2,0), the result is (2,0).
            var mapData = mapTemplates[gameWorld.MapData.currMapIndex];
            for (var x = 0; x < mapData.data.GetLength(0); x++)
            {
                for (var y = 0; y < mapData.data.GetLength(1); y++)
                {
                    if (mapData.data[x, y] == locationIndex)
                    {
                        return new Vector2Int(x, y);
                    }
                }
            }

            return null;
        }

        public override string GetLocationIdByPosition(int x, int y)
        {
            var gameWorld = GameWorldBase.Instance as Undying.World.EndlessModeGameWorld;
            if (gameWorld == null)
            {
                return string.Empty;
            }

            // The cell value indexes the unlocked list directly; a negative cell or an index
            // beyond the unlocked count gives an empty id.
            int locationIndex = mapTemplates[GameWorldBase.Instance.MapData.currMapIndex].data[x, y];
            if (locationIndex < 0 || locationIndex >= gameWorld.unlockedLocations.Count)
            {
                return string.Empty;
            }
            return gameWorld.unlockedLocations[locationIndex];
        }

        /// <summary>
        /// Counts the non-negative cells, which is the number of location slots the template
        /// offers, independent of the current world.
        /// </summary>
        public override int GetLocationCountByTemplateIndex(int index)
        {
            var templateData = mapTemplates[index];
            int count = 0;
            var data = templateData.data;
            var xUpper = data.GetUpperBound(0);
            var yUpper = data.GetUpperBound(1);
            for (var x = data.GetLowerBound(0); x <= xUpper; x++)
            {
                for (var y = data.GetLowerBound(1); y <= yUpper; y++)
                {
                    if (data[x, y] >= 0)
                    {
                        count++;
                    }
                }
            }

            return count;
        }
        

        /// <summary>
        /// Returns the first matching config's minimum level, or 0 when the location has no config.
        /// </summary>
        public override int GetLockedLocationRequireLevel(string locationId)
        {
            foreach (var config in minUnlockLevelConfigs )
            {
                if (config.locationId == locationId)
                {
                    return config.minLevel;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns at most one location. Candidates are locations not yet available whose
        /// configured minimum is at most level, or that have no config at all, and one of them is
        /// picked at random. Level 0 yields none.
        /// </summary>
        public override string[] GetLocationsUnlockedByCarLevel(int level)
        {
            if (level == 0)
            {
                return Array.Empty<string>();
            }
            
            var allLocations = GetAllLocations();
            var unlockedLocations = GetAllAvailableLocations();
            var locations = allLocations.Where(x => !unlockedLocations.Contains(x) )
                .Where(x =>
                {
                    int? requireLevel = null;
                    foreach (var config in minUnlockLevelConfigs )
                    {
                        if (config.locationId == x)
                        {
                            // Here the last matching config wins, whereas
                            // GetLockedLocationRequireLevel takes the first.
                            requireLevel = config.minLevel;
                        }
                    }
                    if (requireLevel.HasValue)
                    {
                        return level >= requireLevel.GetValueOrDefault();
                    }

                    return true;
                })
                .ToArray();
            int length = locations.Length;
            if (length == 0)
            {
                return Array.Empty<string>();
            }
            // The integer Range excludes its upper bound, so index runs from 0 to length-1.
            int index = UnityEngine.Random.Range(0, length);
            string locationId = locations[index];
            return new[] {locationId};
        }

        public override ItemMaterial[] GetCarUpgradeMaterials(int level)
        {
            return carUpgradeStages[level].upgradeData.GetUpgradeMaterials().ToArray();
        }

        public override CraftPlatformData GetUpgradeData(int level)
        {
            return carUpgradeStages[level].upgradeData;
        }

        /// <summary>
        /// Levels run from 0 to Length-1, so three stages give a maximum of 2; the level passed to
        /// the upgrade getters must stay in that range.
        /// </summary>
        public override int GetCarMaxLevel()
        {
            return carUpgradeStages.Length - 1;
        }

        [Serializable]
        public class CarUpgradeStage
        {
            public ItemDescription[] downgradeMaterials;
            public CraftPlatformData upgradeData;
            public string[] unlockLocations;
        }
        
        [Serializable]
        public struct LocationMinUnlockLevelConfig
        {
            public string locationId;

            public int minLevel;
        }
    }
}

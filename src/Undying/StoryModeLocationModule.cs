/*
 * Answers story-mode location queries from per-map string grids, where each non-empty cell holds a
 * location id directly, and from the StoryModeGameWorld's unlock state. Car upgrade stages are
 * indexed by car level. The locations each stage lists give both the level a location requires and
 * the gray locations offered by the next upgrade. Unlocking sets entries in the world's
 * unlockedLocationDic, fires an event per id and then shows a notice per id, so WorldCheck must
 * have created that dictionary first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/StoryMode/StoryModeLocationModule")]
    public class StoryModeLocationModule : LocationModule
    {
        [SerializeField]
        private MapData[] mapTemplates;

        [SerializeField]
        private CarUpgradeStage[] carUpgradeStages;

        /// <summary>
        /// Scans the current map with x outer and y inner, so results follow grid order, and an id
        /// placed in two cells appears twice.
        /// </summary>
        public override string[] GetAllLocations()
        {
            var mapData = mapTemplates[GameWorldBase.Instance.MapData.currMapIndex];

            var allLocations = new List<string>();

            var data = mapData.data;
            var xUpper = data.GetUpperBound(0);
            var yUpper = data.GetUpperBound(1);
            for (var x = data.GetLowerBound(0); x <= xUpper; x++)
            {
                for (var y = data.GetLowerBound(1); y <= yUpper; y++)
                {
                    string locationId = data[x, y];
                    if (string.IsNullOrEmpty(locationId))
                    {
                        continue;
                    }
                    
                    allLocations.Add(locationId);
                }
            }

            return allLocations.ToArray();
        }

        public override bool CheckLocationUnlocked(string locationId)
        {
            // The unlock check reads hasUnlockedLocations and returns false when the world is of
            // another type or the collection is missing.
            if (GameWorldBase.Instance is not Undying.World.StoryModeGameWorld gameWorld)
            {
                return false;
            }

            if (gameWorld.hasUnlockedLocations == null)
            {
                return false;
            }

            if (gameWorld.hasUnlockedLocations.Contains(locationId))
            {
                return true;
            }

            return false;
        }

        [SerializeField]
        private string grayLocationPreConditionTask = "TaskID_SceneBehavior_ShowSubwayYarn";
        public override string[] GetAllGrayLocations()
        {
            //触发灰色地点前置任务
            if (!StorylineService.CheckTaskPassed(grayLocationPreConditionTask))
            {
                return Array.Empty<string>();
            }
            //升到最高级则无需再显示灰色地点
            if (LocationSys.GetCurrentCarLevel() >= carUpgradeStages.Length - 1)
            {
                return Array.Empty<string>();
            }
            // Keeps the map locations that the next car level unlocks, with the stage clamped to
            // 0..2. At car level 1 this looks at stage 2, and the clamp never passes 2 even if
            // more stages exist.
            return GetAllLocations().Where(x =>
            {
                var currLevel = LocationSys.GetCurrentCarLevel();
                var clampedLevelStage = Mathf.Clamp(currLevel + 1,0,2);
                var allGrayLocations = GetLocationsUnlockedByCarLevel(clampedLevelStage);
                if (allGrayLocations.Contains(x))
                {
                    return true;
                }
                return false;
            }).ToArray();
        }

        public override void WorldCheck()
        {
            var gameWorld = GameWorldBase.Instance as Undying.World.StoryModeGameWorld;
            if (gameWorld == null)
            {
                Debug.LogError($"当前GameWorld的Type不是 {nameof(Undying.World.StoryModeGameWorld)}");
                return;
            }

            // Creates the dictionary only when it is missing, so existing unlocks are kept.
            gameWorld.unlockedLocationDic ??= new ();
        }

        public override void UnlockLocations(string[] locationIds)
        {
            var gameWorld = GameWorldBase.Instance as Undying.World.StoryModeGameWorld;
            if (gameWorld == null)
            {
                return;
            }

            foreach (var locationId in locationIds)
            {
                // Entries are set by key, so an id given twice sets the same entry, but each
                // occurrence still fires its own event.
                gameWorld.unlockedLocationDic[locationId] = true;
                EventService.TriggerLocationUnlockedEvent(locationId);
            }
            foreach (var locationId in locationIds)
            {   
                var locationName = LanguageService.GetTranslation(LocationSys.GetLocationDefineByLocationId(locationId).nameTerm);
                UIService.ShowInform("NewLocation_Unlocked",locationName);
            }
        }

        /// <summary>
        /// Returns the raw cell, which is null or empty for a slot without a location; x and y must
        /// lie inside the grid.
        /// </summary>
        public override string GetLocationIdByPosition(int x, int y)
        {
            return mapTemplates[GameWorldBase.Instance.MapData.currMapIndex].data[x, y];
        }

        public override int GetLocationCountByTemplateIndex(int index)
        {
            var mapData = mapTemplates[index];
            int count = 0;
            var data = mapData.data;
            var xUpper = data.GetUpperBound(0);
            var yUpper = data.GetUpperBound(1);
            for (var x = data.GetLowerBound(0); x <= xUpper; x++)
            {
                for (var y = data.GetLowerBound(1); y <= yUpper; y++)
                {
                    string locationId = data[x, y];
                    if (string.IsNullOrEmpty(locationId))
                    {
                        continue;
                    }
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// The first stage that lists the id gives the level, so an id listed only in stage 2
        /// returns 2; an id listed in no stage reads as level 0.
        /// </summary>
        public override int GetLockedLocationRequireLevel(string locationId)
        {
            for (var i = 0; i < carUpgradeStages.Length; i++)
            {
                foreach (var unlockLocation in carUpgradeStages[i].unlockLocations)
                {
                    if (locationId == unlockLocation)
                    {
                        return i;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the stage's own array, not a copy; level must lie between 0 and
        /// GetCarMaxLevel().
        /// </summary>
        public override string[] GetLocationsUnlockedByCarLevel(int level)
        {
            return carUpgradeStages[level].unlockLocations;
        }

        /// <summary>
        /// Returns the first cell in x-then-y order that holds the id on the current map, or null
        /// when no cell does.
        /// </summary>
        public override Vector2Int? GetLocationPositionByLocationId(string locationId)
        {
            var mapData = mapTemplates[GameWorldBase.Instance.MapData.currMapIndex];
            for (var x = 0; x < mapData.data.GetLength(0); x++)
            {
                for (var y = 0; y < mapData.data.GetLength(1); y++)
                {
                    if (mapData.data[x, y] == locationId)
                    {
                        return new Vector2Int(x, y);
                    }
                }
            }

            return null;
        }

        public override ItemMaterial[] GetCarUpgradeMaterials(int level)
        {
            return carUpgradeStages[level].upgradeData.GetUpgradeMaterials().ToArray();
        }

        public override CraftPlatformData GetUpgradeData(int level)
        {
            return carUpgradeStages[level].upgradeData;
        }

        public override int GetCarMaxLevel()
        {
            return carUpgradeStages.Length - 1;
        }

        /// <summary>
        /// Indexed by car level, the same index that GetLockedLocationRequireLevel returns.
        /// </summary>
        [Serializable]
        public class CarUpgradeStage
        {
            public string[] unlockLocations;
            public float reduceTravelTimePercent = 0.0f;
            public CraftPlatformData upgradeData;
        }
    }
}

/*
 * Holds a serialized list of location definitions and per-location information, plus static lookup
 * tables for map locations. Region names map to fixed groups of location ids, location ids map to
 * UI localization keys, and two ordered divination tables pair a current and target location with
 * a clue type and a Yarn key. Each table entry carries an availability predicate that queries
 * GameLocationService and GameWorldBase at call time, so results change as locations unlock or are
 * passed. The Get and Check methods scan a table in order and use the first available entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Undying.Service;
using Undying.World;
using UnityEngine;
namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Location/LocationDatabase")]
    public class LocationDatabase : ScriptableObject
    {
        /// <summary>
        /// Serialized location definitions, exposed by reference through Locations.
        /// </summary>
        [SerializeField] private List<LocationDefine> locations;
        
        public List<LocationDefine> Locations => locations;
        
        /// <summary>
        /// Serialized per-location information entries, read through
        /// LocationIncludeInformationDatas.
        /// </summary>
        [SerializeField] private List<LocationIncludeInformationData> locationIncludeWhichInformation;

        public List<LocationIncludeInformationData> LocationIncludeInformationDatas => locationIncludeWhichInformation;

        
        /// <summary>
        /// Three region groups indexed 0 to 2, which GetLocationIdsByRegionType maps from
        /// RegionOne, RegionTwo and RegionThree.
        /// </summary>
        private static List<List<string>> RegionSet = new List<List<string>>()
        {
            new ()
            {
                "Location_Home", "Location_Farm", "Location_Supermarket", "Location_City", "Location_Carnival"
            },
            new ()
            {
                "Location_RVpark", "Location_Factory", "Location_ForestRoad", "Location_Forest_Mine"
            },
            new ()
            {
                "Location_Forest", "Location_Beach", "Location_PoliceStation", "Location_Prison"
            },
        };

        /// <summary>
        /// Location_Home maps to the FountainStreet key, and Location_MedicalLab has a key but
        /// belongs to no region group.
        /// </summary>
        private static Dictionary<string, string> locationIdToLocalKey = new Dictionary<string, string>()
        {
            { "Location_Beach", "UI_Map_Loc_Beach" },
            { "Location_Carnival", "UI_Map_Loc_Carnival" },
            { "Location_City", "UI_Map_Loc_City" },
            { "Location_Factory", "UI_Map_Loc_Factory" },
            { "Location_Farm", "UI_Map_Loc_Farm" },
            { "Location_Forest", "UI_Map_Loc_Forest" },
            { "Location_Forest_Mine", "UI_Map_Loc_Forest_Mine" },
            { "Location_ForestRoad", "UI_Map_Loc_ForestRoad" },
            { "Location_Home", "UI_Map_Loc_FountainStreet" },
            { "Location_MedicalLab", "UI_Map_Loc_MedicalLab" },
            { "Location_PoliceStation", "UI_Map_Loc_PoliceStation" },
            { "Location_RVpark", "UI_Map_Loc_RVpark" },
            { "Location_Supermarket", "UI_Map_Loc_Supermarket" },
            { "Location_Prison", "UI_Map_Loc_Prison" },
        };

        /// <summary>
        /// Returns the shared static list itself, so a caller that modifies it changes the result
        /// for all later callers; any other type string, including null, yields null.
        /// </summary>
        public static List<string> GetLocationIdsByRegionType(string type)
        {
            switch (type)
            {
                case "RegionOne":
                    return RegionSet[0];
                case "RegionTwo":
                    return RegionSet[1];
                case "RegionThree":
                    return RegionSet[2];
            }
            return null;
        }

        /// <summary>
        /// Unknown ids return an empty string; a null id throws from ContainsKey, as Dictionary
        /// rejects null keys.
        /// </summary>
        public static string GetLocationLocalKeyById(string id)
        {
            return locationIdToLocalKey.ContainsKey(id) ? locationIdToLocalKey[id] : string.Empty;
        }

        /// <summary>
        /// True when the location is unlocked and its position is not in GameWorldBase's passed
        /// set. With includePoliceStation left at its default, the police station must also still
        /// be locked, so every gated entry turns off once it unlocks.
        /// </summary>
        private static bool LocationAvailable_Divination(string curLocId, bool includePoliceStation = true)
        {
            bool result = false;
            var locationUnlocked = GameLocationService.CheckLocationUnlocked(curLocId);
            var locPos = GameLocationService.GetPositionByLocationId(curLocId);
            var haveNotPassed = !GameWorldBase.Instance.passedLocation.Contains(locPos.Value);
            result = locationUnlocked && haveNotPassed;
            if (includePoliceStation)
                result = result && !GameLocationService.CheckLocationUnlocked("Location_PoliceStation");

            return result;
        }

        /// <summary>
        /// True when the current location is unlocked and the target does not yet hold information
        /// of the given type, with the same default police-station gate.
        /// </summary>
        private static bool ClueAvailable_Divination(string curLocId, string tarLocId, LocationInformationType type, bool includePoliceStation = true)
        {
            var result = GameLocationService.CheckLocationUnlocked(curLocId) &&
                         !GameLocationService.CheckLocationHaveInformation(tarLocId, type);
            if (includePoliceStation)
                result = result && !GameLocationService.CheckLocationUnlocked("Location_PoliceStation");

            return result;
        }

        /// <summary>
        /// Order matters, because the first entry whose predicate returns true wins. The first
        /// entry matches while City is locked and the last always matches, both giving an empty
        /// key, so a scan always finds an entry. Example: City unlocked and not passed, police
        /// station locked, so entry one fails and entry two yields
        /// TVShow_Divination_Dir_CityForest.
        /// </summary>
        private static List<TvShowDivinationInfo> whereLocationList_Divination = new List<TvShowDivinationInfo>()
        {
            new TvShowDivinationInfo("", "", "Null", ""){available = () =>
                {
                    return !GameLocationService.CheckLocationUnlocked("Location_City");
                }},
            new TvShowDivinationInfo("Location_City", "Location_Forest", "Dir", "TVShow_Divination_Dir_CityForest"){available = () =>
                {
                    return LocationAvailable_Divination("Location_City");
                }},
            new TvShowDivinationInfo("Location_Supermarket", "Location_Factory", "Dir", "TVShow_Divination_Dir_Default"){available = () =>
                {
                    return LocationAvailable_Divination("Location_Supermarket");
                }},
            new TvShowDivinationInfo("Location_Forest", "Location_ForestRoad", "Dis", "TVShow_Divination_Dis_ForestCrossroads"){available = () =>
                {
                    return LocationAvailable_Divination("Location_Forest");
                }},
            new TvShowDivinationInfo("Location_ForestRoad", "Location_Factory", "Dis", "TVShow_Divination_Dis_Default"){available = () =>
                {
                    return LocationAvailable_Divination("Location_ForestRoad");
                }},
            new TvShowDivinationInfo("Location_ForestRoad", "Location_Forest_Mine", "Dir", "TVShow_Divination_Dir_Default"){available = () =>
                {
                    return LocationAvailable_Divination("Location_ForestRoad");
                }},
            new TvShowDivinationInfo("Location_Forest_Mine", "Location_PoliceStation", "Dis", "TVShow_Divination_Dis_Default"){available = () =>
                {
                    return LocationAvailable_Divination("Location_Forest_Mine");
                }},
            new TvShowDivinationInfo("Location_Factory", "Location_PoliceStation", "Dir", "TVShow_Divination_Dir_FactoryPolice"){available = () =>
                {
                    return LocationAvailable_Divination("Location_Factory");
                }},
            new TvShowDivinationInfo("Location_PoliceStation", "Location_Prison", "All", "TVShow_Divination_All_PolicePrison"){available = () =>
                {
                    // The police station and prison entries pass false, so they stay usable after
                    // the police station unlocks.
                    return LocationAvailable_Divination("Location_PoliceStation", false);
                }},
            new TvShowDivinationInfo("Location_Prison", "Evacuation", "All", "TVShow_Divination_All_PrisonEvacuation"){available = () =>
                {
                    return LocationAvailable_Divination("Location_Prison", false);
                }},
            new TvShowDivinationInfo("", "", "Null", ""){available = () => true},
        };

        /// <summary>
        /// This table has no catch-all entry, so a scan can find nothing. Entries through Factory
        /// depend on information the target still lacks, while the last three use unlock state
        /// only, and the prison entry stays true once the prison unlocks.
        /// </summary>
        private static List<TvShowDivinationInfo> whereClueList_Divination = new List<TvShowDivinationInfo>()
        {
            new TvShowDivinationInfo("Location_Home", "Location_Forest_Mine", "Dis", "TVShow_Divination_Dis_Default"){available = () =>
                {
                    return ClueAvailable_Divination("Location_Home", "Location_Forest_Mine", LocationInformationType.Distance);
                }},
            new TvShowDivinationInfo("Location_Home", "Location_ForestRoad", "Dir", "TVShow_Divination_Dir_Default"){available = () =>
                {
                    return ClueAvailable_Divination("Location_Home", "Location_ForestRoad", LocationInformationType.Direction);
                }},
            new TvShowDivinationInfo("Location_Farm", "Location_Forest", "Dis", "TVShow_Divination_Dis_FarmForest"){available = () =>
                {
                    return ClueAvailable_Divination("Location_Farm", "Location_Forest", LocationInformationType.Distance);
                }},
            new TvShowDivinationInfo("Location_City", "Location_Forest", "Dir", "TVShow_Divination_Dir_CityForest"){available = () =>
                {
                    return ClueAvailable_Divination("Location_City", "Location_Forest", LocationInformationType.Direction);
                }},
            new TvShowDivinationInfo("Location_Supermarket", "Location_Factory", "Dir", "TVShow_Divination_Dir_Default"){available = () =>
                {
                    return ClueAvailable_Divination("Location_Supermarket", "Location_Factory", LocationInformationType.Direction);
                }},
            new TvShowDivinationInfo("Location_Forest", "Location_ForestRoad", "Dis", "TVShow_Divination_Dis_ForestCrossroads"){available = () =>
                {
                    return ClueAvailable_Divination("Location_Forest", "Location_ForestRoad", LocationInformationType.Distance);
                }},
            new TvShowDivinationInfo("Location_ForestRoad", "Location_Factory", "Dis", "TVShow_Divination_Dis_Default"){available = () =>
                {
                    return ClueAvailable_Divination("Location_ForestRoad", "Location_Factory", LocationInformationType.Distance);
                }},
            new TvShowDivinationInfo("Location_ForestRoad", "Location_Forest_Mine", "Dir", "TVShow_Divination_Dir_Default"){available = () =>
                {
                    return ClueAvailable_Divination("Location_ForestRoad", "Location_Forest_Mine", LocationInformationType.Direction);
                }},
            new TvShowDivinationInfo("Location_Forest_Mine", "Location_PoliceStation", "Dis", "TVShow_Divination_Dis_Default"){available = () =>
                {
                    return ClueAvailable_Divination("Location_Forest_Mine", "Location_PoliceStation", LocationInformationType.Distance);
                }},
            new TvShowDivinationInfo("Location_Factory", "Location_PoliceStation", "Dir", "TVShow_Divination_Dir_FactoryPolice"){available = () =>
                {
                    return ClueAvailable_Divination("Location_Factory", "Location_PoliceStation", LocationInformationType.Direction);
                }},
            new TvShowDivinationInfo("Location_MedicalLab", "Location_PoliceStation", "All", "TVShow_Divination_All_MedicalLabPolice"){available = () =>
                {
                    return GameLocationService.CheckLocationUnlocked("Location_MedicalLab") && !GameLocationService.CheckLocationUnlocked("Location_PoliceStation");
                }},
            new TvShowDivinationInfo("Location_PoliceStation", "Location_Prison", "All", "TVShow_Divination_All_PolicePrison"){available = () =>
                {
                    return GameLocationService.CheckLocationUnlocked("Location_PoliceStation") && !GameLocationService.CheckLocationUnlocked("Location_Prison");
                }},
            new TvShowDivinationInfo("Location_Prison", "Evacuation", "All", "TVShow_Divination_All_PrisonEvacuation"){available = () =>
                {
                    return GameLocationService.CheckLocationUnlocked("Location_Prison");
                }},
        };

        /// <summary>
        /// Yarn key of the first available location entry, or empty when none matches.
        /// </summary>
        public static string GetKeyByLocation_Divination()
        {
            var entry = whereLocationList_Divination.FirstOrDefault(a => a.available?.Invoke() ?? false);
            return entry == null ? string.Empty : entry.yarnKey;
        }

        /// <summary>
        /// Same scan over the clue table; an empty result means no clue is currently offered.
        /// </summary>
        public static string GetKeyByClue_Divination()
        {
            var entry = whereClueList_Divination.FirstOrDefault(a => a.available?.Invoke() ?? false);
            return entry == null ? string.Empty : entry.yarnKey;
        }

        public static bool CheckClue_Divination(string curLocId, string tarLocId, string clueType)
        {
            // Needs an exact match of both ids and the clue type string ("Dis", "Dir" or "All")
            // and a predicate that currently returns true; an entry with a null predicate never
            // matches.
            var entry = whereClueList_Divination.Where(x =>
                x.curLocationId == curLocId && x.targetLocationId == tarLocId && x.clueType == clueType && (x.available?.Invoke() ?? false)).FirstOrDefault();
            return entry != null;
        }

        /// <summary>
        /// True when any clue entry is available, which is exactly when GetKeyByClue_Divination
        /// returns a key, as every clue entry has a non-empty key.
        /// </summary>
        public static bool CheckAllClues_Divination()
        {
            var entry = whereClueList_Divination.FirstOrDefault(a => a.available?.Invoke() ?? false);
            return entry != null;
        }

    }
}

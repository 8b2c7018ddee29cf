/*
 * Serves as the base asset for location queries, unlocks and car upgrade data. Every virtual
 * member returns an empty or neutral value (an empty array, false, zero, null or the zero vector)
 * until a subclass overrides it. Setup stores the MapSystem that subclasses read through
 * LocationSys.
 */
using System;
using System.Linq;
using System.Numerics;
using UnityEngine;
using UnityEngine.Tilemaps;
using Vector2Int = UnityEngine.Vector2Int;
using Vector3Int = UnityEngine.Vector3Int;

namespace Undying
{
    public abstract class LocationModule : ScriptableObject
    {
        protected MapSystem LocationSys;

        public void Setup(MapSystem system)
        {
            LocationSys = system;
        }

        public virtual string[] GetAllLocations() { return Array.Empty<string>(); }

        public virtual bool CheckLocationUnlocked(string locationId) { return false; }

        public virtual string[] GetAllGrayLocations() { return Array.Empty<string>(); }

        public virtual void WorldCheck()
        {
        }

        public virtual void UnlockLocations(string[] locationIds)
        {
        }

        /// <summary>
        /// By default this returns Vector2Int.zero rather than null, so a caller cannot tell an
        /// unknown id from the origin unless a subclass returns null.
        /// </summary>
        public virtual Vector2Int? GetLocationPositionByLocationId(string locationId)
        {
            return Vector2Int.zero;
        }

        public virtual string GetLocationIdByPosition(int x, int y)
        {
            return string.Empty;
        }

        public virtual int GetLocationCountByTemplateIndex(int index) { return 0; }

        public virtual int GetLockedLocationRequireLevel(string locationId) { return 0; }

        public virtual string[] GetLocationsUnlockedByCarLevel(int level) { return Array.Empty<string>(); }

        public virtual global::ItemMaterial[] GetCarUpgradeMaterials(int level) { return Array.Empty<global::ItemMaterial>(); }

        public virtual CraftPlatformData GetUpgradeData(int level) { return null; }

        public virtual int GetCarMaxLevel() { return 0; }

        public string[] GetAllAvailableLocations()
        {
            // Filters GetAllLocations through the overridable CheckLocationUnlocked, so with
            // neither one overridden the result is empty.
            return GetAllLocations().Where(CheckLocationUnlocked).ToArray();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Undying.GameData;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// One stage of a crafting platform: its name and text, what building it costs, and what
    /// taking it down gives back.
    /// </summary>
    [Serializable]
    public class CraftPlatformData : IGameData
    {
        public string _Platformid;
        public string _Name;
        public string _Describe;
        public string _Platformtype;
        public string _Upgradeplatformid;
        public bool _Trackable;
        [SerializeField] private ItemMaterial[] upgradeMaterials = Array.Empty<ItemMaterial>();
        [SerializeField] private float downgradeReturnRate = 0.5f;

        public override string GetId() => _Platformid;

        public ItemMaterial[] GetUpgradeMaterials()
        {
            return upgradeMaterials.Select(x => new ItemMaterial(x.itemId, x.count)).ToArray();
        }

        /// <summary>
        /// Taking the stage down gives back a share of what building it cost, rounded down and
        /// leaving out the materials that come to nothing; level is the platform's level now.
        /// </summary>
        public List<ItemMaterial> GetDowngradeMaterials(int level)
        {
            return upgradeMaterials
                .Select(x => new ItemMaterial(x.itemId, Mathf.FloorToInt(x.count * downgradeReturnRate)))
                .Where(x => x.count > 0)
                .ToList();
        }
    }
}

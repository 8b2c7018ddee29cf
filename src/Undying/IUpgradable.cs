/*
 * Declares an upgradable facility: its anchor, names and interaction ids, current and maximum
 * level, the materials for going up or down, and the calls that apply the change and play its
 * sound.
 */
using Undying.Item;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A facility that can be repaired, upgraded level by level and downgraded, for materials.
    /// </summary>
    public interface IUpgradable
    {
        GameObject Entity { get; }

        Transform Anchor { get; }

        string ActorName { get; }

        string UpgradeWindowTitleTerm { get; }

        string FixInteractId { get; }

        string UpgradeInteractId { get; }

        string UpgradeInteractNameTerm { get; }

        bool GetUpgradeInteractNameTermByInteractId { get; }

        bool CanDowngrade { get; }

        (string, string) GetUpgradeInfoText();

        int GetCurrentLevel();

        int GetMaxLevel();

        ItemMaterial[] GetUpgradeMaterials();

        ItemMaterial[] GetDowngradeMaterials();

        void Upgrade();

        void Downgrade();

        /// <summary>
        /// progress is 0 when the caller passes only play and pos.
        /// </summary>
        void PlayUpgradeSound(bool play, Vector3 pos, int progress = 0);
    }
}

using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The festival DLCs.
    /// </summary>
    public enum FestivalDlc
    {
        Halloween,
    }

    /// <summary>
    /// The DLCs the player owns (as the platform answers) and whether each festival DLC is
    /// switched on in the player's settings (on by default).
    /// </summary>
    public class DLCManager
    {
        /// <summary>
        /// The platform's id of the Halloween DLC.
        /// </summary>
        private const int HalloweenDlcId = 1;

        private const string EnableKeyPrefix = "FestivalDlcEnable_";

        public static DLCManager Instance { get; } = new DLCManager();

        public bool HasDLC_Halloween => DLCService.CheckDlcInstalled(HalloweenDlcId);

        public bool HaveAnyDlc => HasDLC_Halloween;

        /// <summary>
        /// True when the DLC is owned and switched on.
        /// </summary>
        public bool CheckDlcEnable(FestivalDlc dlc)
        {
            return IsOwned(dlc) && PlayerPrefs.GetInt(EnableKeyPrefix + dlc, 1) == 1;
        }

        public void ChangeFesDlcEnableSave(FestivalDlc dlc, bool enable)
        {
            PlayerPrefs.SetInt(EnableKeyPrefix + dlc, enable ? 1 : 0);
            PlayerPrefs.Save();
        }

        private bool IsOwned(FestivalDlc dlc)
        {
            switch (dlc)
            {
                case FestivalDlc.Halloween:
                    return HasDLC_Halloween;
                default:
                    return false;
            }
        }
    }
}

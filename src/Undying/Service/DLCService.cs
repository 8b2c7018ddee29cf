using System;

namespace Undying.Service
{
    /// <summary>
    /// Downloadable content.
    /// </summary>
    public static class DLCService
    {
        /// <summary>
        /// Asks the platform whether the DLC is owned and installed; the platform layer assigns
        /// CheckDlcInstalledImpl. Without one, no DLC is installed.
        /// </summary>
        public static Func<uint, bool> CheckDlcInstalledImpl;

        public static bool CheckDlcInstalled(uint dlcId)
        {
            return CheckDlcInstalledImpl != null && CheckDlcInstalledImpl(dlcId);
        }
    }
}

using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The platform the game runs on: its user and its store.
    /// </summary>
    public static class PlatformService
    {
        /// <summary>
        /// The signed-in platform user; the platform gives no login ticket here.
        /// </summary>
        public static (string userName, string uid, string ticket) GetLoginUserData()
        {
            var user = PlatformInstance.Instance.UserService.GetUserInfo();
            return (user.GetNickname(), user.GetUserId(), string.Empty);
        }

        /// <summary>
        /// Opens the store page of the app.
        /// </summary>
        public static void StorePage(string appId)
        {
            Application.OpenURL("https://store.steampowered.com/app/" + appId);
        }
    }
}

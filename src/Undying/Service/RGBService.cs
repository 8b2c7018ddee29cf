using System;
using UnityEngine;

namespace Undying.Service
{
    /// <summary>
    /// RGB lighting of the player's devices; the RGB system assigns the *Impl delegates.
    /// </summary>
    public static class RGBService
    {
        public static Func<RGBBrandType, bool> CheckRGBBrandExistImpl;
        public static Func<bool> RGBIsEnableImpl;
        public static Action<RGBBrandType, bool> TurnOnOffRGBBrandImpl;

        public static bool CheckRGBBrandExist(RGBBrandType brand)
        {
            return CheckRGBBrandExistImpl(brand);
        }

        public static bool RGBIsEnable()
        {
            return RGBIsEnableImpl();
        }

        public static void TurnOnOffRGBBrand(RGBBrandType brand, bool turnOn)
        {
            TurnOnOffRGBBrandImpl?.Invoke(brand, turnOn);
        }

        /// <summary>
        /// Whether the player turned the brand's lighting on; kept in the player's settings by
        /// brand name, on by default.
        /// </summary>
        public static bool GetRGBBrandState(RGBBrandType brand)
        {
            return PlayerPrefs.GetInt(brand.ToString(), 1) == 1;
        }

        public static void SetRGBBrandState(RGBBrandType brand, bool turnOn)
        {
            PlayerPrefs.SetInt(brand.ToString(), turnOn ? 1 : 0);
        }

        public static bool IsAnyRGBBrandExist()
        {
            foreach (RGBBrandType brand in Enum.GetValues(typeof(RGBBrandType)))
            {
                if (CheckRGBBrandExistImpl != null && CheckRGBBrandExistImpl(brand))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

/*
 * Serialized game settings asset holding language options, the blood toggle, a version string, a
 * damage multiplier for enemies hitting each other and special-build flags. CheatMode is a static
 * flag shared across the program rather than a per-asset setting.
 */
using UnityEngine;
using Undying.GameData;
using SF;
using Undying.Service;


namespace Undying
{
    [CreateAssetMenu(menuName = "Save/GameSetting")]
    public class GameSetting : ScriptableObject
    {
        /// <summary>
        /// Static, so it is not saved in the asset; Reload resets it to false at
        /// SubsystemRegistration, so the editor does not carry it across play sessions without a
        /// domain reload.
        /// </summary>
        public static bool CheatMode = false;
        
        [Header("语言配置表")]
        public LanguageSetting[] LanguageSettings;
        public GameLanguage _language;

        [Header("使用上面设置的语言，而不根据存档/系统初始化语言。仅用于编辑器模式调试")]
        public bool SkipInitLanguage;

        [Header("是否开启血迹")]
        public bool _enableBlood;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reload()
        {
            GameSetting.CheatMode = false;
        }

        [Header("版本")]
        public string _ver = "Ver.1.0000";
        
        public float PerDayMin = 15f;

        [Header("敌人之间伤害系数")]
        public float damageMultiplierBetweenEnemies = 1f;
        
        [Header("TGS特殊版本")]
        [SerializeField]
        public bool isBELNEZA;
        
        [Header("KOL特殊版本")]
        [SerializeField]
        public bool isKOL;

        [Header("TGS试玩时间(秒)")]
        [SerializeField]
        public float countDownTimeBELNEZA ;

    }
}

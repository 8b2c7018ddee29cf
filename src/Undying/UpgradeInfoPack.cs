using System;

namespace Undying
{
    /// <summary>
    /// What an upgrade panel shows for one upgrade: its kind and texts, the materials it costs,
    /// how long it takes and how much power, and whether it can be chosen.
    /// </summary>
    public class UpgradeInfoPack
    {
        public CommonUpgradableType _upgradeType;
        public string craftPlatformId;
        public string _title;
        public string _subTitle;
        public bool _disable;
        public ConsumeItemData[] _list = Array.Empty<ConsumeItemData>();
        public float _costTime;
        public float _costPwr;
    }

    /// <summary>
    /// The kinds of thing an upgrade panel upgrades.
    /// </summary>
    public enum CommonUpgradableType
    {
        DisassemblePlatform,
        DisassembleEfficiency,
        PlatformOption,
        Platform,
        Part,
        PlatformBase,
        StorageTank,
        PlatformEfficiency,
        PlayerCar,
        PlayerHealth,
        PlayerEfficiency,
        PartScrap,
        Inventory,
        Bed,
        Storage,
    }
}

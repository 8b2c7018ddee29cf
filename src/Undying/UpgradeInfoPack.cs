using System;

namespace Undying
{
    [Serializable]
    public class UpgradeInfoPack
    {
    }
}

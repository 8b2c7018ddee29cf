using System;

namespace Undying.Actor
{
    /// <summary>
    /// Per level of a platform's utilization upgrade: the share of the normal materials it takes.
    /// </summary>
    [Serializable]
    public class CraftPlatformUtilizationStage
    {
        public float materialCountPercent = 1f;
    }
}

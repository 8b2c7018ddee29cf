using System;

namespace Undying.Actor
{
    /// <summary>
    /// Per level of a platform's efficiency upgrade: the share of the normal craft time it takes.
    /// </summary>
    [Serializable]
    public class CraftPlatformEfficiencyStage
    {
        public float craftTimePercent = 1f;
    }
}

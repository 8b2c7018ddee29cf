/*
 * Serializable data types: one list of effect names, and a pair of effect-name groups A and B.
 */
using System;

namespace Undying
{
    [Serializable]
    public class MutuallyExclusiveConfig
    {
        public string[] effects;
    }
    [Serializable]
    public class OneWayExclusiveConfig
    {
        public string[] effectGroupA;
        public string[] effectGroupB;
    }
}

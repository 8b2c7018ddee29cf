/*
 * Serializable settings pairing a day range, dayMin to dayMax, with slight, normal and serve
 * counts.
 */
using System;

namespace Undying
{
    [Serializable]
    public class EndlessModeSymptomLevelConfig
    {
        public int dayMin = 1;
        public int dayMax = 2;

        public int slightCount = 1;
        public int normalCount = 1;
        public int serveCount = 1;
    }
}

/*
 * Plain value record of one resource type's presence and red-dot flag, with a ToString for logs.
 */
using Undying.World;

namespace Undying
{
    public struct ResourceStatisticsInfo
    {
        public ResourceType ResourceType;
        public bool HaveResource;
        public bool WithRedPointMark;

        public override string ToString()
        {
            // Bools print as True or False, e.g. HaveResource:True.
            return string.Format("ResourceType:{0},HaveResource:{1},WithRedPointMark:{2}", ResourceType, HaveResource, WithRedPointMark);
        }
    }
}

/*
 * Declares two plain enumerations: resource kinds and travel kinds.
 */
using Sirenix.Serialization;

namespace Undying.World
{
    public enum ResourceType
    {
        /// <summary>
        /// Values count up from zero, so Water is 0 and Other is 11.
        /// </summary>
        Water, Tree, Plant, Mushroom, Ore, Fish, Meat, Food, Medicine, Tool, Weapon, Other
    }
    public enum TravelType { SameLocationTravel, WorldMapTravel, EnterDream, GoHome }
}

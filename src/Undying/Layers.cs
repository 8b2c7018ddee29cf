using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The physics layers the game sets on its objects, looked up by their names.
    /// </summary>
    public static class Layers
    {
        public static int SearchTargetSight => LayerMask.NameToLayer("SearchTargetSight");
        public static int SearchTargetSound => LayerMask.NameToLayer("SearchTargetSound");
        public static int SearchTargetHeat => LayerMask.NameToLayer("SearchTargetHeat");
    }
}

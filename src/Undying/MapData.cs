using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace Undying
{
    /// <summary>
    /// A story-mode map template: the location id in each cell of the grid, or an empty string.
    /// </summary>
    public class MapData : SerializedScriptableObject
    {
        [OdinSerialize] public string[,] data = new string[0, 0];
    }

    /// <summary>
    /// An endless-mode map template: the location's index in each cell of the grid, or -1.
    /// </summary>
    public class EndlessModeMapData : SerializedScriptableObject
    {
        [OdinSerialize] public int[,] data = new int[0, 0];
    }
}

using UnityEngine;

namespace Undying
{
    /// <summary>
    /// When the two characters may talk together: the hours of the day (first and last,
    /// inclusive).
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Actors/DoubleTalkConf")]
    public class DoubleTalkConf : ScriptableObject
    {
        public int[] timeRange = { 8, 20 };
    }
}

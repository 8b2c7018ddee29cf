using UnityEngine;

namespace Undying.GameData
{
    /// <summary>
    /// The bubble talk table: its rows found by trigger type.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Data/BubbleTalkDataBase")]
    public class BubbleTalkDataBase : GameDatabase<BubbleTalkData>
    {
    }
}

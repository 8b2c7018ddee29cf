using Undying.GameData;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// Sofa stories looked up by id.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/PlotCollectionDataBase")]
    public class PlotCollectionDataBase : GameDatabase<PlotCollectionData>
    {
    }
}

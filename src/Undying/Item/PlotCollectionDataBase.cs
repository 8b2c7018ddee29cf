using UnityEngine;

namespace Undying.Item
{
    public class PlotCollectionDataBase : ScriptableObject
    {
    }
}

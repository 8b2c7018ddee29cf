/*
 * An asset type, creatable from the editor menu, that holds a game database of plot items.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Plot/PlotDatabase")]
    public class PlotDatabase : GameData.GameDatabase<PlotItem>
    {
        
    }
}

/*
 * Game system asset for crafting with no behavior beyond its base.
 */
using Undying.GameSystem;
using UnityEngine;
namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/CraftSystem")]
    public class CraftSystem : GameSystemBase
    {
    }
}

using Undying.GameData;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// A game card of the sofa mini games; its item id is its id with the "Item_" prefix.
    /// </summary>
    public class MiniGameData_GameCard : IGameData
    {
        public string GameCardId;

        public override string GetId()
        {
            return GameCardId;
        }
    }

    /// <summary>
    /// The game cards the sofa mini games can be played with.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/MiniGameDataBase_GameCard")]
    public class MiniGameDataBase_GameCard : GameDatabase<MiniGameData_GameCard>
    {
    }
}

/*
 * Holds the player and item passed to Setup; only _usingItem is visible to subclasses.
 * NeedExitTime is overridden to return true.
 */
using Undying;
using Undying.Inventory;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    public class UseItemState : GeneralState
    {
        private IPlayer _player;
        protected ItemInfo _usingItem;

        protected override bool NeedExitTime => true;


        public void Setup(IPlayer player, ItemInfo usingItem)
        {
            _player = player;
            _usingItem = usingItem;
        }
    }
}
